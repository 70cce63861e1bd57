/*
 * Shared helpers for the tests. They run the built generator as a child "dotnet" process and
 * capture its exit code, stdout and stderr. They find the example grammar by climbing to the
 * folder holding PsiGen.sln, make fresh temporary folders, and check that a generated file parses
 * as C# with Roslyn.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JetBrains.MelbeTra.PsiGen;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace PsiGen.Tests
{
  /// <summary>Runs the built psiGen program as a child process, since Main ends in Environment.Exit.</summary>
  public static class ProgramRunner
  {
    public static (int ExitCode, string Out, string Err) Run(string workDir, params string[] args)
    {
      var info = new ProcessStartInfo("dotnet")
      {
        WorkingDirectory = workDir,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        UseShellExecute = false
      };
      // The program's own assembly path goes first, so "dotnet" runs that dll. ArgumentList passes
      // each test argument as a separate, individually quoted argument.
      info.ArgumentList.Add(typeof(Program).Assembly.Location);
      foreach (var arg in args) info.ArgumentList.Add(arg);
      using var process = Process.Start(info)!;
      // Both pipes are drained asynchronously before WaitForExit, so a child that fills one pipe
      // buffer is not left blocked while the other is still unread.
      var stdout = process.StandardOutput.ReadToEndAsync();
      var stderr = process.StandardError.ReadToEndAsync();
      process.WaitForExit();
      return (process.ExitCode, stdout.Result, stderr.Result);
    }

    /// <summary>The README's example grammar, examples/Mini.psi.</summary>
    public static readonly string ExampleGrammar = FindExampleGrammar();

    private static string FindExampleGrammar()
    {
      var dir = AppContext.BaseDirectory;
      // Climbs from the test binaries' folder one parent at a time until PsiGen.sln is found. The
      // grammar path is then resolved relative to that solution folder.
      while (!File.Exists(Path.Combine(dir, "PsiGen.sln")))
        dir = Path.GetDirectoryName(dir);
      return Path.Combine(dir, "examples", "Mini.psi");
    }

    public static void AssertParsesAsCSharp(string file)
    {
      // Only syntax errors count. Nothing is compiled, so unresolved types or members in generated
      // code still pass.
      var errors = CSharpSyntaxTree.ParseText(File.ReadAllText(file), path: file).GetDiagnostics()
        .Where(d => d.Severity == DiagnosticSeverity.Error);
      Assert.True(!errors.Any(), file + ": " + string.Join("; ", errors));
    }

    public static string NewFolder()
    {
      // A random name under a shared "psigen-tests" folder keeps each test's files apart. Nothing
      // here deletes them afterwards.
      var dir = Path.Combine(Path.GetTempPath(), "psigen-tests", Path.GetRandomFileName());
      Directory.CreateDirectory(dir);
      return dir;
    }

    /// <summary>A new folder holding one file, such as a grammar, with the given text.</summary>
    public static string NewFolder(string fileName, string text)
    {
      var dir = NewFolder();
      File.WriteAllText(Path.Combine(dir, fileName), text);
      return dir;
    }
  }
}
