using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen.Tasks
{
  public class RemoveItemsInFolderTaskStub
  {
    /// <summary>
    /// Items whose ParameterName is missing count as "others". Single throws unless exactly one
    /// Directory item is given.
    /// </summary>
    public RemoveItemsInFolderTaskStub(Dictionary<string, string>[] paramin, List<Dictionary<string, string>> paramout)
    {
      var others = paramin
        .Where(pi => !string.Equals(pi.TryGetValue("ParameterName") ?? "", "Directory", StringComparison.InvariantCultureIgnoreCase))
        .ToList();
      var dir = paramin
        .Where(pi => string.Equals(pi.TryGetValue("ParameterName") ?? "", "Directory", StringComparison.InvariantCultureIgnoreCase))
        .Single()["FullPath"];
      paramout.AddRange(others
        .Where(item => {
          var p = item["FullPath"];
          // Walks up through each parent path, so an item is dropped if it or any ancestor matches
          // dir, ignoring case. An item equal to dir itself is also dropped.
          while (!string.IsNullOrEmpty(p)) {
            if (string.Compare(p, dir, StringComparison.OrdinalIgnoreCase) == 0)
              return false;
            p = Path.GetDirectoryName(p);
          }
          return true;
        }));      
    }
  }
}
