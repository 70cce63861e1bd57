/*
 * Base for every grammar rule node, holding the child list, the parent link, the owning
 * nonterminal and skip-in-tree flags. The abstract members cover lookahead computation, parser and
 * PSI code generation and printing. The concrete members walk the tree: expanding private
 * nonterminals by cloning, pruning skipped rules, collecting labels, roles and diagnostics, and
 * replacing nodes in place. Parent links are set whenever children are assigned or added, and
 * GetOwner climbs them to find the nonterminal. Shared static helpers build lookahead, advance and
 * error code from templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
  public abstract class Rule : GrammarNode
  {
    /// <summary>
    /// Set by SetSubRules, AddSubRule and expansion whenever this rule becomes a child; null at the
    /// root.
    /// </summary>
    protected Rule ParentRule;
    /// <summary>
    /// Guard for recursive walks (labels, roles, private-nonterminal PSI FIRST) so a cycle through
    /// the grammar returns instead of recursing forever; each walk clears it on exit.
    /// </summary>
    protected bool Reentered;
    private bool mySkipInTree;
    private bool myUserSkipInTree;

    public abstract bool FirstHasEpsilon();

    public abstract String[] GetPhantoms();

    public abstract void First(HashSet<TerminalOccurrence> result);

    public abstract void FirstK(int k, HashSet<KSeq> result);

    public abstract bool PsiFirstHasEpsilon();

    public abstract void PsiFirst(HashSet<Symbol> result);

    public abstract String GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context);

    public abstract String GenerateGetChildRole(CodeWriter printer);

    public abstract void Print(StringBuilder buffer);

    public abstract void UpdateTails(HashSet<NonterminalTail> nonterminalTails);

    public abstract String GenerateParser(IGeneratorHelper helper, CodeWriter printer);

    public abstract Rule[] GetFirstSubRules();


    public Rule()
    {
      Owner = null;
      SubRules = new List<Rule>();
    }

    public Rule(Rule subRule)
    {
      Owner = null;
      SetSubRule(subRule);
    }

    public Rule(Rule[] subRules)
    {
      Owner = null;
      SetSubRules(subRules.ToList());
    }

    /// <summary>
    /// Returns a copy of this subtree with skipped rules removed, or null when this rule itself is
    /// skipped.
    /// </summary>
    public virtual Rule ExpandPrivateNonterminals(ParameterBinding parameterBinding, Stack<NonterminalRule> context)
    {
      if (IsSkipInTree())
        return null;

      // MemberwiseClone copies fields shallowly, so the child list is rebuilt below to keep the
      // copy from sharing children with the original.
      var result = (Rule)MemberwiseClone();

      var newSubRules = new List<Rule>();
      foreach (var rule in SubRules)
      {
        Rule newRule = rule.ExpandPrivateNonterminals(parameterBinding, context);
        if (newRule == null)
          continue;
        newRule.SetParentRule(result);
        newSubRules.Add(newRule);
      }
      result.SubRules = newSubRules;
      return result;
    }

    public List<Rule> SubRules { get; private set; }

    /// <summary>
    /// Removes skipped children and reduces the others recursively. Removal waits until the scan
    /// ends so the list is not changed while it is read.
    /// </summary>
    public virtual void Reduce()
    {
      var toRemove = new List<Rule>();

      foreach (var rule in SubRules.ToList())
      {
        if (rule.IsSkipInTree())
          toRemove.Add(rule);
        else
          rule.Reduce();
      }

      foreach (var rule in toRemove)
      {
        SubRules.Remove(rule);
      }
    }

    public Rule GetSubRule()
    {
      // Returns null when there are no children; single-child rules rely on index 0.
      if (SubRules.Any())
        return SubRules[0];
      return null;
    }

    private void SetSubRule(Rule rule)
    {
      var sr = new List<Rule>();
      sr.Add(rule);
      SetSubRules(sr);
    }

    /// <summary>
    /// The given list is stored as is, not copied, and each element is re-parented to this rule.
    /// </summary>
    public void SetSubRules(List<Rule> subRules)
    {
      SubRules = subRules;
      foreach (var rule in subRules)
      {
        rule.SetParentRule(this);
      }
    }

    public virtual void AddSubRule(Rule rule)
    {
      SubRules.Add(rule);
      rule.SetParentRule(this);
    }

    public virtual bool IsSkipInTree()
    {
      return mySkipInTree;
    }

    /// <summary>
    /// The flag spreads to every descendant, so one call marks the whole subtree.
    /// </summary>
    public void SetSkipInTree(bool value)
    {
      mySkipInTree = value;
      foreach (var rule in SubRules)
      {
        rule.SetSkipInTree(value);
      }
    }

    /// <summary>
    /// Records that the skip was requested explicitly, in addition to setting the inherited skip
    /// flag on the subtree.
    /// </summary>
    public void SetUserSkipInTree()
    {
      myUserSkipInTree = true;
      SetSkipInTree(true);
    }

    public bool IsUserSkipInTree()
    {
      return myUserSkipInTree;
    }

    public HashSet<TerminalOccurrence> GetFirst()
    {
      var result = new HashSet<TerminalOccurrence>();
      First(result); 
      return result;
    }

    protected String GenerateTreeAdd(CodeWriter printer)
    {
      // Skipped rules emit no tree-add code.
      if (!mySkipInTree)
      {
        return printer.ExpandTemplateToString("Rule.TreeAdd", null);
      }
      return "";
    }

    public virtual void Labels(List<Label> list)
    {
      if (Reentered)
        return;

      Reentered = true;
      foreach (var subRule in SubRules)
      {
        subRule.Labels(list);
      }
      Reentered = false;
    }

    public virtual void Roles(List<Role> list)
    {
      if (Reentered)
        return;

      Reentered = true;
      foreach (var subRule in SubRules)
      {
        subRule.Roles(list);
      }
      Reentered = false;
    }

    public override String ToString()
    {
      StringBuilder buffer = new StringBuilder();
      Print(buffer);
      return buffer.ToString();
    }

    protected static String GenerateLabel(Label label, CodeWriter printer)
    {
      if (label != null)
      {
        VelocityContext context = new VelocityContext();
        context.Put("label", label.GetName());
        return printer.ExpandTemplateToString("Rule.Label", context);
      }
      return "";
    }

    /// <summary>
    /// When the symbol count reaches the grammar's bitset threshold, a single bitset index on
    /// next.NodeType or current.NodeType is emitted. Otherwise one check per symbol is produced,
    /// joined by newline and "||". For example, two symbols below the threshold give "checkA" then
    /// a line "|| checkB". An empty set gives an empty string when it is below the threshold.
    /// </summary>
    public static String GeneratePsiLookahead(Grammar grammar, HashSet<Symbol> firstInPsi, CodeWriter printer, bool next)
    {
      if (firstInPsi.Count >= grammar.Options.TokenBitsetThreshold)
      {
        var element = grammar.GetNodeSet().GenerateElementSet(printer, firstInPsi);
        return "TokenBitsets." + element + "[" + (next ? "next.NodeType" : "current.NodeType") + "]";
      }

      var result = new StringBuilder();
      var first = true;
      foreach (var symbol in firstInPsi)
      {
        if (!first)
        {
          result.AppendLine().Append("|| ");
        }
        result.Append(GeneratePsiLookahead(symbol, printer, next));
        first = false;
      }
      return result.ToString();
    }

    public static String GeneratePsiLookahead(Symbol symbol, CodeWriter printer, bool next)
    {
      VelocityContext context = new VelocityContext();
        context.Put("type", symbol.GetQualifiedElementType());
      // next selects between the template that checks the current node and the one that checks the
      // next node.
      if (!next)
        return printer.ExpandTemplateToString("Rule.PsiLookahead", context);
      return printer.ExpandTemplateToString("SetChild.PsiLookahead", context);
    }

    public static String GeneratePsiAdvance(CodeWriter printer)
    {
      VelocityContext context = new VelocityContext();
      context.Put("nullcheck", GeneratePsiLookaheadNullCheck(printer));
      return printer.ExpandTemplateToString("PsiAdvance", context);
    }

    public static String GeneratePsiLookaheadNullCheck(CodeWriter printer)
    {
      return printer.ExpandTemplateToString("PsiLookaheadNullCheck", null);
    }

    public HashSet<string> GetSpecialChecks()
    {
      var result = new HashSet<string>();
      SpecialCheckings(result);
      return result;
    }

    protected virtual void SpecialCheckings(HashSet<string> result)
    {
      foreach (var subRule in SubRules)
      {
        subRule.SpecialCheckings(result);
      }
    }

    public HashSet<string> GetCustomLookahead()
    {
      var result = new HashSet<string>();
      GetCustomLookahead(result);
      return result;
    }

    protected virtual void GetCustomLookahead(HashSet<string> result)
    {
      foreach (var subRule in SubRules)
      {
        subRule.GetCustomLookahead(result);
      }
    }

    public HashSet<Symbol> GetPsiFirst()
    {
      var result = new HashSet<Symbol>();
      PsiFirst(result);
      return result;
    }

    /// <summary>
    /// Swaps this rule for otherRule in the tree. At the root the owner's rule is replaced;
    /// otherwise the same list slot in the parent is overwritten and this rule loses its parent
    /// link.
    /// </summary>
    public void ReplaceBy(Rule otherRule)
    {
      if (ParentRule == null)
      {
        GetOwner().Rule = otherRule;
        otherRule.SetParentRule(null);
      }
      else
      {
        var index = ParentRule.SubRules.IndexOf(this);
        ParentRule.SubRules[index] = otherRule;
        otherRule.SetParentRule(ParentRule);
        ParentRule = null;
      }
    }

    public HashSet<KSeq> GetFirstK(int k)
    {
      var result = new HashSet<KSeq>();
      FirstK(k, result);
      return result;
    }

    public void PrintEx(StringBuilder buffer)
    {
      // The hash code prefix tells apart instances whose printed forms are identical.
      buffer.Append(GetHashCode() + " ");
      Print(buffer);
    }

    protected static string GenerateErrorElementForPhantoms(string errorMessage, string[] referencedNames, CodeWriter printer)
    {
      VelocityContext context = new VelocityContext();
      // The message is wrapped in double quotes so the template receives it as a string literal.
      context.Put("errmsg", "\"" + errorMessage + "\"");
      context.Put("namelist", referencedNames);
      return printer.ExpandTemplateToString("Rule.ErrorElementForPhantoms", context);
    }

    public virtual void SetIsOptional(bool value)
    {
      foreach (var subRule in SubRules)
      {
        subRule.SetIsOptional(value);
      }
    }

    /// <summary>
    /// Climbs parent links until a rule with an Owner set is found; returns null when none is.
    /// </summary>
    public Nonterminal GetOwner()
    {
      if (Owner != null)
        return Owner;
      if (ParentRule != null)
        return ParentRule.GetOwner();
      return null;
    }

    public Nonterminal Owner { protected get; set; }

    public virtual void ValidatePsi(Diagnostics diagnostics)
    {
      foreach (Rule subRule in SubRules)
      {
        subRule.ValidatePsi(diagnostics);
      }
    }

    public virtual void ValidateParser(Diagnostics diagnostics)
    {
      foreach (Rule subRule in SubRules)
      {
        subRule.ValidateParser(diagnostics);
      }
    }

    public virtual object Accept(RuleVisitor visitor)
    {
      return visitor.VisitRule(this);
    }

    /// <summary>
    /// Public nonterminals are added as themselves. Private ones are unfolded into their own rule's
    /// PSI FIRST under the reentry guard. Interface nonterminals contribute their extending leaves.
    /// </summary>
    public void PsiFirst(Nonterminal nt, HashSet<Symbol> result)
    {
      if (Reentered)
        return;

      if (!nt.IsPrivate && !nt.IsInterface)
      {
        result.Add(nt);
      }
      else if (nt.IsPrivate)
      {
        Reentered = true;
        nt.Rule.PsiFirst(result);
        Reentered = false;
      }
      else
      {
        nt.GetAllExtendingLeaves(result);
      }
    }

    public Rule GetParentRule()
    {
      return ParentRule;
    }

    public void SetParentRule(Rule parent)
    {
      ParentRule = parent;
    }

    public virtual bool IsMultiple()
    {
      // Base behaviour asks the parent, so a rule counts as multiple when an ancestor that
      // overrides this says so; the root answers false.
      return ParentRule == null ? false : ParentRule.IsMultiple();
    }

    public virtual Nonterminal.RoleInfo CalcRoleInfo()
    {
      var result = new Nonterminal.RoleInfo();
      foreach (var subRule in SubRules)
      {
        result.JoinWith(subRule.CalcRoleInfo());
      }
      return result;
    }

    public override List<GrammarEdge> GetInEdges()
    {
      // Every rule reports exactly one incoming edge, from its owning nonterminal.
      return new List<GrammarEdge>() { new GrammarEdge(GetOwner(), this) };
    }

    public virtual void FindPathsToRoles(HashSet<List<Rule>> pathSet, ICollection<Role> roles)
    {
      foreach (var rule in SubRules)
      {
        rule.FindPathsToRoles(pathSet, roles);
      }
    }

    public virtual void GetTrailingLeafRules(ICollection<Rule> collection)
    {
      // Follows only the last child, so what is collected is the trailing end of the rule.
      if (SubRules.Any())
        SubRules[SubRules.Count - 1].GetTrailingLeafRules(collection);
    }

    public MultiRule GetContainingMultiRule()
    {
			Rule p;
      // Climbs from this rule, inclusive, to the nearest MultiRule; the result is null if no
      // ancestor is one.
      for (p = this; p != null && !(p is MultiRule); p = p.GetParentRule())
      {
      }

      return (MultiRule)p;
    }
  }
}
