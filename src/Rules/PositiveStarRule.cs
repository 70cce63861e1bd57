/*
 * Represents a one-or-more repetition of a single sub-rule. Lookahead sets, tail propagation, PSI
 * code and printing mostly pass through to the sub-rule, adding the repetition on top. The
 * generated parser tests the sub-rule's FIRST set once to enter a do/while loop and re-tests it
 * after every pass. When the first test fails, it emits an unmatched-token report. Adding further
 * sub-rules throws, so the rule keeps the single child given to its constructor. Printing renders
 * it as "( sub )+".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
  public class PositiveStarRule : MultiRule
  {
    public PositiveStarRule(Rule subRule) : base(subRule) {}

    /// <summary>
    /// One or more repetitions start exactly where a single pass of the sub-rule starts, so the
    /// sub-rule's FIRST set is reused unchanged.
    /// </summary>
    public override void First(HashSet<TerminalOccurrence> result)
    {
      GetSubRule().First(result);
    }

    /// <summary>
    /// Builds the k-prefixes of one, two, three and more repetitions by repeatedly appending the
    /// sub-rule's k-sequences to the previous round's sequences, and collects every round's output.
    /// </summary>
    public override void FirstK(int k, HashSet<KSeq> result)
    {
      var allSequences = new HashSet<KSeq>();

      HashSet<KSeq> subResult = GetSubRule().GetFirstK(k);

      // The seed is the epsilon set and is not added to allSequences, so the first round yields
      // exactly the sub-rule's own sequences and zero repetitions is never counted.
      HashSet<KSeq> sequences = KSeq.EpsilonSet(k);

      while (true)
      {
        var nextSequences = new HashSet<KSeq>();

        // When KSeq.Append reports false the loop treats the set as stable and stops; only the
        // rounds gathered so far reach the result.
        if (!KSeq.Append(nextSequences, sequences, subResult))
        {
          // fixed point
          result.AddAll(allSequences);
          break;
        }

        sequences = nextSequences;

        allSequences.AddAll(sequences);
      }
    }

    /// <summary>
    /// A repetition of at least one pass can match empty input only if the sub-rule itself can.
    /// </summary>
    public override bool FirstHasEpsilon()
    {
      return GetSubRule().FirstHasEpsilon();
    }

    public override string[] GetPhantoms()
    {
      return new string[] { };
    }

    public override void AddSubRule(Rule rule)
    {
      throw new Exception("PositiveStarRule.addSubRule()");
    }

    public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
    {
      // Two futures are tracked and merged back into the caller's tails. The first sees one pass
      // of the sub-rule followed by the end of the repetition. The second sees two consecutive
      // passes, so tails that run from one iteration into the next are recorded too.
      var futures = NonterminalTail.SplitFuture(nonterminalTails, 2);
      GetSubRule().UpdateTails(futures[0]);
      NonterminalTail.AppendEpsilon(futures[0]);
      GetSubRule().UpdateTails(futures[1]);
      GetSubRule().UpdateTails(futures[1]);
      NonterminalTail.MergeFutures(nonterminalTails, futures);
    }

    public override string GenerateParser(IGeneratorHelper helper, CodeWriter printer)
    {
      var firstInTree = GetSubRule().GetFirst();

      StringBuilder result = new StringBuilder();

      // The token type is read before the entry test so the lookahead check compares against the
      // current token.
      result.Append(helper.GenerateGetTokenType(printer));
      result.Append("if (");
      result.Append(helper.GenerateLookaheadCheck(firstInTree, printer));
      result.AppendLine(")");

      result.AppendLine("{");
      result.AppendLine("do");
      result.AppendLine("{");

      // The nullification code sits inside the loop body, so it runs at the start of every
      // iteration and not only once before the loop.
      result.AppendLine(GenerateLabelsNullification(helper, printer));
      result.AppendLine(GetSubRule().GenerateParser(helper, printer));

      // The token type is read again after the sub-rule's parser has consumed input, so the while
      // condition tests the token that follows this pass.
      result.Append(helper.GenerateGetTokenType(printer));
      result.AppendLine("}");
      result.Append("while (");
      result.Append(helper.GenerateLookaheadCheck(firstInTree, printer));
      result.AppendLine(");");
      result.AppendLine("}");

      result.AppendLine("else");
      result.AppendLine("{");

      // The expected-symbol set for the error report is gathered from the sub-rule, with private
      // nonterminals unfolded as RuleUtil does.
      var expectedSet = new HashSet<Symbol>();
      RuleUtil.AddExpectedSymbols(expectedSet, GetSubRule());

      // The final flag is true only when the owning nonterminal is neither an interface nor
      // private.
      result.AppendLine(
        helper.GenerateUnmatchedToken(expectedSet, printer,
                                      !GetOwner().IsInterface && !GetOwner().IsPrivate));

      result.AppendLine("}");

      return result.ToString();
    }

    public override Rule[] GetFirstSubRules()
    {
      return new[] { GetSubRule() };
    }

    public override string GenerateGetChildRole(CodeWriter printer)
    {
      // Both lookahead strings come from the same PSI FIRST set, one for entering the repetition
      // and one for continuing it, and the template places them separately.
      var psiFirst = GetSubRule().GetPsiFirst();
      VelocityContext context = new VelocityContext();
      context.Put("lookahead1", GeneratePsiLookahead(Owner.Grammar, psiFirst, printer, false));
      context.Put("subrule", GetSubRule().GenerateGetChildRole(printer));
      context.Put("lookahead2", GeneratePsiLookahead(Owner.Grammar, psiFirst, printer, false));
      return printer.ExpandTemplateToString("PositiveStarRule.GetChildRole", context);
    }

    public override void PsiFirst(HashSet<Symbol> result)
    {
      GetSubRule().PsiFirst(result);
    }

    public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context)
    {
      return GetSubRule().GenerateCreateElementWithRole(printer, role, context);
    }

    public override bool PsiFirstHasEpsilon()
    {
      return GetSubRule().PsiFirstHasEpsilon();
    }

    public override void Print(StringBuilder buffer)
    {
      buffer.Append("( ");
      GetSubRule().Print(buffer);
      buffer.Append(" )+");
    }

    public override Object Accept(RuleVisitor visitor)
    {
      return visitor.VisitPositiveStarRule(this);
    }
  }
}
