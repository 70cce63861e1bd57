/*
 * A list rule: items of one sub-rule separated by a fixed terminal. The constructor wraps the
 * separator in a TerminalRule, adds it as a sub-rule and flags the separator's role as an array.
 * Roles, role info and role paths therefore cover both the item and the separator. First-set and
 * tail analysis combine the item's results with the separator. Both generators fill their
 * templates with the item's code twice, plus separator code and a lookahead on the separator
 * token.
 */
using System.Collections.Generic;
using System.Text;
using NVelocity;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen.Rules {
  public class ListRule : MultiRule {
    private readonly Terminal mySeparator;
    /// <summary>
    /// A one-element set holding only the separator, built once so GenerateParser can pass it as
    /// the lookahead set.
    /// </summary>
    private readonly HashSet<TerminalOccurrence> mySeparatorSingleton;
    private TerminalRule mySeparatorRule;

    public ListRule(Rule subRule, Terminal separator, Role role) : base(subRule) {
      mySeparator = separator;
      mySeparatorSingleton = new HashSet<TerminalOccurrence>();
      mySeparatorSingleton.Add(new TerminalOccurrence(separator, null));
      mySeparatorRule = new TerminalRule(separator, role);
      AddSubRule(mySeparatorRule);
      mySeparatorRule.SetReturnTypeForRole();
      // A list can contain many separators, so any role given to them is flagged as an array.
      if (role != null) {
        role.SetArray(true);
      }
    }

    /// <summary>
    /// Returns null when the rule is skipped in the tree. Otherwise the base result must be a
    /// ListRule, and it receives an expanded copy of the separator rule in place of this instance's
    /// one.
    /// </summary>
    public override Rule ExpandPrivateNonterminals(ParameterBinding parameterBinding, Stack<NonterminalRule> context) {
      if (IsSkipInTree()) {
        return null;
      }
      var listRule = (ListRule) base.ExpandPrivateNonterminals(parameterBinding, context);
      listRule.mySeparatorRule = (TerminalRule) mySeparatorRule.ExpandPrivateNonterminals(parameterBinding, context);
      return listRule;
    }

    public Terminal GetSeparator() {
      return mySeparator;
    }

    public TerminalRule GetSeparatorRule() {
      return mySeparatorRule;
    }

    /// <summary>
    /// The separator's roles are appended after the item's roles, which MultiRule marks as arrays.
    /// </summary>
    public override void Roles(List<Role> list) {
      base.Roles(list);
      mySeparatorRule.Roles(list);
    }

    public override Nonterminal.RoleInfo CalcRoleInfo() {
      var result = base.CalcRoleInfo();
      result.JoinWith(mySeparatorRule.CalcRoleInfo());
      return result;
    }

    /// <summary>
    /// Nullability and the First set come from the item sub-rule alone; the separator is not
    /// consulted.
    /// </summary>
    public override bool FirstHasEpsilon() {
      return GetSubRule().FirstHasEpsilon();
    }

    public override string[] GetPhantoms() {
      return new string[0];
    }

    public override void First(HashSet<TerminalOccurrence> result) {
      GetSubRule().First(result);
    }
    
    /// <summary>
    /// Builds First-k sets by unrolling the repetition. appendedFirst combines the item's First-k
    /// with the separator. Starting from the item's own First-k, each round combines the previous
    /// round's sequences with appendedFirst and collects them in finalFirst. When KSeq.Append
    /// returns false, everything collected is added to result.
    /// </summary>
    public override void FirstK(int k, HashSet<KSeq> result) {
      var finalFirst = new HashSet<KSeq>();
      var subFirst = GetSubRule().GetFirstK(k);
      var appendedFirst = new HashSet<KSeq>();
      KSeq.Append(appendedFirst, subFirst, new HashSet<KSeq> {new KSeq(new TerminalOccurrence(mySeparator))});
      var currentFirst = new HashSet<KSeq>(subFirst);
      while (true) {
        // Adds the current round before trying to extend it, so the item's own First-k set is
        // always part of the result.
        finalFirst.AddAll(currentFirst);
        var newCurrentFirsts = new HashSet<KSeq>();
        if (!KSeq.Append(newCurrentFirsts, currentFirst, appendedFirst)) {
          result.AddAll(finalFirst);
          break;
        }
        currentFirst = newCurrentFirsts;
      }
    }

    public override bool PsiFirstHasEpsilon() {
      return GetSubRule().PsiFirstHasEpsilon();
    }

    public override void PsiFirst(HashSet<Symbol> result) {
      GetSubRule().PsiFirst(result);
    }

    public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context) {
      return GetSubRule().GenerateCreateElementWithRole(printer, role, context);
    }

    /// <summary>
    /// The item's child-role code is generated twice, once for each template slot, with the
    /// separator's role code and a PSI lookahead on the separator between them.
    /// </summary>
    public override string GenerateGetChildRole(CodeWriter printer) {
      var subRule = GetSubRule();
      var context = new VelocityContext();
      context.Put("subrule1", subRule.GenerateGetChildRole(printer));
      context.Put("lookahead", Rule.GeneratePsiLookahead(mySeparator, printer, false));
      context.Put("seprule", mySeparatorRule.GenerateGetChildRole(printer));
      context.Put("subrule2", subRule.GenerateGetChildRole(printer));
      return printer.ExpandTemplateToString("ListRule.GetChildRole", context);
    }

    public override void Print(StringBuilder buffer) {
      buffer.Append("LIST ");
      GetSubRule().Print(buffer);
      buffer.Append(" SEP ");
      mySeparator.Write(buffer);
    }

    /// <summary>
    /// Tails are first updated for the first item. The futures are then split in two. One branch
    /// gets epsilon appended. The other gets the separator, another pass over the item and the
    /// separator again. Both branches are merged back into nonterminalTails.
    /// </summary>
    public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails) {
      var subRule = GetSubRule();
      subRule.UpdateTails(nonterminalTails);
      var split = NonterminalTail.SplitFuture(nonterminalTails, 2);
      NonterminalTail.AppendEpsilon(split[0]);
      var appendTailSet = split[1];
      NonterminalTail.AppendTerminal(mySeparator, appendTailSet);
      subRule.UpdateTails(appendTailSet);
      NonterminalTail.AppendTerminal(mySeparator, appendTailSet);
      NonterminalTail.MergeFutures(nonterminalTails, split);
    }

    /// <summary>
    /// The item's parser code is produced twice, for the template's subrule1 and subrule2 slots.
    /// The separator is matched through a lookahead check on mySeparatorSingleton.
    /// </summary>
    public override string GenerateParser(IGeneratorHelper helper, CodeWriter printer) {
      var subRule = GetSubRule();
      var context = new VelocityContext();
      context.Put("subrule1", subRule.GenerateParser(helper, printer));
      context.Put("gettokentype", helper.GenerateGetTokenType(printer));
      context.Put("lookahead", helper.GenerateLookaheadCheck(mySeparatorSingleton, printer));
      context.Put("seprule", mySeparatorRule.GenerateParser(helper, printer));
      // Statements that set each of the item's labels to null, built by MultiRule.
      context.Put("labnull", GenerateLabelsNullification(helper, printer));
      context.Put("subrule2", subRule.GenerateParser(helper, printer));      
      return printer.ExpandTemplateToString("ListRule.Parser", context);
    }

    public override Rule[] GetFirstSubRules() {
      return new[] {GetSubRule()};
    }

    public override object Accept(RuleVisitor visitor) {
      return visitor.VisitListRule(this);
    }

    /// <summary>
    /// The separator rule is searched too, since it carries its own role apart from the item's.
    /// </summary>
    public override void FindPathsToRoles(HashSet<List<Rule>> pathSet, ICollection<Role> roles) {
      base.FindPathsToRoles(pathSet, roles);
      mySeparatorRule.FindPathsToRoles(pathSet, roles);
    }
  }
}
