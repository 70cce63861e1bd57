/*
 * Picks out of the task items every item that lies outside the folder given by the single
 * "Directory" item and adds those items to the output list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen.Tasks
{
  public class RemoveItemsInFolderTaskStub
  {
    public RemoveItemsInFolderTaskStub(Dictionary<string, string>[] paramin, List<Dictionary<string, string>> paramout)
    {
      // Items with no "ParameterName" key compare as "" and so count as candidates.
      var candidatesForRemoval = paramin.Where(pi => !string.Equals(pi.TryGetValue("ParameterName") ?? "", "Directory", StringComparison.InvariantCultureIgnoreCase)).ToList();
      var dir = paramin.Single(pi => string.Equals(pi.TryGetValue("ParameterName") ?? "", "Directory", StringComparison.InvariantCultureIgnoreCase))["FullPath"];

      paramout.AddRange(candidatesForRemoval.Where(item =>
      {
        // Walks up the parent chain, so with dir "C:\a" the item "C:\a\b\x.cs" matches at "C:\a"
        // and is dropped, while "C:\ab\x.cs" never matches and is kept.
        for (var s = item["FullPath"]; !string.IsNullOrEmpty(s); s = Path.GetDirectoryName(s))
        {
          if (string.Compare(s, dir, StringComparison.OrdinalIgnoreCase) == 0) return false;
        }
        return true;
      }));
    }
  }
}
