/*
 * Base for rules whose single sub-rule may repeat. IsMultiple is true, and every role the sub-rule
 * reports is marked as an array before it is passed on. Subclasses can obtain code that resets the
 * sub-rule's labels to null.
 */
using System.Collections.Generic;
using System.Text;
using NVelocity;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Rules {
  public abstract class MultiRule : Rule {
    public MultiRule(Rule subRule) : base(subRule) {
    }

    public override void Roles(List<Role> list) {
      // Roles are gathered in a separate list first, so only the sub-rule's roles are marked as
      // arrays, not those already in list.
      var subroles = new List<Role>();
      GetSubRule().Roles(subroles);
      foreach (var role in subroles) {
        role.SetArray(true);
      }
      foreach (var role in subroles) {
        list.Add(role);
      }
    }

    protected string GenerateLabelsNullification(IGeneratorHelper helper, CodeWriter printer) {
      var labels = new List<Label>();
      var sb = new StringBuilder();
      GetSubRule().Labels(labels);
      foreach (var label in labels) {
        // One assignment per label, so labels a and b give "a = null;\nb = null;\n".
        sb.Append(label.GetName() + " = null;\n");
      }
      return sb.ToString();
    }

    public override bool IsMultiple() {
      return true;
    }

    public override object Accept(RuleVisitor visitor) {
      return visitor.VisitMultiRule(this);
    }
  }
}
