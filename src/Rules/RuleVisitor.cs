/*
 * Default rule-tree visitor. VisitRule visits each child depth-first and returns null. Each
 * specific Visit method forwards to a more general one: terminal, nonterminal and phantom rules go
 * to VisitRoledRule, star and positive-star rules go to VisitMultiRule, and the rest go to
 * VisitRule. A subclass can therefore override one level and catch all the rule types beneath it.
 * VisitAbstractRule is not virtual and cannot be overridden.
 */
namespace JetBrains.MelbeTra.PsiGen.Rules
{
  public abstract class RuleVisitor
  {
    public virtual object VisitRule(Rule r)
    {
      // Children are visited through Accept, so each child reaches its own specific Visit method.
      foreach (var subRule in r.SubRules)
      {
        subRule.Accept(this);
      }
      return null;
    }

    public object VisitAbstractRule(AbstractRule r)
    {
      return VisitRule(r);
    }

    public virtual object VisitEmptyRule(EmptyRule r)
    {
      return VisitRule(r);
    }

    public virtual object VisitErrorIfNonNullRule(ErrorIfNonNullRule r)
    {
      return VisitRule(r);
    }

    public virtual object VisitListRule(ListRule r)
    {
      return VisitRule(r);
    }

    public virtual object VisitMultiRule(MultiRule r)
    {
      return VisitRule(r);
    }

    public virtual object VisitNonterminalRule(NonterminalRule r)
    {
      return VisitRoledRule(r);
    }

    public virtual object VisitNotDefinedRule(NotDefinedRule r)
    {
      return VisitRule(r);
    }

    public virtual object VisitOrRule(OrRule r)
    {
      return VisitRule(r);
    }

    public virtual object VisitPhantomRule(PhantomRule r)
    {
      return VisitRoledRule(r);
    }

    public virtual object VisitPositiveStarRule(PositiveStarRule r)
    {
      return VisitMultiRule(r);
    }

    public virtual object VisitQuestionRule(QuestionRule r)
    {
      return VisitRule(r);
    }

    public virtual object VisitRoledRule(RoledRule r)
    {
      return VisitRule(r);
    }

    public virtual object VisitSequenceRule(SequenceRule r)
    {
      return VisitRule(r);
    }

    public virtual object VisitStarRule(StarRule r)
    {
      return VisitMultiRule(r);
    }

    public virtual object VisitTerminalRule(TerminalRule r)
    {
      return VisitRoledRule(r);
    }
  }
}
