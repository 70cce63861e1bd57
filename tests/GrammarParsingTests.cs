/*
 * Checks the grammar reader from text to model. The example grammar must parse into its
 * nonterminals, modifiers, options and role getters. A broken grammar run through the program must
 * report its file and line on stderr with exit code 254. The lexer must keep keywords apart from
 * names and skip comments.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.MelbeTra.PsiGen;
using JetBrains.MelbeTra.PsiGen.Output;
using JetBrains.MelbeTra.PsiGen.Parsing;
using Xunit;

namespace PsiGen.Tests
{
  /// <summary>
  /// xUnit runs the classes of one collection one after another rather than in parallel, so these
  /// tests never overlap with the other classes in the Program collection.
  /// </summary>
  [Collection("Program")]
  public class GrammarParsingTests
  {
    [Fact]
    public void ExampleParsesIntoItsNonterminalsOptionsAndGetters()
    {
      // Parse takes the grammar text itself, not a path, so the example file is read first.
      var grammar = GrammarParsing.Parse(File.ReadAllText(ProgramRunner.ExampleGrammar));

      // The names are sorted ordinally, so the check does not depend on the order GetNonterminals
      // returns them in.
      Assert.Equal(
        new[]
        {
          "additiveExpression", "assignmentExpression", "block", "declaration", "declarationStatement",
          "expression", "expressionStatement", "functionDeclaration", "ifStatement", "literalExpression",
          "miniFile", "multiplicativeExpression", "parameterDeclaration", "parameterList",
          "parenthesizedExpression", "referenceExpression", "returnStatement", "statement", "typeReference",
          "variableDeclaration", "whileStatement"
        },
        grammar.GetNonterminals().Select(nt => nt.Name).OrderBy(name => name, StringComparer.Ordinal));
      Assert.True(grammar.GetNonterminal("expression").IsInterface);
      Assert.True(grammar.GetNonterminal("parameterList").IsPrivate);
      Assert.True(grammar.GetNonterminal("typeReference").IsAbstract);

      Assert.Equal("MiniParser", grammar.Options.ParserClassName);
      Assert.Equal("MiniLanguage", grammar.Options.LanguageType);
      Assert.Equal("Tree/Impl", grammar.Options.PsiStubsTargetSubdir);
      Assert.Equal(1000, grammar.Options.TokenTypeBaseIndex);

      // The getter name need not follow the constant: role ARGUMENT gives the plural getter
      // Arguments.
      Assert.Equal("Condition", grammar.GetNonterminal("ifStatement").GetRoleByConstantName("CONDITION").GetterName);
      Assert.Equal("Arguments", grammar.GetNonterminal("referenceExpression").GetRoleByConstantName("ARGUMENT").GetterName);
      Assert.IsType<GeneratedAdvancedGetter>(
        grammar.GetNonterminal("block").GenerationInfo.StubClass.GetMethod("ContainingFunction"));
    }

    /// <summary>
    /// The error sits after CRLF line ends and a comment over two lines, so its line is right only
    /// if the lexer counts lines through both.
    /// </summary>
    [Theory]
    [InlineData("a : B C\r\nd : E ;", 4, "Syntax error during grammar parsing, details:line 4:")]
    [InlineData("a : B ;\r\n\"x : C ;", 4, "Lexer error during grammar parsing, details:line 4:")]
    public void BrokenGrammarIsReportedWithItsLine(string rules, int line, string details)
    {
      var folder = ProgramRunner.NewFolder("Broken.psi", "/* two\r\n lines */\r\n" + rules);

      var (exitCode, _, stderr) = ProgramRunner.Run(folder, "-s", "out", "Broken.psi");

      Assert.Equal(254, exitCode);
      // In both cases the location shows column 0, and the details carry the parser's or lexer's
      // own message from its "line N:" prefix on.
      Assert.StartsWith($"Broken.psi({line};0): error :{details}", stderr);
      // Both kinds of failure end the same way: exit code 254 and a "Grammar is null" line after
      // the error message.
      Assert.Contains(Environment.NewLine + "Grammar is null", stderr);
    }

    /// <summary>Keywords are whole words and case-sensitive; comments are skipped.</summary>
    [Theory]
    [InlineData("Options : A ; optionsList : B ; lIST : C ;", "Options lIST optionsList")]
    [InlineData("a : B ; // c : D ;\n/* e : F ; */ g : H ;", "a g")]
    public void LexerSeparatesKeywordsFromNamesAndSkipsComments(string text, string nonterminals)
    {
      // Options and lIST differ from keywords only by case, and optionsList by extra letters, so
      // all three parse as plain nonterminal names. In the second case the line comment hides c
      // and the block comment hides e.
      var grammar = GrammarParsing.Parse(text);

      Assert.Equal(nonterminals,
        string.Join(" ", grammar.GetNonterminals().Select(nt => nt.Name).OrderBy(name => name, StringComparer.Ordinal)));
    }
  }
}
