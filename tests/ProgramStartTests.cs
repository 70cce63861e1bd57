/*
 * Checks that running with no grammar file prints the usage text and exits with the error code.
 */
using Xunit;

namespace PsiGen.Tests
{
  public class ProgramStartTests
  {
    [Theory]
    [InlineData("")]
    [InlineData("-s out")]
    public void MissingGrammarOrSourceRootPrintsUsageAndExitsWithMinusTwo(string args)
    {
      // RemoveEmptyEntries turns the empty case into zero arguments rather than one empty one.
      var (exitCode, stdout, _) = ProgramRunner.Run(ProgramRunner.NewFolder(), args.Split(' ', System.StringSplitOptions.RemoveEmptyEntries));
      // 254 is -2 cut to its low eight bits, which is the form the exit code takes here.
      Assert.Equal(254, exitCode);
      Assert.StartsWith("usage: psiGen.exe [args] file.psi", stdout);
      Assert.Contains("-v verbose          verbose output", stdout);
    }
  }
}
