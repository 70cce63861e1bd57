/*
 * Generates a remover named "Remove" plus the given name, sharing its getter's grammar path and
 * source line. Its body and prototype come from the Remover and RemoverPrototype templates, which
 * use only the type and name values. It always reports itself as semantic.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	public class GeneratedRemover : GeneratedWriteMethodBase
	{
		public GeneratedRemover(Nonterminal startNonterminal, string name, Tuple<INamedValueType, bool> returnType, GeneratedMethod getter) 
			: base(startNonterminal, "Remove" + name, returnType, getter.GrammarPath, getter.SourceLine)
		{
		}

		public override string Generate(CodeWriter writer)
		{
			return writer.ExpandTemplateToString("Remover", GetContextForPrototype());
		}

		public override bool IsSemantic() => true;

		public override string GeneratePrototype(CodeWriter writer) => writer.ExpandTemplateToString("RemoverPrototype", GetContextForPrototype());
	}
}
