/*
 * A rule that consumes no input but makes the generated parser report an error when any of the
 * named labels holds a value. The names are exposed as phantoms. GenerateParser joins them into
 * one null test and fills the ErrorIfNonNullRule.Parser template with that test, an error element
 * built from the message and names, and the tree-add code. For analysis it looks empty, yet it
 * reports no PSI epsilon; its other generator methods emit nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NVelocity;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Data;

namespace JetBrains.MelbeTra.PsiGen.Rules {
  public class ErrorIfNonNullRule : Rule {
    private readonly String myErrorMessage;
    /// <summary>
    /// Names tested against null in the generated code. GetPhantoms returns this same array, as
    /// stored by the constructor.
    /// </summary>
    private readonly String[] myReferencedNames;

    public ErrorIfNonNullRule(String[] referencedNames, String errorMessage) {
      myReferencedNames = referencedNames;
      myErrorMessage = errorMessage;
    }

    public override bool FirstHasEpsilon() {
      return true;
    }

    public override string[] GetPhantoms() {
      return myReferencedNames;
    }

    public override void First(HashSet<TerminalOccurrence> result) {
    }

    /// <summary>
    /// Consumes no input, so only epsilon, as EmptyRule gives.
    /// </summary>
    public override void FirstK(int k, HashSet<KSeq> result) {
      result.Add(KSeq.Epsilon(k));
    }

    /// <summary>
    /// False although FirstHasEpsilon is true, so PSI analysis does not treat this rule as
    /// nullable.
    /// </summary>
    public override bool PsiFirstHasEpsilon() {
      return false;
    }

    public override void PsiFirst(HashSet<Symbol> result) {
    }

    public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context) {
      return "";
    }

    public override string GenerateGetChildRole(CodeWriter printer) {
      return "";
    }

    public override void Print(StringBuilder buffer) {
      buffer.Append("error(");
      // i is declared outside the loop so it still holds the name count afterwards, which decides
      // whether a comma separates the names from the message. For example, names a and b give
      // error(a,b,'msg'), and no names give error('msg').
      var i = 0;
      for (; i < myReferencedNames.Length; i++) {
        var name = myReferencedNames[i];
        if (i > 0) {
          buffer.Append(",");
        }
        buffer.Append(name);
      }
      if (i > 0) {
        buffer.Append(",");
      }
      buffer.Append("'");
      buffer.Append(myErrorMessage);
      buffer.Append("')");
    }

    public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails) {
    }

    public override string GenerateParser(IGeneratorHelper helper, CodeWriter printer) {
      // With no names there is nothing to test, so no parser code is emitted and the template is
      // not expanded.
      if (myReferencedNames.Length == 0) {
        return "";
      }
      var context = new VelocityContext();
      var condition = new StringBuilder();
      // Builds the template's condition by OR-ing one test per name; names a and b give "a !=
      // null||b != null".
      for (var i = 0; i < myReferencedNames.Length; i++) {
        var name = myReferencedNames[i];
        if (i > 0) {
          condition.Append("||");
        }
        condition.Append(name + " != null");
      }
      context.Put("condition", condition.ToString());
      context.Put("errphantom", Rule.GenerateErrorElementForPhantoms(myErrorMessage, myReferencedNames, printer));
      context.Put("treeadd", GenerateTreeAdd(printer));
      return printer.ExpandTemplateToString("ErrorIfNonNullRule.Parser", context);
    }

    public override Rule[] GetFirstSubRules() {
      return new Rule[0];
    }

    public override object Accept(RuleVisitor visitor) {
      return visitor.VisitErrorIfNonNullRule(this);
    }
  }
}
