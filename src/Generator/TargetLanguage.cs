/*
 * Keeps a static registry of target languages, with only CSharp registered and selected, and
 * answers questions about the current one. Template names are resolved by probing the Velocity
 * engine for the current language's resource and falling back along base-language links. Output
 * file paths are built from the language's rules and its file extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NVelocity.Exception;

namespace JetBrains.MelbeTra.PsiGen.Generator
{
  public class TargetLanguage
  {
    private static readonly Dictionary<string, TargetLanguageInfo> ourTargetBindings;

    private static TargetLanguageInfo ourTargetLanguage;

    static TargetLanguage()
    {
      ourTargetBindings = new Dictionary<string, TargetLanguageInfo>();
      ourTargetBindings.Add(
        "CSharp", new TargetLanguageInfo("CSharp", "", ".cs", true, true, true, true, true));
      ourTargetLanguage = ourTargetBindings["CSharp"];
    }

    public static bool IsTargetCSharp()
    {
      return ourTargetLanguage.LanguageName.Equals("CSharp");
    }

    public static string GetTargetLanguage()
    {
      return ourTargetLanguage.LanguageName;
    }

    public static string CapitalizeMethodName(string methodName)
    {
      // Uppercases only the first character, so "parseExpr" becomes "ParseExpr"; an empty name
      // throws.
      if (IsTargetCSharp()) return char.ToUpper(methodName[0]) + methodName.Substring(1);

      return methodName;
    }

    public static TargetLanguageInfo GetTargetLanguageInfo()
    {
      return ourTargetLanguage;
    }

    /// <summary>
    /// Each probe loads the template, so MyVelocity.Init must have run; the caller then loads the
    /// resolved name again.
    /// </summary>
    public static string GetTemplateName(string templateName)
    {
      var current = ourTargetLanguage;
      while (current != null)
      {
        try
        {
          MyVelocity.GetInstance().GetTemplate(current.GetTemplateName(templateName));
          return current.GetTemplateName(templateName);
        }
        catch (ResourceNotFoundException)
        {
          // An unregistered base name sets current to null, which ends the loop and leads to the
          // exception below; other exceptions from the engine propagate unchanged.
          ourTargetBindings.TryGetValue(current.BaseTargetLanguageName, out current);
        }
      }
      throw new InvalidOperationException(
        $"The template resource for template “{templateName}” language “{ourTargetLanguage.LanguageName}” were not found.");
    }

    public static CodeWriter CreateCodeWriter(TextWriter writer)
    {
      return new CodeWriter(writer);
    }

    public static string GetFilePath(string sourcePath, string subdir, string packageName, string className)
    {
      // Example for CSharp: ("out", "Parsing", "a.b", "Foo") gives "out/Parsing/Foo.cs"; the
      // package name becomes a folder path only for other languages.
      return sourcePath + "/" + (IsTargetCSharp() ? subdir : packageName.Replace('.', '/')) +
             "/" + className + ourTargetLanguage.FileExtension;
    }

    /// <summary>
    /// Describes one target language: its name, the language whose templates it falls back to, its
    /// file extension and five capability flags fixed at construction.
    /// </summary>
    public class TargetLanguageInfo
    {
      private readonly bool myAreAdvancedGettersSupported;
      private readonly bool myAreResourcesSupported;
      private readonly bool myIsOptimizedLookaheadSupported;
      private readonly bool myIsTestsGenerationSupported;
      private readonly bool myIsWriteInterfaceSupported;

      public string BaseTargetLanguageName;
      public string FileExtension;

      public string LanguageName;

      /// <summary>
      /// The flag arguments come in a different order from the field declarations; the CSharp entry
      /// passes true for all of them.
      /// </summary>
      public TargetLanguageInfo(string languageName, string baseTargetLanguageName, string fileExtension,
        bool optLookaheadSupported, bool advGettersSupported, bool isTestGenerationSupported,
        bool isWriteInterfaceSupported, bool resourcesSupported)
      {
        FileExtension = fileExtension;
        BaseTargetLanguageName = baseTargetLanguageName;
        LanguageName = languageName;
        myIsOptimizedLookaheadSupported = optLookaheadSupported;
        myAreAdvancedGettersSupported = advGettersSupported;
        myIsTestsGenerationSupported = isTestGenerationSupported;
        myIsWriteInterfaceSupported = isWriteInterfaceSupported;
        myAreResourcesSupported = resourcesSupported;
      }

      public string GetTemplateName(string baseName)
      {
        // Example: the base name "LevelElement.Parser" for CSharp gives
        // "JetBrains.MelbeTra.PsiGen.ParserGenTemplates.CSharp.LevelElement.Parser.cs-template".
        return "JetBrains.MelbeTra.PsiGen.ParserGenTemplates." + LanguageName + "." + baseName + FileExtension
               + "-template";
      }

      public bool AreResourcesSupported()
      {
        return myAreResourcesSupported;
      }

      public bool IsOptimizedLookaheadSupported()
      {
        return myIsOptimizedLookaheadSupported;
      }

      public bool AreAdvancedGettersSupported()
      {
        return myAreAdvancedGettersSupported;
      }

      public bool IsTestsGenerationSupported()
      {
        return myIsTestsGenerationSupported;
      }

      public bool IsWriteInterfaceSupported()
      {
        return myIsWriteInterfaceSupported;
      }
    }
  }
}
