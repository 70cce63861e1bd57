/*
 * Implements a grammar rule that matches its subrules one after another. Most analyses fold over
 * SubRules in order and stop early at the first subrule that cannot be empty: First, FirstK,
 * PsiFirst and GetFirstSubRules do this. Generation methods concatenate the subrules' output in
 * sequence order. The static helpers expose the same logic for plain rule lists.
 */
using System.Collections.Generic;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;
using NVelocity;
using JetBrains.Annotations;
using Rule = JetBrains.MelbeTra.PsiGen.Rules.Rule;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
    public class SequenceRule : Rule {

  public SequenceRule(Rule[] rules) : base(rules) {
  }

  public SequenceRule() {
  }

  public override void First([NotNull] HashSet<TerminalOccurrence> result) {
    FirstForSequence(SubRules, result);
  }

  /// <summary>
  /// Starts from the epsilon set and concatenates each subrule's FirstK sequences onto it. When
  /// KSeq.Append returns false the loop stops and keeps the last completed result.
  /// </summary>
  public override void FirstK(int k, HashSet<KSeq> result) {
    HashSet<KSeq> tmpRes = KSeq.EpsilonSet(k);
    foreach (Rule rule in SubRules) {
      HashSet<KSeq> newTmpRes = new HashSet<KSeq>();
      if (!KSeq.Append(newTmpRes, tmpRes, rule.GetFirstK(k))) {
        break;
      }
      tmpRes = newTmpRes;
    }
    result.AddAll(tmpRes);
  }

  /// <summary>
  /// After the base reduction, a sequence left with one subrule is replaced by that subrule.
  /// </summary>
  public override void Reduce() {
    base.Reduce();
    if (SubRules.Count == 1) {
      ReplaceBy(GetSubRule());
    }
  }

  /// <summary>
  /// Adds each rule's first terminals until one cannot derive the empty string. For "A B C" where
  /// only A is nullable, the result is First(A) ∪ First(B).
  /// </summary>
  public static void FirstForSequence(List<Rule> sequence, HashSet<TerminalOccurrence> result)
  {
      foreach (Rule rule in sequence)
      {
          rule.First(result);
          if (!rule.FirstHasEpsilon())
          {
              return;
          }
      }
  }

  public static string GenerateParserForSequence([NotNull] List<Rule> sequence, [NotNull] IGeneratorHelper helper,
                                        [NotNull] CodeWriter printer)
  {
    StringBuilder buffer = new StringBuilder();
    foreach (Rule rule in sequence) {
      buffer.Append(rule.GenerateParser(helper, printer));
      buffer.Append("\n");
    }
    return buffer.ToString();
  }

  /// <summary>
  /// An empty sequence counts as nullable, because no subrule rules it out.
  /// </summary>
  public override bool FirstHasEpsilon()
  {
      foreach (Rule rule in SubRules)
      {
          if (!rule.FirstHasEpsilon())
          {
              return false;
          }
      }

      return true;
  }

  /// <summary>
  /// Only subrules whose skip-in-tree flag equals this sequence's contribute phantoms.
  /// </summary>
  public override string[] GetPhantoms()
  {
      var res = new List<string>();
      foreach (Rule rule in SubRules)
      {
          if (rule.IsSkipInTree() != IsSkipInTree()) continue;
          res.AddAll(rule.GetPhantoms());
      }
      return res.ToArray();
  }

  public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
  {
      foreach (Rule rule in SubRules)
      {
          rule.UpdateTails(nonterminalTails);
      }
  }

  public override string GenerateParser([NotNull] IGeneratorHelper helper, [NotNull] CodeWriter printer) {
    return GenerateParserForSequence(SubRules, helper, printer);
  }

  /// <summary>
  /// Returns the prefix of subrules up to and including the first non-nullable one, meaning the
  /// rules that can supply the sequence's first token.
  /// </summary>
  public override Rule[] GetFirstSubRules()
  {
      List<Rule> tmp = new List<Rule>();
      foreach (Rule rule in SubRules)
      {
          tmp.Add(rule);
          if (!rule.FirstHasEpsilon())
              break;
      }
      return tmp.ToArray();
  }

  public override string GenerateGetChildRole(CodeWriter printer)
  {
      StringBuilder b = new StringBuilder();
      foreach (Rule rule in SubRules) {
        b.Append(rule.GenerateGetChildRole(printer) + "\n");
      }
      return b.ToString();
  }

  public override void PsiFirst(HashSet<Symbol> result)
  {
      foreach (Rule rule in SubRules)
      {
          rule.PsiFirst(result);
          if (!rule.PsiFirstHasEpsilon())
          {
              return;
          }
      }
  }

  /// <summary>
  /// Returns null as soon as any subrule returns null; otherwise returns all subrules' creation
  /// text joined in order.
  /// </summary>
  public override string GenerateCreateElementWithRole([NotNull] CodeWriter printer, Role role, TraversalContext context)
  {
      var result = new StringBuilder();
      foreach (Rule r in SubRules)
      {
          string curr = r.GenerateCreateElementWithRole(printer, role, context);
          if (curr == null)
              return null;
          result.Append(curr);
      }
      return result.ToString();
  }

  /// <summary>
  /// Stays true only if every subrule can be empty in the PSI tree; an empty sequence gives true.
  /// </summary>
  public override bool PsiFirstHasEpsilon()
  {
      foreach (Rule rule in SubRules)
      {
          if (!rule.PsiFirstHasEpsilon())
          {
              return false;
          }
      }

      return true;
  }

  public override void Print(StringBuilder buffer)
  {
      int subRulesCount = SubRules.Count;
      for (int i = 0; i < subRulesCount; ++i)
      {
          SubRules[i].Print(buffer);
          if (i != subRulesCount - 1)
              buffer.Append(" ");
      }
  }

    public override object Accept(RuleVisitor visitor)
    {
        return visitor.VisitSequenceRule(this);
    }

    /// <summary>
    /// Folds each subrule's role info into an initially empty RoleInfo with sequence semantics.
    /// </summary>
    public override Nonterminal.RoleInfo CalcRoleInfo() {
      Nonterminal.RoleInfo seqInfo = new Nonterminal.RoleInfo();
      foreach (Rule subRule in SubRules) {
        seqInfo.JoinWithSeq(subRule.CalcRoleInfo());
      }
      return seqInfo;
    }
  }
}
