// Stand-in for the build platform's distributed cache (assembly
// JetBrains.Build.Platform.DistributedCache), which no package registry serves. It holds only what
// the build task calls, and works on this machine alone: a SHA-256 hasher, a cache of directories
// under LocalCachePath keyed by that hash, and a directory sync. There is no cache server: a
// RemoteCacheUrl is kept and never contacted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace JetBrains.Build.Platform.DistributedCache
{
  public interface IHasher
  {
    /// <summary>Appends the assembly's file content (its full name when it has no file).</summary>
    void Append(Assembly assembly);

    /// <summary>Appends the file's content, and the name when one is given.</summary>
    void AppendFile(string path, string name);

    /// <summary>Lower-case hex SHA-256 of everything appended so far.</summary>
    string Hash { get; }
  }

  public interface ICacheEntry : IDisposable
  {
    /// <summary>The folder holding the entry's files.</summary>
    string Folder { get; }
  }

  /// <summary>An entry made of the files under a folder. Disposing it leaves the folder alone.</summary>
  public class DirectoryCacheEntry : ICacheEntry
  {
    public DirectoryCacheEntry(string folder)
    {
      Folder = folder;
    }

    public string Folder { get; }

    public void Dispose()
    {
    }
  }

  public class DistributedCache
  {
    private readonly string myToolName;
    private readonly string myVersion;
    private Action<string> myTrace = _ => { };
    private Action<string> myInfo = _ => { };
    private Action<string> myWarning = _ => { };

    public DistributedCache(string toolName, string version)
    {
      myToolName = toolName;
      myVersion = version;
    }

    /// <summary>Kept only; this stand-in has no server to contact.</summary>
    public string RemoteCacheUrl { get; set; }

    /// <summary>Root of the local store; when unset, a DistributedCache folder under the temp folder.</summary>
    public string LocalCachePath { get; set; }

    public bool CacheEnabled { get; set; } = true;

    /// <summary>When set, trace messages go to the trace logger.</summary>
    public bool DebugEnabled { get; set; }

    /// <summary>The error logger goes unused: this stand-in's failures are thrown.</summary>
    public void SetupLoggers(Action<string> trace, Action<string> info, Action<string> warning, Action<string> error)
    {
      myTrace = trace;
      myInfo = info;
      myWarning = warning;
    }

    /// <summary>This stand-in collects no statistics.</summary>
    public DistributedCache WithStats(object stats) => this;

    public IHasher CreateHasher() => new Sha256Hasher();

    /// <summary>
    /// A stored entry for the hash is handed back without running the producer. Otherwise the
    /// producer runs and a copy of its entry is stored under the hash; the producer's own entry is
    /// returned. A disabled cache only runs the producer. An exception the producer throws before
    /// returning its task comes out of this call unwrapped.
    /// </summary>
    public Task<ICacheEntry> DoAsync(Func<Task<ICacheEntry>> producer, string hash)
    {
      if (!string.IsNullOrEmpty(RemoteCacheUrl))
        myWarning($"{myToolName}: remote cache {RemoteCacheUrl} is not contacted; only the local cache is used");
      if (!CacheEnabled)
        return producer();
      var root = LocalCachePath ?? Path.Combine(Path.GetTempPath(), "DistributedCache");
      var folder = Path.Combine(root, myToolName, myVersion, hash);
      if (Directory.Exists(folder))
      {
        myInfo($"{myToolName}: served from cache {hash}");
        if (DebugEnabled) myTrace($"{myToolName}: cache entry {folder}");
        return Task.FromResult<ICacheEntry>(new DirectoryCacheEntry(folder));
      }
      return StoreAsync(producer(), folder);
    }

    private async Task<ICacheEntry> StoreAsync(Task<ICacheEntry> produced, string folder)
    {
      var entry = await produced;
      // Copied beside the final folder and then moved in, so a half-written copy is never a hit.
      var partial = folder + "." + Guid.NewGuid().ToString("N");
      Utils.CopyDirectory(entry.Folder, partial);
      Directory.Move(partial, folder);
      myInfo($"{myToolName}: stored in cache {Path.GetFileName(folder)}");
      if (DebugEnabled) myTrace($"{myToolName}: cache entry {folder}");
      return entry;
    }

    private class Sha256Hasher : IHasher
    {
      private readonly IncrementalHash myHash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

      public void Append(Assembly assembly)
      {
        if (string.IsNullOrEmpty(assembly.Location))
          AppendBytes(Encoding.UTF8.GetBytes(assembly.FullName));
        else
          AppendBytes(File.ReadAllBytes(assembly.Location));
      }

      public void AppendFile(string path, string name)
      {
        if (name != null)
          AppendBytes(Encoding.UTF8.GetBytes(name));
        AppendBytes(File.ReadAllBytes(path));
      }

      public string Hash => Convert.ToHexString(myHash.GetCurrentHash()).ToLowerInvariant();

      // Each part is preceded by its length, so two different sequences of parts never hash alike
      // by concatenating to the same bytes.
      private void AppendBytes(byte[] bytes)
      {
        myHash.AppendData(BitConverter.GetBytes((long) bytes.Length));
        myHash.AppendData(bytes);
      }
    }
  }

  public static class Utils
  {
    /// <summary>
    /// Makes targetFolder hold the entry's files: a file that is new or whose hash differs is
    /// copied, an unchanged one is left as it is (timestamp included). With deleteExtraFiles, files
    /// in targetFolder that the entry lacks are deleted; with deleteExtraFolders, so are such folders.
    /// </summary>
    public static void SyncDirectory(ICacheEntry entry, string targetFolder, Func<IHasher> hasherFactory,
      bool deleteExtraFiles, bool deleteExtraFolders)
    {
      var source = entry.Folder;
      Directory.CreateDirectory(targetFolder);
      var wanted = new HashSet<string>(
        Directory.GetFiles(source, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(source, f)));
      foreach (var relative in wanted)
      {
        var from = Path.Combine(source, relative);
        var to = Path.Combine(targetFolder, relative);
        if (File.Exists(to) && HashOf(from, hasherFactory) == HashOf(to, hasherFactory))
          continue;
        Directory.CreateDirectory(Path.GetDirectoryName(to));
        File.Copy(from, to, true);
      }

      if (deleteExtraFiles)
      {
        foreach (var file in Directory.GetFiles(targetFolder, "*", SearchOption.AllDirectories))
          if (!wanted.Contains(Path.GetRelativePath(targetFolder, file)))
            File.Delete(file);
      }

      if (deleteExtraFolders)
      {
        // Deepest first, so a folder is checked after its subfolders are gone.
        foreach (var folder in Directory.GetDirectories(targetFolder, "*", SearchOption.AllDirectories)
                   .OrderByDescending(d => d.Length))
          if (!Directory.Exists(Path.Combine(source, Path.GetRelativePath(targetFolder, folder))))
            Directory.Delete(folder, true);
      }
    }

    internal static void CopyDirectory(string from, string to)
    {
      Directory.CreateDirectory(to);
      foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
      {
        var target = Path.Combine(to, Path.GetRelativePath(from, file));
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Copy(file, target);
      }
    }

    private static string HashOf(string path, Func<IHasher> hasherFactory)
    {
      var hasher = hasherFactory();
      hasher.AppendFile(path, null);
      return hasher.Hash;
    }
  }
}
