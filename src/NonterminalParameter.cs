/*
 * Holds a named parameter whose value type depends on the constructor used: raw type text gets the
 * source root type, a nonterminal gets its source nonterminal type, and a terminal gets a terminal
 * type.
 */
using JetBrains.MelbeTra.PsiGen.Generator;

#nullable enable

namespace JetBrains.MelbeTra.PsiGen {
  public class NonterminalParameter {
    private readonly string myName;
    private readonly INamedValueType myType;
    private readonly string? myTypeText;

    public NonterminalParameter(string name, string type) {
      myName     = name;
      myTypeText = type;
      myType     = NamedValueTypeConsts.SOURCE_ROOT_TYPE;
    }

    public NonterminalParameter(string name, Nonterminal nonterminal) {
      myName     = name;
      myTypeText = null;
      myType     = NonterminalNamedValueType.CreateTypeForSymbol(nonterminal, null);
    }

    public NonterminalParameter(string name, Terminal terminal) {
      myName     = name;
      myTypeText = null;
      myType     = new TerminalNamedValueType(terminal);
    }

    /// <summary>
    /// Only the string constructor stores type text; parameters built from a symbol fall back to
    /// the tree element class name.
    /// </summary>
    public string GetTypeText() => myTypeText ?? EnvironmentNames.TreeElementClassFQName;

    public INamedValueType GetType() => myType;

    public string GetName() => myName;
  }
}
