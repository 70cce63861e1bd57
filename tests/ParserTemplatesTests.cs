/*
 * Runs the program on grammars and checks the C# it generates. The example grammar must give a
 * parser with a method for each rule and each expression level, plus TokenBitsets and
 * ErrorMessages files, and Roslyn must parse every generated file. Small grammars each reach one
 * template, and the test looks for the text that template writes. A second class sets the static
 * program state by hand, generates one nonterminal's parser through TestGeneratorHelper and
 * TestPrinter, and compares the pseudo-code line by line.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.MelbeTra.PsiGen;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Parsing;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;

namespace PsiGen.Tests
{
  /// <summary>The parser file, TokenBitsets and ErrorMessages, generated from the parser templates.</summary>
  public class ParserTemplatesTests
  {
    [Fact]
    public void ExampleGrammarGivesParserTokenBitsetsAndErrorMessagesThatParseAsCSharp()
    {
      var dir = ProgramRunner.NewFolder();
      // With -v the run prints follow sets to stdout; with -s out the generated files land under
      // out in the folder.
      var (exitCode, stdout, stderr) = ProgramRunner.Run(dir, "-v", "-s", "out", ProgramRunner.ExampleGrammar);
      // Passing stderr as the message shows the program's errors when the run fails.
      Assert.True(exitCode == 0, stderr);
      // -v prints the follow sets before the parser is generated.
      Assert.Contains("Follows for block:RBRACE ", stdout);

      var parsing = Path.Combine(dir, "out", "Parsing");
      // Method names are read from the Roslyn syntax tree rather than by text search, so a name
      // inside a comment or string does not count.
      var methods = CSharpSyntaxTree.ParseText(File.ReadAllText(Path.Combine(parsing, "MiniParser.cs"))).GetRoot().DescendantNodes()
        .OfType<MethodDeclarationSyntax>().Select(m => m.Identifier.Text).ToList();
      string[] expected =
      {
        "ParseMiniFile", "ParseStatement", "ParseDeclarationStatement", "ParseFunctionDeclaration",
        "ParseParameterList", "ParseParameterDeclaration", "ParseVariableDeclaration", "ParseTypeReference",
        "ParseBlock", "HandleErrorInBlock", "ParseIfStatement", "ParseWhileStatement", "ParseReturnStatement",
        "ParseExpressionStatement", "ParseExpression", "ParseExpressionAssignment", "ParseExpressionAdditive",
        "ParseExpressionMultiplicative", "ParseExpressionSimple", "ParseAssignmentExpression",
        "ParseAdditiveExpression", "ParseMultiplicativeExpression", "ParseLiteralExpression",
        "ParseReferenceExpression", "ParseParenthesizedExpression"
      };
      // Except only checks that each expected method is present, so the parser may hold more
      // methods than listed.
      Assert.Empty(expected.Except(methods));

      Assert.Contains("class TokenBitsets", File.ReadAllText(Path.Combine(parsing, "TokenBitsets.cs")));
      Assert.Contains("GetErrorMessage0()", File.ReadAllText(Path.Combine(parsing, "ErrorMessages.cs")));
      // Every .cs file under out must parse as C#, not only the three checked above.
      foreach (var file in Directory.GetFiles(Path.Combine(dir, "out"), "*.cs", SearchOption.AllDirectories))
        ProgramRunner.AssertParsesAsCSharp(file);
    }

    /// <summary>
    /// Grammar features Mini.psi does not use, each reaching its own templates; then alternatives
    /// that can be empty or have no lookahead, and levels holding operators beside common-head ones.
    /// </summary>
    [Theory]
    [InlineData("a : X b Y ; errorhandling b options { parsingContext; preCheckExpected; } : Z W ;", "HandlePreCheckErrorInB(result, error);")]
    [InlineData("a : X`Keyword Y ;", "private partial bool ExpectKeyword();")]
    [InlineData("a : b`Custom | Y ; b : X ;", "private partial bool LookaheadCustom();")]
    [InlineData("a : (X Y)?? Z ;", "Rollback(rollbackMark);")]
    [InlineData("a : #x:X? errorIfNonNull[x : \"no x here\"] Y ;", "CreateErrorElement(\"no x here\")")]
    [InlineData("a : #q:X b[q] ; b [X p] : &p? Y ;", "if (p != null)")]
    [InlineData("a : b ; b options { customParseFunction; } : X ;", "protected JetBrains.MelbeTra.Psi.ExtensionsAPI.Tree.TreeElement ParseBInternal()")]
    [InlineData("a : b ; b options { noInternalParseFunction; } : X ;", "=> throw new System.InvalidOperationException();")]
    [InlineData("options { propagateExpectedTokenTypes; } a : (A | B | C | D | E | F) ;", "new UnexpectedToken(ErrorMessages.GetErrorMessage0(), TokenBitsets.TokenBitset_")]
    [InlineData("a : (X? | Y?) Z ;", "else if (tokenType == Test.Tree.T.Y)")]
    [InlineData("a : (b | c) Z ; b : b X ; c : c Y ;", "tokenType = myLexer.TokenType;\n        throw new UnexpectedToken(")]
    [InlineData("interface e options { multilevel: (\"Add\" add; \"Neg\" neg); } : add | neg ; add : e<L, Left> PLUS e<R, Right> ; neg : MINUS e<O, Operand> ;",
                "tokenType = myLexer.TokenType;\n      throw new UnexpectedToken(")]
    // Only the common-head element continues an operand; the operator before one is tried first.
    [InlineData("interface e options { multilevel: (\"Add\" add, neg); } : add | neg | lit ; add : e<L, Left> PLUS e<R, Right> ; neg : MINUS e<O, Operand> ; lit : NUMBER ;",
                "if (tokenType == Test.Tree.T.MINUS)", "else if (tokenType == Test.Tree.T.MINUS)")]
    [InlineData("interface e options { multilevel: (\"Add\" add, cast); } : add | cast | lit ; add : e<L, Left> PLUS e<R, Right> ; cast : hole hole ; abstract hole ; lit : NUMBER ;",
                "tokenType = myLexer.TokenType;\n        tempParsingResult = ParseESimple();")]
    public void GrammarFeaturesGiveParsersThatParseAsCSharp(string rules, string expected, string absent = null)
    {
      // These options put parser class P in Test.Parsing and token class T in Test.Tree, which is
      // why the expected strings name Test.Tree.T.X.
      var options = "options { parserClassName = \"P\"; parserPackage = \"Test.Parsing\"; parserTargetSubdir = \"Parsing\"; "
                    + "tokenTypeClassName = \"T\"; psiStubsPackageName = \"Test.Tree\"; psiInterfacePackageName = \"Test.Tree\"; ";
      // A rules string that opens its own options block is merged into this one by dropping its
      // "options {", so both sets share one block; otherwise the block is closed before the rules.
      // For example, "options { propagateExpectedTokenTypes; } a : ..." becomes the shared options
      // followed by " propagateExpectedTokenTypes; } a : ...".
      var dir = ProgramRunner.NewFolder("test.psi",
        rules.StartsWith("options {") ? options + rules.Substring("options {".Length) : options + "} " + rules);
      // The exit code is not checked here; the assertions rest on the generated P.cs.
      ProgramRunner.Run(dir, "-s", "out", "test.psi");

      var file = Path.Combine(dir, "out", "Parsing", "P.cs");
      ProgramRunner.AssertParsesAsCSharp(file);
      // Carriage returns are dropped so that expected strings written with \n match whatever line
      // ends the file has.
      var text = File.ReadAllText(file).Replace("\r", "");
      Assert.Contains(expected, text);
      // Since "else if (...)" contains "if (...)", only the absent check tells the two forms apart
      // in the operator-level cases.
      if (absent != null)
        Assert.DoesNotContain(absent, text);
    }
  }

  /// <summary>
  /// TestGeneratorHelper is an IGeneratorHelper: it goes where Grammar.GenerateParser passes its own
  /// helper, into Nonterminal.GenerateParser, and writes pseudo-code in place of the token checks,
  /// matches and errors. TestPrinter is the text sink under the CodeWriter.
  /// </summary>
  [Collection("Program")]
  public class TestGeneratorHelperTests
  {
    [Fact]
    public void TestGeneratorHelperWritesReadablePseudoCodeThroughTestPrinter()
    {
      // These four static settings are made before the grammar is parsed; the Collection attribute
      // keeps other classes in the Program collection from running meanwhile.
      Program.ErrorWriter = Console.Error;
      Program.CommandLineArgs = CommandLineArgs.Parse(new[] { "-s", "out", "test.psi" });
      EnvironmentNames.ResetValues();
      ParserGen.Init();
      var grammar = GrammarParsing.Parse("options { psiStubsPackageName = \"Tree\"; } term : NUMBER | NAME ;");
      // Generation runs only on a grammar that validates.
      Assert.True(grammar.ValidateParser());

      var printer = new TestPrinter();
      // The indentation in the expected text comes from this writer, which hands its output to
      // printer.
      var writer = TargetLanguage.CreateCodeWriter(printer);
      // GenerateParser returns text. The two single-token alternatives of term give an if and an
      // else-if on lookahead, then a throw that lists both tokens, NAME before NUMBER.
      writer.WriteLine(grammar.GetNonterminals().Single().GenerateParser(TestGeneratorHelper.INSTANCE, writer));

      // The raw string's closing quotes set the margin, so the expected text starts at column 0
      // and ends with two line breaks after the last brace.
      Assert.Equal(
        """
        public JetBrains.MelbeTra.Psi.ExtensionsAPI.Tree.TreeElement ParseTerm()
        {
          TokenNodeType tokenType;
          CompositeElement result = null;
          TreeElement tempParsingResult = null;
          try
          {
            result = CreateElement(Tree.ElementType.TERM);
            lookahead = getTokenType;
            if (lookahead == "NUMBER")
            {
              advance(NUMBER);

              result.AppendChild(tempParsingResult);
            }
            else if (lookahead == "NAME")
            {
              advance(NAME);

              result.AppendChild(tempParsingResult);
            }
            else
            {
              throw new SyntaxError(NAME NUMBER);
            }

          }
          catch (SyntaxError e)
          {
            if (result != null)
            {
              if (e.ParsingResult != null)
              result.AppendChild(e.ParsingResult);
              e.ParsingResult = result;
            }

            throw;
          }
          return result;
        }


        """, printer.ToString());
    }
  }
}
