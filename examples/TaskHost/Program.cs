using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Tasks;

namespace TaskHost
{
  /// <summary>
  /// Does a build system's part and no more: builds the item lists, calls the generation task for one
  /// grammar, then the task that drops the items inside the output folder, and prints what the
  /// tasks hand back. Usage: TaskHost grammar.psi outputFolder
  /// </summary>
  public static class Program
  {
    private static Dictionary<string, string> Item(string parameterName, string path) =>
      new Dictionary<string, string> { ["ParameterName"] = parameterName, ["FullPath"] = Path.GetFullPath(path) };

    public static int Main(string[] args)
    {
      if (args.Length != 2)
      {
        Console.Error.WriteLine("usage: TaskHost grammar.psi outputFolder");
        return 2;
      }
      var grammar = args[0];
      var outputFolder = args[1];

      var messenger = new Dictionary<string, Action<string>>
      {
        ["E"] = message => Console.WriteLine("E: " + message),
        ["I"] = message => Console.WriteLine("I: " + message)
      };
      try
      {
        new ParserGenTaskStub(new[] { Item("Inputs", grammar), Item("OutputFolder", outputFolder) },
          new List<Dictionary<string, string>>(), messenger);
      }
      catch (Exception e)
      {
        Console.WriteLine("E: " + e.Message);
        return 1;
      }

      // The compile items a project would hold: its grammar and what now lies in the output folder.
      var items = Directory.GetFiles(outputFolder, "*", SearchOption.AllDirectories)
        .Prepend(grammar)
        .Select(path => Item("Compile", path))
        .Append(Item("Directory", outputFolder))
        .ToArray();
      var kept = new List<Dictionary<string, string>>();
      new RemoveItemsInFolderTaskStub(items, kept);
      Console.WriteLine($"RemoveItemsInFolder: {items.Length - 1} items, {kept.Count} outside {Path.GetFullPath(outputFolder)}:");
      foreach (var item in kept)
        Console.WriteLine("  " + item["FullPath"]);
      return 0;
    }
  }
}
