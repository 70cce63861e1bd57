/*
 * Command-line entry point: reads a grammar file, parses it, and runs generation stages in a fixed
 * order, from the parser through PSI interfaces, stubs, element types, visitors, tests, bitsets
 * and navigators. Every output goes through CreateFile, which returns a buffering writer. On
 * dispose, that writer rewrites the file only when its content changed, recording the path as
 * generated or skipped and remembering its directory. After the stages finish, files in those
 * directories that were not recorded are deleted. Grammar diagnostics are printed at the end and
 * decide the exit status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Parsing;

#nullable enable

namespace JetBrains.MelbeTra.PsiGen {
  public static class Program {
    /// <summary>
    /// Full paths of files rewritten or left unchanged in this run, plus the parent directory of
    /// every file opened through CreateFile. DeleteObsoleteFiles removes any file in those
    /// directories that is found in neither path set.
    /// </summary>
    private static readonly HashSet<string> ourGeneratedFiles = new();
    private static readonly HashSet<string> ourSkippedFiles   = new();
    private static readonly HashSet<string> ourTargetDirs     = new();

    public static CommandLineArgs CommandLineArgs;
    public static Grammar?        Grammar;

    /// <summary>
    /// Assigned in Main before any use, and both point at the standard error stream, so errors and
    /// warnings share one output unless reassigned.
    /// </summary>
    public static TextWriter ErrorWriter = null!;
    public static TextWriter WarningsWriter = null!;

    public static void Main(string[] args) {
      ErrorWriter    = Console.Error;
      WarningsWriter = Console.Error;
      CommandLineArgs  = ProcessArgs(args);

      EnvironmentNames.ResetValues();

      // Both the grammar file and the implementation path are required. Without either, usage is
      // printed and the process exits with -2, the same code used when Execute fails.
      if (CommandLineArgs.GrammarFile == null || CommandLineArgs.ImplementationPath == null) {
        PrintUsage();
        Environment.Exit(-2);
        return;
      }

      if (!Execute())
        Environment.Exit(-2);
    }

    public static bool Execute() {
      Diagnostics? diagnostics = null;
      try {
        // Interface files go to the implementation root when no separate interface path was given.
        if (CommandLineArgs.InterfacePath == null)
          CommandLineArgs.InterfacePath = CommandLineArgs.ImplementationPath;

        Grammar     = ParseGrammar();
        // A null grammar leaves diagnostics null, so the finally block prints nothing and Execute
        // returns false.
        if (Grammar == null) {
          ErrorWriter.WriteLine("Grammar is null");
          return false;
        }

        diagnostics = Grammar?.GetDiagnostics();

        CompileGrammar();
      }
      catch (Exception e) {
        // If diagnostics exist, the exception is also recorded as an error, so the summary counts
        // it and the run fails. An exception raised before diagnostics are obtained, such as while
        // reading the grammar file, still fails because diagnostics stays null.
        ErrorWriter.WriteLine(e);
        diagnostics?.AddError("An internal error has occurred. The following exception has been thrown:" + e);
      }
      finally {
        if (diagnostics != null) {
          foreach (var message in diagnostics.GetMessages()) {
            if (message is Diagnostics.Error)
              ErrorWriter.WriteLine(GetCscMessage(message));
            else
              WarningsWriter.WriteLine(GetCscMessage(message));
          }

          // Errors open the summary on ErrorWriter, and warnings are appended to that same writer;
          // with only warnings the line goes to WarningsWriter. For 2 errors and 1 warning the
          // text is "2 error(s), 1 warning(s)", and with neither nothing is written.
          TextWriter? logOutput = null;
          if (diagnostics.HasErrors()) {
            logOutput = ErrorWriter;
            logOutput.Write($"{diagnostics.ErrorsCount()} error(s)");
          }
          if (diagnostics.HasWarnings()) {
            if (logOutput != null) logOutput.Write(", ");
            else logOutput = WarningsWriter;
            logOutput.Write($"{diagnostics.WarningsCount()} warning(s)");
          }

          if (logOutput != null) logOutput.WriteLine();
          if (logOutput != null) logOutput.Flush();
        }
      }

      // Success requires that diagnostics were obtained and hold no errors.
      if (diagnostics == null) return false;
      return !diagnostics.HasErrors();
    }

    public static string GetCscErrorMessage(string msg) {
      return GetCscMessage(new Diagnostics.Error(msg));
    }

    public static string GetCscMessage(Diagnostics.Message msg) {
      // Prefixes the message text with the grammar file name stripped of directories, so a grammar
      // at C:\g\Foo.psi gives "Foo.psi" followed by the text.
      return Path.GetFileName(CommandLineArgs.GrammarFile) + msg.GetText();
    }

    /// <summary>
    /// The parser is generated before PrepareForPsiGeneration, and PSI output starts only after
    /// ValidatePsi passes. Either validation failure returns before the counts are printed and
    /// before DeleteObsoleteFiles, so an aborted run deletes nothing.
    /// </summary>
    private static void CompileGrammar() {
      ParserGen.Init(CommandLineArgs.TemplatePath);

      if (!Grammar!.ValidateParser()) {
        ErrorWriter.WriteLine("There are critical errors in the grammar. Stage : parser generation. Compilation aborted");
        return;
      }

      GenerateParser();

      Grammar.PrepareForPsiGeneration();

      if (!Grammar.ValidatePsi()) {
        ErrorWriter.WriteLine("There are critical errors in the grammar. Stage : PSI generation. Compilation aborted");
        return;
      }

      GeneratePsiInterfaces();
      GeneratePsiStubs();

      GenerateElementTypes();
      GenerateElementTypeBitsets();

      GenerateFactory();
      GenerateVisitor();
      GenerateTests();
      GenerateSemanticVisitors();
      GenerateRest();

      Console.Out.WriteLine("Generated " + ourGeneratedFiles.Count + " files");
      Console.Out.WriteLine("Skipped generation of " + ourSkippedFiles.Count + " files");

      // Runs after every writer has been disposed, so the generated and skipped sets are complete
      // before anything is deleted.
      DeleteObsoleteFiles();
    }

    private static void DeleteObsoleteFiles() {
      var count = 0;
      // Only directories that still exist are scanned, and Directory.GetFiles lists top-level
      // files only, so subdirectories are left alone.
      foreach (var targetDir in ourTargetDirs.Where(Directory.Exists)) {
        foreach (var file in Directory.GetFiles(targetDir)) {
          // Normalized the same way as in MyPrintWriterAdapter.Dispose so the set lookups match.
          var fullFilePath = Path.GetFullPath(file).TrimEnd('\\');
          if (ourGeneratedFiles.Contains(fullFilePath) || ourSkippedFiles.Contains(fullFilePath)) continue;
          File.Delete(file);
          count++;
        }
      }

      Console.Out.WriteLine("Deleted " + count + " obsolete files");
    }

    private static void GenerateRest() {
      // TokenBitsets combines the first-set bitsets and the node-set token bitsets in one
      // parser-package file. ErrorMessages is written only when the target supports resources, and
      // navigators follow last.
      var options = Grammar!.Options;
      using (TextWriter output = CreateFile(
               CommandLineArgs.ImplementationPath, options.ParserTargetSubdir, options.ParserPackage, "TokenBitsets")) {
        var writer = TargetLanguage.CreateCodeWriter(output);
        Grammar.AddAllFirstBitsets(writer);
        Grammar.GetNodeSet().GenerateTokenBitsets(writer);
      }

      if (TargetLanguage.GetTargetLanguageInfo().AreResourcesSupported())
        using (TextWriter output = CreateFile(
                 CommandLineArgs.ImplementationPath, options.ParserTargetSubdir, options.ParserPackage,
                 "ErrorMessages")) {
          Grammar.GenerateErrorMessages(TargetLanguage.CreateCodeWriter(output));
        }

      GeneratePsiNavigators();
    }

    private static void GenerateVisitor() {
      // When visitors are not suppressed, three files are written, and the `1 and `2 suffixes keep
      // the parametrized visitors in files separate from the plain one.
      if (Grammar!.Options.SuppressVisitor) return;
      using (TextWriter output = CreateFile(
               CommandLineArgs.InterfacePath, Grammar.Options.PsiInterfacesTargetSubdir,
               Grammar.Options.PsiInterfacePackageName, Grammar.Options.VisitorClassName)) {
        Grammar.GenerateVisitor(TargetLanguage.CreateCodeWriter(output));
      }
      using (TextWriter output = CreateFile(
               CommandLineArgs.InterfacePath, Grammar.Options.PsiInterfacesTargetSubdir,
               Grammar.Options.PsiInterfacePackageName, Grammar.Options.VisitorClassName + "`1")) {
        Grammar.GenerateParametrizedVisitor(TargetLanguage.CreateCodeWriter(output));
      }
      using (TextWriter output = CreateFile(
               CommandLineArgs.InterfacePath, Grammar.Options.PsiInterfacesTargetSubdir,
               Grammar.Options.PsiInterfacePackageName, Grammar.Options.VisitorClassName + "`2")) {
        Grammar.GenerateParametrizedVisitor2(TargetLanguage.CreateCodeWriter(output));
      }
    }

    private static void GenerateFactory() {
      // No factory file is produced for the C# target.
      if (TargetLanguage.IsTargetCSharp()) return;

      using (TextWriter output = CreateFile(
               CommandLineArgs.ImplementationPath, Grammar!.Options.PsiStubsTargetSubdir,
               Grammar.Options.PsiStubsPackageName, Grammar.Options.FactoryClassName)) {
        Grammar.GenerateFactory(TargetLanguage.CreateCodeWriter(output));
      }
    }

    private static void GenerateParser() {
      using (TextWriter output = CreateFile(
               CommandLineArgs.ImplementationPath, Grammar!.Options.ParserTargetSubdir, Grammar.Options.ParserPackage,
               Grammar.Options.ParserClassName)) {
        Grammar.GenerateParser(TargetLanguage.CreateCodeWriter(output));
      }
    }

    private static void GeneratePsiInterfaces() {
      foreach (Nonterminal nonterminal in Grammar!.GetNonterminals()) {
        // Private, abstract, auxiliary and no-interface nonterminals get no interface files. Every
        // other nonterminal gets a source interface, and it gets a semantic stub only when it has
        // a semantic interface or GenerateAll is set.
        if (nonterminal.IsPrivate || nonterminal.IsAbstract || nonterminal.IsAuxiliary() || nonterminal.IsNoInterface)
          continue;

        using (TextWriter output = CreateFile(
                 CommandLineArgs.InterfacePath, Grammar.Options.PsiInterfacesTargetSubdir,
                 Grammar.Options.PsiInterfacePackageName, nonterminal.GetSourcePsiInterfaceName())) {
          nonterminal.GenerateSourcePsiInterfaceStub(TargetLanguage.CreateCodeWriter(output));
        }

        if (!CommandLineArgs.GenerateAll && !nonterminal.HasSemanticInterface()) continue;

        using (TextWriter output = CreateFile(
                 CommandLineArgs.InterfacePath, Grammar.Options.PsiInterfacesTargetSubdir,
                 Grammar.Options.PsiInterfacePackageName, nonterminal.GetSemanticPsiInterfaceStubName())) {
          nonterminal.GenerateSemanticPsiInterfaceStub(TargetLanguage.CreateCodeWriter(output));
        }
      }
    }

    private static void GeneratePsiStubs() {
      foreach (Nonterminal nonterminal in Grammar!.GetNonterminals()) {
        if (nonterminal.DoesNotProduceStub()) continue;

        using TextWriter output = CreateFile(
          CommandLineArgs.ImplementationPath, Grammar.Options.PsiStubsTargetSubdir,
          Grammar.Options.PsiStubsPackageName, nonterminal.GetPsiStubName());
        // The writer declared with using is disposed when this iteration ends, and that disposal
        // is what writes the stub to disk.
        nonterminal.GeneratePsiStub(TargetLanguage.CreateCodeWriter(output));
      }
    }

    private static void GeneratePsiNavigators() {
      // Navigators need target support for advanced getters. Each nonterminal that is not skipped
      // gets a node navigator, plus a navigator when it has a semantic interface.
      if (!TargetLanguage.GetTargetLanguageInfo().AreAdvancedGettersSupported()) return;
      foreach (Nonterminal nonterminal in Grammar!.GetNonterminals()) {
        if (nonterminal.DoesNotProduceNavigator()) continue;

        if (nonterminal.HasSemanticInterface())
          using (TextWriter output = CreateFile(
                   CommandLineArgs.InterfacePath, Grammar.Options.PsiInterfacesTargetSubdir,
                   Grammar.Options.PsiInterfacePackageName, nonterminal.GetPsiNavigatorName())) {
            nonterminal.GeneratePsiNavigator(TargetLanguage.CreateCodeWriter(output));
          }

        using (TextWriter output = CreateFile(
                 CommandLineArgs.InterfacePath, Grammar.Options.PsiInterfacesTargetSubdir,
                 Grammar.Options.PsiInterfacePackageName, nonterminal.GetPsiNodeNavigatorName())) {
          nonterminal.GeneratePsiNodeNavigator(TargetLanguage.CreateCodeWriter(output));
        }
      }
    }

    private static void GenerateTokenTypes() {
      using (TextWriter output = CreateFile(
               CommandLineArgs.InterfacePath, Grammar!.Options.GetTokenTypeTargetSubdir(),
               Grammar.Options.GetTokenTypePackageName(), Grammar.Options.TokenTypeClassName)) {
        Grammar.GenerateTokenTypes(TargetLanguage.CreateCodeWriter(output));
      }
    }

    private static void GenerateElementTypes() {
      using (TextWriter output = CreateFile(
               CommandLineArgs.ImplementationPath, Grammar!.Options.PsiStubsTargetSubdir,
               Grammar.Options.PsiStubsPackageName, Grammar.Options.ElementTypeInterfaceName)) {
        Grammar.GenerateElementTypes(TargetLanguage.CreateCodeWriter(output), Grammar.Options.TokenTypeBaseIndex);
      }
    }

    private static void GenerateElementTypeBitsets() {
      using (TextWriter output = CreateFile(
               CommandLineArgs.ImplementationPath, Grammar!.Options.PsiStubsTargetSubdir,
               Grammar.Options.PsiStubsPackageName, Grammar.Options.ElementTypeBitsetsInterfaceName)) {
        Grammar.GenerateElementTypeBitsets(TargetLanguage.CreateCodeWriter(output));
      }
    }

    private static void GenerateTests() {
      // A missing or empty test subdirectory turns test generation off; the test file is created
      // with an empty package name.
      if (Grammar!.Options.TestTargetSubdir == null || Grammar.Options.TestTargetSubdir.Equals("")) return;
      using (TextWriter output = CreateFile(
               CommandLineArgs.ImplementationPath, Grammar.Options.TestTargetSubdir, "", "PsiGeneratedTest")) {
        Grammar.GenerateTests(TargetLanguage.CreateCodeWriter(output));
      }
    }

    private static void GenerateSemanticVisitors() {
      // Generated only when a semantic visitor class name is configured. Both files go under the
      // implementation root in the interfaces subdirectory, the second with a `2 suffix.
      if (Grammar!.Options.SemanticVisitorClassName == null) return;
      using (TextWriter output = CreateFile(
               CommandLineArgs.ImplementationPath, Grammar.Options.PsiInterfacesTargetSubdir,
               Grammar.Options.PsiInterfacePackageName, Grammar.Options.SemanticVisitorClassName)) {
        Grammar.GenerateSemanticVisitor(TargetLanguage.CreateCodeWriter(output));
      }
      using (TextWriter output = CreateFile(
               CommandLineArgs.ImplementationPath, Grammar.Options.PsiInterfacesTargetSubdir,
               Grammar.Options.PsiInterfacePackageName, Grammar.Options.SemanticVisitorClassName + "`2")) {
        Grammar.GenerateParametrizedSemanticVisitor(TargetLanguage.CreateCodeWriter(output));
      }
    }

    /// <summary>
    /// Reads the whole grammar file; an IO failure here propagates to the catch in Execute.
    /// </summary>
    private static Grammar? ParseGrammar() => GrammarParsing.Parse(File.ReadAllText(CommandLineArgs.GrammarFile!));

    private static void PrintUsage() {
      Console.Out.WriteLine("usage: psiGen.exe [args] file.psi");
      Console.Out.WriteLine("-s sourceDir        specify the source root for file generation");
      Console.Out.WriteLine("-l language         specify the target language and environment for generation.");
      Console.Out.WriteLine("                    Possible values: Java (default), CSharp");
      Console.Out.WriteLine("-v verbose          verbose output");
    }

    private static CommandLineArgs ProcessArgs(string[] args) => CommandLineArgs.Parse(args);

    /// <summary>
    /// Creates the parent directory and an empty file when the target does not exist yet, then
    /// returns a buffering writer. Nothing reaches the file until that writer is disposed, so
    /// callers must dispose it.
    /// </summary>
    private static TextWriter CreateFile(string? sourcePath, string subdir, string packageName, string className) {
      var filePath = TargetLanguage.GetFilePath(sourcePath, subdir, packageName, className);
      if (!File.Exists(filePath)) {
        Directory.GetParent(filePath).Create();
        File.Create(filePath).Dispose();
      }

      return new MyPrintWriterAdapter(filePath);
    }

    /// <summary>
    /// Buffers generated text in memory and writes it out in Dispose. Its constructor registers the
    /// file's directory in ourTargetDirs for the obsolete-file sweep.
    /// </summary>
    class MyPrintWriterAdapter : StringWriter {
      private readonly string myFilePath;

      public MyPrintWriterAdapter(string filePath) {
        myFilePath = filePath;
        ourTargetDirs.Add(Directory.GetParent(filePath).FullName);
      }

      public override Encoding Encoding => Encoding.Default;

      protected override void Dispose(bool disposing) {
        // The text is captured before base.Dispose closes the StringWriter.
        var text      = ToString();
        var existed = false;
        base.Dispose(disposing);
        try {
          var fullFilePath = Path.GetFullPath(myFilePath).TrimEnd('\\');
          existed = File.Exists(fullFilePath);
          // Unchanged content leaves the file untouched, timestamp included, and records it as
          // skipped; otherwise the file is overwritten. Because CreateFile already made an empty
          // file, a new output with no text counts as skipped.
          if (existed && File.ReadAllText(fullFilePath).Equals(text)) {
            ourSkippedFiles.Add(fullFilePath);
            return;
          }

          ourGeneratedFiles.Add(fullFilePath);
          using (StreamWriter writer = File.CreateText(fullFilePath)) {
            writer.Write(text);
          }
        }
        catch (IOException e) {
          // IO failures are logged and added as a diagnostics error, so the run reports failure.
          ErrorWriter.WriteLine("[Existed={1}] Exception: {0}", e, existed);
          Grammar?.GetDiagnostics().AddError("Cannot write " + myFilePath + ": " + e.Message);
        }
      }
    }
  }
}
