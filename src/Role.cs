/*
 * Describes one child slot of a grammar rule: a constant name, an optional getter name, an
 * essential flag and named parameters such as type, inverse or returntype. After construction the
 * owner sets Rule and calls one ObtainReturnType overload to bind a nonterminal, a terminal or a
 * phantom rule. GetType, GetGetterType, GetSymbol and GetNonterminal then read that binding, and a
 * phantom binding resolves its symbol lazily through the owner's name-to-type map. The copy
 * constructor that takes a ParameterBinding substitutes parameterized names and values, and
 * Validate checks parameter values against a static table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;
using JetBrains.MelbeTra.PsiGen.Util;
using NVelocity;
namespace JetBrains.MelbeTra.PsiGen {
  public class Role {
    /// <summary>
    /// Names of the recognized named parameters and of their fixed values; GetNamedParameter
    /// matches names with exact, case-sensitive string equality.
    /// </summary>
    public static string INTERFACE_PARAMETER = "type";
    public static string INTERFACE_PARAMETER_SEMANTIC = "semantic";
    public static string INVERSE_PARAMETER = "inverse";
    public static string INVERSEONLY_PARAMETER = "inverseOnly";
    public static string INVERSEONLY_PARAMETER_TRUE = "true";
    public static string START_PARAMETER = "start";
    public static string FINISH_PARAMETER = "finish";
    public static string RETURNTYPE_PARAMETER = "returntype";
    public static string CACHED_PARAMETER = "cached";
    public static string CANBENULL_PARAMETER = "canbenull";
    public static string NOTNULL_PARAMETER = "notnull";

    /// <summary>
    /// Maps a parameter name to the only values it may take, and NamedParameter.Validate accepts
    /// any value for a name with no entry; the static constructor allows only semantic for type and
    /// only true for inverseOnly.
    /// </summary>
    private static readonly Dictionary<String, String[]> ourValidNamedParameterValues = new Dictionary<string, string[]>();

    static Role() {
      ourValidNamedParameterValues.Add(INTERFACE_PARAMETER, new[] { INTERFACE_PARAMETER_SEMANTIC });
      ourValidNamedParameterValues.Add(INVERSEONLY_PARAMETER, new[] {INVERSEONLY_PARAMETER_TRUE});
    }

    private readonly bool myEssential;
    private readonly bool myConstantNameIsParameter;
    private readonly bool myGetterNameIsParameter;
    private readonly NamedParameter[] myNamedParameters;
    private bool myIsArray;
    public int SourceLine { get; set; }
    public RoledRule Rule { get; set; }
    public string ConstantName { get; }
    public string GetterName { get; }
    /// <summary>
    /// Built by plain concatenation, e.g. GetterName Body gives myCachedBody, and a null GetterName
    /// gives just myCached.
    /// </summary>
    public string GetCacheName() {
      return "myCached" + GetterName;
    }

    /// <summary>
    /// Binding state set by ObtainReturnType; a phantom binding leaves mySymbol and myValueType
    /// unset until CalcPhantomType fills mySymbol.
    /// </summary>
    private PhantomRule myPhantomRule;
    private Symbol mySymbol;
    private INamedValueType myValueType;

    /// <summary>
    /// Looks up the phantom rule's referenced name in the owning rule's name-to-type map, so Rule
    /// must already be set; the type parameter chooses the semantic or the source view of the
    /// result.
    /// </summary>
    private INamedValueType GetPhantomType() {
      String refName = myPhantomRule.GetReferencedName();
      INamedValueType refType = Rule.GetOwner().GetNameToTypeMap()[refName];
      return IsSemantic() ? refType.GetSemanticType() : refType.GetSourceType();
    }

    /// <summary>
    /// A phantom binding takes precedence; a nonterminal's type is rebuilt from its representing
    /// nonterminal with no role, so returntype and semantic don't affect it here; otherwise the
    /// stored value type is returned, which is null while unbound.
    /// </summary>
    public INamedValueType GetType() {
      if (myPhantomRule != null)
        return GetPhantomType();
      var asNonterminal = mySymbol as Nonterminal;
      if (asNonterminal != null) {
        return NonterminalNamedValueType.CreateTypeForSymbol(asNonterminal.GetRepresentingNonterminal(), null);
      }
      return myValueType;
    }

    /// <summary>
    /// Unlike GetType this honors returntype first, wrapping the raw type name in a
    /// LiteralNamedValueType, then a phantom type, then the value type stored by ObtainReturnType;
    /// the bool in each tuple is the array flag.
    /// </summary>
    public Tuple<INamedValueType, bool> GetGetterType() {
      if (GetCustomReturnType() != null)
        return new Tuple<INamedValueType, bool>(new LiteralNamedValueType(GetCustomReturnType(), false), IsArray());

      if (myPhantomRule != null)
        return new Tuple<INamedValueType, bool>(GetPhantomType(), IsArray());

      return new Tuple<INamedValueType, bool>(myValueType, IsArray());
    }

    /// <summary>
    /// Runs the lazy phantom resolution first, so a phantom role reports its symbol even before
    /// anything else has triggered the lookup.
    /// </summary>
    public Symbol GetSymbol() {
      CalcPhantomType();
      return mySymbol;
    }

    public Nonterminal GetNonterminal() {
      CalcPhantomType();
      // Null when the bound symbol is a terminal or could not be resolved.
      return mySymbol as Nonterminal;
    }

    private void CalcPhantomType() {
      // The lookup runs only while mySymbol is still null, so a failed lookup is retried and
      // warned about again on each later call.
      if (myPhantomRule != null && mySymbol == null) {
        INamedValueType valueType = GetPhantomType();
        mySymbol = valueType != null ? valueType.GetSymbol() : null;
        if (mySymbol == null) {
          Rule.GetOwner().Grammar.GetDiagnostics().AddWarning(Rule,
            "Cannot compute element type for child role \"" + ConstantName + "\" in phantom rule");
        }
      }
    }

    /// <summary>
    /// returntype takes precedence over both the nonterminal's own type and the semantic flag,
    /// while mySymbol is set either way so GetSymbol still reports the nonterminal.
    /// </summary>
    public void ObtainReturnType(Nonterminal nt) {
      mySymbol = nt;
      if (GetCustomReturnType() != null) {
        myValueType = new LiteralNamedValueType(GetCustomReturnType(), false);
      }
      else {
        myValueType = NonterminalNamedValueType.CreateTypeForSymbol(nt, this);
        // The semantic view is derived from the type already built for this role.
        if (IsSemantic()) {
          myValueType = myValueType.GetSemanticType();
        }
      }
    }

    /// <summary>
    /// Only records the rule; CalcPhantomType resolves the symbol on first use.
    /// </summary>
    public void ObtainReturnType(PhantomRule phantomRule) {
      myPhantomRule = phantomRule;
    }

    public void ObtainReturnType(Terminal t) {
      mySymbol = t;
      myValueType = new TerminalNamedValueType(t);
    }

    /// <summary>
    /// essential decides how GenerateParserForChild handles failure; constantNameParam and
    /// getterNameParam mark names as placeholders that the binding copy constructor replaces.
    /// </summary>
    public Role(bool essential, String constantName, String getterName, bool constantNameParam, bool getterNameParam,
      NamedParameter[] namedParams) {
      myEssential = essential;
      ConstantName = constantName;
      GetterName = getterName;
      myConstantNameIsParameter = constantNameParam;
      myGetterNameIsParameter = getterNameParam;
      myNamedParameters = namedParams;
    }

    /// <summary>
    /// Copies every field and shares the named-parameter array and the type objects with the source
    /// instead of cloning them.
    /// </summary>
    public Role(Role other) {
      Rule = other.Rule;
      myEssential = other.myEssential;
      ConstantName = other.ConstantName;
      GetterName = other.GetterName;
      mySymbol = other.mySymbol;
      myPhantomRule = other.myPhantomRule;
      myValueType = other.myValueType;
      myConstantNameIsParameter = other.myConstantNameIsParameter;
      myGetterNameIsParameter = other.myGetterNameIsParameter;
      myNamedParameters = other.myNamedParameters;
      myIsArray = other.myIsArray;
      SourceLine = other.SourceLine;
    }

    /// <summary>
    /// A role with no getter name and no named parameters.
    /// </summary>
    public Role(bool essential, String constantName, bool constantNameParam)
      : this(essential, constantName, null, constantNameParam, false, null) { }

    /// <summary>
    /// Copy that resolves placeholders: a name is replaced by roleBinding.GetParameterValue(name)
    /// only when its parameter flag is set and a binding is given. Named parameters are always
    /// rebuilt through Rebind, which clears their parameter flag, even when the binding is null.
    /// </summary>
    public Role(Role other, ParameterBinding roleBinding) {
      Rule = other.Rule;
      myEssential = other.myEssential;
      mySymbol = other.mySymbol;
      myPhantomRule = other.myPhantomRule;
      myValueType = other.myValueType;
      myConstantNameIsParameter = other.myConstantNameIsParameter;
      myGetterNameIsParameter = other.myGetterNameIsParameter;
      myIsArray = other.myIsArray;
      if (roleBinding != null && myConstantNameIsParameter)
        ConstantName = roleBinding.GetParameterValue(other.ConstantName);
      else
        ConstantName = other.ConstantName;
      if (roleBinding != null && myGetterNameIsParameter)
        GetterName = roleBinding.GetParameterValue(other.GetterName);
      else
        GetterName = other.GetterName;
      myNamedParameters = RebindParameters(other.myNamedParameters, roleBinding);
      SourceLine = other.SourceLine;
    }

    /// <summary>
    /// Linear search that returns the first parameter with exactly this name, so with duplicate
    /// names only the first counts; null when there are no parameters or no match.
    /// </summary>
    public String GetNamedParameter(String parameterName) {
      if (myNamedParameters == null)
        return null;
      foreach (NamedParameter named in myNamedParameters) {
        if (named.GetName().Equals(parameterName))
          return named.GetValue();
      }
      return null;
    }

    /// <summary>
    /// Writes &lt;Constant&gt; or, with a getter, &lt;Constant,Getter&gt;.
    /// </summary>
    public void Print(StringBuilder buffer) {
      buffer.Append("<");
      buffer.Append(ConstantName);
      if (GetterName != null) {
        buffer.Append(",");
        buffer.Append(GetterName);
      }
      buffer.Append(">");
    }

    /// <summary>
    /// Adds one error per parameter that fails NamedParameter.Validate and reports it against Rule.
    /// </summary>
    public void Validate(Diagnostics diagnostics) {
      if (myNamedParameters == null) return;
      foreach (NamedParameter param in myNamedParameters) {
        if (!param.Validate())
          diagnostics.AddError(Rule, "Named parameter \"" + param.GetName() + "\" has incorrect value \"" +
                                     param.GetValue() + "\"");
      }
    }

    /// <summary>
    /// Returns a new array of rebound copies, and null stays null.
    /// </summary>
    private static NamedParameter[] RebindParameters(NamedParameter[] para, ParameterBinding binding) {
      if (para == null)
        return null;
      NamedParameter[] result = new NamedParameter[para.Length];
      for (int i = 0; i < para.Length; i++) {
        result[i] = para[i].Rebind(binding);
      }
      return result;
    }

    public bool IsArray() {
      return myIsArray;
    }

    public void SetArray(bool array) {
      myIsArray = array;
    }

    /// <summary>
    /// Equality uses only the constant and getter names, so roles with different symbols, flags or
    /// parameters still compare equal; ConstantName must be non-null.
    /// </summary>
    public override bool Equals(object o) {
      if (this == o) return true;
      var role = o as Role;
      if (role == null) return false;
      if (!ConstantName.Equals(role.ConstantName)) return false;
      if (GetterName != null ? !GetterName.Equals(role.GetterName) : role.GetterName != null) return false;
      return true;
    }

    /// <summary>
    /// Combines the same two names Equals compares, with a null getter adding 0.
    /// </summary>
    public override int GetHashCode() {
      int result = ConstantName.GetHashCode();
      result = 29 * result + (GetterName != null ? GetterName.GetHashCode() : 0);
      return result;
    }

    /// <summary>
    /// A non-essential role, or a child parser that cannot fail, gets the child's parser text
    /// generated with isEssential false plus a newline. Otherwise the essential parser text and the
    /// escaped error message are expanded through the Role.ParserForChild template.
    /// </summary>
    public string GenerateParserForChild(IChildParserGenerator childParserGenerator, IGeneratorHelper helper,
      CodeWriter printer) {
      if (!myEssential || !childParserGenerator.CanFail())
        return childParserGenerator.GenerateParser(false, helper, printer) + "\n";

      VelocityContext velocityContext = new VelocityContext();
      velocityContext.Put("childparser", childParserGenerator.GenerateParser(true, helper, printer));
      velocityContext.Put("errmsg", NonterminalUtil.EscapeStringCharacters(childParserGenerator.GetErrorMessage()));
      return printer.ExpandTemplateToString("Role.ParserForChild", velocityContext);
    }

    public bool IsConstantNameParameter() {
      return myConstantNameIsParameter;
    }

    public bool IsGetterNameParameter() {
      return myGetterNameIsParameter;
    }

    /// <summary>
    /// Supplies GenerateParserForChild with a child's parser text, its error message and whether it
    /// can fail.
    /// </summary>
    public interface IChildParserGenerator {
      string GenerateParser(bool isEssential, IGeneratorHelper helper, CodeWriter printer);
      string GetErrorMessage();
      bool CanFail();
    }

    public string GetCustomReturnType() {
      return GetNamedParameter(RETURNTYPE_PARAMETER);
    }

    public bool IsSemantic() {
      String semantic = GetNamedParameter(INTERFACE_PARAMETER);
      return semantic != null && semantic.Equals(INTERFACE_PARAMETER_SEMANTIC);
    }

    /// <summary>
    /// Any value of inverseOnly counts here, not only true; Validate reports other values
    /// separately.
    /// </summary>
    public bool IsInverseGetterOnly() {
      return GetNamedParameter(INVERSEONLY_PARAMETER) != null;
    }

    /// <summary>
    /// With inverseOnly the getter name itself is the inverse getter; otherwise the inverse
    /// parameter is used, which may be null.
    /// </summary>
    public string GetInverseGetterName() {
      return IsInverseGetterOnly() ? GetterName : GetNamedParameter(INVERSE_PARAMETER);
    }

    public string GetStartName() {
      return GetNamedParameter(START_PARAMETER);
    }

    public string GetFinishName() {
      return GetNamedParameter(FINISH_PARAMETER);
    }

    /// <summary>
    /// A name/value pair on a role; when myValueIsParameter is set, the value is a placeholder that
    /// Rebind resolves.
    /// </summary>
    public class NamedParameter {
      private readonly string myName;
      private readonly string myValue;
      private readonly bool myValueIsParameter;

      public NamedParameter(string name, string value, bool valueIsParameter) {
        myName = name;
        myValue = value;
        myValueIsParameter = valueIsParameter;
      }

      public string GetName() {
        return myName;
      }

      public string GetValue() {
        return myValue;
      }

      /// <summary>
      /// Always returns a new instance that is no longer parameterized; the value is substituted
      /// only if it was a parameter and a binding is given.
      /// </summary>
      public NamedParameter Rebind(ParameterBinding binding) {
        return new NamedParameter(myName, myValueIsParameter && binding != null
          ? binding.GetParameterValue(myValue)
          : myValue, false);
      }

      /// <summary>
      /// Parameterized values pass because they are resolved later, and names without a table entry
      /// pass; otherwise the value must exactly equal one listed entry.
      /// </summary>
      public bool Validate() {
        if (myValueIsParameter) return true;
        var possible = ourValidNamedParameterValues.TryGetValue(myName);
        if (possible == null) return true;
        foreach (var s in possible) {
          if (s.Equals(myValue)) return true;
        }
        return false;
      }
    }
  }
}
