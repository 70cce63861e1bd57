using System.Diagnostics;
using System.IO;
using JetBrains.MelbeTra.PsiGen;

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
      info.ArgumentList.Add(typeof(Program).Assembly.Location);
      foreach (var arg in args) info.ArgumentList.Add(arg);
      using var process = Process.Start(info)!;
      var stdout = process.StandardOutput.ReadToEndAsync();
      var stderr = process.StandardError.ReadToEndAsync();
      process.WaitForExit();
      return (process.ExitCode, stdout.Result, stderr.Result);
    }

    public static string NewFolder()
    {
      var dir = Path.Combine(Path.GetTempPath(), "psigen-tests", Path.GetRandomFileName());
      Directory.CreateDirectory(dir);
      return dir;
    }
  }
}
