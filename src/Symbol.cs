/*
 * Abstract grammar symbol identified by its name, which drives ordering, printing and the
 * qualified element-type name, while subclasses supply the element type, package and type
 * interface. It also builds generated code that tests lookahead for a child and then expands the
 * role-check template.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;
using NVelocity;
namespace JetBrains.MelbeTra.PsiGen {
  public abstract class Symbol : GrammarNode, IComparable<Symbol> {
    protected Symbol(String name) {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() {
      return Name;
    }

    /// <summary>
    /// Ordinal comparison, so uppercase sorts before lowercase, e.g. B before a.
    /// </summary>
    public int CompareTo(Symbol other) {
      return string.Compare(Name, other.Name, StringComparison.Ordinal);
    }

    public void Write(StringBuilder buffer) {
      buffer.Append(Name);
    }

    public abstract String GetElementType();

    /// <summary>
    /// Joins package, type interface and element type with dots, e.g. p, T and X give p.T.X.
    /// </summary>
    public String GetQualifiedElementType() {
      return GetSymbolTypePackageName() + "." + GetTypeInterfaceName() + "." + GetElementType();
    }

    protected abstract String GetSymbolTypePackageName();

    public abstract String GetTypeInterfaceName();

    public Grammar Grammar { get; set; }

    /// <summary>
    /// The lookahead set holds only this symbol, and Grammar must be set.
    /// </summary>
    public virtual string GenerateGetChildRole(string role, CodeWriter printer) {
      var lookahead = new HashSet<Symbol>() { this };
      return GenerateGetChildRoleLookaheadCheck(Grammar, lookahead, role, printer);
    }

    /// <summary>
    /// Emits "if (lookahead)", an opening brace and the role-check text; this method adds no
    /// closing brace.
    /// </summary>
    protected static string GenerateGetChildRoleLookaheadCheck(Grammar grammar, HashSet<Symbol> lookahead,
      String role, CodeWriter printer) {
      StringBuilder code = new StringBuilder();
      code.Append("if (");
      code.Append(Rule.GeneratePsiLookahead(grammar, lookahead, printer, false));
      code.AppendLine(")");
      code.AppendLine("{");
      code.AppendLine(GenerateRoleCheck(role, printer));
      return code.ToString();
    }

    protected static string GenerateRoleCheck(String role, CodeWriter printer) {
      VelocityContext velocityContext = new VelocityContext();
      // The template gets a yes/no flag together with the role text, and a placeholder string
      // stands in for the text when role is null.
      velocityContext.Put("roleflag", role != null ? "yes" : "no");
      velocityContext.Put("role", role ?? "<!NULL!>");
      velocityContext.Put("advance", Rule.GeneratePsiAdvance(printer));
      return printer.ExpandTemplateToString("RoleCheck", velocityContext);
    }

    /// <summary>
    /// True when no letter is lowercase, since only letters are tested: ID_2 is a terminal name,
    /// Expr is not, and an empty name counts as one.
    /// </summary>
    public static bool IsTerminalName(string name) {
      foreach (char ch in name) {
        if (Char.IsLetter(ch) && !Char.IsUpper(ch))
          return false;
      }
      return true;
    }

    public abstract INamedValueType CreateTypeFromSymbol(Role role);

    public abstract string GetErrorMessageText(CodeWriter writer);
  }
}
