using System;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	/// <summary>
	/// A getter declared in a nonterminal's "extras" section: it walks its path up from the owner
	/// and then down. interface = "semantic" puts it on the semantic interface, as the role
	/// parameter type = "semantic" does for role getters. The return type is computed from the path
	/// when first asked for, since the grammar is still being parsed when the getter is built; a
	/// returnType naming a nonterminal gives that nonterminal's type, any other text is used as it
	/// stands.
	/// </summary>
	public class GeneratedAdvancedGetter : GeneratedMethod
	{
		private readonly Grammar myGrammar;
		private readonly string myReturnTypeName;
		private readonly string myInterfaceName;
		private readonly bool myIsHidden;
		private bool myIsCached;

		public GeneratedAdvancedGetter(Grammar grammar, Nonterminal owner, string methodName, Grammar.Path path, string interfaceName, bool hidden)
			: this(grammar, owner, methodName, path, null, interfaceName, hidden)
		{
		}

		public GeneratedAdvancedGetter(Grammar grammar, Nonterminal owner, string methodName, Grammar.Path path, string returnType, string interfaceName, bool hidden)
			: base(owner, methodName, null)
		{
			myGrammar = grammar;
			GrammarPath = path;
			myReturnTypeName = returnType;
			myInterfaceName = interfaceName;
			myIsHidden = hidden;
		}

		public void SetIsCached(bool isCached) => myIsCached = isCached;

		public bool IsCached() => myIsCached;

		public string GetCacheName() => "myCached" + GetName();

		/// <summary>
		/// True when the path only climbs from the owner, with no step down.
		/// </summary>
		public bool IsBottomUpGetter() => !GrammarPath.Split(StartNonterminal).Item2.PathElements.Any();

		public override Tuple<INamedValueType, bool> GetReturnType()
		{
			if (ReturnType == null)
			{
				CalcReturnType();
			}
			return ReturnType;
		}

		public override void CalcReturnType()
		{
			INamedValueType customReturnType = null;
			if (myReturnTypeName != null)
			{
				Nonterminal nonterminal = myGrammar.GetNonterminals().Find(nt => nt.Name == myReturnTypeName);
				customReturnType = nonterminal != null
					? NonterminalNamedValueType.CreateTypeForSymbol(nonterminal, IsSemantic())
					: new LiteralNamedValueType(myReturnTypeName, IsSemantic());
			}
			ReturnType = CalcReturnType(customReturnType);
		}

		/// <summary>
		/// The return type is computed first, since the prototype contexts read it.
		/// </summary>
		public override string Generate(CodeWriter writer)
		{
			GetReturnType();
			return GenerateGetter(writer, myIsCached, GetCacheName(), myIsHidden);
		}

		public override string GeneratePrototype(CodeWriter writer)
		{
			GetReturnType();
			return GenerateGetterPrototype(writer, false, myIsHidden);
		}

		public override string GeneratePrototypeEnumerable(CodeWriter writer) => GenerateGetterPrototype(writer, true, myIsHidden);

		public override bool IsSemantic() => Role.INTERFACE_PARAMETER_SEMANTIC.Equals(myInterfaceName);

		public override Grammar.Path GrammarPath { get; }
	}
}
