using System;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	public class GeneratedAdvancedGetter : GeneratedMethod
	{
		public GeneratedAdvancedGetter(Grammar grammar, Nonterminal owner, string methodName, Grammar.Path path, string interfaceName, bool hidden)
			: this(grammar, owner, methodName, path, null, interfaceName, hidden)
		{
		}

		public GeneratedAdvancedGetter(Grammar grammar, Nonterminal owner, string methodName, Grammar.Path path, string returnType, string interfaceName, bool hidden)
			: base(owner, methodName, null)
		{
		}

		public void SetIsCached(bool isCached) => throw new NotImplementedException();
		public bool IsCached() => throw new NotImplementedException();
		public string GetCacheName() => throw new NotImplementedException();
		public bool IsBottomUpGetter() => throw new NotImplementedException();
		public override string Generate(CodeWriter writer) => throw new NotImplementedException();
		public override bool IsSemantic() => throw new NotImplementedException();
		public override Grammar.Path GrammarPath => throw new NotImplementedException();
	}
}
