/*
 * Models an optional sub-rule, "( sub )?". It marks the whole subtree optional when built and adds
 * epsilon to its lookahead sets. The generated parser guards the sub-rule's code with a FIRST-set
 * test, and the rule can always match empty input. Tail propagation splits into a branch that
 * skips the sub-rule and one that goes through it. During private-nonterminal expansion the rule
 * disappears when its sub-rule does.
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
  public class QuestionRule : Rule
  {
    public QuestionRule(Rule subRule)
      : base(subRule)
    {
      // SetIsOptional recurses through every descendant, so each rule under the "?" is flagged
      // optional, not just the direct child.
      subRule.SetIsOptional(true);
    }

    public override Rule ExpandPrivateNonterminals(ParameterBinding parameterBinding, Stack<NonterminalRule> context)
    {
      Rule newSub = GetSubRule().ExpandPrivateNonterminals(parameterBinding, context);
      // A dropped sub-rule leaves nothing to make optional, so the whole QuestionRule is dropped
      // too.
      if (newSub == null)
        return null;

      return new QuestionRule(newSub);
    }

    public override void First(HashSet<TerminalOccurrence> result)
    {
      GetSubRule().First(result);
    }

    public override void FirstK(int k, HashSet<KSeq> result)
    {
      // The sub-rule's sequences are kept and the empty sequence is added for the case where the
      // optional part is absent.
      GetSubRule().FirstK(k, result);
      result.Add(KSeq.Epsilon(k));
    }

    public override bool IsSkipInTree()
    {
      return GetSubRule().IsSkipInTree();
    }

    public override bool FirstHasEpsilon()
    {
      return true;
    }

    public override string[] GetPhantoms()
    {
      return new string[] { };
    }

    public override void Print(StringBuilder buffer)
    {
      buffer.Append("( ");
      GetSubRule().Print(buffer);
      buffer.Append(" )?");
    }

    public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
    {
      // The first future appends epsilon, meaning the optional part is skipped. The second runs
      // the tails through the sub-rule. Merging the two gives tails for both outcomes.
      var futures = NonterminalTail.SplitFuture(nonterminalTails, 2);
      NonterminalTail.AppendEpsilon(futures[0]);
      GetSubRule().UpdateTails(futures[1]);
      NonterminalTail.MergeFutures(nonterminalTails, futures);
    }

    public override String GenerateParser(IGeneratorHelper helper, CodeWriter printer)
    {
      var firstInTree = GetSubRule().GetFirst();

      StringBuilder result = new StringBuilder();
      // With an empty FIRST set there is nothing to test, so the sub-rule's parser code is emitted
      // with no guard around it.
      if (firstInTree.Any())
      {
        result.Append(helper.GenerateGetTokenType(printer));
        result.Append("if (");
        result.Append(helper.GenerateLookaheadCheck(firstInTree, printer));
        result.AppendLine(")");
        result.AppendLine("{");
      }

      result.AppendLine(GetSubRule().GenerateParser(helper, printer));

      if (firstInTree.Any())
      {
        result.AppendLine("}");
      }

      return result.ToString();
    }

    public override Rule[] GetFirstSubRules()
    {
      return new[] { GetSubRule() };
    }

    public override string GenerateGetChildRole(CodeWriter printer)
    {
      VelocityContext context = new VelocityContext();
      context.Put("lookahead", GeneratePsiLookahead(Owner.Grammar, GetSubRule().GetPsiFirst(), printer, false));
      context.Put("subrule", GetSubRule().GenerateGetChildRole(printer));
      return printer.ExpandTemplateToString("QuestionRule.GetChildRole", context);
    }

    public override void PsiFirst(HashSet<Symbol> result)
    {
      GetSubRule().PsiFirst(result);
    }

    public override String GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context)
    {
      // Once a child has been added in this traversal, the optional part contributes no creation
      // code.
      if (context.ChildHasBeenAdded)
        return "";

      var creation = GetSubRule().GenerateCreateElementWithRole(printer, role, context);
      // A null result from the sub-rule is turned into an empty string, so callers always get a
      // string from this rule.
      if (creation == null)
        return "";

      return creation;
    }

    public override bool PsiFirstHasEpsilon()
    {
      return true;
    }

    public override Object Accept(RuleVisitor visitor)
    {
      return visitor.VisitQuestionRule(this);
    }
  }
}
