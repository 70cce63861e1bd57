using System.Collections.Generic;
using System.Linq;
using JetBrains.MelbeTra.PsiGen;
using JetBrains.MelbeTra.PsiGen.Output;
using JetBrains.MelbeTra.PsiGen.Parsing;
using Xunit;

namespace PsiGen.Tests
{
  /// <summary>
  /// The output model as the program's own preparation fills it: Grammar.PrepareForPsiGeneration
  /// builds each nonterminal's generation information (stub class, source and semantic interfaces,
  /// navigators) out of GeneratedClass, GeneratedInterface, GeneratedGetter and
  /// GeneratedAdvancedGetter.
  /// </summary>
  [Collection("Program")]
  public class OutputModelTests
  {
    private const string Options = "options { psiInterfacePackageName = \"P\"; psiStubsPackageName = \"P.Impl\"; ";

    private static Grammar Prepare(string options, string definitions)
    {
      Grammar grammar = GrammarParsing.Parse(Options + options + " }\n" + definitions);
      Assert.True(grammar.ValidateParser());
      grammar.PrepareForPsiGeneration();
      Assert.False(grammar.GetDiagnostics().HasErrors());
      return grammar;
    }

    private static Nonterminal.GenerationInformation Info(Grammar grammar, string name) =>
      grammar.GetNonterminals().Single(nt => nt.Name == name).GetGenerationInfo();

    private static string Names(IEnumerable<GeneratedMethod> methods) => string.Join(" ", methods.Select(m => m.GetName()));

    private static string Typed(IEnumerable<GeneratedMethod> methods) =>
      string.Join(" ", methods.Select(m => m.GetName() + ":" + m.GetReturnType().Item1.GetGeneratedText() + (m.IsMultiple() ? "[]" : "")));

    private const string Statements = @"
file
  extras { get { methodName = ""Values"" path = <file:ITEM/decl:VALUE> interface = ""semantic"" }; }
  : item<ITEM, Items>* ;
interface item : decl | use ;
decl : DECL IDENT<NAME, Name> expr<VALUE, Value, type=""semantic"">? ;
use : USE IDENT<NAME, Name> ;
expr : NUMBER<NUM, Number> ;
";

    [Theory]
    [InlineData("", "Items Values AddItemBefore AddValueBefore AddItemAfter AddValueAfter RemoveItem RemoveValue", "Name Value ValueNode SetValue")]
    [InlineData("generateWorkingPsi;", "Items Values", "Name Value ValueNode SetValue")]
    public void PreparationGivesEachClassInterfaceAndNavigatorTheMethodsOfItsRolesAndGetters(string options, string fileStub, string declStub)
    {
      Grammar grammar = Prepare(options, Statements);
      Nonterminal.GenerationInformation file = Info(grammar, "file"), decl = Info(grammar, "decl"), item = Info(grammar, "item");

      // Stubs order by kind, then name; interfaces by name.
      Assert.Equal(fileStub, Names(file.StubClass.GetMethods()));
      Assert.Equal("GetByItem", Names(file.NodeNavigatorClass.GetMethods()));
      Assert.Equal("GetByValue", Names(file.NavigatorClass.GetMethods()));
      Assert.Equal(declStub, Names(decl.StubClass.GetMethods()));
      Assert.Equal("SetValue Value", Names(decl.SemanticInterface.GetMethods()));
      Assert.Equal("GetByValue", Names(decl.NavigatorClass.GetMethods()));

      // The interface nonterminal takes what its implementers share, and the implementer leaves
      // it to the super interface.
      Assert.Equal("Name", Names(item.SourceInterface.GetMethods()));
      Assert.Equal("ValueNode", Names(decl.SourceInterface.GetMethods()));
      Assert.Same(decl.SemanticInterface.GetMethods().Single(m => m.GetName() == "Value"), decl.StubClass.GetMethod("Value"));
    }

    private const string Implementers = @"
file : item<ITEM, Items>* ;
interface item : decl | use ;
decl : DECL IDENT<NAME, Name> {0} ;
use : USE IDENT<NAME, Name> {1} ;
expr : NUMBER<NUM, Number> ;
other : STRING<STR, Text> ;
";

