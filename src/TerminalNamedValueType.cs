/*
 * Value type for a token child, tied to one terminal or, when the terminal is null, to any token.
 * Every instance generates the same token element class name, so unification and subtyping depend
 * only on the terminal.
 */
using JetBrains.MelbeTra.PsiGen.Generator;
namespace JetBrains.MelbeTra.PsiGen {
  public class TerminalNamedValueType : INamedValueType {
    public static readonly TerminalNamedValueType TOKEN_TYPE = new TerminalNamedValueType(null);
    private readonly Terminal myTerminal;
    private readonly string myText;

    public TerminalNamedValueType(Terminal t) {
      myTerminal = t;
      myText = EnvironmentNames.TokenElementClassFqName;
    }

    public string GetGeneratedText() {
      return myText;
    }

    /// <summary>
    /// Equal types give the argument, and a non-terminal type widens to the source root type. If
    /// either side is the any-token type, that side is returned; two different terminals, e.g. PLUS
    /// and MINUS, give a new any-token type.
    /// </summary>
    public INamedValueType UnifyType(INamedValueType t) {
      if (t.Equals(this)) return t;
      if (!(t is TerminalNamedValueType)) return NamedValueTypeConsts.SOURCE_ROOT_TYPE;
      var terminalType = (TerminalNamedValueType) t;
      if (myTerminal == null) return this;
      if (terminalType.myTerminal == null) return terminalType;
      return new TerminalNamedValueType(null);
    }

    /// <summary>
    /// Tokens have no semantic form, so a caller asking for the semantic view gets null.
    /// </summary>
    public INamedValueType GetSemanticType() {
      return null;
    }

    /// <summary>
    /// True for itself and for the null type, and when this is the any-token type, for every
    /// terminal type as well.
    /// </summary>
    public bool IsSuperTypeFor(INamedValueType t) {
      if (Equals(t)) return true;
      if (t is NullNamedValueType) return true;
      return t is TerminalNamedValueType && myTerminal == null;
    }

    public Symbol GetSymbol() {
      return myTerminal;
    }

    public bool IsSemantic() {
      return false;
    }

    public INamedValueType GetSourceType() {
      return this;
    }

    protected bool Equals(TerminalNamedValueType other) {
      return Equals(myTerminal, other.myTerminal) && string.Equals(myText, other.myText);
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((TerminalNamedValueType) obj);
    }

    /// <summary>
    /// Mixes the terminal's and the text's hashes with the factor 397, matching the fields Equals
    /// compares.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        return ((myTerminal != null ? myTerminal.GetHashCode() : 0)*397) ^ (myText != null ? myText.GetHashCode() : 0);
      }
    }

    public override string ToString() {
      return "\"" + (myTerminal == null ? "token" : myTerminal.Name) + "\"";
    }
  }
}
