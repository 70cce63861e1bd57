/*
 * Implements the zero-or-more repetition of a single subrule. Its analyses and code generators
 * delegate to that subrule and add the repetition: it is always nullable, FirstK iterates
 * concatenations, and the generated parser loops while the lookahead matches. The subrule is fixed
 * at construction, and AddSubRule throws.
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
    public class StarRule : MultiRule {

  public StarRule(Rule subRule) : base(subRule) {
  }

  public override void First([NotNull] HashSet<TerminalOccurrence> result) {
    GetSubRule().First(result);
  }

  /// <summary>
  /// Accumulates epsilon, then one, two, … concatenations of the subrule's FirstK, and stops when
  /// KSeq.Append returns false. The loop has no other exit.
  /// </summary>
  public override void FirstK(int k, HashSet<KSeq> result) {
    HashSet<KSeq> res = new HashSet<KSeq>();
    HashSet<KSeq> first = GetSubRule().GetFirstK(k);
    HashSet<KSeq> tmp = KSeq.EpsilonSet(k);
    for (;;) {
      res.AddAll(tmp);
      HashSet<KSeq> tmp2 = new HashSet<KSeq>();
      if (!KSeq.Append(tmp2, tmp, first)) {
        break;
      }
      tmp = tmp2;
    }
    result.AddAll(res);
  }

  public override bool FirstHasEpsilon() {
    return true;
  }

  public override string[] GetPhantoms() {
    return new string[] {};
  }

  /// <summary>
  /// Splits the incoming tails into three groups. The first gets epsilon, for zero repetitions. The
  /// second passes through the subrule once and then gets epsilon. The third passes through the
  /// subrule twice. The groups are then merged back into nonterminalTails.
  /// </summary>
  public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
  {
      HashSet<NonterminalTail>[] tails = NonterminalTail.SplitFuture(nonterminalTails, 3);
      NonterminalTail.AppendEpsilon(tails[0]);
      HashSet<NonterminalTail> fut1 = tails[1];
      GetSubRule().UpdateTails(fut1);
      NonterminalTail.AppendEpsilon(fut1);
      HashSet<NonterminalTail> fut2 = tails[2];
      GetSubRule().UpdateTails(fut2);
      GetSubRule().UpdateTails(fut2);
      NonterminalTail.MergeFutures(nonterminalTails, tails);
  }

  public override void AddSubRule(Rule rule) {
    throw new System.Exception("StarRule.addSubRule");
  }

  /// <summary>
  /// Reads the current token type, then loops while it is in the subrule's first set. Labels are
  /// cleared at the start of each pass, and the token type is read again at the end so the while
  /// condition tests the next token.
  /// </summary>
  public override string GenerateParser([NotNull] IGeneratorHelper helper, [NotNull] CodeWriter printer)
  {
      HashSet<TerminalOccurrence> subFirst = GetSubRule().GetFirst();
      StringBuilder buffer = new StringBuilder();
      buffer.Append(helper.GenerateGetTokenType(printer));
      buffer.Append("while(");
      buffer.Append(helper.GenerateLookaheadCheck(subFirst, printer));
      buffer.AppendLine(")");
      buffer.AppendLine("{");
      buffer.AppendLine(GenerateLabelsNullification(helper, printer));
      buffer.AppendLine(GetSubRule().GenerateParser(helper, printer));
      buffer.Append(helper.GenerateGetTokenType(printer));
      buffer.AppendLine("}");
      return buffer.ToString();
  }

  public override Rule[] GetFirstSubRules()
  {
      return new []{GetSubRule()};
  }

  public override string GenerateGetChildRole(CodeWriter printer)
  {
      HashSet<Symbol> psiFirst = GetSubRule().GetPsiFirst();
      VelocityContext context = new VelocityContext();
      context.Put("lookahead", GeneratePsiLookahead(Owner.Grammar, psiFirst, printer, false));
      context.Put("subrule", GetSubRule().GenerateGetChildRole(printer));
      return printer.ExpandTemplateToString("StarRule.GetChildRole", context);
  }

  public override void PsiFirst(HashSet<Symbol> result)
  {
      GetSubRule().PsiFirst(result);
  }

  /// <summary>
  /// Never returns null: it yields empty text when a child was already added or when the subrule
  /// cannot create the element. A star inside a sequence therefore never makes SequenceRule's
  /// creation fail.
  /// </summary>
  public override string GenerateCreateElementWithRole([NotNull] CodeWriter printer, Role role, TraversalContext context)
  {
      if (context.ChildHasBeenAdded) {
        return "";
      }
      string res = GetSubRule().GenerateCreateElementWithRole(printer, role, context);
      if (res == null)
        return "";
      return res;
  }

  public override bool PsiFirstHasEpsilon() {
    return true;
  }

  public override void Print(StringBuilder buffer)
  {
      buffer.Append("( ");
      GetSubRule().Print(buffer);
      buffer.Append(" )*");
  }

    public override object Accept(RuleVisitor visitor)
    {
        return visitor.VisitStarRule(this);
    }
  }
}
