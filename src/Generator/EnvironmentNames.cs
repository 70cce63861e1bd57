/*
 * Holds the process-wide names and prefixes that the generator inserts into generated code,
 * starting from the defaults that ResetValues sets in the static constructor. SetEnvironmentName
 * overrides a value by matching its name to a property and also publishes it as a process
 * environment variable. The remaining helpers add or strip the interface prefix and take the last
 * segment of a dotted name.
 */
using System;
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen.Generator
{
  public static class EnvironmentNames
  {
    static EnvironmentNames()
    {
      ResetValues();
    }

    public static string TreeElementClassFQName { get; private set; }

    public static string PsiElementClassFQName { get; private set; }

    public static string VarResultName { get; private set; }

    public static string RestartLevelLabelName { get; private set; }

    public static string TokenTypeClassFQName { get; private set; }

    public static string VisitMethodPrefix { get; private set; }

    public static string LexerClassName { get; private set; }

    public static string PSIClassesPrefix { get; private set; }

    public static string SourceInterfaceNamePrefix { get; private set; }

    public static string SourceInterfaceNameSuffix { get; private set; }

    public static string SemanticPsiElementClassFqName { get; private set; }

    public static string TokenElementClassFqName { get; private set; }

    public static string CustomImplSuffix { get; private set; }

    public static string ObjectClassFqName { get; private set; }

    public static string InterfaceNamePrefix { get; private set; }

    /// <summary>
    /// Restores every default, so earlier SetEnvironmentName changes are lost; ObjectClassFqName is
    /// assigned twice and ends as System.Object.
    /// </summary>
    public static void ResetValues()
    {
      LexerClassName = "JetBrains.MelbeTra.Psi.Parsing.ILexer";
      PsiElementClassFQName = "";
      ObjectClassFqName = "";
      TreeElementClassFQName = "JetBrains.MelbeTra.Psi.ExtensionsAPI.Tree.TreeElement";
      SemanticPsiElementClassFqName = "";
      VarResultName = "result";
      RestartLevelLabelName = "restartLevel";
      VisitMethodPrefix = "Visit";
      PSIClassesPrefix = "";
      TokenElementClassFqName = "JetBrains.MelbeTra.Psi.Tree.ITokenNode";
      CustomImplSuffix = "Impl";
      ObjectClassFqName = "System.Object";
      SourceInterfaceNamePrefix = "";
      SourceInterfaceNameSuffix = "";
      InterfaceNamePrefix = "I";
      TokenTypeClassFQName = "";
    }

    public static void SetEnvironmentName(string envName, string envValue)
    {
      try
      {
        // The name goes through FirstUpper before the lookup. An unknown name yields null and sets
        // nothing, and any exception from the lookup or the assignment is ignored.
        var prop = typeof (EnvironmentNames).GetProperty(envName.FirstUpper());
        if (prop != null)
          prop.SetValue(null, envValue, null);
      }
      catch (Exception)
      {
        //Ignore if property is not found
      }
      // Runs whether or not a property matched, using the name exactly as given.
      Environment.SetEnvironmentVariable(envName, envValue);
    }

    public static string DecorateInterfaceName(string undecoratedInterfaceName)
    {
      return InterfaceNamePrefix + undecoratedInterfaceName;
    }

    public static string UndecorateInterfaceName(string decoratedInterfaceName)
    {
      // This is only a literal prefix test: with prefix "I", "IFoo" becomes "Foo", "Bar" is
      // unchanged, and "Item" becomes "tem".
      if (decoratedInterfaceName.StartsWith(InterfaceNamePrefix))
        return decoratedInterfaceName.Substring(InterfaceNamePrefix.Length);
      return decoratedInterfaceName;
    }

    private static string[] SplitFqName(string strFqName)
    {
      // Example: "A.B.C" gives ["A.B", "C"], and a name with no dot gives an empty namespace part
      // followed by the name itself.
      var lastDot = strFqName.LastIndexOf(".");
      if (lastDot < 0)
        return new[] {"", strFqName};

      return new[] {strFqName.Substring(0, lastDot), strFqName.Substring(lastDot + 1)};
    }

    public static string GetShortName(string strFqName)
    {
      return SplitFqName(strFqName)[1];
    }
  }
}
