/*
 * Generates the body of an "add … after" method for a nonterminal's role, which inserts a new
 * child after an existing one. Generate fills an NVelocity context, starting from the prototype
 * values, and expands the "AddAfter" template. The context depends on how the role is reached. A
 * grammar path with more than one element is marked unsupported. A single path to the role is
 * walked by MyRuleVisitor, which turns each rule on the way into template text. GetRuleToCreate
 * chooses which rule the inserted element is built from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;
using JetBrains.MelbeTra.PsiGen.Util;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Output
{
    public class GeneratedAdderAfter : GeneratedWriteMethodBase
    {
        /// <summary>
        /// The method name is "add" + name + "After", capitalised by the target language; the
        /// grammar path and source line are taken from the getter this adder pairs with.
        /// </summary>
        public GeneratedAdderAfter(Nonterminal startNonterminal, string name, Tuple<INamedValueType, bool> returnType,
                                   GeneratedMethod getter)
            : base(startNonterminal, TargetLanguage.CapitalizeMethodName(@"add" + name + @"After"), returnType,
                   getter.GrammarPath, getter.SourceLine)
        {

        }

        /// <summary>
        /// Walks up the parent chain from rule toward containingRule and returns the topmost rule
        /// passed before reaching containingRule or an OrRule. For example, with Star → Sequence →
        /// X and rule X, the walk records X, then Sequence, then stops at Star and returns
        /// Sequence. With Star → Or → Sequence → X it stops at Or and returns Sequence. If rule is
        /// containingRule itself or an OrRule, rule is returned unchanged.
        /// </summary>
        private static Rule GetRuleToCreate(Rule rule, MultiRule containingRule)
        {
            Rule ruleToCreate = rule;
            Rule cur = rule;
            for(; cur!=containingRule; cur = cur.GetParentRule()) {
                if (cur is OrRule)
                    break;
                ruleToCreate = cur;
            }
            return ruleToCreate;
        }

        public override string Generate(CodeWriter writer)
        {
            VelocityContext context = GetContextForPrototype();
            // Only a one-step path is handled; longer paths expand the template with kind
            // "unsupported".
            if (GrammarPath.PathElements.Count > 1)
            {
                context.Put("kind", "unsupported");
            }
            else {
                // Collects every rule path from the start nonterminal's rule to any role whose
                // constant name matches the last path element's child role.
                var paths = new HashSet<List<Rule>>();
                string role = GrammarPath.LastElement.ChildRole;
                List<Role> rolesByConstantName = StartNonterminal.GetRolesByConstantName(role);
                StartNonterminal.Rule.FindPathsToRoles(paths, rolesByConstantName);
                if (paths.Count == 0)
                    throw new ExecutionEngineException("Can't find any path to roles");
                // Paths.Count is known to be at least 1 here, so this branch runs for exactly one
                // path. With two or more paths neither "kind" nor "rule" is set, and the template
                // gets only the prototype values.
                if (paths.Count <= 1)
                {
                    List<Rule> path = paths.First();
                    // The last rule in the path is the roled rule itself. New siblings are
                    // inserted inside its nearest enclosing repetition.
                    Rule rule = path[path.Count - 1];
                    MultiRule containingRule = rule.GetContainingMultiRule();
                    if (containingRule == null) {
                        this.StartNonterminal.Grammar.GetDiagnostics().AddError(SourceLine, "Cannot find containing multi rule");
                    }
                    else {
                        // The visitor walks the whole start rule, not just the path, and its
                        // result becomes the "rule" value the template embeds.
                        var visitor = new MyRuleVisitor(paths, new GenerationContext(writer, context), containingRule, rule, this);
                        context.Put("rule", this.StartNonterminal.Rule.Accept(visitor));
                    }
                }
            }

            return writer.ExpandTemplateToString("AddAfter", context);
        }

        /// <summary>
        /// Reports this method as semantic. The same holds for GeneratedAdderBefore.
        /// </summary>
        public override bool IsSemantic() {
            return true;
        }

        public override string GeneratePrototype(CodeWriter writer)
        {
            return writer.ExpandTemplateToString("AdderPrototype", GetContextForPrototype());
        }

        /// <summary>
        /// Emits insertion code rule by rule. It relies on the base class's position tracking
        /// (before, inside or after the rule of interest) to decide what each rule contributes.
        /// Rules after the repetition of interest contribute nothing.
        /// </summary>
        private class MyRuleVisitor : RuleVisitorBase {

            private readonly Rule myRule;
            private readonly MultiRule myRuleOfInterest;
            private readonly Rule myRuleToCreate;
            /// <summary>
            /// Holds the leaf rules that can end the repetition of interest. A matching roled rule
            /// is flagged "last" so the template can treat insertion after the final element
            /// differently.
            /// </summary>
            private readonly HashSet<Rule> myTrailingRules = new HashSet<Rule>();

            public MyRuleVisitor(HashSet<List<Rule>> pathSet, GenerationContext context, MultiRule ruleOfInterest, Rule rule, GeneratedWriteMethodBase owner)
                : base(pathSet, context, owner)
            {
                myRule = rule;
                myRuleOfInterest = ruleOfInterest;
                myRuleToCreate = GetRuleToCreate(rule, ruleOfInterest);
                myRuleOfInterest.GetTrailingLeafRules(myTrailingRules);
            }

            /// <summary>
            /// Every roled rule expands "AddAfter.PsiAdvance". The lookahead is built from the
            /// referenced symbol, or from all leaves extending it when it is a nonterminal. Rules
            /// before the repetition only advance. Inside it the context also gets "last", and for
            /// the target rule it also gets "match" and the creation code.
            /// </summary>
            public override object VisitRoledRule(RoledRule r) {
                if (IsAfterRuleOfInterest())
                    return "";

                Symbol symbol = r.GetReferencedSymbol();
                var context = new VelocityContext();
                context.Put("type", Owner.GetReturnType().Item1.GetGeneratedText());
                context.Put("eltype", symbol.GetQualifiedElementType());
                var allExtendingLeaves = new HashSet<Symbol>();
                if (symbol is Nonterminal)
                    ((Nonterminal) symbol).GetAllExtendingLeaves(allExtendingLeaves);
                else
                    allExtendingLeaves.Add(symbol);
                context.Put("lookahead", Rule.GeneratePsiLookahead(Owner.StartNonterminal.Grammar, allExtendingLeaves, Context.GetCodeWriter(), true));

                if (IsBeforeRuleOfInterest())
                    return Context.GetCodeWriter().ExpandTemplateToString("AddAfter.PsiAdvance", context);

                context.Put("last", myTrailingRules.Contains(r) ? "yes" : "");

                if (r.Equals(myRule))
                {
                    context.Put("match", "yes");
                    context.Put("create", GenerateRuleCreation(myRuleToCreate, myRule));
                    return Context.GetCodeWriter().ExpandTemplateToString("AddAfter.PsiAdvance", context);
                }

                return Context.GetCodeWriter().ExpandTemplateToString("AddAfter.PsiAdvance", context);
            }

            /// <summary>
            /// Wraps the subrule's output in "PositiveStarRule.AddAfter" with a lookahead on the
            /// subrule's PSI first set. When this star is the repetition of interest, it supplies
            /// the creation code and brackets the subrule visit with Enter/LeaveRuleOfInterest.
            /// Nested rules therefore see that they are inside it while the subrule is visited.
            /// </summary>
            public override object VisitPositiveStarRule(PositiveStarRule r) {
                if (IsAfterRuleOfInterest())
                    return "";

                HashSet<Symbol> subrulePsiFirst = r.GetSubRule().GetPsiFirst();
                VelocityContext context = new VelocityContext();
                context.Put("lookahead", Rule.GeneratePsiLookahead(Owner.StartNonterminal.Grammar, subrulePsiFirst, Context.GetCodeWriter(), true));
                if (r.Equals(myRuleOfInterest)) {
                    EnterRuleOfInterest();
                    context.Put("create", GenerateRuleCreation(myRuleToCreate, myRule));
                }
                context.Put("subrule", r.GetSubRule().Accept(this));
                if (r.Equals(myRuleOfInterest)) {
                    LeaveRuleOfInterest();
                }
                context.Put("type", Owner.GetReturnType().Item1.GetGeneratedText());
                return Context.GetCodeWriter().ExpandTemplateToString("PositiveStarRule.AddAfter", context);
            }

            /// <summary>
            /// Same as VisitPositiveStarRule but expands "StarRule.AddAfter". Entering before the
            /// subrule visit and leaving after it is what lets the nested roled rules emit "last"
            /// and "match".
            /// </summary>
            public override object VisitStarRule(StarRule r) {
                if (IsAfterRuleOfInterest())
                    return "";

                HashSet<Symbol> subrulePsiFirst = r.GetSubRule().GetPsiFirst();
                VelocityContext context = new VelocityContext();
                context.Put("lookahead", Rule.GeneratePsiLookahead(Owner.StartNonterminal.Grammar, subrulePsiFirst, Context.GetCodeWriter(), true));
                if (r.Equals(myRuleOfInterest)) {
                    EnterRuleOfInterest();
                    context.Put("create", GenerateRuleCreation(myRuleToCreate, myRule));
                }
                context.Put("type", Owner.GetReturnType().Item1.GetGeneratedText());
                context.Put("subrule", r.GetSubRule().Accept(this));
                if (r.Equals(myRuleOfInterest)) {
                    LeaveRuleOfInterest();
                }
                return Context.GetCodeWriter().ExpandTemplateToString("StarRule.AddAfter", context);
            }

            /// <summary>
            /// Builds an if / else-if chain with one branch per alternative, each guarded by next
            /// != null and the alternative's PSI lookahead. An alternative whose lookahead text is
            /// empty gets no branch. isFirst only turns false once a branch is emitted, so the
            /// first emitted branch never starts with "else".
            /// </summary>
            public override object VisitOrRule(OrRule r) {
                List<string> actionList = new List<string>();
                bool isFirst = true;
                foreach (Rule subRule in r.SubRules)
                {
                    HashSet<Symbol> first = subRule.GetPsiFirst();
                    var buffer = new StringBuilder();
                    string lookaheadCheck = Rule.GeneratePsiLookahead(Owner.StartNonterminal.Grammar, first, Context.GetCodeWriter(), true);
                    if (!lookaheadCheck.Equals("")) {
                        if (!isFirst) {
                            buffer.AppendLine();
                            buffer.Append("else ");
                        }
                        buffer.Append("if (next != null && ");
                        buffer.Append(lookaheadCheck);
                        buffer.AppendLine(")");
                        buffer.AppendLine("{");
                        buffer.AppendLine(subRule.Accept(this).ToString());
                        buffer.AppendLine("}");
                        actionList.Add(buffer.ToString());
                        isFirst = false;
                    }
                }

                var context = new VelocityContext();
                context.Put("actionlist", actionList);

                return Context.GetCodeWriter().ExpandTemplateToString("OrRule.AddAfter", context);
            }
        }
    }
}
