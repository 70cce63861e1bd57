using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JetBrains.Build.Platform.DistributedCache;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen.Tasks
{
  public class ParserGenTaskStub
  {
    public ParserGenTaskStub(Dictionary<string, string>[] paramsIn, List<Dictionary<string, string>> paramsOut, IDictionary<string, Action<string>> messenger)
    {
      // Program state is static, so it is reset before each task run to keep values from an
      // earlier run in the same process out of this one.
      EnvironmentNames.ResetValues();
      // messenger must hold both "E" and "I" keys, or the indexer throws. Errors go to "E" and
      // warnings to "I".
      Program.ErrorWriter = new LogWriter(messenger["E"]);
      Program.WarningsWriter = new LogWriter(messenger["I"]);

      // Single throws unless exactly one OutputFolder parameter is present.
      var outputDir = paramsIn.Single(pi => pi["ParameterName"] == "OutputFolder")["FullPath"];
      var inputs = paramsIn
        .Where(pi => pi["ParameterName"] == "Inputs")
        .Select(pi => pi["FullPath"])
        .ToList();
      // Inputs are sorted so the processing order and the logged list stay the same from run to
      // run.
      inputs.Sort();
      Program.WarningsWriter.WriteLine("PsiGen: " + string.Join(", ", inputs.Select(Path.GetFileName)));
      var dontCache = paramsIn.Any(pi => pi["ParameterName"] == "DontCache");

      Run(inputs, outputDir);
    }

    private static void Run(List<string> inputs, string outdir)
    {
      // All grammars write into the same output folder. The first failing grammar stops the run,
      // and later inputs are not processed.
      foreach (var input in inputs) {
        Program.CommandLineArgs = new CommandLineArgs() {ImplementationPath = outdir, GrammarFile = input};
        if (!Program.Execute()) {
          throw new Exception("PsiGen finished with errors, see messages above. Input files: " + string.Join(" ", inputs));
        }
      }
    }

    /// <summary>
    /// Adapts the static TextWriter slots to the build's callbacks. Write and WriteLine both pass
    /// text through unchanged, with no newline added.
    /// </summary>
    private class LogWriter : System.IO.TextWriter
    {
      private readonly Action<string> myWriter;

      public LogWriter(Action<string> writer)
      {
        myWriter = writer ?? throw new ArgumentNullException(nameof(writer));
      }

      public override System.Text.Encoding Encoding => System.Text.Encoding.Unicode;

      public override void Write(string value)
      {
        myWriter(value);
      }

      public override void WriteLine()
      {
        myWriter("");
      }

      public override void WriteLine(string value)
      {
        myWriter(value);
      }
    }

    private readonly HashSet<string> myExpectedReferencedAssembliesNames = new HashSet<string>(new[]{
      "antlr.runtime", "NVelocity", "JetBrains.ICSharpCode.SharpZipLib", "JetBrains.Build.Platform.DistributedCache"},
      StringComparer.OrdinalIgnoreCase);

    private void ApplyCacheSettings(DistributedCache cache, Dictionary<string, string> settings)
    {
      string value;
      if (settings.TryGetValue("RemoteCacheUrl", out value)) cache.RemoteCacheUrl = value;
      if (settings.TryGetValue("LocalCachePath", out value)) cache.LocalCachePath = value;
      // Enabled and Debug are true only for a case-insensitive "true". Any other present value
      // sets them to false.
      if (settings.TryGetValue("Enabled", out value)) cache.CacheEnabled = string.Compare(value, "true", StringComparison.OrdinalIgnoreCase) == 0;
      if (settings.TryGetValue("Debug", out value)) cache.DebugEnabled = string.Compare(value, "true", StringComparison.OrdinalIgnoreCase) == 0;
    }

    /// <summary>
    /// Throws if the assembly references any non-System assembly outside the expected set, so every
    /// dependency is listed there before it is hashed.
    /// </summary>
    private void AssertAndHashReferencedAssemblies(IHasher hasher)
    {
      var referencedAssemblies = GetType().Assembly.GetReferencedAssemblies()
          .Where(x => !x.Name.StartsWith("System", StringComparison.OrdinalIgnoreCase))
          .Where(x => !x.Name.Equals("mscorlib", StringComparison.OrdinalIgnoreCase))
          .Select(name => Assembly.Load(name.Name)).ToList();
      var assemblyNames = referencedAssemblies.Select(x => x.GetName().Name).ToList();
      if (!myExpectedReferencedAssembliesNames.IsSupersetOf(assemblyNames)) {
        throw new Exception("Expected " + string.Join(",", myExpectedReferencedAssembliesNames) + " as PsiGen dependencies, but got: " +
                            string.Join(",", assemblyNames) + ". Please correct expectations in source code and fix dependencies hashing");
      }
      foreach (var referencedAssembly in referencedAssemblies)
        hasher.Append(referencedAssembly);
    }
  }
}
