/*
 * Describes one alternative of a multilevel rule: a nonterminal whose rule must be a SequenceRule,
 * together with an associativity. A leading nonterminal reference in the sequence counts as the
 * head and is stripped. The remaining elements give both the cached FIRST set and the body of the
 * parser expanded from the LevelElement.Parser template. While that body is generated, references
 * to the common nonterminal are redirected to this level's or the next level's parsing function,
 * depending on associativity.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Multilevel
{
  public class LevelElement
  {
    /// <summary>
    /// Associativity codes; the parser-name redirection treats any value other than LEFTA like
    /// RIGHTA.
    /// </summary>
    public static int LEFTA = 0;
    public static int RIGHTA = 1;
    private readonly int myAssoc;
    private readonly Nonterminal myNonterminal;
    private HashSet<TerminalOccurrence> myCachedFirst;

    public LevelElement(Nonterminal nonterminal, int assoc)
    {
      myNonterminal = nonterminal;
      myAssoc = assoc;
    }

    public Nonterminal GetNonterminal()
    {
      return myNonterminal;
    }

    /// <summary>
    /// Computed on the first call and never recomputed, so the nonterminal's rule must not change
    /// afterwards.
    /// </summary>
    public HashSet<TerminalOccurrence> GetFirst()
    {
      if (myCachedFirst == null)
        CalculateFirst();

      return myCachedFirst;
    }

    private void CalculateFirst()
    {
      var strippedRules = GetStrippedHeadRule();
      myCachedFirst = new HashSet<TerminalOccurrence>();
      SequenceRule.FirstForSequence(strippedRules, myCachedFirst);
    }

    private List<Rule> GetStrippedHeadRule()
    {
      // Copies the sub-rules, so removing the head leaves the nonterminal's own rule intact.
      var converted = ((SequenceRule) myNonterminal.Rule).SubRules.ToList();
      if (GetHead() != null)
        converted.RemoveAt(0);
      return converted;
    }

    public Nonterminal GetHead()
    {
      // Any nonterminal in the first position counts as the head, not only the common one, and an
      // empty sequence throws here.
      var rule = ((SequenceRule) myNonterminal.Rule).SubRules[0] as NonterminalRule;
      if (rule != null)
        return rule.GetNonterminal();
      return null;
    }

    public string GenerateParser(Nonterminal commonNonterminal, string levelParsingFunctionName,
      string nextLevelParsingFunction, bool isRecursive, IGeneratorHelper helper, CodeWriter printer)
    {
      var vc = new VelocityContext();
      vc.Put("createelem", myNonterminal.GenerateElementCreation(printer));
      vc.Put("head", GetHead() != null ? "yes" : "");
      vc.Put("isRecursive", isRecursive.ToString());
      var strippedHeadRule = GetStrippedHeadRule();
      vc.Put("gettokentype", helper.GenerateGetTokenType(printer));
      vc.Put("stripped",
        SequenceRule.GenerateParserForSequence(strippedHeadRule,
          new MyDelegatingGeneratorHelper(helper, commonNonterminal, levelParsingFunctionName,
            nextLevelParsingFunction, myAssoc), printer));
      return printer.ExpandTemplateToString("LevelElement.Parser", vc);
    }

    private class MyDelegatingGeneratorHelper : DelegatingGeneratorHelper
    {
      private readonly int myAssoc;
      private readonly object myCommonNonterminal;
      private readonly string myLevelParsingFunctionName;
      private readonly string myNextLevelParsingFunction;

      public MyDelegatingGeneratorHelper(IGeneratorHelper d, object commonNonterminal, string levelParsingFunctionName,
        string nextLevelParsingFunction, int assoc) : base(d)
      {
        myCommonNonterminal = commonNonterminal;
        myLevelParsingFunctionName = levelParsingFunctionName;
        myNextLevelParsingFunction = nextLevelParsingFunction;
        myAssoc = assoc;
      }

      public override string GenerateNonterminalParserName(Nonterminal nt, CodeWriter printer)
      {
        if (nt.Equals(myCommonNonterminal))
        {
          // Left-associative elements parse the recursive operand at the next level; all others
          // parse it at this same level.
          if (myAssoc != LEFTA)
            return myLevelParsingFunctionName;
          return myNextLevelParsingFunction;
        }

        return nt.GetParserFunctionName();
      }
    }
  }
}
