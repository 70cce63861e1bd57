using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Commons.Collections;
using JetBrains.MelbeTra.PsiGen;
using JetBrains.MelbeTra.PsiGen.Generator;
using NVelocity;
using NVelocity.App;
using NVelocity.Runtime.Resource.Loader;
using Xunit;

namespace PsiGen.Tests
{
  [Collection("Program")]
  public class TemplateEngineTests
  {
    /// <summary>The run sets up its template engine, then stops at validation and deletes nothing.</summary>
    [Fact]
    public void SemanticErrorStopsTheRunAfterTemplateSetUp()
    {
      var folder = ProgramRunner.NewFolder();
      File.WriteAllText(Path.Combine(folder, "Bad.psi"), "a : B ;\nc : D undefinedRule ;\n");
      var kept = Path.Combine(folder, "out", "Kept.cs");
      Directory.CreateDirectory(Path.GetDirectoryName(kept));
      File.WriteAllText(kept, "");

      var (exitCode, _, stderr) = ProgramRunner.Run(folder, "-s", "out", "Bad.psi");

      Assert.Equal(254, exitCode);
      Assert.Contains("Bad.psi(2;0): error :Usage of undefined nonterminal undefinedRule", stderr);
      Assert.Contains("There are critical errors in the grammar. Stage : parser generation. Compilation aborted", stderr);
      Assert.EndsWith(Environment.NewLine + "1 error(s)" + Environment.NewLine, stderr);
      Assert.True(File.Exists(kept));
    }

    [Fact]
    public void MissingTemplateCannotBeExpanded()
    {
      Program.CommandLineArgs = new CommandLineArgs {GrammarFile = "dir/Some.psi"};
      ParserGen.Init();

      var e = Assert.Throws<Exception>(() => new CodeWriter(new StringWriter()).ExpandTemplateToString("NoSuchTemplate", null));

      Assert.StartsWith("Some.psi", e.Message);
      Assert.EndsWith(": error :Cannot expand template NoSuchTemplate.", e.Message);
      // TargetLanguage reports "not found" only when the engine threw ResourceNotFoundException.
      Assert.IsType<InvalidOperationException>(e.InnerException);
    }

    /// <summary>Test templates are embedded in this assembly (Templates/*.vm).</summary>
    [Theory]
    [InlineData("Lines", "  x\ny \n")]
    [InlineData("References", "[$absent][][][yess][Widget][${item.Missing}][yes.Name][yes.][in][$ 1][$\"s\"][#region][#ifdef]\n")]
    [InlineData("Conditions", "two\nfour\nfive\n")]
    [InlineData("Foreach", "1:a\n2:b\n[$v]\n")]
    public void TemplateRendersByTheEngineRules(string template, string expected)
    {
      var inner = new VelocityContext();
      inner.Put("inner", "in");
      inner.Put("flag", "hidden");
      var context = new VelocityContext(inner);
      context.Put("flag", "yes");
      context.Put("no", "no");
      context.Put("b", true);
      context.Put("count", 3);
      context.Put("list", new List<string> {"a", "b"});
      context.Put("item", new {Name = "Widget"});
      var writer = new StringWriter();

      TestTemplate(template).Merge(context, writer);

      Assert.Equal(expected, writer.ToString());
    }

    [Theory]
    [InlineData("Unclosed", "Template PsiGen.Tests.Templates.Unclosed.vm, line 2: #foreach has no #end")]
    [InlineData("BadCondition", "Template PsiGen.Tests.Templates.BadCondition.vm, line 1: expected ')' but found '|| $b)'")]
    public void BrokenTemplateNamesItsLine(string template, string message)
    {
      Assert.Equal(message, Assert.ThrowsAny<Exception>(() => TestTemplate(template)).Message);
    }

    /// <summary>Builds the engine the way MyVelocity.Init does, but on this test assembly.</summary>
    private static Template TestTemplate(string name)
    {
      var properties = new ExtendedProperties();
      var add = typeof(ExtendedProperties).GetMethod("AddStringProperty", BindingFlags.Instance | BindingFlags.NonPublic);
      add.Invoke(properties, new object[] {"resource.loader", "assembly"});
      add.Invoke(properties, new object[] {"assembly.resource.loader.class", typeof(AssemblyResourceLoader).AssemblyQualifiedName});
      add.Invoke(properties, new object[] {"assembly.resource.loader.assembly", typeof(TemplateEngineTests).Assembly.FullName});
      return new VelocityEngine(properties).GetTemplate("PsiGen.Tests.Templates." + name + ".vm");
    }
  }
}
