/*
 * Null value type: it renders as the literal null, has no symbol, is never semantic, and unifies
 * with or is a supertype of only a value equal to itself.
 */
namespace JetBrains.MelbeTra.PsiGen {
  public class NullNamedValueType : INamedValueType {
    public static NullNamedValueType NullType = new();

    public string GetGeneratedText() => "null";

    public INamedValueType? UnifyType(INamedValueType t) => Equals(t) ? this : null;

    public INamedValueType GetSemanticType() => this;

    public bool IsSuperTypeFor(INamedValueType t) => Equals(t);

    public Symbol? GetSymbol() => null;

    public bool IsSemantic() => false;

    public INamedValueType GetSourceType() => this;
  }
}
