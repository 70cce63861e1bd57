using System;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	/// <summary>
	/// The getter of a role: a one-step path from the owner through the role's constant name. It is
	/// semantic when its return type is, so the "Node" companion of a semantic getter, built from
	/// the same role with the source type, is not.
	/// </summary>
	public class GeneratedGetter : GeneratedMethod
	{
		private readonly bool myIsSemantic;
		private readonly Role myRole;

		public GeneratedGetter(Nonterminal owner, string getterName, Tuple<INamedValueType, bool> returnType, Role role)
			: base(owner, getterName, returnType, role.SourceLine)
		{
			myRole = role;
			myIsSemantic = returnType.Item1.IsSemantic();
			GrammarPath = new Grammar.Path(new Grammar.PathElem(owner, role.ConstantName));
		}

		/// <summary>
		/// A collection getter also gets its enumerable variant. Only the getter named by the role
		/// uses the role's cache, whose field has that getter's type.
		/// </summary>
		public override string Generate(CodeWriter writer)
		{
			bool cached = myRole.GetNamedParameter(Role.CACHED_PARAMETER) != null && GetName() == myRole.GetterName;
			return GenerateGetter(writer, cached, myRole.GetCacheName(), false);
		}

		public override string GeneratePrototype(CodeWriter writer) => GenerateGetterPrototype(writer, false, false);

		public override string GeneratePrototypeEnumerable(CodeWriter writer) => GenerateGetterPrototype(writer, true, false);

		public override bool IsSemantic() => myIsSemantic;

		public override Grammar.Path GrammarPath { get; }
	}
}
