/*
 * Checks the template engine in two situations: a failing run that sets the engine up and then
 * stops, and a direct expansion of a template name that does not exist. The "Program" collection
 * matters because one test writes Program.CommandLineArgs, which is static.
 */
using System;
using System.IO;
using JetBrains.MelbeTra.PsiGen;
using JetBrains.MelbeTra.PsiGen.Generator;
using Xunit;

namespace PsiGen.Tests
{
  [Collection("Program")]
  public class TemplateEngineTests
  {
    /// <summary>The run sets up its template engine, then stops at validation and deletes nothing.</summary>
    [Theory]
    [InlineData("a : B ;\nc : D undefinedRule ;\n", "Bad.psi(2;0): error :Usage of undefined nonterminal undefinedRule")]
    [InlineData("a : B ;\nc : &q<R, Rr> D ;\n", "Bad.psi(2;0): error :Usage of undeclared parameter q in nonterminal c")]
    public void SemanticErrorStopsTheRunAfterTemplateSetUp(string grammar, string error)
    {
      // A pre-existing file under the output root shows that the aborted run deleted nothing
      // there.
      var folder = ProgramRunner.NewFolder("Bad.psi", grammar);
      var kept = Path.Combine(folder, "out", "Kept.cs");
      Directory.CreateDirectory(Path.GetDirectoryName(kept));
      File.WriteAllText(kept, "");

      var (exitCode, _, stderr) = ProgramRunner.Run(folder, "-s", "out", "Bad.psi");

      // 254 is -2 cut to eight bits, as in the start tests.
      Assert.Equal(254, exitCode);
      Assert.Contains(error, stderr);
      Assert.Contains("There are critical errors in the grammar. Stage : parser generation. Compilation aborted", stderr);
      // The error count is the last line written to stderr.
      Assert.EndsWith(Environment.NewLine + "1 error(s)" + Environment.NewLine, stderr);
      Assert.True(File.Exists(kept));
    }

    [Fact]
    public void MissingTemplateCannotBeExpanded()
    {
      // CommandLineArgs must be set before Init. The message below starts with the grammar's file
      // name alone, Some.psi, without "dir/".
      Program.CommandLineArgs = new CommandLineArgs {GrammarFile = "dir/Some.psi"};
      ParserGen.Init();

      // No model object is passed; the template is not found in any case.
      var e = Assert.Throws<Exception>(() => new CodeWriter(new StringWriter()).ExpandTemplateToString("NoSuchTemplate", null));

      Assert.StartsWith("Some.psi", e.Message);
      Assert.EndsWith(": error :Cannot expand template NoSuchTemplate.", e.Message);
      // TargetLanguage reports "not found" only when the engine threw ResourceNotFoundException.
      Assert.IsType<InvalidOperationException>(e.InnerException);
    }
  }
}
