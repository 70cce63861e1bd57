/*
 * Visitor that sends every roled rule to a caller-supplied delegate, which must be set before
 * visiting.
 */
using System;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
  class RuleVisitorEx : RuleVisitor
  {
    public Func<RoledRule, object> RoledRuleAction;

    public override object VisitRoledRule(RoledRule r)
    {
      return RoledRuleAction(r);
    }
  }
}
