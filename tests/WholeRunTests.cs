using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace PsiGen.Tests
{
  /// <summary>
  /// Whole runs of the built program, as a child process, on examples/Mini.psi and on text edits
  /// of it.
  /// </summary>
  public class WholeRunTests
  {
    private static readonly string ourExample = File.ReadAllText(ProgramRunner.ExampleGrammar);

    /// <summary>Replaces the first occurrence of a text in the example grammar.</summary>
    private static string Edit(string grammar, string text, string replacement)
    {
      // Ordinal search, so culture rules do not move the match.
      var index = grammar.IndexOf(text, StringComparison.Ordinal);
      Assert.True(index >= 0, text);
      return grammar.Substring(0, index) + replacement + grammar.Substring(index + text.Length);
    }

    /// <summary>
    /// An absolute -s root, unlike the relative "out" used elsewhere.
    /// </summary>
    private static (int ExitCode, string Out, string Err) Run(string folder) =>
      ProgramRunner.Run(folder, "-s", Path.Combine(folder, "out"), "Mini.psi");

    private static string[] OutputFiles(string folder) =>
      Directory.GetFiles(Path.Combine(folder, "out"), "*", SearchOption.AllDirectories);

    [Fact]
    public void ExampleGrammarGeneratesParsableFilesThenSkipsThemAllAndDeletesAStrayFile()
    {
      var folder = ProgramRunner.NewFolder("Mini.psi", ourExample);

      var first = Run(folder);
      Assert.True(first.ExitCode == 0, first.Err);
      var files = OutputFiles(folder);
      Assert.Contains($"Generated {files.Length} files", first.Out);
      Assert.Contains("Skipped generation of 0 files", first.Out);
      Assert.Contains("Deleted 0 obsolete files", first.Out);
      foreach (var file in files)
        ProgramRunner.AssertParsesAsCSharp(file);
      // Each visitor declares the visit method the node classes' Accept methods call.
      var calls = Regex.Matches(File.ReadAllText(Path.Combine(folder, "out", "Tree", "Impl", "Block.cs")), @"visitor\.(\w+)\(")
        .Select(match => match.Groups[1].Value).ToList();
      Assert.NotEmpty(calls);
      // The plain, one- and two-parameter visitors, whose file names carry a `1 or `2 suffix.
      foreach (var suffix in new[] { "", "`1", "`2" })
      {
        var visitor = Path.Combine(folder, "out", "Tree", "MiniTreeVisitor" + suffix + ".cs");
        Assert.Contains(visitor, files);
        // A leading space means the name appears as a declared method, not only inside another
        // name.
        Assert.All(calls, call => Assert.Contains(" " + call + "(", File.ReadAllText(visitor)));
      }

      // Old timestamps show the second run skips these files instead of rewriting them.
      var old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
      foreach (var file in files)
        File.SetLastWriteTimeUtc(file, old);
      var second = Run(folder);
      Assert.True(second.ExitCode == 0, second.Err);
      Assert.Contains("Generated 0 files", second.Out);
      Assert.Contains($"Skipped generation of {files.Length} files", second.Out);
      Assert.All(files, file => Assert.Equal(old, File.GetLastWriteTimeUtc(file)));

      // A .cs the run did not generate is deleted as obsolete on the next run.
      var stray = Path.Combine(folder, "out", "Tree", "Stray.cs");
      File.WriteAllText(stray, "class Stray {}");
      var third = Run(folder);
      Assert.Contains("Deleted 1 obsolete files", third.Out);
      Assert.False(File.Exists(stray));
    }

    [Fact]
    public void OptionsSuppressVisitorsAndAddSemanticVisitorsAndTests()
    {
      var grammar = Edit(ourExample, "options {",
        "options {\nsuppressVisitor;\nsemanticVisitorClassName = \"MiniSemanticVisitor\";\ntestTargetSubdir = \"Tests\";\n" +
        "\"sourceInterfaceNamePrefix\" = \"Source\";\n");
      // hasSemanticInterface on returnStatement is what puts VisitReturnStatement in the semantic
      // visitors.
      var folder = ProgramRunner.NewFolder("Mini.psi", Edit(grammar, "returnStatement :", "returnStatement options { hasSemanticInterface; } :"));

      var (exitCode, stdout, err) = Run(folder);
      Assert.True(exitCode == 0, err);
      var files = OutputFiles(folder);
      // \r is dropped so the two count lines can be matched as adjacent lines.
      Assert.Contains($"Generated {files.Length} files\nSkipped generation of 0 files", stdout.Replace("\r", ""));
      Assert.DoesNotContain(files, file => Path.GetFileName(file).StartsWith("MiniTreeVisitor"));
      var tree = Path.Combine(folder, "out", "Tree");
      var semantic = new[] { "MiniSemanticVisitor.cs", "MiniSemanticVisitor`2.cs" }.Select(name => Path.Combine(tree, name));
      var test = Path.Combine(folder, "out", "Tests", "PsiGeneratedTest.cs");
      foreach (var file in semantic)
        Assert.Contains("VisitReturnStatement(", File.ReadAllText(file));
      Assert.Contains("TestSourceMiniFile(", File.ReadAllText(test));
      foreach (var file in semantic.Append(test))
        ProgramRunner.AssertParsesAsCSharp(file);
    }

    /// <summary>Also gives one node a custom visit method, which its default visit calls.</summary>
    [Fact]
    public void GrammarWithWarningsButNoErrorsStillGeneratesAndPrintsEachWarning()
    {
      // Replace changes every occurrence, giving one warning for each user, 2 in all.
      var grammar = ourExample.Replace("[declaredType, declaredName]", "[declaredType, undeclaredName]");
      var folder = ProgramRunner.NewFolder("Mini.psi", Edit(grammar, "returnStatement :", "returnStatement options { customVisit = \"VisitReturn\"; } :"));

      var (exitCode, stdout, err) = Run(folder);
      Assert.True(exitCode == 0, err);
      foreach (var user in new[] { "functionDeclaration", "variableDeclaration" })
        Assert.Contains("warning : Undefined rule argument undeclaredName in the usage of the nonterminal " + user, err);
      Assert.Contains("2 warning(s)", err);
      // No "error" text at all, so a run without errors prints no error-count line.
      Assert.DoesNotContain("error", err);
      Assert.Contains($"Generated {OutputFiles(folder).Length} files", stdout);
      Assert.Contains("VisitReturn(returnStatementParam);", File.ReadAllText(Path.Combine(folder, "out", "Tree", "MiniTreeVisitor.cs")));
    }
  }
}
