/*
 * Runs the grammar generator over a set of input files described by task parameter dictionaries,
 * writing either straight into the output folder or through a distributed cache. The constructor
 * does all the work. It sends the generator's error and warning writers to the "E" and "I"
 * messenger callbacks, reads the output folder and the sorted input paths, and then picks a path
 * by whether a "DontCache" parameter is present. On the cached path, a hasher fed with the checked
 * dependency assemblies, this assembly and every input file keys a cache call. That call's factory
 * runs the generator into a fresh temporary folder, and the resulting entry is synced into the
 * output folder. Run overwrites the shared Program.CommandLineArgs before each Program.Execute
 * call, so inputs are processed strictly one after another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using JetBrains.Build.Platform.DistributedCache;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;
using Enumerable = System.Linq.Enumerable;

namespace JetBrains.MelbeTra.PsiGen.Tasks
{
  public class ParserGenTaskStub
  {
    /// <summary>
    /// Simple names allowed as non-System dependencies, compared ignoring case; any other
    /// referenced assembly makes AssertAndHashReferencedAssemblies throw, while listed names that
    /// are not referenced are accepted.
    /// </summary>
    private readonly HashSet<string> myExpectedReferencedAssembliesNames =
      new HashSet<string>(new[] { "antlr.runtime", "NVelocity", "JetBrains.ICSharpCode.SharpZipLib", "JetBrains.Build.Platform.DistributedCache" }, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Adapts a string callback to TextWriter; each overridden member forwards its text as a single
    /// callback call without adding a newline, so WriteLine() sends an empty string.
    /// </summary>
    private class LogWriter : TextWriter
    {

      private readonly Action<string> myWriter;

      public LogWriter(Action<string> writer)
      {
        myWriter = writer ?? throw new ArgumentNullException(nameof(writer));
      }

      public override Encoding Encoding => Encoding.Unicode;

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

    public ParserGenTaskStub(Dictionary<string, string>[] paramsIn, List<Dictionary<string, string>> paramsOut,
      IDictionary<string, Action<string>> messenger)
    {
      EnvironmentNames.ResetValues();
      // The messenger must contain both "E" and "I" keys, otherwise the indexer throws before any
      // work starts.
      Program.ErrorWriter = new LogWriter(messenger["E"]);
      Program.WarningsWriter = new LogWriter(messenger["I"]);
      // Single throws unless exactly one "OutputFolder" entry exists; every entry read here must
      // carry a "FullPath" key.
      string outdir = paramsIn.Single(pi => pi["ParameterName"] == "OutputFolder")["FullPath"];
      List<string> inputs = paramsIn.Where(pi => pi["ParameterName"] == "Inputs")
        .Select(pi => pi["FullPath"])
        .ToList();
      // Sorting fixes the order in which inputs are logged, hashed and generated, so the same
      // files passed in a different order produce the same cache key.
      inputs.Sort();
      Program.WarningsWriter.WriteLine("PsiGen: " + string.Join(", ", Enumerable.Select(inputs, Path.GetFileName)));
      // Only the presence of the parameter matters; its value is never read.
      var hasDontCacheParameter = paramsIn.Any(pi => pi["ParameterName"] == "DontCache");
      if (hasDontCacheParameter)
        Run(inputs, outdir);
      else
        RunWithCache(paramsIn, inputs, outdir);
    }

    private void RunWithCache(Dictionary<string, string>[] paramsIn, List<string> inputs, string outputFolder)
    {
      var cache = new DistributedCache("PsiGen", "Unknown");
      // The first logging callback is discarded, and the other three go to the warning and error
      // writers.
      cache.SetupLoggers(
        _ => { },
        Program.WarningsWriter.WriteLine,
        Program.WarningsWriter.WriteLine,
        Program.ErrorWriter.WriteLine);
      cache.WithStats(null);
      // we need information from other metadata paramsIn entities, so find them in list
      var cacheParams = paramsIn.SingleOrDefault(d => d["ParameterName"] == "DistributedCacheSettings");
      // Without a settings entry the cache keeps its constructor defaults; SingleOrDefault throws
      // if more than one such entry exists.
      if (cacheParams != null)
        ApplyCacheSettings(cache, cacheParams);
      var hasher = cache.CreateHasher();
      // Dependency assemblies go into the hash first, so changing a dependency changes the key
      // even when no input file changed.
      AssertAndHashReferencedAssemblies(hasher);
      hasher.Append(GetType().Assembly);
      foreach (var input in inputs)
        hasher.AppendFile(input, null);
      // A new GUID per run keeps concurrent runs from sharing a folder; the folder is deleted in
      // the finally block whether or not generation succeeds.
      var tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
      Directory.CreateDirectory(tempFolder);
      try
      {
        // Result blocks until the cache call completes, making the whole cached path synchronous
        // inside the constructor.
        using (var cacheEntry = cache.DoAsync(
            () =>
            {
              Run(inputs, tempFolder);
              return Task.FromResult((ICacheEntry)new DirectoryCacheEntry(tempFolder));
            },
            hasher.Hash)
          .Result)
        {
          Utils.SyncDirectory(cacheEntry, outputFolder, cache.CreateHasher, true, true);
        }
      }
      finally
      {
        // cleanup
        Directory.Delete(tempFolder, true);
      }
    }

    /// <summary>
    /// Stops at the first input whose Execute returns false, so later inputs are never generated;
    /// the message lists every input, not only the failing one.
    /// </summary>
    private static void Run(List<string> inputs, string outdir)
    {
      foreach (var input in inputs)
      {
        Program.CommandLineArgs = new CommandLineArgs
        {
          ImplementationPath = outdir,
          GrammarFile = input
        };
        if (!Program.Execute())
        {
          throw new Exception("PsiGen finished with errors, see messages above. Input files: " + string.Join(" ", inputs));
        }
      }
    }

    /// <summary>
    /// Only keys that are present override the cache; "Enabled" and "Debug" become true only for
    /// "true" in any letter case, so a value like "yes" sets false.
    /// </summary>
    private void ApplyCacheSettings(DistributedCache cache, Dictionary<string, string> settings)
    {
      if (settings.TryGetValue("RemoteCacheUrl", out var remoteCacheUrl))
        cache.RemoteCacheUrl = remoteCacheUrl;
      if (settings.TryGetValue("LocalCachePath", out var localCachePath))
        cache.LocalCachePath = localCachePath;
      if (settings.TryGetValue("Enabled", out var cacheEnabled))
        cache.CacheEnabled =
          string.Compare(cacheEnabled, "true", StringComparison.OrdinalIgnoreCase) == 0;
      if (settings.TryGetValue("Debug", out var cacheDebug))
        cache.DebugEnabled =
          string.Compare(cacheDebug, "true", StringComparison.OrdinalIgnoreCase) == 0;
    }

    /// <summary>
    /// Skips names starting with "System" (which also drops a name like "SystemX") as well as
    /// mscorlib, and loads each remaining assembly by simple name. For example, a new reference
    /// "Foo" would throw here instead of being silently left out of the hash.
    /// </summary>
    private void AssertAndHashReferencedAssemblies(IHasher hasher)
    {
      var assemblies = GetType().Assembly
        .GetReferencedAssemblies()
        .Where(x => !x.Name.StartsWith("System", StringComparison.OrdinalIgnoreCase))
        .Where(x => !x.Name.Equals("mscorlib", StringComparison.OrdinalIgnoreCase))
        .Select(name => Assembly.Load(name.Name)).ToList();

      var names = assemblies.Select(x => x.GetName().Name).ToList();
      if (!myExpectedReferencedAssembliesNames.IsSupersetOf(names))
        throw new Exception($"Expected {string.Join(",", myExpectedReferencedAssembliesNames)} as PsiGen dependencies, but got: {string.Join(",", names)}. Please correct expectations in source code and fix dependencies hashing");

      foreach (var assembly in assemblies) hasher.Append(assembly);
    }
  }
}
