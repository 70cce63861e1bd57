/*
 * Wraps a grammar nonterminal as a value type with a semantic flag, and the flag picks whether its
 * generated text is the nonterminal's semantic or source interface name. Equality and hashing both
 * go through that generated text. UnifyType finds the closest common super nonterminal of two such
 * types, falling back to the shared root types. GetSemanticType walks up to the semantic super
 * nonterminal, while GetSourceType and GetOriginalType rebuild the type with the flag cleared.
 */
using System;
using JetBrains.MelbeTra.PsiGen.Util;

#nullable enable

namespace JetBrains.MelbeTra.PsiGen {
  public class NonterminalNamedValueType : INamedValueType {
    private readonly bool                 myIsSemantic;
    private readonly Nonterminal myNonterminal;

    public NonterminalNamedValueType(Nonterminal nonterminal, bool isSemantic) {
      myNonterminal = nonterminal;
      myIsSemantic  = isSemantic;
    }

    public string GetGeneratedText() {
      if (!myIsSemantic) return myNonterminal.GetFqSourcePsiInterfaceName();
      return myNonterminal.GetFqNonCustomSemanticPsiInterfaceName();
    }

    public INamedValueType? UnifyType(INamedValueType t) {
      // Equal types unify to t itself, and other kinds of type go to NamedValueTypeUtil. For two
      // nonterminal types the result is semantic if either side is: A (semantic) with B (source)
      // whose common super is C gives semantic C. With no common super the result is the semantic
      // or source root type.
      if (t.Equals(this)) return t;
      if (!(t is NonterminalNamedValueType nonterminalT))
        return NamedValueTypeUtil.UnifyDifferentTypes(this, t);
      var commonSuperNonterminal = Nonterminal.FindCommonSuperNonterminal(GetNonterminal(), nonterminalT.GetNonterminal());
      var resultIsSemantic = myIsSemantic || nonterminalT.myIsSemantic;
      return commonSuperNonterminal != null ?
        new NonterminalNamedValueType(commonSuperNonterminal, resultIsSemantic) :
        resultIsSemantic ? NamedValueTypeConsts.SEMANTIC_ROOT_TYPE : NamedValueTypeConsts.SOURCE_ROOT_TYPE;
    }

    public INamedValueType GetSemanticType() {
      var semanticSuperNonterminal = myNonterminal.GetSemanticSuperNonterminal();
      return semanticSuperNonterminal != null ? new NonterminalNamedValueType(semanticSuperNonterminal, true) : NamedValueTypeConsts.SEMANTIC_ROOT_TYPE;
    }

    public bool IsSuperTypeFor(INamedValueType t) {
      // The semantic flags of both types play no part here, and the null type counts as a subtype
      // of every nonterminal type.
      return t is NullNamedValueType || t is NonterminalNamedValueType nonterminalT && myNonterminal.IsSuperNonterminalFor(nonterminalT.myNonterminal);
    }

    public Symbol GetSymbol() => myNonterminal;

    public bool IsSemantic() => myIsSemantic;

    public INamedValueType GetSourceType() => new NonterminalNamedValueType(myNonterminal, false);

    public override bool Equals(object o) {
      if (this == o) return true;
      // Comparing generated text means two instances with different flags are still equal when
      // both render the same interface name.
      return o is NonterminalNamedValueType nv && GetGeneratedText().Equals(nv.GetGeneratedText());
    }

    public override int GetHashCode() => GetGeneratedText().GetHashCode();

    public static INamedValueType CreateTypeForSymbol(Symbol symbol, bool isSemantic) {
      if (symbol is Nonterminal nonterminalSymbol)
        return new NonterminalNamedValueType(nonterminalSymbol, isSemantic);
      return NamedValueTypeConsts.SOURCE_ROOT_TYPE;
    }

    public static INamedValueType CreateTypeForSymbol(Symbol symbol, Role? role) {
      return CreateTypeForSymbol(symbol, role != null && role.IsSemantic());
    }

    public NonterminalNamedValueType GetOriginalType() => new(myNonterminal, false);

    public override string ToString() => myNonterminal.ToString();

    public Nonterminal GetNonterminal() => myNonterminal;
  }
}