    [Theory]
    [InlineData("expr<VALUE, Value>", "expr<VALUE, Value>", "Name:JetBrains.MelbeTra.Psi.Tree.ITokenNode SetValue:P.IExpr Value:P.IExpr", "GetByValue:P.IItem")]
    // The common type of IExpr and IOther is the source root (no name set); the navigation
    // methods take different parameter types, so they do not unify.
    [InlineData("expr<VALUE, Value>", "other<VALUE, Value>", "Name:JetBrains.MelbeTra.Psi.Tree.ITokenNode SetValue: Value:", "")]
    [InlineData("expr<VALUE, Value>", "", "Name:JetBrains.MelbeTra.Psi.Tree.ITokenNode", "")]
    public void InterfaceNonterminalGetsTheMethodsAllItsImplementersShareWithTheirCommonType(string declRole, string useRole, string itemSource, string itemNodeNavigator)
    {
      Grammar grammar = Prepare("", Implementers.Replace("{0}", declRole).Replace("{1}", useRole));
      Nonterminal.GenerationInformation item = Info(grammar, "item");
      Assert.Equal(itemSource, Typed(item.SourceInterface.GetMethods()));
      Assert.Equal(itemNodeNavigator, Typed(item.NodeNavigatorClass.GetMethods()));
    }

    /// <summary>
    /// Two roles with one getter name make one getter of their common type; a getter declared in
    /// extras keeps its name against a role getter. Either way the stub holds the very method its
    /// interface holds.
    /// </summary>
    [Theory]
    [InlineData("both : decl<X, Thing> | use<Y, Thing> ;", "both", "GeneratedGetter:Thing:P.IItem GeneratedSetter:SetThing:P.IItem")]
    [InlineData("named extras { get { methodName = \"Name\" path = <named:NAME> }; } : IDENT<NAME, Name> ;", "named", "GeneratedAdvancedGetter:Name:JetBrains.MelbeTra.Psi.Tree.ITokenNode")]
    public void MethodsOfOneNameAreJoinedIntoOne(string definition, string name, string stub)
    {
      Grammar grammar = Prepare("", Implementers.Replace("{0}", "").Replace("{1}", "") + definition);
      Nonterminal.GenerationInformation info = Info(grammar, name);
      Assert.Equal(stub, string.Join(" ", info.StubClass.GetMethods().Select(m => m.GetType().Name + ":" + Typed(new[] { m }))));
      foreach (GeneratedMethod method in info.StubClass.GetMethods())
        Assert.Same(method, info.SourceInterface.GetMethods().Single(m => m.GetName() == method.GetName()));
    }

    /// <summary>
    /// An extras getter: climbing only (bottom-up) gives no navigation method and no write
    /// methods; returnType names a nonterminal or is taken as it stands; interface = "semantic"
    /// puts it on the semantic interface.
    /// </summary>
    [Theory]
    [InlineData("<file:ITEM>", "source Owner:P.IFile / ")]
    [InlineData("<file:ITEM> returnType = \"item\"", "source Owner:P.IItem / ")]
    [InlineData("<file:ITEM> returnType = \"System.Object\"", "source Owner:System.Object / ")]
    [InlineData("<decl:VALUE>", "source Owner:P.IExpr SetOwner:P.IExpr / GetByOwner")]
    [InlineData("<decl:VALUE> interface = \"semantic\"", "semantic Owner: SetOwner: / GetByOwner")]
    public void ExtrasGetterFollowsItsPath(string pathAndOptions, string expected)
    {
      Grammar grammar = Prepare("", Implementers.Replace("{1}", "").Replace("decl :", "decl extras { get { methodName = \"Owner\" path = " + pathAndOptions + " }; } :").Replace("{0}", "expr<VALUE, Value>?"));
      Nonterminal.GenerationInformation decl = Info(grammar, "decl");
      string where = decl.SemanticInterface.GetMethods().Any(m => m.GetName() == "Owner") ? "semantic " : "source ";
      Assert.Equal(expected, where + Typed(decl.StubClass.GetMethods().Where(m => m.GetName().Contains("Owner"))) + " / "
                             + Names(decl.NavigatorClass.GetMethods().Concat(decl.NodeNavigatorClass.GetMethods()).Where(m => m.GetName().Contains("Owner"))));
    }

    /// <summary>A semantic getter's path ending in a role the nonterminal lacks is reported, and preparation goes on.</summary>
    [Fact]
    public void ExtrasGetterToAMissingRoleIsReported()
    {
      Grammar grammar = GrammarParsing.Parse(Options + " }\n" + Implementers.Replace("{0}", "").Replace("{1}", "")
        .Replace("decl :", "decl extras { get { methodName = \"Owner\" path = <decl:NOPE> interface = \"semantic\" }; } :"));
      Assert.True(grammar.ValidateParser());
      grammar.PrepareForPsiGeneration();
      Assert.Contains(grammar.GetDiagnostics().GetErrors(), e => e.GetText().EndsWith("Nonterminal decl does not have children with role NOPE"));
    }
  }
}
