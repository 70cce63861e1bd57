using System;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	public class GeneratedGetter : GeneratedMethod
	{
		public GeneratedGetter(Nonterminal owner, string getterName, Tuple<INamedValueType, bool> returnType, Role role)
			: base(owner, getterName, returnType)
		{
		}

		public override string Generate(CodeWriter writer) => throw new NotImplementedException();
		public override bool IsSemantic() => throw new NotImplementedException();
		public override Grammar.Path GrammarPath => throw new NotImplementedException();
	}
}
