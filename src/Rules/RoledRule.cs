/*
 * Base for grammar rules that can carry a Role, linking the role back to its rule and treating the
 * rule as a leaf for role lookup. Parser generation goes through the role when one exists and
 * otherwise calls the abstract boolean overload with false. Expansion of private nonterminals
 * copies the role under the current parameter binding. Validation, role collection and role-info
 * calculation each add the role's contribution to the inherited behaviour. The error message,
 * failure ability, return type and referenced symbol are left to subclasses.
 */
using System.Collections.Generic;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
  public abstract class RoledRule : Rule, Role.IChildParserGenerator
  {
    public Role Role { get; private set; }

    protected RoledRule(Role role)
    {
      Role = role;
      // The role keeps a back-reference to its rule; a null role is allowed and means the rule has
      // no role.
      if (role != null)
        role.Rule = this;
    }

    public override Rule ExpandPrivateNonterminals(ParameterBinding parameterBinding, Stack<NonterminalRule> context)
    {
      if (IsSkipInTree())
        return null;

      // The base clone is shallow, so it would still share the original Role; a new Role built
      // from the binding is attached and pointed back at the copy.
      var result = (RoledRule) base.ExpandPrivateNonterminals(parameterBinding, context);
      if (Role != null)
      {
        result.Role = new Role(Role, parameterBinding);
        result.Role.Rule = result;
      }

      return result;
    }

    public override void Roles(List<Role> list)
    {
      if (Role != null)
        list.Add(Role);
    }

    public override string GenerateParser(IGeneratorHelper helper, CodeWriter printer)
    {
      if (Role == null)
      {
        return GenerateParser(false, helper, printer);
      }
      // With a role, the role decides how the child is parsed and receives this rule as its
      // generator.
      return Role.GenerateParserForChild(this, helper, printer);
    }

    public abstract string GenerateParser(bool isEssential, IGeneratorHelper helper, CodeWriter printer);

    public override object Accept(RuleVisitor visitor)
    {
      return visitor.VisitRoledRule(this);
    }

    public override void ValidateParser(Diagnostics diagnostics)
    {
      base.ValidateParser(diagnostics);
      if (Role != null)
        Role.Validate(diagnostics);
    }

    public override Nonterminal.RoleInfo CalcRoleInfo()
    {
      // The role info holds a fresh Role copy, not the live instance attached to this rule.
      if (Role != null)
        return new Nonterminal.RoleInfo(Role.GetSymbol(), new Role(Role));
      else
        return new Nonterminal.RoleInfo();
    }

    protected bool CheckRole(Role role)
    {
      if (role == null || Role == null) return false;
      // Comparison is against a fresh copy of this rule's role, so equality follows Role.Equals
      // and not object identity.
      return role.Equals(new Role(Role));
    }

    public override void FindPathsToRoles(HashSet<List<Rule>> pathSet, ICollection<Role> roles)
    {
      if (Role != null && roles.Contains(Role))
      {
        var list = new List<Rule>();
        // Walks parent links up to the root, inserting each at the front, so the path runs from
        // root to this rule.
        for (Rule p = this; p != null; p = p.GetParentRule())
        {
          list.Insert(0, p);
        }
        pathSet.Add(list);
      }
      // Sub-rules are searched as well, so one call can add several paths.
      base.FindPathsToRoles(pathSet, roles);
    }

    public override void GetTrailingLeafRules(ICollection<Rule> collection)
    {
      // A roled rule counts as a trailing leaf itself and does not descend into its children.
      collection.Add(this);
    }

    public abstract string GetErrorMessage();
    public abstract bool CanFail();
    public abstract void SetReturnTypeForRole();
    public abstract Symbol GetReferencedSymbol();
  }
}
