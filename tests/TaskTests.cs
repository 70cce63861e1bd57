/*
 * Calls the build-task stubs in-process. Each task gets item dictionaries carrying ParameterName
 * and FullPath metadata, and for generation also message sinks keyed "E" for errors and "I" for
 * information. The task does all its work inside the constructor. The tests cover uncached
 * generation, a cache hit that skips grammar processing, error reporting followed by an exception,
 * and the folder filter of RemoveItemsInFolderTaskStub. The "Program" collection keeps these tests
 * from running alongside the other class that changes Program's static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.MelbeTra.PsiGen;
using JetBrains.MelbeTra.PsiGen.Tasks;
using Xunit;

namespace PsiGen.Tests
{
  /// <summary>The build-task entry points, called in-process the way a build system calls them.</summary>
  [Collection("Program")]
  public class TaskTests
  {
    /// <summary>
    /// Builds one item in the shape both stubs read: its parameter name and a full path.
    /// </summary>
    private static Dictionary<string, string> Item(string parameterName, string fullPath) =>
      new Dictionary<string, string> { ["ParameterName"] = parameterName, ["FullPath"] = fullPath };

    // Runs the generation task on one grammar; returns what reached "E" and "I".
    private static (List<string> Errors, List<string> Infos) RunTask(string grammar, string outputFolder,
      params Dictionary<string, string>[] extra)
    {
      var errors = new List<string>();
      var infos = new List<string>();
      // The grammar input and the output folder always come first; any extra items, such as cache
      // settings, follow.
      var paramsIn = new[] { Item("Inputs", grammar), Item("OutputFolder", outputFolder) }.Concat(extra).ToArray();
      // Constructing the stub runs the generation. The empty list receives any output items.
      new ParserGenTaskStub(paramsIn, new List<Dictionary<string, string>>(),
        new Dictionary<string, Action<string>> { ["E"] = errors.Add, ["I"] = infos.Add });
      return (errors, infos);
    }

    private static Dictionary<string, string> CacheSettings(string localCachePath)
    {
      // The cache settings ride on an item with an empty path; the task reads only the added
      // metadata.
      var settings = Item("DistributedCacheSettings", "");
      settings["LocalCachePath"] = localCachePath;
      settings["Enabled"] = "true";
      return settings;
    }

    /// <summary>
    /// Maps each file's path, relative to the folder and with platform separators, to its text, so
    /// two output folders can be compared entry by entry.
    /// </summary>
    private static Dictionary<string, string> Files(string folder) =>
      Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
        .ToDictionary(f => Path.GetRelativePath(folder, f), File.ReadAllText);

    [Fact]
    public void GeneratesWithoutCache()
    {
      var output = ProgramRunner.NewFolder();
      // The "DontCache" item makes the task generate directly, with no cache folder.
      var (errors, infos) = RunTask(ProgramRunner.ExampleGrammar, output, Item("DontCache", ""));
      Assert.Empty(errors);
      // The first information message names the grammar file without its folder.
      Assert.Equal("PsiGen: Mini.psi", infos[0]);
      Assert.Contains(Files(output).Keys, f => f.EndsWith("Parser.cs"));
    }

    [Fact]
    public void SecondCachedRunIsServedFromCacheAndFillsOutputFolder()
    {
      var cache = ProgramRunner.NewFolder();
      var first = ProgramRunner.NewFolder();
      RunTask(ProgramRunner.ExampleGrammar, first, CacheSettings(cache));
      // Program.Execute sets Program.Grammar on every run; a hit must not run it.
      Program.Grammar = null;
      var second = ProgramRunner.NewFolder();
      var (errors, _) = RunTask(ProgramRunner.ExampleGrammar, second, CacheSettings(cache));
      Assert.Empty(errors);
      Assert.Null(Program.Grammar);
      Assert.NotEmpty(Files(first));
      // The dictionaries are compared by contents, so the cache must recreate every file with the
      // same relative path and text.
      Assert.Equal(Files(first), Files(second));
    }

    [Fact]
    public void GrammarWithErrorsThrowsAfterReportingToE()
    {
      var dir = ProgramRunner.NewFolder("Broken.psi", "file : missing ;\n");
      var grammar = Path.Combine(dir, "Broken.psi");
      var errors = new List<string>();
      var infos = new List<string>();
      // Throws requires exactly Exception, not a subclass.
      var e = Assert.Throws<Exception>(() => new ParserGenTaskStub(
        new[] { Item("Inputs", grammar), Item("OutputFolder", Path.Combine(dir, "out")), CacheSettings(Path.Combine(dir, "cache")) },
        new List<Dictionary<string, string>>(),
        new Dictionary<string, Action<string>> { ["E"] = errors.Add, ["I"] = infos.Add }));
      Assert.StartsWith("PsiGen finished with errors", e.Message);
      Assert.Contains(errors, m => m.Contains("Usage of undefined nonterminal missing"));
      // Grammar errors go to "E" only, not to the information sink.
      Assert.DoesNotContain(infos, m => m.Contains("error"));
    }

    [Fact]
    public void RemoveItemsInFolderHandsOnItemsOutsideTheFolder()
    {
      // No files are created; the stub is given only paths to compare.
      var root = Path.Combine(Path.GetTempPath(), "root");
      var dir = Path.Combine(root, "out");
      var inside = new[]
      {
        Item("Compile", dir), Item("Compile", Path.Combine(dir, "a.cs")),
        Item("Compile", Path.Combine(dir, "sub", "b.cs")), Item("Compile", Path.Combine(root, "OUT", "c.cs"))
      };
      // "out2" starts with "out" but is a different folder, so matching follows folder boundaries,
      // not a plain text prefix.
      var outside = new[] { Item("Compile", Path.Combine(root, "d.cs")), Item("Compile", Path.Combine(root, "out2", "e.cs")) };
      var paramsOut = new List<Dictionary<string, string>>();
      new RemoveItemsInFolderTaskStub(inside.Concat(outside).Append(Item("Directory", dir)).ToArray(), paramsOut);
      // Items outside the folder are handed on in their original order.
      Assert.Equal(outside, paramsOut);
    }
  }
}
