/*
 * Builds layered parsers for one nonterminal from an ordered list of levels. AddLevel appends a
 * complex level and relinks the chain so that it runs from the first level through each later one
 * to a shared simple level, which collects the remaining alternatives. GenerateParsers emits an
 * entry function under the nonterminal's own parser name that calls the first level. It then emits
 * one function per complex level and finally the simple level's function.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;

namespace JetBrains.MelbeTra.PsiGen.Multilevel
{
  public class MultilevelParserGenerator
  {
    private readonly List<ParsingLevel> myLevels;
    private readonly Nonterminal myNonterminal;
    private readonly MyParserBodyGenerator myParserBodyGenerator;
    private readonly SimpleParsingLevel mySimpleParsingLevel;

    public MultilevelParserGenerator(Nonterminal nonterminal)
    {
      myParserBodyGenerator = new MyParserBodyGenerator(this);
      myNonterminal = nonterminal;
      myLevels = new List<ParsingLevel>();
      myNonterminal.MultilevelParserGenerator = this;
      // The simple level holds this same list instance, so levels added later also change which
      // alternatives it treats as simple.
      mySimpleParsingLevel = new SimpleParsingLevel(myNonterminal, myLevels);
    }

    public void AddLevel(string name, LevelElement[] elements)
    {
      ParsingLevel previousLevel = null;
      if (myLevels.Any())
        previousLevel = myLevels[myLevels.Count - 1];

      var currentLevel = new ComplexParsingLevel(myNonterminal, name, elements);

      myLevels.Add(currentLevel);
      // Example after adding A and then B: A's next is B, and B's next is the simple level.
      currentLevel.SetNext(mySimpleParsingLevel);
      if (previousLevel != null)
        previousLevel.SetNext(currentLevel);
    }

    public ParsingLevel[] GetLevels()
    {
      // Returns a new array with the complex levels in insertion order and the simple level last.
      return new List<ParsingLevel>(myLevels) {mySimpleParsingLevel}.ToArray();
    }

    public string GenerateParsers(IGeneratorHelper helper, CodeWriter printer)
    {
      var result = new StringBuilder();

      // The flag passed is true for the entry and simple functions and false for each complex
      // level.
      result.Append(myNonterminal.GenerateParserFunction(myParserBodyGenerator, true, helper, printer));
      foreach (var level in myLevels)
        result.Append(myNonterminal.GenerateParserFunction(level.GetParserBodyGenerator(), false, helper, printer));
      result.Append(
        myNonterminal.GenerateParserFunction(mySimpleParsingLevel.GetParserBodyGenerator(), true, helper, printer));

      return result.ToString();
    }

    private class MyParserBodyGenerator : IParserBodyGenerator
    {
      public MyParserBodyGenerator(MultilevelParserGenerator multilevelParserGenerator)
      {
        MultilevelParserGenerator = multilevelParserGenerator;
      }

      private MultilevelParserGenerator MultilevelParserGenerator { get; }

      public string GetParsingFunctionName()
      {
        return MultilevelParserGenerator.myNonterminal.GetParserFunctionName();
      }

      public string GenerateParserBody(IGeneratorHelper helper, CodeWriter printer)
      {
        var levelParsingFunctionName =
          MultilevelParserGenerator.GetLevels()[0].GetParserBodyGenerator().GetParsingFunctionName();
        var parameters = MultilevelParserGenerator.myNonterminal.Parameters;
        var paramList = new List<string>();
        foreach (var parameter in parameters)
          paramList.Add(parameter.GetName());
        // A self-reference that passes the nonterminal's own parameter names as arguments and is
        // skipped in the tree. The wrapping helper renames it to the first level's function, so
        // the entry body is just a call to that function.
        var rule = new NonterminalRule(MultilevelParserGenerator.myNonterminal, null, paramList.ToArray(), null, new string[0], null);
        rule.SetSkipInTree(true);
        return rule.GenerateParser(
          new MyDelegatingGeneratorHelper(helper, this, levelParsingFunctionName), printer);
      }

      private class MyDelegatingGeneratorHelper : DelegatingGeneratorHelper
      {
        private readonly MyParserBodyGenerator myParserBodyGenerator;
        private readonly string myParsingFunctionName;

        public MyDelegatingGeneratorHelper(IGeneratorHelper helper, MyParserBodyGenerator parserBodyGenerator,
          string parsingFunctionName)
          : base(helper)
        {
          myParserBodyGenerator = parserBodyGenerator;
          myParsingFunctionName = parsingFunctionName;
        }

        public override string GenerateNonterminalParserName(Nonterminal nt, CodeWriter printer)
        {
          // Only the multilevel nonterminal itself is renamed; every other nonterminal keeps the
          // wrapped helper's name.
          if (!myParserBodyGenerator.MultilevelParserGenerator.myNonterminal.Equals(nt))
            return base.GenerateNonterminalParserName(nt, printer);
          return myParsingFunctionName;
        }
      }
    }
  }
}
