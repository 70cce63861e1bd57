// Stand-in for the build platform's distributed cache (assembly
// JetBrains.Build.Platform.DistributedCache), which no package registry serves.
// Declarations only for now; the working cache lands with its own issue.
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace JetBrains.Build.Platform.DistributedCache
{
  public interface IHasher
  {
    void Append(Assembly assembly);
    void AppendFile(string path, string relativeName);
    string Hash { get; }
  }

  public interface ICacheEntry : IDisposable
  {
  }

  public class DirectoryCacheEntry : ICacheEntry
  {
    public DirectoryCacheEntry(string folder)
    {
    }

    public void Dispose()
    {
    }
  }

  public class DistributedCache
  {
    public DistributedCache(string toolName, string version)
    {
    }

    public string RemoteCacheUrl { get; set; }
    public string LocalCachePath { get; set; }
    public bool CacheEnabled { get; set; }
    public bool DebugEnabled { get; set; }

    public void SetupLoggers(Action<string> trace, Action<string> info, Action<string> warning, Action<string> error)
    {
    }

    public DistributedCache WithStats(object stats) => this;

    public IHasher CreateHasher() => throw new NotImplementedException();

    public Task<ICacheEntry> DoAsync(Func<Task<ICacheEntry>> producer, string hash) => throw new NotImplementedException();
  }

  public static class Utils
  {
    public static void SyncDirectory(ICacheEntry entry, string targetFolder, Func<IHasher> hasherFactory, bool a, bool b)
    {
      throw new NotImplementedException();
    }
  }
}
