/*
 * Represents one grammar nonterminal and turns it into generated text: parser functions, PSI
 * interfaces, stub classes, navigators, visitor members, bitsets and tests, each built by filling
 * an NVelocity context and expanding a named template through a CodeWriter. Interface nonterminals
 * list other nonterminals in their rule, and those become their extending nonterminals; super
 * nonterminals are found by the reverse scan over every nonterminal of the grammar.
 * GenerationInformation collects the generated methods: concrete nonterminals build it from their
 * rule's roles, and interfaces reduce their extending nonterminals' information to a common part.
 * Labels, extending and super nonterminals, the name-to-type map and role data are computed lazily
 * and cached. A non-null ResultNonterminal redirects most naming and hierarchy queries to the
 * nonterminal it points to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Multilevel;
using JetBrains.MelbeTra.PsiGen.Output;
using JetBrains.MelbeTra.PsiGen.Rules;
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen
{
  public class Nonterminal : Symbol
  {
    /// <summary>
    /// Bound to this nonterminal in the constructor; GenerateParser uses it whenever no
    /// MultilevelParserGenerator has been assigned.
    /// </summary>
    private readonly MyParserBodyGenerator myParserBodyGenerator;
    /// <summary>
    /// Filled on the first GetExtendingNonterminals call, and only for interfaces; ResetCachedData
    /// clears it.
    /// </summary>
    private Nonterminal[] myCachedExtendingNonterminals;
    /// <summary>
    /// Filled once by GetLabels or PrepareToTransform. ResetCachedData does not clear it, so the
    /// first computed list stays in use for the object's lifetime.
    /// </summary>
    private List<Label> myCachedLabels;
    private Dictionary<String, INamedValueType> myCachedNameToTypeMap;
    /// <summary>
    /// Stays null while RoleParameters is non-empty, because CanCacheRoleInfo then forbids caching
    /// and every call recomputes.
    /// </summary>
    private RoleInfo myCachedRoleInfo;
    private List<Role> myCachedRoleList;
    /// <summary>
    /// Set at the end of CalcGenerationInfo. Interfaces reach the same extending nonterminal
    /// through several paths, and the flag makes later calls return the stored information instead
    /// of joining the roles in a second time.
    /// </summary>
    private bool myGenerationInfoBuilt;
    /// <summary>
    /// Write-only from outside; only GeneratePsiStub reads it, to choose a different implements
    /// list and to set the "fakestub" flag.
    /// </summary>
    private bool myIsFakeStub;
    private bool myIsInterface;
    /// <summary>
    /// Null means not yet computed. CalcSuperNonterminals fills it, and ResetCachedData clears it.
    /// </summary>
    private Nonterminal[] mySuperNonterminals;
    /// <summary>
    /// Receives the grammar path of every advanced getter added through
    /// GenerationInformation.AddAdvancedGetter; ValidatePsi checks each path.
    /// </summary>
    private readonly List<Grammar.Path> myGrammarPaths = new List<Grammar.Path>();
    /// <summary>
    /// Filled by the Preprocess visitors of other nonterminals whose rules refer to this one;
    /// GetInEdges turns each entry into a grammar edge.
    /// </summary>
    private readonly List<Rule> myReferencedRules = new List<Rule>();
    /// <summary>
    /// Starts as an empty array, so every loop over the parameters works before any parameters are
    /// assigned.
    /// </summary>
    private NonterminalParameter[] myParameters = new NonterminalParameter[0];
    /// <summary>
    /// Starts as a NotDefinedRule, so IsUndefined stays true until a real rule is assigned.
    /// </summary>
    private Rule myRule = new NotDefinedRule();
    /// <summary>
    /// Filled by PrepareToGenerateVisit of sub nonterminals that have several super nonterminals
    /// and no single one to choose; a non-empty set marks this interface's visit member as
    /// obsolete.
    /// </summary>
    private readonly HashSet<String> myVisitorDisambiguationNodeNames = new HashSet<String>();

    /// <summary>
    /// The follow sets and role parameters start empty rather than null, so later set operations
    /// and the length checks in CanCacheRoleInfo work before any options are applied.
    /// GenerationInfo starts as empty information owned by this nonterminal; CalcGenerationInfo
    /// later replaces it for interfaces.
    /// </summary>
    public Nonterminal(String name) : base(name)
    {
      this.NotInFollows = new HashSet<TerminalOccurrence>();
      this.AdditionalFollows = new HashSet<TerminalOccurrence>();
      this.RoleParameters = new String[0];

      this.myParserBodyGenerator = new MyParserBodyGenerator(this);
      this.GenerationInfo = new GenerationInformation(this);
    }

    public bool IsCustomParseFunction { get; set; }

    public GenerationInformation GenerationInfo { get; private set; }

    public bool IsSemanticDeclaration { get; set; }

    public bool IsNoInternalParseFunction { get; set; }

    public bool IsCustomToString { private get; set; }

    public bool IsInheritableImpl { get; set; }

    public bool IsCustomConstructor { get; set; }

    public String InterfaceName { get; set; }

    public bool OverrideGetters { get; set; }

    public bool PreCheckExpected { get; set; }

    /// <summary>
    /// The setter sets the rule's Owner back to this nonterminal. A null value is stored, but it
    /// then has no owner to set.
    /// </summary>
    public Rule Rule
    {
      get { return myRule; }
      set
      {
        myRule = value;
        if (myRule != null)
          myRule.Owner = this;
      }
    }

    public NonterminalParameter[] Parameters
    {
      get { return myParameters; }
      set {
        myParameters = value;
      }
    }

    public bool IsExpectedSymbol { get; set; }

    public String[] RoleParameters { get; set; }

    /// <summary>
    /// Setting true marks the rule that is current at that moment as skipped in the tree. A rule
    /// assigned through Rule later does not get the mark from here.
    /// </summary>
    public bool IsInterface
    {
      get { return myIsInterface; }
      set {
        myIsInterface = value;
        if (myIsInterface) {
          myRule.SetSkipInTree(true);
        }
      }
    }

    public bool IsAbstract { get; set; }

    public bool IsPrivate { get; set; }

    public bool ErrorHandling { get; set; }

    public bool IsCustomImpl { get; set; }

    public bool IsCustomInterface { get; set; }

    public bool IsCustomNavigator { get; set; }

    public bool IsFakeStub
    {
      set { myIsFakeStub = value; }
    }

    public String StubBase
    {
      private get; set;
    }

    public String CustomElementType { get; set; }

    public MultilevelParserGenerator MultilevelParserGenerator { get; set; }

    public String CustomElementTypeSet { get; set; }

    public String CustomVisitMethodName { get; set; }

    public HashSet<TerminalOccurrence> AdditionalFollows { get; }

    public HashSet<TerminalOccurrence> NotInFollows { get; set; }

    public Nonterminal ResultNonterminal { get; set; }

    public String InterfaceBase
    {
      private get; set;
    }

    public bool HasExternalSemanticInterface { get; set; }

    public bool IsNoInterface { get; set; }

    public bool GenFirstBitset { get; set; }

    public bool IsParsingContext { get; set; }

    /// <summary>
    /// Joins the stub package and the stub name with a dot, for example "Pkg" and "FooStub" give
    /// "Pkg.FooStub".
    /// </summary>
    public String GetFqPsiStubName()
    {
      return this.Grammar.Options.PsiStubsPackageName + "." + GetPsiStubName();
    }

    /// <summary>
    /// Appends "Navigator" to the source interface name before undecorating it, so the node
    /// navigator follows the source interface's naming and not the semantic one's.
    /// </summary>
    public String GetPsiNodeNavigatorName()
    {
      return EnvironmentNames.UndecorateInterfaceName(GetSourcePsiInterfaceName() + "Navigator");
    }

    public String[] GetPhantoms()
    {
      return myRule.GetPhantoms();
    }

    private void AddReferencedRule(Rule rule)
    {
      myReferencedRules.Add(rule);
    }

    /// <summary>
    /// Linear, case-sensitive search by name that returns the first matching index, or -1 when no
    /// parameter has that name.
    /// </summary>
    public int GetParameterPosition(String parameterName)
    {
      for (int i = 0; i < myParameters.Length; i++) {
        if (myParameters[i].GetName().Equals(parameterName)) {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Searches GetLabels, so for an interface it tests the labels gathered from its extending
    /// nonterminals and not labels of its own rule.
    /// </summary>
    public bool IsLabelDefined(String name)
    {
      foreach (Label label in GetLabels()) {
        if (label.GetName().Equals(name)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// A non-interface gets a new empty array on each call. An interface computes its list once and
    /// returns the cached array until ResetCachedData runs.
    /// </summary>
    public Nonterminal[] GetExtendingNonterminals()
    {
      return myIsInterface ? myCachedExtendingNonterminals ?? (myCachedExtendingNonterminals =
        CalculateExtendingNonterminals()) : new Nonterminal[0];
    }

    /// <summary>
    /// Clears the caches that depend on the grammar's shape. The label cache, the built generation
    /// information and its guard flag are left as they are.
    /// </summary>
    public void ResetCachedData()
    {
      myCachedExtendingNonterminals = null;
      myCachedNameToTypeMap = null;
      myCachedRoleInfo = null;
      myCachedRoleList = null;
      mySuperNonterminals = null;
    }

    /// <summary>
    /// Reduces the interface's rule to the nonterminals it refers to directly, in the order of the
    /// rule. A nonterminal referenced twice appears twice in the result.
    /// </summary>
    private Nonterminal[] CalculateExtendingNonterminals()
    {
      if (!myIsInterface) {
        return null;
      }

      List<NonterminalRule> rules = new List<NonterminalRule>();
      GetExtendingNonterminalRules(this.myRule, rules);

      List<Nonterminal> result = new List<Nonterminal>();
      foreach (NonterminalRule rule in rules) {        
        result.Add(rule.GetNonterminal());
      }
      return result.ToArray();
    }

    /// <summary>
    /// Walks the rule tree. A NonterminalRule is a leaf and is taken unless it is user-marked
    /// skip-in-tree; any other rule so marked hides its whole subtree; other rules recurse into
    /// their subrules. For an interface rule with alternatives A and B, both NonterminalRules, the
    /// result is [A, B].
    /// </summary>
    private void GetExtendingNonterminalRules(Rule rule, List<NonterminalRule> result)
    {
      if (rule is NonterminalRule) {
        NonterminalRule r = (NonterminalRule) rule;
        if (!r.IsUserSkipInTree()) {
          result.Add(r);
        }
      }
      else {
        if (rule.IsUserSkipInTree()) {
          return;
        }
        foreach (Rule subrule in rule.SubRules) {
          GetExtendingNonterminalRules(subrule, result);
        }
      }
    }

    /// <summary>
    /// Gathers the parameter names and the labels read directly from the current rule, bypassing
    /// the label cache. GenerateParserFunction uses the result to decide which phantoms may be
    /// emitted.
    /// </summary>
    private HashSet<String> GetDeclaredLabels()
    {
      HashSet<String> result = new HashSet<String>();
      foreach (NonterminalParameter parameter in myParameters) {
        result.Add(parameter.GetName());
      }
      List<Label> labels = new List<Label>();
      myRule.Labels(labels);
      foreach (Label label in labels) {
        result.Add(label.GetName());
      }
      return result;
    }

    public void First(HashSet<TerminalOccurrence> result)
    {
      myRule.First(result);
    }

    public bool FirstHasEpsilon()
    {
      return myRule.FirstHasEpsilon();
    }

    /// <summary>
    /// Shared by the source and semantic interface generators. They differ in the interface name,
    /// the extends list, the toTreeNode flag (passed as "yes" or "no") and the GeneratedInterface
    /// whose method prototypes fill "getters".
    /// </summary>
    private void GeneratePsiInterfaceStub
        (CodeWriter printer, String interfaceName, String extendsList, bool generateToTreeNode, GeneratedInterface generatedInterface)
    {
      GrammarOptions options = this.Grammar.Options;

      NVelocity.VelocityContext context = new NVelocity.VelocityContext();
      context.Put("istubpackage", options.PsiInterfacePackageName);
      context.Put("istubname", interfaceName);
      context.Put("extend", extendsList);
      context.Put("getters", generatedInterface.GenerateMethodPrototypes(printer));
      context.Put("toTreeNode", generateToTreeNode ? "yes" : "no");
      context.Put("sourceInterface", GetFqSourcePsiInterfaceName());

      printer.ExpandTemplate("PsiInterface", context);
    }

    /// <summary>
    /// The extends list is the comma-joined fully qualified source interfaces of all super
    /// nonterminals, or the PSI element class when there are none. When a semantic interface
    /// exists, its name is appended after a comma with no space, for example "p.IA, p.IB,p.Foo".
    /// </summary>
    public void GenerateSourcePsiInterfaceStub(CodeWriter printer)
    {
      String extends_ = "";
      Nonterminal[] supers = GetSuperNonterminals();
      bool first = true;
      foreach (Nonterminal super in supers) {
        if (!first) {
          extends_ += ", ";
        }
        extends_ += super.GetFqSourcePsiInterfaceName();
        first = false;
      }
      if ("".Equals(extends_)) {
        extends_ = EnvironmentNames.PsiElementClassFQName;
      }
      if (HasSemanticInterface()) {
        extends_ = ("".Equals(extends_) ? "" : extends_ + ",") + GetFqSemanticPsiInterfaceName();
      }
      GeneratePsiInterfaceStub(printer, GetSourcePsiInterfaceName(), extends_, false, GenerationInfo.SourceInterface);
    }

    /// <summary>
    /// Each super contributes its nearest ancestor that has a semantic interface, and supers with
    /// no such ancestor are skipped. When none contribute, the semantic PSI element class is used.
    /// A set InterfaceBase is appended last.
    /// </summary>
    public void GenerateSemanticPsiInterfaceStub(CodeWriter printer)
    {
      String extends_ = "";
      Nonterminal[] supers = GetSuperNonterminals();
      bool first = true;
      foreach (Nonterminal super in supers) {
        Nonterminal nonterminal = super.GetSemanticSuperNonterminal();
        if (nonterminal != null) {
          if (!first) {
            extends_ += ", ";
          }
          extends_ += nonterminal.GetFqSemanticPsiInterfaceName();
          first = false;
        }
      }
      if (extends_.Equals("")) {
        extends_ = EnvironmentNames.SemanticPsiElementClassFqName;
      }
      if (InterfaceBase != null) {
        extends_ = (extends_.Equals("") ? "" : extends_ + ", ") + InterfaceBase;
      }
      GeneratePsiInterfaceStub(printer, GetSemanticPsiInterfaceStubName(), extends_, true, GenerationInfo.SemanticInterface);
    }

    /// <summary>
    /// Plain getters always qualify. Advanced getters qualify only when they are not bottom-up.
    /// AddImplicitMethods uses this to decide which methods get navigators, setters and adders.
    /// </summary>
    private static bool ProducesNavigationMethod(GeneratedMethod method)
    {
      return method is GeneratedGetter ||
             (method is GeneratedAdvancedGetter && !(((GeneratedAdvancedGetter) method).IsBottomUpGetter()));
    }

    /// <summary>
    /// Splits the infos into four parallel arrays and reduces each one to its common interface or
    /// class. The result's StubClass stays empty, and its constant-name maps are never filled.
    /// </summary>
    private static GenerationInformation FindCommonInfo(Nonterminal owner, GenerationInformation[] otherInfos)
    {
      GeneratedInterface[] sourceIfaces = new GeneratedInterface[otherInfos.Length];
      GeneratedInterface[] semanticIfaces = new GeneratedInterface[otherInfos.Length];
      GeneratedClass[] navigators = new GeneratedClass[otherInfos.Length];
      GeneratedClass[] nodeNavigators = new GeneratedClass[otherInfos.Length];

      for (int i = 0; i < otherInfos.Length; i++) {
        GenerationInformation otherInfo = otherInfos[i];
        sourceIfaces[i] = otherInfo.SourceInterface;
        semanticIfaces[i] = otherInfo.SemanticInterface;
        navigators[i] = otherInfo.NavigatorClass;
        nodeNavigators[i] = otherInfo.NodeNavigatorClass;
      }

      GenerationInformation commonInfo = new GenerationInformation(owner);
      commonInfo.SourceInterface = GeneratedInterface.FindCommonInterface(sourceIfaces);
      commonInfo.SemanticInterface = GeneratedInterface.FindCommonInterface(semanticIfaces);
      commonInfo.NavigatorClass = GeneratedClass.FindCommonClass(navigators);
      commonInfo.NodeNavigatorClass = GeneratedClass.FindCommonClass(nodeNavigators);
      return commonInfo;
    }

    public GenerationInformation GetGenerationInfo()
    {
      return GenerationInfo;
    }

    /// <summary>
    /// True when the computed semantic interface has at least one method, or when
    /// HasExternalSemanticInterface is set.
    /// </summary>
    public bool HasSemanticInterface()
    {
      return NeedGenerateSemanticInterface() || HasExternalSemanticInterface;
    }

    private bool NeedGenerateSemanticInterface()
    {
      return !GenerationInfo.SemanticInterface.IsEmpty();
    }

    /// <summary>
    /// Sets the owner of every visited rule to this nonterminal and registers each reference to
    /// another nonterminal in that nonterminal's referenced-rule list.
    /// </summary>
    public void Preprocess()
    {
      myRule.Accept(new RuleVisitorPreprocess(this));
    }

    /// <summary>
    /// Private nonterminals and interfaces keep their rule as written; only public concrete rules
    /// are reduced.
    /// </summary>
    public void TransformRule()
    {
      if (!IsPrivate && !IsInterface) {
        myRule.Reduce();
      }
    }

    /// <summary>
    /// Auxiliary nonterminals (those with a ResultNonterminal), abstract ones and private ones get
    /// no information of their own here. An interface can still cause CalcGenerationInfo to run for
    /// them through its recursion.
    /// </summary>
    public void ComputeGenerationInfo()
    {
      if (IsAuxiliary() || IsAbstract || IsPrivate) {
        return;
      }
      CalcGenerationInfo();
    }

    /// <summary>
    /// Gives every stub method the return type of the super interface method with the same name, so
    /// the stub's signatures match the interfaces it implements.
    /// </summary>
    private void FixReturnTypes(GeneratedInterface superIface)
    {
      foreach (GeneratedMethod method in superIface.GetMethods()) {
        GenerationInfo.StubClass.GetMethod(method.GetName()).SetReturnType(method.GetReturnType());
      }
    }

    /// <summary>
    /// Computes the true return types first, so the implicit setters, adders and removers are
    /// created with final types. The implicit methods are added only when the target language
    /// supports writable interfaces.
    /// </summary>
    public void PropagateGenerationInfo()
    {
      if (IsAuxiliary() || IsAbstract || IsPrivate) {
        return;
      }

      GenerationInfo.CalcTrueTypes();
      
      if (TargetLanguage.GetTargetLanguageInfo().IsWriteInterfaceSupported()) {
        GenerationInfo.AddImplicitMethods();
      }
    }

    /// <summary>
    /// Unlike ComputeGenerationInfo, this step has no auxiliary, abstract or private guard. After
    /// the pull-up, a non-interface aligns its stub return types with the semantic and then the
    /// source interface of each super; for a name present in both, the source type is set last and
    /// remains.
    /// </summary>
    public void PullUpMethods()
    {
      GenerationInfo.CalcTrueTypes();
      GenerationInfo.PullUpMethods();
      if (!myIsInterface) {
        foreach (Nonterminal super in GetSuperNonterminals()) {
          FixReturnTypes((super.GetGenerationInfo()).SemanticInterface);
          FixReturnTypes((super.GetGenerationInfo()).SourceInterface);
        }
      }
    }

    /// <summary>
    /// The list flag is true if either side is a list, and the types are unified. For example, (T,
    /// false) and (U, true) give (T unified with U, true).
    /// </summary>
    public static Tuple<INamedValueType, bool> FindCommonType(Tuple<INamedValueType, bool> t1, Tuple<INamedValueType, bool> t2)
    {
      bool returnsList = t1.Item2 || t2.Item2;
      return new Tuple<INamedValueType, bool>(t1.Item1.UnifyType(t2.Item1), returnsList);
    }

    /// <summary>
    /// Same rule over a list: the flag is true if any element is a list, and all types go into one
    /// NamedValueTypeUtil.FindCommonType call.
    /// </summary>
    public static Tuple<INamedValueType, bool> FindCommonType(List<Tuple<INamedValueType, bool>> t)
    {
      bool returnsList = false;
      INamedValueType[] types = new INamedValueType[t.Count];
      for (int i = 0; i < t.Count; i++) {
        Tuple<INamedValueType, bool> type = t[i];
        if (type.Item2) {
          returnsList = true;
        }
        types[i] = type.Item1;
      }
      return new Tuple<INamedValueType, bool>(NamedValueTypeUtil.FindCommonType(types), returnsList);
    }

    public static Nonterminal FindCommonSuperNonterminal(Nonterminal[] nts)
    {
      if (nts.Length == 0) {
        return null;
      }

      Nonterminal first = nts[0];
      if (nts.Length == 1) {
        return first;
      }
      if (first.IsSuperNonterminalFor(nts)) {
        return first;
      }

      Nonterminal res = null;
      {
        var curr = new HashSet<Nonterminal>(first.GetSuperNonterminals());
        while (curr.Any()) {
          int count = 0;
          foreach (Nonterminal candidate in curr) {
            if (candidate.IsSuperNonterminalFor(nts)) {
              res = candidate;
              count++;
            }
          }
          if (count == 1) {
            return res;
          }
          res = null;

          var next = new HashSet<Nonterminal>();
          foreach (var c in curr) {
            foreach (var s in c.GetSuperNonterminals()) {
              next.Add(s);
            }
          }
          curr = next;
        }
      }
      return res;
    }

    /// <summary>
    /// True only when this covers every element. An empty array gives true.
    /// </summary>
    private bool IsSuperNonterminalFor(Nonterminal[] all)
    {
      foreach (Nonterminal candidate in all) {
        if (!IsSuperNonterminalFor(candidate)) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Convenience form of the array search for exactly two nonterminals.
    /// </summary>
    public static Nonterminal FindCommonSuperNonterminal(Nonterminal first, Nonterminal second)
    {
      return FindCommonSuperNonterminal(new[] {first, second});
    }

    /// <summary>
    /// Parameters go in first, and a repeated parameter name makes Dictionary.Add throw. A label
    /// adds its name when the name is new; when a name recurs with a different type, the entry
    /// becomes SOURCE_ROOT_TYPE. For example, label x typed A in one branch and B in another maps x
    /// to SOURCE_ROOT_TYPE. The map is cached until ResetCachedData.
    /// </summary>
    public Dictionary<String, INamedValueType> GetNameToTypeMap()
    {
      if (myCachedNameToTypeMap == null) {
        myCachedNameToTypeMap = new Dictionary<string, INamedValueType>();

        foreach (NonterminalParameter parameter in myParameters) {
          myCachedNameToTypeMap.Add(parameter.GetName(), parameter.GetType());
        }

        foreach (Label label in this.GetLabels()) {
          String name = label.GetName();
          INamedValueType type;
          if (!myCachedNameToTypeMap.TryGetValue(name, out type)) {
            myCachedNameToTypeMap.Add(name, label.GetType());
          }
          else if (!type.Equals(label.GetType())) {
            myCachedNameToTypeMap[name] = NamedValueTypeConsts.SOURCE_ROOT_TYPE;
          }
        }
      }

      return myCachedNameToTypeMap;
    }

    /// <summary>
    /// Role data is cached only when there are no role parameters, because with parameters each
    /// call recomputes it from the rule.
    /// </summary>
    private bool CanCacheRoleInfo()
    {
      return RoleParameters == null || RoleParameters.Length == 0;
    }

    /// <summary>
    /// Computes the role data from the rule on each cache miss; the result is stored only when
    /// CanCacheRoleInfo allows it.
    /// </summary>
    private RoleInfo GetRoleInfo()
    {
      if (myCachedRoleInfo == null) {
        RoleInfo roleInfo = myRule.CalcRoleInfo();
        if (CanCacheRoleInfo()) {
          myCachedRoleInfo = roleInfo;
          return myCachedRoleInfo;
        }
        return roleInfo;
      }
      else {
        return myCachedRoleInfo;
      }
    }

    /// <summary>
    /// When caching is allowed, a copy of the computed list is stored and returned, so later calls
    /// return that same stored list.
    /// </summary>
    private List<Role> GetRoles()
    {
      if (myCachedRoleList == null) {
        List<Role> roleList = new List<Role>();
        myRule.Roles(roleList);
        if (CanCacheRoleInfo()) {
          myCachedRoleList = new List<Role>();
          foreach (var role in roleList) {
            myCachedRoleList.Add(role);
          }
          return myCachedRoleList;
        }
        return roleList;
      }
      else {
        return myCachedRoleList;
      }
    }

    /// <summary>
    /// A concrete nonterminal joins getters built from its roles into the existing GenerationInfo,
    /// so methods already present, such as advanced getters, stay. An interface first builds the
    /// information of every extending nonterminal, recursively and without the abstract or private
    /// guard, and then replaces its own with their common part.
    /// </summary>
    private GenerationInformation CalcGenerationInfo()
    {
      if (myGenerationInfoBuilt) {
        return GenerationInfo;
      }         
      
      List<NonterminalRule> rules = new List<NonterminalRule>();
      GetExtendingNonterminalRules(this.myRule, rules);

      if (!IsInterface) {
        GenerationInformation info = new GenerationInformation(this);
        List<Role> roleList = GetRoles();
        info.AddRoles(roleList);
        GenerationInfo.JoinWith(info);
      }
      else {        
        GenerationInformation[] otherInfos = new GenerationInformation[rules.Count];
        for (int i = 0; i < rules.Count; i++) {
          NonterminalRule rule = rules[i];          
          otherInfos[i] = rule.GetNonterminal().CalcGenerationInfo();
        }
        GenerationInfo = FindCommonInfo(this, otherInfos);
      }
      myGenerationInfoBuilt = true;
      return GenerationInfo;
    }

    /// <summary>
    /// Computes the labels once and caches them.
    /// </summary>
    private List<Label> GetLabels()
    {
      return myCachedLabels ?? (myCachedLabels = CalculateLabels());
    }

    /// <summary>
    /// Fills the label cache now. Because the cache is never rebuilt, the rule's shape at the first
    /// call decides which labels are seen later.
    /// </summary>
    public void PrepareToTransform()
    {
      GetLabels();
    }

    /// <summary>
    /// A concrete nonterminal takes the labels of its own rule. An interface starts from the label
    /// set of its first extending nonterminal and merges each next one in with AddRangePsiGen. An
    /// interface with no extending nonterminals gets an empty list.
    /// </summary>
    private List<Label> CalculateLabels()
    {
      List<Label> labelList = new List<Label>();
      if (!myIsInterface) {
        myRule.Labels(labelList);
      }
      else
      {
          HashSet<Label> labels = null;
          List<NonterminalRule> rules = new List<NonterminalRule>();
          GetExtendingNonterminalRules(myRule, rules);
          foreach (NonterminalRule rule in rules) {
            HashSet<Label> labelSet = new HashSet<Label>(rule.GetNonterminal().GetLabels());
            if (labels == null) {
              labels = labelSet;
            }
            else {
              labels.AddRangePsiGen(labelSet);
            }
          }
          if (labels != null) {
            labelList.AddRange(labels);
          }
      }
      return labelList;
    }

    /// <summary>
    /// With reflection disabled, the role name is upper-cased and tested against the configured
    /// prefix, so the match ignores the role's case but not the prefix's case. Otherwise
    /// GeneratedNames decides.
    /// </summary>
    private bool IsPublicChildRole(String childRole)
    {
      if (this.Grammar.Options.DisableReflection) {
        return childRole.ToUpper().StartsWith(this.Grammar.Options.PublicChildRolePrefix);
      }
      return GeneratedNames.IsPublicRole(childRole);
    }

    /// <summary>
    /// Builds the stub class from options, names and the computed generation information. The
    /// "abstract" flag is "yes" exactly when the stub is not fake and IsCustomImpl is set.
    /// </summary>
    public void GeneratePsiStub(CodeWriter printer)
    {
      GrammarOptions o = this.Grammar.Options;

      NVelocity.VelocityContext context = new MyVelocityContext();
      context.Put("stubpackage", o.PsiStubsPackageName);
      context.Put("parserpackage", o.ParserPackage);
      context.Put("interfacepackage", o.PsiInterfacePackageName);
      context.Put("visitorClassName", o.VisitorClassName);
      context.Put("visitsuffix", o.VisitorMethodSuffixName);
      bool hasCustomSuper = !myIsFakeStub && (!GetSourcePsiInterfaceName().Equals(GetSourcePsiInterfaceName()) || IsCustomImpl);
      String stubBase = GetStubBase();

      context.Put("abstract", hasCustomSuper ? "yes" : "no");
      context.Put("sealed", "no");
      context.Put("name", GetPsiStubName());
      context.Put("super", stubBase);

      // A fake stub always implements the interface from the PSI interface package, even when the
      // interface is custom. A real stub also implements the semantic interface when one exists
      // and the options separate the hierarchies.
      String extendsList;
      if (!myIsFakeStub) {
        extendsList = GetFqSourcePsiInterfaceName();
        if (HasSemanticInterface() && Grammar.Options.SeparateHierarchies) {
          extendsList = extendsList + ", " + GetFqSemanticPsiInterfaceName();
        }
      }
      else {
        extendsList = this.Grammar.Options.PsiInterfacePackageName + "." + GetSourcePsiInterfaceName();
      }
      context.Put("semantic", HasSemanticInterface() ? "yes" : "no");
      if (extendsList != null) {
        context.Put("implist", extendsList);
      }
      context.Put("custom", IsCustomImpl ? "yes" : "no");
      context.Put("fakestub", myIsFakeStub ? "yes" : "no");

      context.Put("eltypeiface", o.ElementTypeInterfaceName);
      context.Put("eltype", this.GetElementType());

      context.Put("generateToString", IsCustomToString ? "no" : "yes");
      context.Put("generateConstructor", IsCustomConstructor ? "no" : "yes");
      context.Put("suppressVisitor", this.Grammar.Options.SuppressVisitor ? "yes" : "no");


      // Emits one constant per distinct constant name. A public role refers to the child role
      // class by name. Any other role gets LAST plus its one-based position in the full role list,
      // duplicates counted, so numbers can skip. For roles [A, A, B] with B not public, B becomes
      // "LAST + 3".
      List<String> constList = new List<String>();

      List<Role> rolelist = GetRoles();
      HashSet<String> constSet = new HashSet<String>();
      for (int i = 0; i < rolelist.Count; i++) {
        Role role = rolelist[i];
        String constName = role.ConstantName;
        if (constSet.Contains(constName))
          continue;
        String roleString;
        if (!IsPublicChildRole(constName)) {
          roleString = this.Grammar.Options.PublicChildRoleClass + ".LAST + " + (i + 1);
        }
        else {
          roleString = this.Grammar.Options.PublicChildRoleClass + "." + constName;
        }
        constList.Add(constName + " = " + roleString);
        constSet.Add(constName);
      }

      // Cached fields come from two places: roles carrying the cached parameter, and cached
      // advanced getters of the stub class. "generateCache" is "yes" as soon as either adds one.
      List<String> cachedFieldsList = new List<string>();
      List<String> resetCachedFieldsList = new List<string>();
      List<String> cachedDeclarations = new List<string>();

      foreach (var role in rolelist) {
        Object cached = role.GetNamedParameter(Role.CACHED_PARAMETER);
        if (cached != null) {
          Tuple<INamedValueType, bool> getterType = role.GetGetterType();
          String cacheName = role.GetCacheName();
          AddCache(cachedFieldsList, cacheName, cachedDeclarations, resetCachedFieldsList, getterType);
        }
      }

      foreach (GeneratedMethod method in GenerationInfo.StubClass.GetMethods()) {
        GeneratedAdvancedGetter agetter = method as GeneratedAdvancedGetter;
        if (agetter != null && agetter.IsCached()) {
          AddCache(cachedFieldsList, agetter.GetCacheName(), cachedDeclarations, resetCachedFieldsList, agetter.GetReturnType());
        }
      }

      context.Put("generateCache", cachedFieldsList.Any() ? "yes" : "no");
      context.Put("resetCachedFields", resetCachedFieldsList);
      context.Put("cachedFieldDeclarations", cachedDeclarations);
      context.Put("constlist", constList);

      context.Put("getchildrole", GenerateGetChildRole(printer));

      GeneratedClass stubClass = GenerationInfo.StubClass;
      context.Put("fields", stubClass.GetFields());
      context.Put("getterlist", stubClass.GenerateMethods(printer));
      context.Put("ifacename", GetSemanticPsiInterfaceName());
      context.Put("visitname", GetVisitMethodName());
      context.Put("toTreeNodeList", GenerateSpecificToTreeNodeList(printer, new List<string>()));
      context.Put("namespaceImports", o.NamespaceImports);
      context.Put("acceptModifier", o.AcceptModifier);

      printer.ExpandTemplate("Nonterminal.PsiStub", context);
    }

    /// <summary>
    /// For cache name c of type T it declares "private T c;" and "private volatile bool cValid;",
    /// and its reset lines clear the validity flag before the value.
    /// </summary>
    private static void AddCache(List<String> cachedNamesList, String cacheName,
      List<String> cachedDeclarationsList, List<String> resetCachedFieldsList,
      Tuple<INamedValueType, bool> getterType)
    {
      cachedNamesList.Add(cacheName);

      String returnType = GeneratedMethod.GenerateReturnType(getterType);
      cachedDeclarationsList.Add("private " + returnType + " " + cacheName + ";");
      cachedDeclarationsList.Add("private volatile bool " + cacheName + "Valid;");
      resetCachedFieldsList.Add(cacheName + "Valid = false;");
      resetCachedFieldsList.Add(cacheName + " = default;");
    }

    /// <summary>
    /// Adds this nonterminal's conversion text first and then recurses through the super
    /// nonterminals depth-first into the same list. Text already present is skipped, so shared
    /// ancestors appear once.
    /// </summary>
    private List<String> GenerateSpecificToTreeNodeList(CodeWriter printer, List<String> result)
    {
      GenerateSpecificToTreeNodeImpl(result, printer);

      foreach (Nonterminal super in GetSuperNonterminals()) {
        super.GenerateSpecificToTreeNodeList(printer, result);
      }
      return result;
    }

    /// <summary>
    /// Only nonterminals with a semantic interface contribute; the template receives the fully
    /// qualified source and semantic interface names.
    /// </summary>
    private void GenerateSpecificToTreeNodeImpl(List<String> result, CodeWriter printer)
    {
      if (HasSemanticInterface()) {
        NVelocity.VelocityContext context = new NVelocity.VelocityContext();
        context.Put("sourceInterface", GetFqSourcePsiInterfaceName());
        context.Put("semanticInterface", GetFqSemanticPsiInterfaceName());

        String text = printer.ExpandTemplateToString("Nonterminal.ToTreeNode", context);
        if (!result.Contains(text)) {
          result.Add(text);
        }
      }
    }

    /// <summary>
    /// Starts from the representing nonterminal and climbs while the current one is marked
    /// IsNoInterface, each time through the single super of its representing nonterminal. Zero or
    /// several supers end the climb with null.
    /// </summary>
    private Nonterminal GetInterfaceNonterminal()
    {
      Nonterminal result = GetRepresentingNonterminal();
      while (result != null && result.IsNoInterface) {
        result = result.GetRepresentingNonterminal().GetSuperNonterminal();
      }
      return result;
    }

    /// <summary>
    /// For a representative named "foo", the name is the PSI prefix, the source prefix, "Foo" and
    /// the source suffix, decorated. When the climb finds no interface nonterminal, the PSI element
    /// class name is used.
    /// </summary>
    public String GetSourcePsiInterfaceName()
    {
      if (ResultNonterminal != null) {
        return ResultNonterminal.GetSourcePsiInterfaceName();
      }
      Nonterminal repr = GetInterfaceNonterminal();
      if (repr == null) {
        return EnvironmentNames.PsiElementClassFQName;
      }
      return EnvironmentNames.DecorateInterfaceName(EnvironmentNames.PSIClassesPrefix +
                                                    EnvironmentNames.SourceInterfaceNamePrefix + repr.Name.FirstUpper() +
                                                    EnvironmentNames.SourceInterfaceNameSuffix);
    }

    /// <summary>
    /// The climb only decides the fallback. The name itself is always built from this nonterminal's
    /// own Name.
    /// </summary>
    private String GetSemanticPsiInterfaceName()
    {
      if (ResultNonterminal != null) {
        return ResultNonterminal.GetSemanticPsiInterfaceName();
      }
      Nonterminal repr = GetInterfaceNonterminal();
      if (repr == null) {
        return EnvironmentNames.SemanticPsiElementClassFqName;
      }
      return EnvironmentNames.DecorateInterfaceName(EnvironmentNames.PSIClassesPrefix + Name.FirstUpper());
    }

    /// <summary>
    /// An abstract nonterminal returns InterfaceName as configured. Other nonterminals qualify the
    /// source name with the custom interface package when IsCustomInterface is set, and with the
    /// PSI interface package otherwise.
    /// </summary>
    public String GetFqSourcePsiInterfaceName()
    {
      if (ResultNonterminal != null) {
        return ResultNonterminal.GetFqSourcePsiInterfaceName();
      }
      if (IsAbstract) {
        return InterfaceName;
      }
      if (!IsCustomInterface) {
        return this.Grammar.Options.PsiInterfacePackageName + "." + GetSourcePsiInterfaceName();
      }
      else {
        return this.Grammar.Options.CustomInterfacePackage + "." + GetSourcePsiInterfaceName();
      }
    }

    public String GetFqNonCustomSemanticPsiInterfaceName()
    {
      if (ResultNonterminal != null) {
        return ResultNonterminal.GetFqNonCustomSemanticPsiInterfaceName();
      }
      if (!IsCustomInterface) {
        return this.Grammar.Options.PsiInterfacePackageName + "." + GetSemanticPsiInterfaceName();
      }
      else {
        return this.Grammar.Options.CustomInterfacePackage + "." + GetSemanticPsiInterfaceName();
      }
    }

    /// <summary>
    /// Since the stub name equals the semantic interface name, this gives the same text as
    /// GetFqNonCustomSemanticPsiInterfaceName.
    /// </summary>
    private String GetFqSemanticPsiInterfaceName()
    {
      if (ResultNonterminal != null) {
        return ResultNonterminal.GetFqSemanticPsiInterfaceName();
      }
      if (!IsCustomInterface) {
        return this.Grammar.Options.PsiInterfacePackageName + "." + GetSemanticPsiInterfaceStubName();
      }
      else {
        return this.Grammar.Options.CustomInterfacePackage + "." + GetSemanticPsiInterfaceStubName();
      }
    }

    public String GetSemanticPsiInterfaceStubName()
    {
      return GetSemanticPsiInterfaceName();
    }

    /// <summary>
    /// With a custom implementation, "Stub" is appended to the semantic name before undecorating,
    /// so the generated stub and the custom implementation get different names.
    /// </summary>
    public String GetPsiStubName()
    {
      String stubName;
      if (IsCustomImpl) {
        stubName = GetSemanticPsiInterfaceName() + "Stub";
      }
      else {
        stubName = GetSemanticPsiInterfaceName();
      }
      return EnvironmentNames.UndecorateInterfaceName(stubName);
    }

    public String GetPsiNavigatorName()
    {
      return EnvironmentNames.UndecorateInterfaceName(GetSemanticPsiInterfaceName() + "Navigator");
    }

    public String GetPsiCustomImplName()
    {
      return EnvironmentNames.UndecorateInterfaceName(GetSemanticPsiInterfaceName() + EnvironmentNames.CustomImplSuffix);
    }

    private String GetFqPsiCustomImplName()
    {
      return this.Grammar.Options.CustomImplPackage + "." + GetPsiCustomImplName();
    }

    /// <summary>
    /// Upper-cases only the first character, so Name must not be empty.
    /// </summary>
    private String GetVisitMethodName()
    {
      return Char.ToUpper(Name[0]) + Name.Substring(1);
    }

    /// <summary>
    /// For Name "fooBar" and prefix P, the element type is "PFOO_BAR"; an abstract nonterminal gets
    /// a leading underscore, "_PFOO_BAR". An auxiliary one uses its result nonterminal's element
    /// type.
    /// </summary>
    public override String GetElementType()
    {
      if (ResultNonterminal != null) {
        return ResultNonterminal.GetElementType();
      }
      String elementType = Grammar.Options.ElementTypePrefix + CapitalizeName(Name);
      return (IsAbstract ? "_" : "") + elementType;
    }

    /// <summary>
    /// Puts an underscore before each upper-case letter and upper-cases everything, so "fooBar"
    /// gives "FOO_BAR" and "Foo" gives "_FOO".
    /// </summary>
    private static String CapitalizeName(String name)
    {
      StringBuilder sb = new StringBuilder();
      foreach (char cur in name) {
        if (Char.IsUpper(cur)) {
          sb.Append('_');
        }
        sb.Append(Char.ToUpper(cur));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Semantic declarations produce no parser text. A multilevel generator, when one is assigned,
    /// takes over from the ordinary parser function.
    /// </summary>
    public string GenerateParser(IGeneratorHelper helper, CodeWriter printer)
    {
      if (IsSemanticDeclaration) {
        return "";
      }
      if (MultilevelParserGenerator == null) {
        return GenerateParserFunction(myParserBodyGenerator, myIsInterface, helper, printer);
      }
      else {
        return MultilevelParserGenerator.GenerateParsers(helper, printer);
      }
    }

    /// <summary>
    /// With expected-token propagation enabled, the error element is created from the exception
    /// itself; otherwise only its message is passed.
    /// </summary>
    private String GenerateErrorElementFromExceptionCreation()
    {
      if (Grammar.Options.PropagateExpectedTokenTypes) {
        return "TreeElementFactory.CreateErrorElementWithExpectedTokens(error)";
      }
      else {
        return "TreeElementFactory.CreateErrorElement(error.Message)";
      }
    }

    public String GenerateElementCreation(CodeWriter printer)
    {
      NVelocity.VelocityContext context = new NVelocity.VelocityContext();

      context.Put("stubpackage", Grammar.Options.PsiStubsPackageName);
      context.Put("typeiface", Grammar.Options.ElementTypeInterfaceName);
      context.Put("eltype", GetElementType());

      return printer.ExpandTemplateToString("Nonterminal.ElementCreation", context);
    }

    /// <summary>
    /// Builds the handler from the grammar's pre-check terminal set; without PreCheckExpected it
    /// produces nothing.
    /// </summary>
    public String GeneratePreCheckErrorHandler(IGeneratorHelper helper, CodeWriter printer)
    {
      if (!PreCheckExpected) {
        return "";
      }

      HashSet<TerminalOccurrence> followTermSet = Grammar.PreCheck(this);
      return GenerateErrorHandlerForFollowTerminals(helper, printer, GetErrorHandlingPreCheckFunctionName(),
                                                    followTermSet);
    }

    /// <summary>
    /// Builds the handler from the grammar's follow set; without ErrorHandling it produces nothing.
    /// </summary>
    public String GenerateErrorHandler(IGeneratorHelper helper, CodeWriter printer)
    {
      if (!ErrorHandling) {
        return "";
      }

      TerminalSet followSet = Grammar.Follow(this);
      return GenerateErrorHandlerForFollowTerminals(helper, printer, GetErrorHandlingFunctionName(),
                                                    followSet.TerminalOccurrences);
    }

    /// <summary>
    /// The follow check is generated with the inverse of IsParsingContext as its flag. Inside
    /// GenerateParserFunction the same check always gets false.
    /// </summary>
    private String GenerateErrorHandlerForFollowTerminals(IGeneratorHelper helper, CodeWriter printer, String name, HashSet<TerminalOccurrence> followTerminals)
    {
      NVelocity.VelocityContext context = new NVelocity.VelocityContext();

      context.Put("name", name);
      context.Put("createErrorElemFromEx", GenerateErrorElementFromExceptionCreation());
      context.Put("gettokentype", helper.GenerateGetTokenType(printer));
      context.Put("followcheck", helper.GenerateNotInFollowCheck(followTerminals, printer, !IsParsingContext));
      context.Put("skip", helper.GenerateSkipErrorToken(printer));

      return printer.ExpandTemplateToString("Nonterminal.ErrorHandler", context);
    }

    public void GeneratePsiNavigator(CodeWriter printer)
    {
      GeneratePsiNavigator(printer, (nonterminal) => nonterminal.GenerationInfo.NavigatorClass, GetPsiNavigatorName());
    }

    public void GeneratePsiNodeNavigator(CodeWriter printer)
    {
      GeneratePsiNavigator(printer, (nonterminal) => nonterminal.GenerationInfo.NodeNavigatorClass, GetPsiNodeNavigatorName());
    }

    /// <summary>
    /// A custom navigator gets no methods. A concrete nonterminal emits the methods of its own
    /// navigator class. For an interface, every method of that class must be a
    /// GeneratedNavigationMethod, or the cast in the loop throws.
    /// </summary>
    private void GeneratePsiNavigator(CodeWriter printer, Func<Nonterminal, GeneratedClass> getter, String psiNavigatorName)
    {
      NVelocity.VelocityContext context = new NVelocity.VelocityContext();

      context.Put("custom", IsCustomNavigator ? "yes" : "no");
      context.Put("name", psiNavigatorName);
      context.Put("interfacepackage", Grammar.Options.PsiInterfacePackageName);
      context.Put("visitorClassName", Grammar.Options.VisitorClassName);
      context.Put("visitsuffix", Grammar.Options.VisitorMethodSuffixName);
      context.Put("stubpackage", Grammar.Options.PsiStubsPackageName);

      if (!IsCustomNavigator) {
        if (myIsInterface) {
          List<String> methods = new List<string>();

          GeneratedClass generatedClass = getter(this);
          foreach (GeneratedNavigationMethod method in generatedClass.GetMethods()) {
            String name = method.GetName();
            bool isMultiple = method.IsMultiple();

            NVelocity.VelocityContext methodContext = new NVelocity.VelocityContext();
            methodContext.Put("name", name);
            methodContext.Put("returntype", method.GetReturnType().Item1.GetGeneratedText());
            methodContext.Put("paramtype", method.GetParameterType().GetGeneratedText());
            
            // For each extending nonterminal, the method with the same name in its navigator class
            // becomes a call. A semantic method points to the extending nonterminal's navigator
            // and any other to its node navigator; extending nonterminals without the method are
            // skipped.
            List<SubtypeNavigatorCall> subtypeCalls = new List<SubtypeNavigatorCall>();
            foreach (Nonterminal subNonterminal in GetExtendingNonterminals()) {              
              GeneratedMethod subMethod = getter(subNonterminal).GetMethod(name);
              if (subMethod == null) continue;
              subtypeCalls.Add(new SubtypeNavigatorCall(subMethod.IsMultiple(),
                                                        subMethod.IsSemantic()
                                                          ? subNonterminal.GetPsiNavigatorName()
                                                          : subNonterminal.GetPsiNodeNavigatorName(),
                                                        subMethod.GetReturnType().Item1.GetGeneratedText()));
            }

            methodContext.Put("subtypeCalls", subtypeCalls);

            String templateName = isMultiple ? "NavigationMethod.Interface.Plural" : "NavigationMethod.Interface";
            methods.Add(printer.ExpandTemplateToString(templateName, methodContext));
          }
          context.Put("methods", methods);

        }
        else {
          context.Put("methods", getter(this).GenerateMethods(printer));
        }
      }
      printer.ExpandTemplate("Navigator", context);
    }

    /// <summary>
    /// Holds the three values that the navigation-method templates read for each call into an
    /// extending nonterminal's navigator.
    /// </summary>
    private class SubtypeNavigatorCall
    {
      public SubtypeNavigatorCall(bool isMultiple, String navigatorName, String returnType)
      {
        IsMultiple = isMultiple;
        NavigatorName = navigatorName;
        ReturnType = returnType;
      }

      public bool IsMultiple { get; }

      public String NavigatorName { get; }

      public String ReturnType { get; }
    }

    /// <summary>
    /// Throws for abstract nonterminals and returns empty text when there are no roles. Each symbol
    /// that determines its role adds the element types of its leaves under that role; any other
    /// symbol sets the "general" fallback.
    /// </summary>
    public string GenerateGetChildRole(CodeWriter printer)
    {
      if (IsAbstract)
        throw new Exception("Nonterminal.generateGetChildRole: abstract " + Name);

      bool commonCase = false;
      if (GetRoles().Any()) {
        Dictionary<String, HashSet<String>> roleToLeaves = new Dictionary<string, HashSet<string>>();
        foreach (Symbol symbol in GetAllSymbolsInChildRoles()) {
          if (!IsSymbolDeterminesChildRole(symbol)) {
            commonCase = true;
          }
          else {
            // Every symbol comes from the role map's keys and so has at least one role; the
            // determining test allows at most one, so First picks exactly that role.
            String role = GetChildRolesBySymbol(symbol).First();
            HashSet<String> leaves;
            if (!roleToLeaves.TryGetValue(role, out leaves)) {
              leaves = new HashSet<string>();
              roleToLeaves[role] = leaves;
            }
            Nonterminal nonterminal = symbol as Nonterminal;
            if (nonterminal != null) {
              HashSet<Symbol> extLeaves = new HashSet<Symbol>();
              nonterminal.GetAllExtendingLeaves(extLeaves);
              foreach (Symbol extendingLeaf in extLeaves) {
                leaves.Add(extendingLeaf.GetQualifiedElementType());
              }
            } else {
              leaves.Add(symbol.GetQualifiedElementType());
            }
          }
        }

        // For leaves X and Y under role R, the case text is "case X_NODE_TYPE_INDEX:", "case
        // Y_NODE_TYPE_INDEX:" and "\treturn R;", one per line.
        List<String> roles = new List<string>();
        foreach (KeyValuePair<String, HashSet<String>> entry in roleToLeaves) {
          String role = entry.Key;
          HashSet<String> leaves = entry.Value;
          StringBuilder caseText = new StringBuilder();
          foreach (String leaf in leaves) {
            caseText.AppendFormat("case {0}_NODE_TYPE_INDEX:", leaf).AppendLine();
          }  
          caseText.AppendFormat("\treturn {0};", role);
          roles.Add(caseText.ToString());
        }

        NVelocity.VelocityContext context = new NVelocity.VelocityContext();
        context.Put("determined", roles.Count > 0 ? "yes" : "no");
        context.Put("roles", roles);
        context.Put("general", commonCase ? "yes" : "no");
        context.Put("type", EnvironmentNames.TreeElementClassFQName);
        context.Put("lookahead", Rule.GeneratePsiLookaheadNullCheck(printer));
        context.Put("rule", myRule.GenerateGetChildRole(printer));

        return printer.ExpandTemplateToString("Nonterminal.GetChildRole", context);
      }
      else {
        return "";
      }
    }

    /// <summary>
    /// A custom element type set is checked as a set. An interface tests lookahead against all of
    /// its concrete leaves. A private concrete nonterminal inlines its rule's child-role code. All
    /// others use the symbol's default.
    /// </summary>
    public override String GenerateGetChildRole(String role, CodeWriter printer)
    {
      if (CustomElementTypeSet != null) {
        NVelocity.VelocityContext context = new NVelocity.VelocityContext();
        context.Put("typeset", CustomElementTypeSet);
        context.Put("rolecheck", Symbol.GenerateRoleCheck(role, printer));
        return printer.ExpandTemplateToString("Nonterminal.GetChildRole.CustomElementTypeSet", context);
      }
      else {
        if (myIsInterface) {
          HashSet<Symbol> leaves = new HashSet<Symbol>();
          GetAllExtendingLeaves(leaves);
          return Symbol.GenerateGetChildRoleLookaheadCheck(Grammar, leaves, role, printer);
        }
        else if (IsPrivate && !IsAbstract)
          return myRule.GenerateGetChildRole(printer);
        else
          return base.GenerateGetChildRole(role, printer);
      }
    }

    /// <summary>
    /// Climbs from this nonterminal through single super nonterminals until one has a semantic
    /// interface. Reaching a nonterminal with no supers gives null, and one with several supers
    /// throws.
    /// </summary>
    public Nonterminal GetSemanticSuperNonterminal()
    {
      if (ResultNonterminal != null) {
        return ResultNonterminal.GetSemanticSuperNonterminal();
      }
      Nonterminal result = this;
      while (result != null && !result.HasSemanticInterface()) {
        Nonterminal[] supers = result.GetSuperNonterminals();
        if (supers.Length == 1) {
          result = supers[0];
        }
        else {
          if (supers.Length > 1) {
            throw new Exception("getSemanticSuperNonterminal:" + Name);
          }
          result = null;
        }
      }
      return result;
    }

    /// <summary>
    /// A super nonterminal is any nonterminal of the grammar whose extending list contains this
    /// one. One listed twice is added twice. The scan costs one pass over all nonterminals and runs
    /// only while the cache is empty.
    /// </summary>
    private void CalcSuperNonterminals()
    {
      if (mySuperNonterminals == null) {
        List<Nonterminal> all = Grammar.GetNonterminals();
        List<Nonterminal> supers = new List<Nonterminal>();
        foreach (Nonterminal nt in all) {
          Nonterminal[] ext = nt.GetExtendingNonterminals();
          for (int i = 0; ext != null && i < ext.Length; i++) {
            if (ext[i] == this) {
              supers.Add(nt);
            }
          }
        }
        mySuperNonterminals = supers.ToArray();
      }
    }

    /// <summary>
    /// Null when there are zero or several super nonterminals, so callers treat multiple
    /// inheritance like none.
    /// </summary>
    private Nonterminal GetSuperNonterminal()
    {
      if (ResultNonterminal != null) {
        return ResultNonterminal.GetSuperNonterminal();
      }
      CalcSuperNonterminals();
      return mySuperNonterminals.Length != 1 ? null : mySuperNonterminals[0];
    }

    private Nonterminal[] GetSuperNonterminals()
    {
      if (ResultNonterminal != null) {
        return ResultNonterminal.GetSuperNonterminals();
      }
      CalcSuperNonterminals();
      return mySuperNonterminals;
    }

    /// <summary>
    /// Compares representing nonterminals, so a nonterminal covers itself and its auxiliaries.
    /// Otherwise the check climbs recursively through the other's super nonterminals.
    /// </summary>
    public bool IsSuperNonterminalFor(Nonterminal other)
    {
      Nonterminal curr = this.GetRepresentingNonterminal();
      Nonterminal otherRepr = other.GetRepresentingNonterminal();

      if (curr.Equals(otherRepr)) {
        return true;
      }

      Nonterminal[] superNonterminals = otherRepr.GetSuperNonterminals();
      foreach (Nonterminal super in superNonterminals) {
        if (curr.IsSuperNonterminalFor(super)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// True once at least one sub nonterminal could not choose this interface as its single super
    /// for visiting.
    /// </summary>
    private bool SkipVisitGeneration
    {
      get { return myVisitorDisambiguationNodeNames.Count > 0; }
    }

    /// <summary>
    /// Set by a sub nonterminal's PrepareToGenerateVisit when this nonterminal is its chosen single
    /// super; GenerateVisit reads it for interfaces.
    /// </summary>
    private bool UseAsSuperVisitor { get; set; }

    /// <summary>
    /// A concrete nonterminal either marks its single chosen super as used by the visitor or, when
    /// none can be chosen, records its name in every super, which later marks those visit members
    /// obsolete.
    /// </summary>
    public void PrepareToGenerateVisit()
    {
      if (IsInterface) {
        return;
      }

      Nonterminal[] superNonterminals = GetSuperNonterminals();
      if (superNonterminals.Length == 0) {
        return;
      }

      Nonterminal singleSupernonterminal = TrySelectSingleSuperNonterminal(superNonterminals);
      if (singleSupernonterminal != null) {        
        singleSupernonterminal.UseAsSuperVisitor = true;
        return;
      }

      foreach (Nonterminal superNonterminal in superNonterminals) {
        superNonterminal.myVisitorDisambiguationNodeNames.Add(Name);
      }
    }

    private Nonterminal TrySelectSingleSuperNonterminal(Nonterminal[] nonterminals)
    {
      if (nonterminals.Length == 1) {
        return nonterminals[0];
      }

      List<Nonterminal> input = new List<Nonterminal>(nonterminals);
      Dictionary<Nonterminal, HashSet<Nonterminal>> nextLevelMap =
        nonterminals.ToDictionary(
          n => n,
          n => new HashSet<Nonterminal>(n.GetExtendingNonterminals()));
      bool hasChanges;
      do {
        hasChanges = false;
        for (int i = 0; i < input.Count; i++) {
          Nonterminal currNonterminal = input[i];
          if (currNonterminal == null) continue;

          var nextLevel = nextLevelMap[currNonterminal];
          if (nextLevel.Count == 0) continue;

          for (int j = 0; j < input.Count; j++) {
            if (j == i) continue;
            var innerNonterminal = input[j];
            if (innerNonterminal == null) continue;

            if (nextLevel.Contains(innerNonterminal)) {
              hasChanges = true;
              input[j] = null;
            }
          }
        }
        if (hasChanges) {
          input.RemoveAll(x => x == null);
        }
      }
      while (hasChanges);
      return input.Count == 1 ? input[0] : null;
    }

    /// <summary>
    /// An interface's attribute names the nodes that could not pick it. The "no node implements"
    /// attribute replaces that text whenever the interface was never chosen as a super visitor. The
    /// names are joined as "A, B". The super visit name is empty when no single super is chosen.
    /// </summary>
    public String GenerateVisit(CodeWriter writer, String template)
    {
      NVelocity.VelocityContext context = new MyVelocityContext();

      var superNonterminals = GetSuperNonterminals();
      var superNonterminal = TrySelectSingleSuperNonterminal(superNonterminals);

      string attr = string.Empty;
      if (IsInterface && SkipVisitGeneration) {
        attr = string.Format("[System.Obsolete(\"There are Nodes in PSI [{0}] that directly implements {1} and other interfaces, so this visitor member will not be invoked for these nodes\")]{2}",
            myVisitorDisambiguationNodeNames.Aggregate(string.Empty, (s1, s2) => (string.IsNullOrEmpty(s1) ? s2 : s1 + ", " + s2)),
            Name,
            Environment.NewLine);
      }

      if (IsInterface && !UseAsSuperVisitor) {
        attr = string.Format("[System.Obsolete(\"There is no Node in PSI that directly implements {0} interface, so this visitor member will not be invoked\")]{1}", Name, Environment.NewLine);
      }

      context.Put("attr", attr);
      context.Put("name", Name);
      context.Put("type", GetFqSourcePsiInterfaceName());
      context.Put("visit", GetVisitMethodName());
      context.Put("customvisit", CustomVisitMethodName ?? "");
      context.Put("supervisit", superNonterminal != null ? superNonterminal.GetVisitMethodName() : "");
      context.Put("visitsuffix", Grammar.Options.VisitorMethodSuffixName);

      return writer.ExpandTemplateToString(template, context);
    }

    /// <summary>
    /// Uses the non-custom semantic interface name and the "Nonterminal.Visit" template; the
    /// parametrized variant below differs only in its template.
    /// </summary>
    public String GenerateSemanticVisit(CodeWriter writer)
    {
      NVelocity.VelocityContext context = new MyVelocityContext();

      context.Put("name", Name);
      context.Put("type", GetFqNonCustomSemanticPsiInterfaceName());
      context.Put("visit", GetVisitMethodName());

      return writer.ExpandTemplateToString("Nonterminal.Visit", context);
    }

    public String GenerateParametrizedSemanticVisit(CodeWriter writer)
    {
      NVelocity.VelocityContext context = new MyVelocityContext();

      context.Put("name", Name);
      context.Put("type", GetFqNonCustomSemanticPsiInterfaceName());
      context.Put("visit", GetVisitMethodName());

      return writer.ExpandTemplateToString("Nonterminal.ParametrizedVisit", context);
    }

    private String GetParseFunctionReturnType()
    {
      return EnvironmentNames.TreeElementClassFQName;
    }

    public override String GetTypeInterfaceName()
    {
      return Grammar.Options.ElementTypeInterfaceName;
    }

    /// <summary>
    /// An explicit StubBase wins. Otherwise the single super decides: its custom implementation
    /// class if it has one, or else its own stub base, recursively. With zero or several supers,
    /// the configured default base class is used.
    /// </summary>
    private String GetStubBase()
    {
      if (StubBase != null) {
        return StubBase;
      }
      Nonterminal super = GetSuperNonterminal();
      if (super == null) {
        return Grammar.Options.StubBaseClassName;
      }
      if (super.IsCustomImpl) {
        return super.GetFqPsiCustomImplName();
      }
      else {
        return super.GetStubBase();
      }
    }

    /// <summary>
    /// For Name "foo", the parser is "ParseFoo"; the error handlers below follow the same pattern.
    /// </summary>
    public String GetParserFunctionName()
    {
      return "Parse" + CapitalizeNtName(this);
    }

    private String GetErrorHandlingFunctionName()
    {
      return "HandleErrorIn" + CapitalizeNtName(this);
    }

    private String GetErrorHandlingPreCheckFunctionName()
    {
      return "HandlePreCheckErrorIn" + CapitalizeNtName(this);
    }

    private static String CapitalizeNtName(Nonterminal nt)
    {
      return Char.ToUpper(nt.Name[0]) + nt.Name.Substring(1);
    }

    /// <summary>
    /// Private parse functions return void. Every parameter after the first, and for private
    /// functions every parameter, is prefixed with ", ". So a private (int a) gives ", int a", and
    /// a public (int a, string b) gives "int a" and ", string b".
    /// </summary>
    private String GenerateParserFunctionHeader
      (bool isAbstract, bool mustOverride, String parseFunctionName, CodeWriter printer)
    {
      String returnType = IsPrivate ? "void" : GetParseFunctionReturnType();

      NVelocity.VelocityContext context = new NVelocity.VelocityContext();
      context.Put("context", IsParsingContext ? GetParsingContextName() : "");
      context.Put("abstract", isAbstract ? "yes" : "");
      context.Put("returntype", returnType);
      context.Put("name",parseFunctionName);
      context.Put("private", IsPrivate ? "yes" : "");
      context.Put("protected", mustOverride ? "yes" : "");

      List<String> parList = new List<String>();
      for (int i = 0; i < myParameters.Length; i++) {
        NonterminalParameter parameter = myParameters[i];
        StringBuilder cur = new StringBuilder();
        if (IsPrivate || i > 0) {
          cur.Append(", ");
        }
        cur.Append(parameter.GetTypeText());
        cur.Append(" ");
        cur.Append(parameter.GetName());
        parList.Add(cur.ToString());
      }
      context.Put("paramlist", parList);

      return printer.ExpandTemplateToString("Nonterminal.ParserFunctionHeader", context);
    }

    /// <summary>
    /// The function is declared abstract when an internal parse function exists and the nonterminal
    /// is abstract or has a custom parse function.
    /// </summary>
    private String GenerateParserFunctionHeader
      (IParserBodyGenerator parserBodyGenerator, CodeWriter printer)
    {
      return GenerateParserFunctionHeader(!IsNoInternalParseFunction && (IsAbstract || IsCustomParseFunction),
                                          false,
                                          parserBodyGenerator.GetParsingFunctionName(), printer);
    }

    /// <summary>
    /// Without an internal parse function, an abstract nonterminal emits nothing and any other
    /// nonterminal emits a header that throws. An abstract nonterminal emits only a declaration. A
    /// custom parse function gets the abstract public header followed by a protected "Internal"
    /// header, which then heads the generated body.
    /// </summary>
    public String GenerateParserFunction(IParserBodyGenerator parserBodyGenerator, bool generateInterfaceParser, IGeneratorHelper helper, CodeWriter printer)
    {
      if (IsNoInternalParseFunction && IsAbstract) {
        return "";
      }

      String header = GenerateParserFunctionHeader(parserBodyGenerator, printer);
      if (IsNoInternalParseFunction) {
        return header + "\n=> throw new System.InvalidOperationException();";
      }
      if (IsAbstract) {
        return header + ";";
      }

      if (IsCustomParseFunction) {
        header = header + ";\n" +
                 GenerateParserFunctionHeader
                   (false, true, GetParserFunctionName() + "Internal", printer);
      }

      NVelocity.VelocityContext context = new NVelocity.VelocityContext();
      context.Put("context", IsParsingContext ? GetParsingContextName() : "");
      context.Put("header", header);
      context.Put("ifaceparser", generateInterfaceParser ? "yes" : "no");
      context.Put("private", IsPrivate ? "yes" : "no");
      context.Put("errhandling", ErrorHandling ? "yes" : "no");

      // Labels from the rule are emitted once each, in first-occurrence order.
      List<Label> labels = new List<Label>();
      List<String> labelList = new List<String>();
      myRule.Labels(labels);
      HashSet<Label> encountered = new HashSet<Label>();
      foreach (Label label in labels) {
        if (!encountered.Contains(label)) {
          labelList.Add(label.ToString());
          encountered.Add(label);
        }
      }
      context.Put("labels", labelList);

      if (PreCheckExpected) {
        HashSet<TerminalOccurrence> preCheckTermSet = Grammar.PreCheck(this);

        context.Put("gettokentype", helper.GenerateGetTokenType(printer));
        context.Put("precheckexpectedtokens", helper.GenerateLookaheadCheck(preCheckTermSet, printer));
        context.Put("precheckexception", helper.GenerateUnmatchedToken(preCheckTermSet, printer, false));
        context.Put("precheckerrorhandler", GetErrorHandlingPreCheckFunctionName());
      }

      context.Put("parserbody", parserBodyGenerator.GenerateParserBody(helper, printer));

      if (ErrorHandling) {
        TerminalSet followSet = Grammar.Follow(this);
        HashSet<TerminalOccurrence> followTermSet = followSet.TerminalOccurrences;
        context.Put("createErrorElemFromEx", GenerateErrorElementFromExceptionCreation());
        context.Put("gettokentype", helper.GenerateGetTokenType(printer));
        context.Put("followcheck", helper.GenerateNotInFollowCheck(followTermSet, printer, false));
        context.Put("followfail", helper.GenerateFollowsFailure(followSet, printer));
      }

      // Phantoms are emitted only when the first phantom is a declared parameter or label; then
      // the list keeps only the declared phantoms, in order.
      String[] phantoms = myRule.GetPhantoms();
      HashSet<String> declaredLabels = GetDeclaredLabels();
      if (phantoms.Length != 0) {
        String firstPhantom = phantoms[0];
        if (declaredLabels.Contains(firstPhantom)) {
          context.Put("phantoms", "yes");
          context.Put("firstphantom", firstPhantom);

          List<String> phantomList = new List<String>();
          foreach (String phantom in phantoms) {
            if (declaredLabels.Contains(phantom)) {
              phantomList.Add(phantom);
            }
          }
          context.Put("phantomlist", phantomList);
        }
      }

      // Public parsers for concrete nonterminals always get the error-result code; private ones
      // get it only with error handling enabled.
      if (!IsPrivate && !generateInterfaceParser) {
        context.Put("errhanging", GenerateErrorParsingResultHanging(printer));
      }
      else if (IsPrivate && ErrorHandling) {
        context.Put("errhanging", GenerateErrorParsingResultHanging(printer));
      }

      if (ErrorHandling) {
        context.Put("errhandler", GetErrorHandlingFunctionName());
      }

      return printer.ExpandTemplateToString("Nonterminal.ParserFunctionBody", context);
    }

    private String GenerateErrorParsingResultHanging(CodeWriter printer)
    {
      return printer.ExpandTemplateToString("Nonterminal.ErrorResultHanging", null);
    }

    /// <summary>
    /// A concrete nonterminal is its own leaf. An interface recurses through its extending
    /// nonterminals, so only concrete ones are added. Whether repeated leaves collapse depends on
    /// the collection passed in.
    /// </summary>
    public void GetAllExtendingLeaves(ICollection<Symbol> result)
    {
      if (!myIsInterface) {
        result.Add(this);
        return;
      }
      Nonterminal[] exts = GetExtendingNonterminals();
      for (int i = 0; i < exts.Length; i++) {
        exts[i].GetAllExtendingLeaves(result);
      }
    }

    public override string GetErrorMessageText(CodeWriter writer)
    {
      NVelocity.VelocityContext context = new NVelocity.VelocityContext();
      context.Put("name", Name);
      context.Put("eltype", GetElementType());
      context.Put("stubpackage", Grammar.Options.CustomImplPackage);
      context.Put("parserMessages", Grammar.Options.ParserMessagesClass);

      return writer.ExpandTemplateToString("Nonterminal.ErrorMessageText", context);
    }

    public override INamedValueType CreateTypeFromSymbol(Role role)
    {
      return NonterminalNamedValueType.CreateTypeForSymbol(this, role);
    }

    /// <summary>
    /// Only non-abstract interfaces get a bitset. Leaves are sorted first, so the element types
    /// come out in a stable order; every leaf is a Nonterminal, so the cast in the loop holds.
    /// </summary>
    public String GenerateBitset(CodeWriter printer)
    {
      if (!myIsInterface || IsAbstract) {
        return "";
      }
      NVelocity.VelocityContext context = new NVelocity.VelocityContext();

      context.Put("eltype", this.GetElementType());
      context.Put("eltypeinterface", Grammar.Options.GetElementTypeInterfaceFqName());
      List<Symbol> leaves = new List<Symbol>();
      List<String> leaftypes = new List<String>();
      GetAllExtendingLeaves(leaves);
      leaves.Sort((a,b) => a.CompareTo(b));
      foreach (Nonterminal leaf in leaves) {
        leaftypes.Add(leaf.GetElementType());
      }
      context.Put("leaftypes", leaftypes);
      return printer.ExpandTemplateToString("Nonterminal.Bitset", context);
    }

    /// <summary>
    /// Roles that refer to the same key are merged into one entry whose child type is the
    /// unification of their nonterminal types. A creator is emitted only when the rule returns a
    /// body for the role. For an array role, a trailing "s" is dropped from the getter name, so
    /// "Items" gives "Item".
    /// </summary>
    public List<String> GenerateParentCreators(CodeWriter writer)
    {
      List<String> result = new List<String>();
      
      Dictionary<Role, INamedValueType> types = new Dictionary<Role, INamedValueType>();
      foreach (Role role in GetRoles()) {
        if (role.GetNonterminal() != null) {
          INamedValueType curr = role.GetNonterminal().CreateTypeFromSymbol(null);
          INamedValueType ct;
          types.TryGetValue(role, out ct);
          ct = ct != null ? ct.UnifyType(curr) : curr;
          types[role] = ct;
        }
      }      

      foreach (KeyValuePair<Role, INamedValueType> pair in types) {
        Role role = pair.Key;
        INamedValueType childType = pair.Value;

        String body = Rule.GenerateCreateElementWithRole(writer, role, new TraversalContext(false));
        if (body != null) {
          String name = role.GetterName;
          if (name != null && IsRoleArray(role) && name.EndsWith("s")) {
            name = name.Substring(0,name.Length-1);
          }
          NVelocity.VelocityContext context = new NVelocity.VelocityContext();
          context.Put("parent", CapitalizeNtName(this));
          context.Put("eltype", this.GetElementType());
          context.Put("child", name);
          context.Put("parenttype", CreateTypeFromSymbol(null).GetGeneratedText());
          context.Put("childtype", childType.GetGeneratedText());
          context.Put("stubpackage", Grammar.Options.PsiStubsPackageName);
          context.Put("body", body);

          result.Add(writer.ExpandTemplateToString("ElementCreation", context));
        }
      }
      return result;
    }

    /// <summary>
    /// Only public getters and advanced getters are tested. Nonterminal return types are shown by
    /// their source interface names, other types by the short generated name. A list return selects
    /// the plural template.
    /// </summary>
    private void GenerateInterfaceTest(CodeWriter writer, GeneratedInterface iface, List<String> list)
    {
      foreach (GeneratedMethod method in iface.GetMethods()) {
        if (method.IsInternal()) {
          continue;
        }
        if (!(method is GeneratedGetter || method is GeneratedAdvancedGetter)) {
          continue;
        }
        Tuple<INamedValueType, bool> retType = method.GetReturnType();

        INamedValueType returnType = retType.Item1;
        bool returnsPlural = retType.Item2;

        NVelocity.VelocityContext context = new NVelocity.VelocityContext();
        NonterminalNamedValueType nonterminalType = returnType as NonterminalNamedValueType;
        Nonterminal nonterminal = nonterminalType != null ? nonterminalType.GetNonterminal() : null;
        String typeText = nonterminal != null
                            ? nonterminal.GetSourcePsiInterfaceName()
                            : EnvironmentNames.GetShortName(returnType.GetGeneratedText());
        String fqTypeText = nonterminal != null ? nonterminal.GetFqSourcePsiInterfaceName() : returnType.GetGeneratedText();

        context.Put("truetype", method.IsSemantic() ? GetFqSemanticPsiInterfaceName() : GetFqSourcePsiInterfaceName());
        context.Put("type", EnvironmentNames.UndecorateInterfaceName(typeText));
        context.Put("fqsourcetype", fqTypeText);
        context.Put("fqtype", returnType.GetGeneratedText());
        context.Put("get", method.GetName());
        list.Add(returnsPlural ? writer.ExpandTemplateToString("Nonterminal.Test.GetterPlural", context) : writer.ExpandTemplateToString("Nonterminal.Test.Getter", context));
      }
    }

    /// <summary>
    /// Adds one case per distinct interface nonterminal among the extending ones, skipping this
    /// one. "first" is set only for index 0 of the extending array, so if that entry is skipped as
    /// already used, no case carries it.
    /// </summary>
    public String GenerateTest(CodeWriter writer)
    {
      NVelocity.VelocityContext context = new NVelocity.VelocityContext();
      context.Put("type", EnvironmentNames.UndecorateInterfaceName(GetSourcePsiInterfaceName()));
      context.Put("fqtype", GetFqSourcePsiInterfaceName());
      List<String> list = new List<string>();
      List<String> caseList = new List<string>();

      GenerateInterfaceTest(writer, GenerationInfo.SourceInterface, list);
      GenerateInterfaceTest(writer, GenerationInfo.SemanticInterface, list);

      Nonterminal[] exts = GetExtendingNonterminals();
      if (exts != null) {
        HashSet<Nonterminal> used = new HashSet<Nonterminal>();
        used.Add(this);
        for (int i = 0; i < exts.Length; i++) {
          Nonterminal repr = exts[i].GetInterfaceNonterminal();
          if (used.Contains(repr)) continue;
          used.Add(repr);
          NVelocity.VelocityContext casectx = new NVelocity.VelocityContext();
          casectx.Put("type", EnvironmentNames.UndecorateInterfaceName(repr.GetSourcePsiInterfaceName()));
          casectx.Put("fqsourcetype", repr.GetFqSourcePsiInterfaceName());
          casectx.Put("first", i == 0 ? "yes" : "");

          caseList.Add(writer.ExpandTemplateToString("Nonterminal.Test.Interface", casectx));
        }
      }

      context.Put("iface", myIsInterface ? "yes" : "");
      context.Put("getterlist", list);
      context.Put("caselist", caseList);
      return writer.ExpandTemplateToString("Nonterminal.Test", context);
    }

    /// <summary>
    /// Follows ResultNonterminal links until a nonterminal without one is reached.
    /// </summary>
    public Nonterminal GetRepresentingNonterminal()
    {
      Nonterminal repr = this;
      while (repr.ResultNonterminal != null) {
        repr = repr.ResultNonterminal;
      }
      return repr;
    }
    
    /// <summary>
    /// A nonterminal is auxiliary when it stands for another, which then provides its names,
    /// element type and hierarchy.
    /// </summary>
    public bool IsAuxiliary()
    {
      return ResultNonterminal != null;
    }

    /// <summary>
    /// Interfaces produce navigators but no stubs; abstract nonterminals produce element types but
    /// no stubs or navigators.
    /// </summary>
    public bool DoesNotProduceStub()
    {
      return IsPrivate || IsAbstract || IsInterface || IsAuxiliary();
    }

    public bool DoesNotProduceNavigator()
    {
      return IsPrivate || IsAbstract || IsAuxiliary();
    }

    public bool DoesNotProduceElementType()
    {
      return IsPrivate || IsInterface || IsAuxiliary();
    }

    public bool IsUndefined()
    {
      return Rule is NotDefinedRule;
    }

    public override List<GrammarEdge> GetInEdges()
    {
      List<GrammarEdge> edges = new List<GrammarEdge>();
      foreach (Rule rule in myReferencedRules) {
        edges.Add(new GrammarEdge(rule, this));
      }
      return edges;
    }

    /// <summary>
    /// Returns the first role with that constant name, or null when there is none.
    /// </summary>
    public Role GetRoleByConstantName(String constantName)
    {
      foreach (Role role in GetRoles()) {
        if (role.ConstantName.Equals(constantName)) {
          return role;
        }
      }
      return null;
    }

    public List<Role> GetRolesByConstantName(String constantName)
    {
      List<Role> roleList = new List<Role>();
      foreach (Role role in GetRoles()) {
        if (role.ConstantName.Equals(constantName)) {
          roleList.Add(role);
        }
      }
      return roleList;
    }

    /// <summary>
    /// Looks the role up by constant name in the role data, so the constant must be present there
    /// or the dictionary throws. The role counts as an array if either the role data or the role
    /// itself says so.
    /// </summary>
    public bool IsRoleArray(Role role)
    {
      return GetRoleInfo().GetType(role.ConstantName).Item2 || role.IsArray();
    }

    /// <summary>
    /// Holds, per role constant, the combined child-role data, and, per symbol, the constants it
    /// can fill. Alternatives and sequences combine entries differently, through CombineAlt and
    /// CombineSeq.
    /// </summary>
    public class RoleInfo
    {
      private readonly Dictionary<String, ChildRoleInfo> myRoleInfos = new Dictionary<string, ChildRoleInfo>();
      private readonly Dictionary<Symbol, HashSet<String>> mySymbolToRoles = new Dictionary<Symbol, HashSet<String>>();

      /// <summary>
      /// Starts with one role and its symbol; a null symbol records only the role.
      /// </summary>
      public RoleInfo(Symbol symbol, Role role)
      {
        ChildRoleInfo info = new ChildRoleInfo(role);
        AddRoleInfo(role.ConstantName, info, false);
        BindSymbolToRole(symbol, role.ConstantName);
      }

      public RoleInfo()
      {
      }

      /// <summary>
      /// Nonterminals are stored under their representing nonterminal, so auxiliaries share the
      /// entry of the one they stand for.
      /// </summary>
      private void BindSymbolToRole(Symbol symbol, String role)
      {
        if (symbol == null) {
          return;
        }
        Nonterminal nt = symbol as Nonterminal;
        symbol = nt != null ? nt.GetRepresentingNonterminal() : symbol;
        HashSet<String> roles;
        if (!mySymbolToRoles.TryGetValue(symbol, out roles)) {
          roles = new HashSet<string>();
          mySymbolToRoles.Add(symbol, roles);
        }
        roles.Add(role);
      }

      /// <summary>
      /// A first entry for a name is stored as is; a later one is combined with it as a sequence or
      /// as an alternative.
      /// </summary>
      private void AddRoleInfo(String name, ChildRoleInfo roleInfo, bool seq)
      {
        ChildRoleInfo currInfo;
        if (!myRoleInfos.TryGetValue(name, out currInfo)) {
          myRoleInfos.Add(name, roleInfo);
          return;
        }
        ChildRoleInfo newInfo = seq
                                  ? currInfo.CombineSeq(roleInfo)
                                  : currInfo.CombineAlt(roleInfo);
        myRoleInfos[name] = newInfo;
      }

      private void JoinSymbols(RoleInfo other)
      {
        foreach (Symbol symbol in other.mySymbolToRoles.Keys) {
          foreach (String role in other.mySymbolToRoles[symbol]) {
            BindSymbolToRole(symbol, role);
          }
        }
      }

      /// <summary>
      /// Merges another branch as an alternative; JoinWithSeq below merges it as a following part
      /// of a sequence.
      /// </summary>
      public void JoinWith(RoleInfo other)
      {
        foreach (KeyValuePair<String, ChildRoleInfo> entry in other.myRoleInfos) {
          AddRoleInfo(entry.Key, entry.Value, false);
        }

        JoinSymbols(other);
      }

      public void JoinWithSeq(RoleInfo other)
      {
        foreach (KeyValuePair<String, ChildRoleInfo> entry in other.myRoleInfos) {
          AddRoleInfo(entry.Key, entry.Value, true);
        }

        JoinSymbols(other);
      }

      public Tuple<INamedValueType, bool> GetType(String constantName)
      {
        return myRoleInfos[constantName].GetReturnType();
      }

      /// <summary>
      /// Callers treat a missing symbol as a null result; GetChildRolesBySymbol turns it into an
      /// empty set.
      /// </summary>
      public HashSet<String> GetAllChildRoles(Symbol symbol)
      {
        return mySymbolToRoles.TryGetValue(symbol);
      }

      /// <summary>
      /// Returns a new set, so callers may change it without touching the stored keys.
      /// </summary>
      public HashSet<Symbol> GetAllSymbolsInChildRoles()
      {
        return new HashSet<Symbol>(mySymbolToRoles.Keys);
      }
    }

    private HashSet<String> GetChildRolesBySymbol(Symbol symbol)
    {
      return GetRoleInfo().GetAllChildRoles(symbol) ?? new HashSet<string>();
    }

    /// <summary>
    /// For a nonterminal, the roles of the nonterminal, of all its ancestors and of all its
    /// descendants are counted; it determines the child role only when the total is at most one.
    /// Other symbols count only their own roles.
    /// </summary>
    public bool IsSymbolDeterminesChildRole(Symbol symbol)
    {
      if (symbol is Nonterminal) {
        Nonterminal nt = (Nonterminal) symbol;
        Stack<Nonterminal> stack = new Stack<Nonterminal>();

        stack.Push(nt);
        int roleCount = 0;
        while (stack.Any()) {
          Nonterminal curr = stack.Pop();
          roleCount += GetChildRolesBySymbol(curr).Count;
          foreach (Nonterminal superNonterminal in curr.GetSuperNonterminals()) {
            stack.Push(superNonterminal);
          }
        }

        PushExtendingNonterminals(nt, stack);
        while (stack.Any()) {
          Nonterminal curr = stack.Pop();
          roleCount += GetChildRolesBySymbol(curr).Count;
          PushExtendingNonterminals(curr, stack);
        }

        return roleCount <= 1;
      }
      return GetChildRolesBySymbol(symbol).Count <= 1;
    }

    /// <summary>
    /// Pushes direct extending nonterminals; the loop in IsSymbolDeterminesChildRole repeats this
    /// to reach every descendant.
    /// </summary>
    private void PushExtendingNonterminals(Nonterminal nonterminal, Stack<Nonterminal> stack)
    {
      foreach (Nonterminal extendingNonterminal in nonterminal.GetExtendingNonterminals()) {
        stack.Push(extendingNonterminal);
      }
    }

    private HashSet<Symbol> GetAllSymbolsInChildRoles()
    {
      return GetRoleInfo().GetAllSymbolsInChildRoles();
    }

    /// <summary>
    /// Validates each grammar path collected from advanced getters against this nonterminal.
    /// </summary>
    public void ValidatePsi(Diagnostics diagnostics)
    {
      foreach (Grammar.Path path in myGrammarPaths) {
        JetBrains.MelbeTra.PsiGen.Grammar.ValidatePath(this, path, diagnostics);
      }
    }

    public void ValidateParser(Diagnostics diagnostics)
    {
      if (!IsSemanticDeclaration) {
        myRule.ValidateParser(diagnostics);
      }
    }

    /// <summary>
    /// Upper-cases the whole name with no separators, so "fooBar" gives "FOOBAR".
    /// </summary>
    public String GetParsingContextName()
    {
      return Name.ToUpper();
    }

    /// <summary>
    /// Generates the follow check for this nonterminal's parsing context, using its follow set from
    /// the grammar.
    /// </summary>
    public String GenerateIsInFollowsCase(CodeWriter writer)
    {
      HashSet<TerminalOccurrence> follows = Grammar.Follow(this).TerminalOccurrences;

      NVelocity.VelocityContext context = new NVelocity.VelocityContext();
      context.Put("context", GetParsingContextName());
      context.Put("followcheck", Grammar.GenerateTermSetCheck(follows, writer, false));

      return writer.ExpandTemplateToString("Nonterminal.IsInFollowsCase", context);
    }

    protected override String GetSymbolTypePackageName()
    {
      return Grammar.Options.PsiStubsPackageName;
    }

    /// <summary>
    /// Produces the standard parser body for the owning nonterminal: public concrete nonterminals
    /// get element creation and result assignment, and interfaces and private ones only parse the
    /// rule.
    /// </summary>
    private sealed class MyParserBodyGenerator : IParserBodyGenerator
    {
      private readonly Nonterminal myNonterminal;

      public MyParserBodyGenerator(Nonterminal nonterminal)
      {
        myNonterminal = nonterminal;
      }

      public String GetParsingFunctionName()
      {
        return myNonterminal.GetParserFunctionName();
      }

      public String GenerateParserBody(IGeneratorHelper helper, CodeWriter printer)
      {
        NVelocity.VelocityContext context = new NVelocity.VelocityContext();
        context.Put("resultasgn", !myNonterminal.myIsInterface && !myNonterminal.IsPrivate ? "yes" : "");
        if (!myNonterminal.myIsInterface && !myNonterminal.IsPrivate) {
          context.Put("createelem", myNonterminal.GenerateElementCreation(printer));
        }
        context.Put("ruleparser", myNonterminal.Rule.GenerateParser(helper, printer));

        return printer.ExpandTemplateToString("Nonterminal.ParserBody", context);
      }
    }

    /// <summary>
    /// Collects the methods generated for a nonterminal across five targets: source interface,
    /// semantic interface, stub class, navigator and node navigator. It also maps role constant
    /// names to the setters, adders and removers created for them.
    /// </summary>
    public class GenerationInformation
    {
      private readonly Dictionary<String, GeneratedMethod> myConstantNameToAdderAfterMap = new Dictionary<string, GeneratedMethod>();
      private readonly Dictionary<String, GeneratedMethod> myConstantNameToAdderBeforeMap = new Dictionary<string, GeneratedMethod>();
      private readonly Dictionary<String, GeneratedMethod> myConstantNameToGetterMap = new Dictionary<string, GeneratedMethod>();
      private readonly Dictionary<String, GeneratedMethod> myConstantNameToRemoverMap = new Dictionary<string, GeneratedMethod>();
      private readonly Dictionary<String, GeneratedMethod> myConstantNameToSetterMap = new Dictionary<string, GeneratedMethod>();
      public readonly GeneratedClass StubClass = new GeneratedClass();
      private readonly Nonterminal myOwner;
      public GeneratedClass NavigatorClass = new GeneratedClass();
      public GeneratedClass NodeNavigatorClass = new GeneratedClass();
      public GeneratedInterface SemanticInterface = new GeneratedInterface();
      public GeneratedInterface SourceInterface = new GeneratedInterface();

      public GenerationInformation(Nonterminal owner)
      {
        myOwner = owner;
      }

      /// <summary>
      /// Throws when no setter was recorded for the constant.
      /// </summary>
      public GeneratedMethod GetSetterByConstantName(String constantName)
      {
        return myConstantNameToSetterMap[constantName];
      }

      /// <summary>
      /// Internal methods go only into the stub class. Any other method goes into the semantic or
      /// source interface, and the method returned by that interface is the one the stub receives.
      /// </summary>
      private void AddMethod(GeneratedMethod method)
      {
        if (method.IsInternal()) {
          StubClass.AddMethod(method);
        }
        else {
          GeneratedMethod clonedMethod =
            method.IsSemantic() ? SemanticInterface.AddMethod(method) : SourceInterface.AddMethod(method);
          StubClass.AddMethod(clonedMethod);
        }
      }

      /// <summary>
      /// Roles without a getter name get nothing. A semantic getter named "Body" also gets a source
      /// getter "BodyNode", typed with the source form of the same type.
      /// </summary>
      private void AddGetter(Role role)
      {
        String getterName = role.GetterName;
        if (getterName == null) {
          return;
        }

        Tuple<INamedValueType, bool> type = role.GetGetterType();

        GeneratedGetter method = new GeneratedGetter(myOwner, getterName, MakeArrayPossibly(type, role), role);
        myConstantNameToGetterMap[role.ConstantName] = method;
        AddMethod(method);

        if (method.IsSemantic()) {
          INamedValueType sourceType = type.Item1.GetSourceType();
          Tuple<INamedValueType, bool> newReturnType =
            MakeArrayPossibly(new Tuple<INamedValueType, bool>(sourceType, type.Item2), role);
          GeneratedGetter sourceGetter =
            new GeneratedGetter(myOwner, getterName + "Node", newReturnType, role);
          AddMethod(sourceGetter);
        }
      }

      /// <summary>
      /// Unifies the type with itself and sets the list flag when either the type is a list or the
      /// role is an array, so (T, false) for an array role becomes (T unified with T, true).
      /// </summary>
      private Tuple<INamedValueType, bool> MakeArrayPossibly(Tuple<INamedValueType, bool> newReturnType, Role role)
      {
        return Nonterminal.FindCommonType(newReturnType,
                                          new Tuple<INamedValueType, bool>(newReturnType.Item1, myOwner.IsRoleArray(role)));
      }

      public void AddRoles(List<Role> roles)
      {
        foreach (Role role in roles) {
          AddGetter(role);
        }
      }

      private Nonterminal GetOwner()
      {
        return myOwner;
      }

      /// <summary>
      /// Joins each of the five targets with the matching target of the other information.
      /// </summary>
      public void JoinWith(GenerationInformation other)
      {
        SourceInterface.JoinWith(other.SourceInterface);
        SemanticInterface.JoinWith(other.SemanticInterface);
        StubClass.JoinWith(other.StubClass);
        NavigatorClass.JoinWith(other.NavigatorClass);
        NodeNavigatorClass.JoinWith(other.NodeNavigatorClass);
      }

      /// <summary>
      /// Records the getter's grammar path on the owner so ValidatePsi checks it later.
      /// </summary>
      public void AddAdvancedGetter(GeneratedAdvancedGetter getter)
      {
        myOwner.myGrammarPaths.Add(getter.GrammarPath);
        AddMethod(getter);
      }

      /// <summary>
      /// Pulls the methods of each super nonterminal's interfaces into this one's matching
      /// interfaces.
      /// </summary>
      public void PullUpMethods()
      {
        foreach (Nonterminal super in myOwner.GetSuperNonterminals()) {
          GenerationInformation otherInfo = super.GetGenerationInfo();
          SourceInterface.PullUpMethods(otherInfo.SourceInterface);
          SemanticInterface.PullUpMethods(otherInfo.SemanticInterface);
        }
      }

      /// <summary>
      /// Only semantic interface methods have their return types recalculated.
      /// </summary>
      public void CalcTrueTypes()
      {
        foreach (GeneratedMethod method in SemanticInterface.GetMethods()) {
          method.CalcReturnType();
        }
      }

      /// <summary>
      /// Returns the method it adds, so a call can both collect it and store it in a map.
      /// </summary>
      private GeneratedMethod AddMethod(HashSet<GeneratedMethod> to, GeneratedMethod method)
      {
        to.Add(method);
        return method;
      }

      /// <summary>
      /// New methods are collected in separate sets and added to the interfaces and the stub only
      /// after both loops, so the interfaces being iterated do not change while they are walked.
      /// </summary>
      public void AddImplicitMethods()
      {
        HashSet<GeneratedMethod> newSemanticMethods = new HashSet<GeneratedMethod>();
        HashSet<GeneratedMethod> newSourceMethods = new HashSet<GeneratedMethod>();
        foreach (GeneratedMethod method in SemanticInterface.GetMethods()) {
          if (ProducesNavigationMethod(method)) {
            String singularName = method.GetSingularName();
            // The child role is taken only when the path is a single element. Longer paths leave
            // it null, and their methods get no map entry (a dictionary key cannot be null).
            String optChildRole = method.GrammarPath.PathElements.Count == 1
                                    ? method.GrammarPath.LastElement.ChildRole
                                    : null;
            // Every qualifying semantic method gets a navigator method, whatever its return type.
            NavigatorClass.AddMethod(new GeneratedNavigationMethod(singularName, method.GrammarPath,
                                                                        method.GetReturnType().Item1, true));
            // Lists get adder-after, adder-before and remover methods; single values get a setter.
            // With GenerateWorkingPsi set, lists get none of these, but single values still get
            // setters.
            if (method.IsMultiple()) {              
              Tuple<INamedValueType, bool> singularType = NonterminalUtil.GetSingularType(method.GetReturnType());
              if (!GetOwner().Grammar.Options.GenerateWorkingPsi) {                
                  GeneratedMethod adderAfter = AddMethod(newSemanticMethods,
                                                              new GeneratedAdderAfter(myOwner, singularName,
                                                                                           singularType, method));
                  GeneratedMethod adderBefore = AddMethod(newSemanticMethods,
                                                               new GeneratedAdderBefore(myOwner, singularName,
                                                                                             singularType, method));
                  GeneratedMethod remover = AddMethod(newSemanticMethods,
                                                           new GeneratedRemover(myOwner, singularName, singularType, method));
                  // The semantic pass uses Add, which throws when a constant name is already
                  // mapped.
                  if (optChildRole != null) {
                    myConstantNameToAdderAfterMap.Add(optChildRole, adderAfter);
                    myConstantNameToAdderBeforeMap.Add(optChildRole, adderBefore);
                    myConstantNameToRemoverMap.Add(optChildRole, remover);
                  }
              }
            }
            else {
              GeneratedMethod setter = AddMethod(newSemanticMethods,
                                                      new GeneratedSetter(myOwner, singularName,
                                                                               method.GetReturnType(), method));
              if (optChildRole != null)
                myConstantNameToSetterMap.Add(optChildRole, setter);
            }
          }
        }

        // Only source methods that return a nonterminal type get node navigators and mutators. The
        // source pass uses the indexer, so its entries replace semantic ones made for the same
        // child role.
        foreach (GeneratedMethod method in SourceInterface.GetMethods()) {
          if (ProducesNavigationMethod(method) && method.GetReturnType().Item1 is NonterminalNamedValueType) {
            String singularName = method.GetSingularName();
            String childRole = method.GrammarPath.LastElement.ChildRole;
            NodeNavigatorClass.AddMethod(new GeneratedNavigationMethod(singularName, method.GrammarPath,
                                                                            method.GetReturnType().Item1, false));
            if (method.IsMultiple()) {
              Tuple<INamedValueType, bool> singularType = NonterminalUtil.GetSingularType(method.GetReturnType());
              if (!GetOwner().Grammar.Options.GenerateWorkingPsi) {                
                  myConstantNameToAdderAfterMap[childRole] = AddMethod(newSourceMethods,
                                                                       new GeneratedAdderAfter(myOwner, singularName,
                                                                                                    singularType,
                                                                                                    method));
                  myConstantNameToAdderBeforeMap[childRole] = AddMethod(newSourceMethods,
                                                                        new GeneratedAdderBefore(myOwner,
                                                                                                      singularName,
                                                                                                      singularType,
                                                                                                      method));
                  myConstantNameToRemoverMap[childRole] = AddMethod(newSourceMethods,
                                                                    new GeneratedRemover(myOwner, singularName,
                                                                                              singularType, method));
              }
            }
            else {
              myConstantNameToSetterMap[childRole] = AddMethod(newSourceMethods,
                                                               new GeneratedSetter(
                                                                 myOwner, singularName, method.GetReturnType(), method));
            }
          }
        }

        foreach (GeneratedMethod method in newSemanticMethods) {
          SemanticInterface.AddMethod(method);
          StubClass.AddMethod(method);
        }

        foreach (GeneratedMethod method in newSourceMethods) {
          SourceInterface.AddMethod(method);
          StubClass.AddMethod(method);
        }
      }
    }

    /// <summary>
    /// Sets this nonterminal as the owner of every visited rule, and registers nonterminal and
    /// phantom references with the nonterminals they refer to.
    /// </summary>
    private sealed class RuleVisitorPreprocess : RuleVisitor
    {
      private readonly Nonterminal myOwner;

      public RuleVisitorPreprocess(Nonterminal owner)
      {
        myOwner = owner;
      }

      /// <summary>
      /// After setting the owner, the base visitor continues the walk.
      /// </summary>
      public override Object VisitRule(Rule r)
      {
        r.Owner = myOwner;
        return base.VisitRule(r);
      }

      /// <summary>
      /// Returns without descending further; registering the reference gives the referenced
      /// nonterminal an in-edge back to this rule.
      /// </summary>
      public override Object VisitNonterminalRule(NonterminalRule r)
      {
        r.Owner = myOwner;
        r.GetNonterminal().AddReferencedRule(r);
        return null;
      }

      /// <summary>
      /// A phantom without a referenced nonterminal only gets its owner set.
      /// </summary>
      public override Object VisitPhantomRule(PhantomRule r)
      {
        r.Owner = myOwner;
        if (r.GetReferencedNonterminal() != null) {
          r.GetReferencedNonterminal().AddReferencedRule(r);
        }
        return null;
      }
    }
  }
}
