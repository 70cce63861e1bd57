/*
 * A rule that matches nothing and emits nothing. Grammar analysis sees only the empty sequence,
 * and both epsilon checks are true. Each generator method returns an empty string, so the rule
 * adds no code where it is embedded. Print writes a placeholder marker in its place.
 */
using System.Collections.Generic;
using System.Text;
using NVelocity;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Rules {
  public class EmptyRule : Rule {
    public override void First(HashSet<TerminalOccurrence> result) {
    }

    public override void FirstK(int k, HashSet<KSeq> result) {
      result.Add(KSeq.Epsilon(k));
    }

    public override bool FirstHasEpsilon() {
      return true;
    }

    public override string[] GetPhantoms() {
      return new string[0];
    }

    public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails) {
    }

    public override void Print(StringBuilder buffer) {
      buffer.Append("<NOT_DEFINED>");
    }

    /// <summary>
    /// An empty string lets an enclosing rule splice this result into its own code with no effect.
    /// </summary>
    public override string GenerateParser(IGeneratorHelper helper, CodeWriter printer) {
      return "";
    }

    public override Rule[] GetFirstSubRules() {
      return new Rule[0];
    }

    public override string GenerateGetChildRole(CodeWriter printer) {
      return "";
    }

    public override void PsiFirst(HashSet<Symbol> result) {
    }

    public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context) {
      return "";
    }

    /// <summary>
    /// True here, unlike AbstractRule, so PSI analysis and grammar analysis agree that this rule
    /// may match nothing.
    /// </summary>
    public override bool PsiFirstHasEpsilon() {
      return true;
    }

    public override object Accept(RuleVisitor visitor) {
      return visitor.VisitEmptyRule(this);
    }
  }
}
