using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace PsiGen.Tests
{
  /// <summary>
  /// The PSI part of a run on examples/Mini.psi (interfaces, node classes, element types,
  /// navigators), through the built program as a child process.
  /// </summary>
  public class PsiTemplatesTests
  {
    private static readonly string ourExample = File.ReadAllText(ProgramRunner.ExampleGrammar);

    /// <summary>Makes the source interfaces ISourceX, so they do not share files with the semantic IX.</summary>
    private const string SourcePrefix = "\"sourceInterfaceNamePrefix\" = \"Source\";";

    /// <summary>Runs the example grammar, with the given options added and texts replaced.</summary>
    private static Dictionary<string, string> RunAndParse(string options, string[] args, params (string From, string To)[] replacements)
    {
      var grammar = ourExample.Replace("namespaceImports = \"System\";", "namespaceImports = \"System\";\n" + options);
      foreach (var (from, to) in replacements)
      {
        Assert.Contains(from, grammar);
        grammar = grammar.Replace(from, to);
      }
      return RunGrammarAndParse(grammar, args);
    }

    /// <summary>
    /// Runs the grammar in a new folder (output root "out"); checks the run succeeds and every written
    /// file parses as C#. Returns the written files' texts by path relative to the folder, with '/' separators.
    /// </summary>
    private static Dictionary<string, string> RunGrammarAndParse(string grammar, string[] args)
    {
      var folder = ProgramRunner.NewFolder("Mini.psi", grammar);

      var (exitCode, _, err) = ProgramRunner.Run(folder, new[] { "-s", "out" }.Concat(args).Append("Mini.psi").ToArray());
      Assert.True(exitCode == 0, err);

      var files = Directory.GetFiles(folder, "*.cs", SearchOption.AllDirectories)
        .ToDictionary(file => Path.GetRelativePath(folder, file).Replace('\\', '/'), File.ReadAllText);
      foreach (var name in files.Keys)
        ProgramRunner.AssertParsesAsCSharp(Path.Combine(folder, name));
      return files;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void InterfacesGoToTheInterfaceFolderAndSemanticOnesWithC(bool generateAll)
    {
      var files = RunAndParse(SourcePrefix, generateAll ? new[] { "-i", "iout", "-c" } : new[] { "-i", "iout" });

      Assert.Contains("Mini.Tree.ISourceFunctionDeclaration ContainingFunction { get; }", files["iout/Tree/ISourceBlock.cs"]);
      Assert.Contains("Mini.Tree.ISourceExpression SetCondition(Mini.Tree.ISourceExpression param);", files["iout/Tree/ISourceWhileStatement.cs"]);
      Assert.Contains("public partial interface ISourceStatement", files["iout/Tree/ISourceStatement.cs"]);
      // Private and abstract nonterminals get none, and no interface goes under the -s root.
      Assert.DoesNotContain("iout/Tree/ISourceParameterList.cs", files.Keys);
      Assert.DoesNotContain("iout/Tree/ISourceTypeReference.cs", files.Keys);
      Assert.DoesNotContain(files.Keys, name => name.StartsWith("out/Tree/I") && !name.StartsWith("out/Tree/Impl/"));

      var sourceInterfaces = files.Keys.Where(name => name.StartsWith("iout/Tree/ISource")).ToList();
      Assert.Equal(19, sourceInterfaces.Count);
      foreach (var name in sourceInterfaces)
        Assert.Equal(generateAll, files.ContainsKey(name.Replace("ISource", "I")));
      if (generateAll)
        Assert.Contains("Mini.Tree.ISourceBlock ToTreeNode();", files["iout/Tree/IBlock.cs"]);
    }

    [Fact]
    public void InterfaceBaseListsLeaveOutAnEmptyBaseElementName()
    {
      var files = RunGrammarAndParse(@"options {
  parserClassName = ""KvParser""; parserPackage = ""Kv""; tokenTypeClassName = ""KvTokenType"";
  psiInterfacePackageName = ""Kv.Tree""; psiStubsPackageName = ""Kv.Tree.Impl""; ""sourceInterfaceNamePrefix"" = ""Src"";
}
file : pair<PAIR, Pairs>* ;
pair options { hasSemanticInterface; interfaceBaseName = ""System.IComparable""; } : KEY<KEY, Key> EQ VALUE<VALUE, Value> ;", new string[0]);

      Assert.Contains("public partial interface ISrcPair\n  : Kv.Tree.IPair\n", files["out/ISrcPair.cs"].Replace("\r", ""));
      Assert.Contains("public partial interface IPair\n  : System.IComparable\n", files["out/IPair.cs"].Replace("\r", ""));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NodeClassesHaveGettersChildRolesAndWriteMethodsUnlessWorkingPsi(bool workingPsi)
    {
      var files = RunAndParse(workingPsi ? "generateWorkingPsi;" : "", new string[0]);

      var block = files["out/Tree/Impl/Block.cs"];
      Assert.Contains("public partial class Block : LengthCachingCompositePsiElement", block);
      Assert.Contains("public const short STATEMENT = ChildRole.LAST + 1;", block);
      Assert.Contains("case Mini.Tree.Impl.ElementType.WHILE_STATEMENT_NODE_TYPE_INDEX:", block);
      Assert.Contains("public JetBrains.MelbeTra.Psi.Tree.TreeNodeCollection<Mini.Tree.IStatement> Statements", block);
      Assert.Contains("visitor.VisitBlockNode(this, context);", block);
      Assert.Equal(!workingPsi, block.Contains("public Mini.Tree.IStatement AddStatementAfter(Mini.Tree.IStatement param, Mini.Tree.IStatement anchor)"));
      Assert.Equal(!workingPsi, block.Contains("public Mini.Tree.IStatement AddStatementBefore("));
      Assert.Equal(!workingPsi, block.Contains("public void RemoveStatement(Mini.Tree.IStatement param)"));
      // Setters come either way; an expression in two roles is told apart by walking the children.
      Assert.Contains("public virtual Mini.Tree.IBlock SetBody(Mini.Tree.IBlock param)", files["out/Tree/Impl/FunctionDeclaration.cs"]);
      Assert.Contains("if (current == child) return RIGHT;", files["out/Tree/Impl/AdditiveExpression.cs"]);
      // The write walks look at next, lists too; the adder's walk steps over nonterminal children
      // (statements) and finds the anchor among them.
      Assert.Contains("while ((next != null && next.NodeType == Mini.Parsing.MiniTokenType.COMMA))", files["out/Tree/Impl/FunctionDeclaration.cs"]);
      Assert.Equal(!workingPsi, block.Contains("if (current == (TreeElement) anchor) found = true;"));
      // 16 node classes beside ElementType and ElementBitsets: interfaces, abstract and private
      // nonterminals get none.
      Assert.Equal(18, files.Keys.Count(name => name.StartsWith("out/Tree/Impl/")));
      Assert.DoesNotContain("out/Tree/Impl/Statement.cs", files.Keys);
    }

    [Fact]
    public void ElementTypesAndElementBitsetsAreWritten()
    {
      var files = RunAndParse("", new string[0]);

      var elementType = files["out/Tree/Impl/ElementType.cs"];
      Assert.Contains("public static partial class ElementType", elementType);
      Assert.Contains("public const int ADDITIVE_EXPRESSION_NODE_TYPE_INDEX = 1000;", elementType);
      Assert.Contains("public static readonly WHILE_STATEMENT_INTERNAL WHILE_STATEMENT = new WHILE_STATEMENT_INTERNAL();", elementType);
      Assert.Contains("return new WhileStatement();", elementType);
      Assert.Contains("public static class ElementBitsets", files["out/Tree/Impl/ElementBitsets.cs"]);
      Assert.Contains("STATEMENT", files["out/Tree/Impl/ElementBitsets.cs"]);
    }

    [Fact]
    public void NavigatorsHaveGetByMethodsAndNodesTheExtrasGetters()
    {
      var files = RunAndParse(SourcePrefix + "\n\"semanticPsiElementClassFqName\" = \"Mini.Tree.ISemanticNode\";", new string[0],
                              ("statement<BODY, Body>", "statement<BODY, Body, type = \"semantic\">"),
                              ("&declaredType<TYPE, Type>", "&declaredType<RETURN_TYPE, ReturnType>"));

      // Semantic navigator, node navigator, and an interface's node navigator asking its members'.
      Assert.Contains("public static Mini.Tree.ISourceWhileStatement GetByBody(Mini.Tree.ISemanticNode param)", files["out/Tree/WhileStatementNavigator.cs"]);
      Assert.Contains("public static Mini.Tree.ISourceWhileStatement GetByCondition(Mini.Tree.ISourceExpression param)", files["out/Tree/SourceWhileStatementNavigator.cs"]);
      Assert.Contains("public static Mini.Tree.ISourceBlock GetByStatement(Mini.Tree.ISourceStatement param)", files["out/Tree/SourceBlockNavigator.cs"]);
      Assert.Contains("SourceVariableDeclarationNavigator.GetByReturnType(param);", files["out/Tree/SourceDeclarationNavigator.cs"]);
      // The extras getter climbs from a block to the function whose body it is.
      var block = files["out/Tree/Impl/Block.cs"];
      Assert.Contains("public Mini.Tree.ISourceFunctionDeclaration ContainingFunction", block);
      Assert.Contains("!= Mini.Tree.Impl.FunctionDeclaration.BODY)", block);
    }
  }
}
