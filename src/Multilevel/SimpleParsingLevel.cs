/*
 * Forms the last level of a multilevel parser and covers the nonterminals extending the common one
 * that no complex level in the shared list contains. Its FIRST set is the union of their FIRST
 * sets. Its parser body is an alternation of references to them, generated under the common
 * nonterminal's parser name with "Simple" appended.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;

namespace JetBrains.MelbeTra.PsiGen.Multilevel
{
  public class SimpleParsingLevel : ParsingLevel
  {
    private readonly Nonterminal myNonterminal;
    private readonly List<ParsingLevel> myOtherLevels;
    private readonly IParserBodyGenerator myParserBodyGenerator;
    private readonly string myParsingFunctionName;
    private HashSet<TerminalOccurrence> myCachedFirst;

    public SimpleParsingLevel(Nonterminal nonterminal, List<ParsingLevel> otherLevels)
    {
      myParserBodyGenerator = new MyParserBodyGenerator(this);
      myNonterminal = nonterminal;
      myOtherLevels = otherLevels;
      // Fixed at construction: if the parser name is parseExpr, this becomes parseExprSimple.
      myParsingFunctionName = myNonterminal.GetParserFunctionName() + "Simple";
    }

    public override HashSet<TerminalOccurrence> GetFirst()
    {
      // Cached on the first call, so levels added to the shared list afterwards no longer change
      // it, although GetSimpleNonterminals is recomputed on every call.
      if (myCachedFirst == null)
      {
        myCachedFirst = new HashSet<TerminalOccurrence>();
        foreach (var simpleNonterminal in GetSimpleNonterminals())
          simpleNonterminal.First(myCachedFirst);
      }
      return myCachedFirst;
    }

    public override IParserBodyGenerator GetParserBodyGenerator()
    {
      return myParserBodyGenerator;
    }

    public override string GetParsingFunctionName()
    {
      return myParsingFunctionName;
    }

    private Nonterminal[] GetSimpleNonterminals()
    {
      var extendingNonterminals = myNonterminal.GetExtendingNonterminals();
      var result = new List<Nonterminal>();

      foreach (var extendingNonterminal in extendingNonterminals)
      {
        // Only ComplexParsingLevel entries are consulted; any other kind of level in the list is
        // ignored.
        if (!myOtherLevels.OfType<ComplexParsingLevel>().Any(x => x.Contains(extendingNonterminal)))
          result.Add(extendingNonterminal);
      }
      return result.ToArray();
    }

    private class MyParserBodyGenerator : IParserBodyGenerator
    {
      private readonly SimpleParsingLevel mySimpleParsingLevel;

      public MyParserBodyGenerator(SimpleParsingLevel simpleParsingLevel)
      {
        mySimpleParsingLevel = simpleParsingLevel;
      }

      public string GetParsingFunctionName()
      {
        return mySimpleParsingLevel.myParsingFunctionName;
      }

      public string GenerateParserBody(IGeneratorHelper helper, CodeWriter printer)
      {
        var simpleNonterminals = mySimpleParsingLevel.GetSimpleNonterminals();
        var converted = new List<Rule>();
        foreach (var simpleNonterminal in simpleNonterminals)
          converted.Add(new NonterminalRule(simpleNonterminal));

        // The alternation is skipped in the tree and owned by the common nonterminal.
        var rule = new OrRule(converted.ToArray());
        rule.SetSkipInTree(true);
        rule.Owner = mySimpleParsingLevel.myNonterminal;
        return rule.GenerateParser(helper, printer);
      }
    }
  }
}
