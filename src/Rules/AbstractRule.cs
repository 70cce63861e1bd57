/*
 * A grammar rule with no concrete syntax. For analysis it matches only the empty sequence: FirstK
 * yields epsilon, FirstHasEpsilon is true, and First and PsiFirst add nothing. PsiFirstHasEpsilon
 * is false, however. GenerateParser, GenerateGetChildRole and GenerateCreateElementWithRole all
 * throw, so code generation fails if it reaches this rule.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NVelocity;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Rules {
  public class AbstractRule : Rule {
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

    public override void Print(StringBuilder buffer) {
      buffer.Append("abstractRule");
    }

    public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails) {
    }

    /// <summary>
    /// Throws instead of returning parser code, so generating a parser for any tree that still
    /// holds this rule aborts here.
    /// </summary>
    public override string GenerateParser(IGeneratorHelper helper, CodeWriter printer) {
      throw new Exception("AbstractRule.generateParser");
    }

    public override Rule[] GetFirstSubRules() {
      return new Rule[0];
    }

    public override string GenerateGetChildRole(CodeWriter printer) {
      throw new Exception("AbstractRule.generateGetChildRole");
    }

    public override void PsiFirst(HashSet<Symbol> result) {
    }

    public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context) {
      throw new Exception("AbstractRule.generateCreateElementWithRole");
    }

    /// <summary>
    /// Differs from FirstHasEpsilon above: grammar analysis sees this rule as nullable, while PSI
    /// analysis does not.
    /// </summary>
    public override bool PsiFirstHasEpsilon() {
      return false;
    }

    public override Object Accept(RuleVisitor visitor) {
      return visitor.VisitAbstractRule(this);
    }
  }
}
