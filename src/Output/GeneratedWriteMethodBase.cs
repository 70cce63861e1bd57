/*
 * Shared base for generated methods that write through a grammar path. It fixes the path at
 * construction and forces the second part of the return type to false. GenerateStepsDown turns the
 * interior of the path into template-rendered navigation steps. The nested visitor base walks a
 * rule tree against a set of rule paths and tracks whether it is before, inside or after the rule
 * of interest. Once the last nested rule of interest is left, every visit returns an empty string,
 * so only code up to the target is emitted. Subclasses override visits to decide where the rule of
 * interest begins.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Output
{
  public abstract class GeneratedWriteMethodBase : GeneratedMethod
  {
    public GeneratedWriteMethodBase(Nonterminal startNonterminal, string name, Tuple<INamedValueType, bool> returnType, Grammar.Path path, int sourceLine)
      : base(startNonterminal, name, returnType, sourceLine)
    {
      GrammarPath = path;
    }

    public override Grammar.Path GrammarPath { get; }

    /// <summary>
    /// The base computes the type first; only its first part is kept, and the flag is always false
    /// afterwards.
    /// </summary>
    public override void CalcReturnType()
    {
      base.CalcReturnType();
      ReturnType = new Tuple<INamedValueType, bool>(ReturnType.Item1, false);
    }

    /// <summary>
    /// Emits one step for each path element between the first and the last, each naming that
    /// element, the previous name and the role of the element before it. Example: with four
    /// elements P0..P3, steps are made for P1 (from this, role of P0) and P2 (from P1, role of P1).
    /// Paths of one or two elements give no steps.
    /// </summary>
    protected List<string> GenerateStepsDown(CodeWriter writer)
    {
      var result = new List<string>();

      Grammar.PathElem[] path = GrammarPath.GetPathAsArray();
      if (path.Length <= 1)
      {
        return result;
      }

      string prev = "this";
      for (int i = 1; i < path.Length - 1; i++)
      {
        var ctx = new VelocityContext();
        ctx.Put("name", path[i].Nonterminal.Name);
        ctx.Put("prev", prev);
        ctx.Put("role", path[i - 1].ChildRole);
        prev = path[i].Nonterminal.Name;
        result.Add(writer.ExpandTemplateToString("WriteMethod.StepDown", ctx));
      }
      return result;
    }

    public override string GeneratePrototype(CodeWriter writer)
    {
      return writer.ExpandTemplateToString("WriteMethodPrototype", GetContextForPrototype());
    }

    /// <summary>
    /// States only move forward: from before to in on the first enter, and from in to after when
    /// the enter/leave nesting count returns to zero. Nothing leads back to before, so one visitor
    /// serves one walk.
    /// </summary>
    protected abstract class RuleVisitorBase : RuleVisitor
    {
      protected const short STATE_BEFORE_RULE_OF_INTEREST = 1;
      protected const short STATE_IN_RULE_OF_INTEREST = 2;
      protected const short STATE_AFTER_RULE_OF_INTEREST = 3;

      protected readonly GeneratedWriteMethodBase Owner;
      protected GenerationContext Context;
      /// <summary>
      /// Nesting depth of EnterRuleOfInterest calls not yet matched by LeaveRuleOfInterest; enters
      /// and leaves must be paired.
      /// </summary>
      private int myCurrentStateCount;
      private short myCurrentState = STATE_BEFORE_RULE_OF_INTEREST;

      protected readonly HashSet<List<Rule>> Paths;

      protected RuleVisitorBase(HashSet<List<Rule>> paths, GenerationContext generationContext, GeneratedWriteMethodBase owner)
      {
        Paths = paths;
        Context = generationContext;
        Owner = owner;
      }

      /// <summary>
      /// Works depth-first: the leaf rule itself yields the matched-leaf template, any other roled
      /// rule yields a leaf template with its element type, and every other rule recurses into its
      /// sub-rules in order.
      /// </summary>
      private void GenerateRuleCreationInternal(Rule currRule, Rule leafRule, StringBuilder sb)
      {
        if (currRule == leafRule)
        {
          sb.Append(Context.GetCodeWriter().ExpandTemplateToString("WriteMethod.RuleCreation.MatchedLeafRule", new VelocityContext()) + "\n");
        }
        else if (currRule is RoledRule)
        {
          var ctx = new VelocityContext();
          ctx.Put("eltype", ((RoledRule) currRule).GetReferencedSymbol().GetQualifiedElementType());
          sb.Append(Context.GetCodeWriter().ExpandTemplateToString("WriteMethod.RuleCreation.LeafRule", ctx) + "\n");
        }
        else
        {
          foreach (Rule subrule in currRule.SubRules)
          {
            GenerateRuleCreationInternal(subrule, leafRule, sb);
          }
        }
      }

      protected String GenerateRuleCreation(Rule ruleToCreate, Rule leafRule)
      {
        var sb = new StringBuilder();
        GenerateRuleCreationInternal(ruleToCreate, leafRule, sb);
        return sb.ToString();
      }

      protected bool IsOnPath(List<Rule> path, Rule r)
      {
        foreach (Rule rule in path)
        {
          if (r.Equals(rule))
          {
            return true;
          }
        }
        return false;
      }

      /// <summary>
      /// Finds the last multi-rule in the path by scanning from the end and reports whether it is
      /// r; a path without multi-rules gives false.
      /// </summary>
      protected bool IsLastMultiRuleOnPath(List<Rule> path, MultiRule r)
      {
        for (int i = path.Count - 1; i >= 0; i--)
        {
          Rule rule = path[i];
          if (rule is MultiRule)
          {
            return r.Equals(rule);
          }
        }
        return false;
      }

      protected bool IsOnPath(Rule r)
      {
        foreach (List<Rule> path in Paths)
        {
          if (IsOnPath(path, r))
            return true;
        }
        return false;
      }

      protected bool IsLastMultiRuleOnPath(MultiRule r)
      {
        foreach (List<Rule> path in Paths)
        {
          if (IsLastMultiRuleOnPath(path, r))
          {
            return true;
          }
        }
        return false;
      }

      /// <summary>
      /// Uses == against the last rule of each path, while IsOnPath compares with Equals.
      /// </summary>
      protected bool IsEndOfPath(Rule r)
      {
        foreach (List<Rule> path in Paths)
        {
          if (r == path[path.Count - 1])
          {
            return true;
          }
        }
        return false;
      }

      /// <summary>
      /// A leaf enters and leaves the rule of interest only when it ends a path, so the state is in
      /// while that leaf is generated.
      /// </summary>
      protected void EnterLeafRule(Rule r)
      {
        if (IsEndOfPath(r))
        {
          EnterRuleOfInterest();
        }
      }

      protected void LeaveLeafRule(Rule r)
      {
        if (IsEndOfPath(r))
        {
          LeaveRuleOfInterest();
        }
      }

      protected bool IsBeforeRuleOfInterest()
      {
        return myCurrentState == STATE_BEFORE_RULE_OF_INTEREST;
      }

      protected bool IsInRuleOfInterest()
      {
        return myCurrentState == STATE_IN_RULE_OF_INTEREST;
      }

      protected bool IsAfterRuleOfInterest()
      {
        return myCurrentState == STATE_AFTER_RULE_OF_INTEREST;
      }

      /// <summary>
      /// Every enter sets the state to in, even from after.
      /// </summary>
      protected void EnterRuleOfInterest()
      {
        myCurrentState = STATE_IN_RULE_OF_INTEREST;
        myCurrentStateCount++;
      }

      protected void LeaveRuleOfInterest()
      {
        if (--myCurrentStateCount == 0)
        {
          myCurrentState = STATE_AFTER_RULE_OF_INTEREST;
        }
      }

      /// <summary>
      /// Rule kinds without a dedicated visit produce no code.
      /// </summary>
      public override object VisitRule(Rule r)
      {
        return "";
      }

      /// <summary>
      /// Sub-rules are visited in order, so those after the rule of interest see the after state
      /// and add only an empty line.
      /// </summary>
      public override object VisitSequenceRule(SequenceRule r)
      {
        if (IsAfterRuleOfInterest())
        {
          return "";
        }
        var sb = new StringBuilder();
        foreach (Rule c in r.SubRules)
        {
          sb.Append(c.Accept(this) + "\n");
        }
        return sb.ToString();
      }

      /// <summary>
      /// The sub-rule is visited twice, for the first item and for the item after each separator,
      /// with the separator rule visited once between them. Each visit sees the state left by the
      /// one before.
      /// </summary>
      public override object VisitListRule(ListRule r)
      {
        if (IsAfterRuleOfInterest())
        {
          return "";
        }
        Rule subrule = r.GetSubRule();
        var context = new VelocityContext();
        context.Put("subrule1", subrule.Accept(this));
        context.Put("lookahead", Rule.GeneratePsiLookahead(r.GetSeparator(), Context.GetCodeWriter(), true));
        context.Put("seprule", r.GetSeparatorRule().Accept(this));
        context.Put("subrule2", subrule.Accept(this));
        return Context.GetCodeWriter().ExpandTemplateToString("ListRule.GetChildRole", context);
      }

      public override object VisitPositiveStarRule(PositiveStarRule r)
      {
        if (IsAfterRuleOfInterest())
        {
          return "";
        }
        // Both lookahead strings come from the same first set and are identical.
        HashSet<Symbol> firstset = r.GetSubRule().GetPsiFirst();
        var context = new VelocityContext();
        context.Put("lookahead1", Rule.GeneratePsiLookahead(Owner.StartNonterminal.Grammar, firstset, Context.GetCodeWriter(), true));
        context.Put("subrule", r.GetSubRule().Accept(this));
        context.Put("lookahead2", Rule.GeneratePsiLookahead(Owner.StartNonterminal.Grammar, firstset, Context.GetCodeWriter(), true));
        return Context.GetCodeWriter().ExpandTemplateToString("PositiveStarRule.GetChildRole", context);
      }

      public override object VisitStarRule(StarRule r)
      {
        if (IsAfterRuleOfInterest())
        {
          return "";
        }
        HashSet<Symbol> firstset = r.GetSubRule().GetPsiFirst();
        var context = new VelocityContext();
        string lookahead = Rule.GeneratePsiLookahead(Owner.StartNonterminal.Grammar, firstset, Context.GetCodeWriter(), true);
        // An empty lookahead is reported on the error writer, but generation continues with it.
        if (string.IsNullOrEmpty(lookahead))
        {
          Program.ErrorWriter.WriteLine("Error, no lookahead");
        }
        context.Put("lookahead", lookahead);
        context.Put("subrule", r.GetSubRule().Accept(this));
        return Context.GetCodeWriter().ExpandTemplateToString("StarRule.GetChildRole", context);
      }

      /// <summary>
      /// Base optional-rule visit: it changes no state and supplies only the lookahead and the
      /// sub-rule code.
      /// </summary>
      public override object VisitQuestionRule(QuestionRule r)
      {
        if (IsAfterRuleOfInterest())
        {
          return "";
        }
        HashSet<Symbol> firstset = r.GetSubRule().GetPsiFirst();
        var context = new VelocityContext();
        context.Put("lookahead", Rule.GeneratePsiLookahead(Owner.StartNonterminal.Grammar, firstset, Context.GetCodeWriter(), true));
        context.Put("subrule", r.GetSubRule().Accept(this));
        return Context.GetCodeWriter().ExpandTemplateToString("QuestionRule.SetChild", context);
      }
    }
  }
}
