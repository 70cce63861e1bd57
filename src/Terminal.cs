/*
 * Terminal symbol whose element type is its own name, placed under the grammar's token-type class
 * and package, so Grammar must be set first. Its value type is a TerminalNamedValueType, and its
 * error text comes from a template.
 */
using System;
using JetBrains.MelbeTra.PsiGen.Generator;
using NVelocity;
namespace JetBrains.MelbeTra.PsiGen {
  public class Terminal : Symbol {
    public Terminal(string name)
      : base(name) {
    }

    public override String GetElementType() {
      return Name;
    }

    public override String GetTypeInterfaceName() {
      return Grammar.Options.TokenTypeClassName;
    }

    public override INamedValueType CreateTypeFromSymbol(Role role) {
      return new TerminalNamedValueType(this);
    }

    /// <summary>
    /// The template receives the plain name and the qualified element type.
    /// </summary>
    public override string GetErrorMessageText(CodeWriter writer) {
      VelocityContext velocityContext = new VelocityContext();
      velocityContext.Put("name", Name);
      velocityContext.Put("eltype", GetQualifiedElementType());
      return writer.ExpandTemplateToString("Terminal.ErrorMessageText", velocityContext);
    }

    protected override String GetSymbolTypePackageName() {
      return Grammar.Options.GetTokenTypePackageName();
    }
  }
}
