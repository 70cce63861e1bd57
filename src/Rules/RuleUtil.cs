/*
 * Gathers the symbols a parser should report as expected at the start of a rule. Private
 * nonterminals not marked as expected symbols are unfolded into their rules. Other nonterminals
 * are added directly. Other rules recurse into their first sub-rules, or, with none, add the
 * terminals of their FIRST set.
 */
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
  public static class RuleUtil
  {
    public static void AddExpectedSymbols(HashSet<Symbol> expectedSymbols, Rule alternative)
    {
      var nonterminalRule = alternative as NonterminalRule;
      if (nonterminalRule != null)
      {
        var nt = nonterminalRule.GetNonterminal();
        // A private nonterminal is replaced by its body unless it is flagged to be reported by
        // name.
        if (nt.IsPrivate && !nt.IsExpectedSymbol)
        {
          AddExpectedSymbols(expectedSymbols, nt.Rule);
        }
        else
        {
          expectedSymbols.Add(nt);
        }
      }
      else
      {
        var rules = alternative.GetFirstSubRules();
        if (rules.Any())
        {
          foreach (var rule in rules)
          {
            AddExpectedSymbols(expectedSymbols, rule);
          }
        }
        else
        {
          // Only rules with no first sub-rules reach here, so their FIRST terminals are added as
          // they are.
          foreach (var occurrence in alternative.GetFirst())
          {
            expectedSymbols.Add(occurrence.GetTerminal());
          }
        }
      }
    }
  }
}
