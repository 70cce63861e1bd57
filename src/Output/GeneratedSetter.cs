/*
 * Generates the source of a virtual Set method for one child role, named from the getter it pairs
 * with and sharing that getter's grammar path and source line. When the path has several elements,
 * the method walks up and down through PSI nodes and delegates to the setter of the last
 * nonterminal on the path, recording an error if that setter is missing. Otherwise it collects the
 * target roles plus their sibling roles under an or-rule and finds the rule paths leading to them.
 * A rule visitor then emits code that advances through children until the target is matched or
 * created. All pieces are produced by expanding named templates through the code writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Output
{
    public class GeneratedSetter : GeneratedWriteMethodBase
    {
        public GeneratedSetter(Nonterminal startNonterminal, string name, Tuple<INamedValueType, bool> returnType, GeneratedMethod getter)
            : base(startNonterminal, TargetLanguage.CapitalizeMethodName("Set" + name), returnType, getter.GrammarPath, getter.SourceLine)
        {
        }

        /// <summary>
        /// Renders one advance step over a child. The lookahead set is the symbol itself for a
        /// terminal, or every extending leaf for a nonterminal. The flags reach the template as
        /// "yes" or an empty string, and cancreate is false only for interface nonterminals.
        /// </summary>
        private static string GeneratePsiAdvance(Symbol symbol, bool match, bool create, GenerationContext context)
        {
            var firstset = new HashSet<Symbol>();
            var nonterm = symbol as Nonterminal;
            if (nonterm != null)
            {
                nonterm.GetAllExtendingLeaves(firstset);
            }
            else
            {
                firstset.Add(symbol);
            }
            var resultContext = new VelocityContext(context.GetCommonContext());
            resultContext.Put("create", create ? "yes" : "");
            resultContext.Put("match", match ? "yes" : "");
            resultContext.Put("eltype", symbol.GetQualifiedElementType());
            resultContext.Put("cancreate", !(nonterm != null && nonterm.IsInterface));
            resultContext.Put("lookahead", Rule.GeneratePsiLookahead(symbol.Grammar, firstset, context.GetCodeWriter(), true));

            return context.GetCodeWriter().ExpandTemplateToString("SetChild.PsiAdvance", resultContext);
        }

        /// <summary>
        /// True when every branch of the or-rule is a roled rule; an or-rule with no branches also
        /// counts as simple.
        /// </summary>
        private static bool IsSimpleOrRule(OrRule r)
        {
            foreach (Rule rule in r.SubRules)
            {
                if (!(rule is RoledRule))
                {
                    return false;
                }
            }
            return true;
        }

        public override string Generate(CodeWriter writer)
        {
            var context = GetContextForPrototype();

            context.Put("modifier", "virtual");
            Grammar.Path path = GrammarPath;
            // A path with more than one element means the child lives below an intermediate
            // nonterminal, so the setter must navigate to it.
            if (path.PathElements.Count > 1) //complex setter
            {
                // The path is split at the start nonterminal into an upward part and a downward
                // part.
                Tuple<Grammar.Path, Grammar.Path> pair = path.Split(StartNonterminal);
                Grammar.PathElem[] subpathup = pair.Item1.GetPathAsArray();
                Grammar.PathElem[] subpathdown = pair.Item2.GetPathAsArray();

                var stepsup = new List<string>();
                var stepsdown = new List<string>();

                foreach (Grammar.PathElem step in subpathup)
                {
                    stepsup.Add(step.Nonterminal.GetFqSourcePsiInterfaceName());
                }

                // Each step down pairs a path element with the next one, using the stub type and
                // role of element i and the interface type of element i+1. Example: a down path of
                // three elements gives two steps, and the third element becomes the target.
                for (int i = 0; i < subpathdown.Length - 1; i++)
                {
                    var ctx = new VelocityContext();
                    ctx.Put("type", subpathdown[i].Nonterminal.GetPsiStubName());
                    ctx.Put("role", subpathdown[i].ChildRole);
                    ctx.Put("childtype", subpathdown[i + 1].Nonterminal.GetFqSourcePsiInterfaceName());
                    stepsdown.Add(writer.ExpandTemplateToString("Setter.Complex.StepDown", ctx));
                }

                // The last element of the down path owns the child role, and its own setter for
                // that role is reused; the down path must be non-empty here.
                Grammar.PathElem pe = subpathdown[subpathdown.Length - 1];
                GeneratedMethod setter = pe.Nonterminal.GetGenerationInfo().GetSetterByConstantName(pe.ChildRole);
                // On a missing setter an error is recorded, but the template is still expanded
                // without lasttype, setter or paramtype.
                if (setter == null)
                {
                    StartNonterminal.Grammar.GetDiagnostics().AddError(SourceLine, "Cannot find Set method in the nonterminal \"" + pe.Nonterminal.Name + "\" for child role:\"" + pe.ChildRole + "\"");
                }
                else
                {
                    context.Put("lasttype", pe.Nonterminal.GetPsiStubName());
                    context.Put("setter", setter.GetName());
                    context.Put("paramtype", setter.GetReturnType().Item1.GetGeneratedText());
                }
                context.Put("stepsUp", stepsup);
                context.Put("stepsDown", stepsdown);

                return writer.ExpandTemplateToString("Setter.Complex", context);
            }

            //simple setter
            var paths = new HashSet<List<Rule>>();
            // Simple setter: the roles come from the start nonterminal, looked up by the constant
            // name of the path's last child role.
            List<Role> roles = StartNonterminal.GetRolesByConstantName(GrammarPath.LastElement.ChildRole);
            var roleset = new HashSet<Role>(roles);
            // When a role is one branch of an or-rule, the roles of its roled sibling branches
            // join the set, so paths are also found to the other alternatives. Each sibling that
            // is not a roled rule adds one warning.
            foreach (Role role in roles)
            {
                Rule r = role.Rule.GetParentRule();
                if (r is OrRule)
                {
                    foreach (Rule subrule in r.SubRules)
                    {
                        if (subrule is RoledRule)
                        {
                            roleset.Add(((RoledRule) subrule).Role);
                        }
                        else
                        {
                            StartNonterminal.Grammar.GetDiagnostics().AddWarning(r, "Generation of setters for complex alternatives is not fully supported yet");
                        }
                    }
                }
            }
            // Fills paths with the rule sequences that lead from the start rule to each role in
            // the set.
            StartNonterminal.Rule.FindPathsToRoles(paths, roleset);

            // The visitor's output for the whole start rule becomes the rule body of the Setter
            // template.
            var visitor = new MyRuleVisitor(paths, new GenerationContext(writer, context), this);
            context.Put("rule", StartNonterminal.Rule.Accept(visitor));
            return writer.ExpandTemplateToString("Setter", context);
        }

        public override bool IsSemantic()
        {
            return true;
        }


        /// <summary>
        /// Visitor that turns the start rule into setter code, using the paths and the
        /// before/in/after state kept by the base class.
        /// </summary>
        private class MyRuleVisitor : RuleVisitorBase
        {
            /// <summary>
            /// Holds the last rule of each path; every path must be non-empty, or indexing it
            /// throws.
            /// </summary>
            private readonly HashSet<Rule> myPathEnds = new HashSet<Rule>();

            public MyRuleVisitor(HashSet<List<Rule>> paths, GenerationContext context, GeneratedWriteMethodBase owner)
                : base(paths, context, owner)
            {
                foreach (List<Rule> path in paths)
                {
                    myPathEnds.Add(path[path.Count - 1]);
                }
            }

            /// <summary>
            /// A roled rule that ends a path enters the rule of interest just for itself, so its
            /// advance is emitted with both match and create set. Other roled rules get create only
            /// inside an enclosing rule of interest. Once the leave drops the nesting count to
            /// zero, later rules produce nothing.
            /// </summary>
            public override object VisitRoledRule(RoledRule r)
            {
                if (IsAfterRuleOfInterest())
                {
                    return "";
                }
                EnterLeafRule(r);
                var result = GeneratePsiAdvance(r.GetReferencedSymbol(), IsEndOfPath(r), IsInRuleOfInterest(), Context);
                LeaveLeafRule(r);
                return result;
            }

            public override object VisitOrRule(OrRule r)
            {
                if (IsAfterRuleOfInterest())
                {
                    return "";
                }
                List<Rule> orbranches = r.SubRules;
                // needsplit holds when every path ends at a direct branch of this or-rule and all
                // branches are roled rules. Entering the rule of interest around the loop keeps
                // the nesting count above zero. Finishing one branch's leaf therefore does not
                // switch the visitor to the after state before the remaining branches are
                // generated.
                bool needsplit = myPathEnds.All(orbranches.Contains) && IsSimpleOrRule(r);
                if (needsplit)
                {
                    EnterRuleOfInterest();
                }
                var strings = new List<String>();

                Rule ontheway = null;

                // nocheck stays true until the first branch is written, so only later branches get
                // an else prefix; branches whose lookahead is empty are left out of the chain
                // entirely.
                bool nocheck = true;
                foreach (Rule rule in orbranches)
                {
                    // ontheway is the first branch that lies on any path.
                    if (IsOnPath(rule) && ontheway == null)
                        ontheway = rule;

                    HashSet<Symbol> firstset = rule.GetPsiFirst();
                    var sb = new StringBuilder();
                    string lookaheadcheck = Rule.GeneratePsiLookahead(Owner.StartNonterminal.Grammar, firstset, Context.GetCodeWriter(), true);
                    if (!String.IsNullOrEmpty(lookaheadcheck))
                    {
                        if (!nocheck)
                        {
                            sb.AppendLine();
                            sb.Append("else ");
                        }

                        sb.Append("if (");
                        sb.Append(lookaheadcheck);
                        sb.AppendLine(")");
                        sb.AppendLine("{");

                        sb.Append(rule.Accept(this).ToString());
                        sb.AppendLine("}");
                        strings.Add(sb.ToString());
                        nocheck = false;
                    }
                }

                var context = new VelocityContext();
                context.Put("actionlist", strings);
                // create is read before the rule of interest is left, so it is yes whenever
                // needsplit or an enclosing rule entered it.
                context.Put("create", IsInRuleOfInterest() ? "yes" : "");

                // When the on-path branch starts with exactly one symbol, the template gets that
                // branch's code and its element type. The branch is visited a second time, in
                // whatever state the loop left.
                if (ontheway != null)
                {
                    HashSet<Symbol> firstset = ontheway.GetPsiFirst();
                    bool single = (firstset.Count == 1);
                    context.Put("singular", single ? "yes" : "");
                    if (single)
                    {
                        context.Put("subrule", ontheway.Accept(this));
                        context.Put("eltype", firstset.First().GetQualifiedElementType());
                    }
                }

                if (needsplit)
                {
                    LeaveRuleOfInterest();
                }
                return Context.GetCodeWriter().ExpandTemplateToString("OrRule.SetChild", context);
            }

            /// <summary>
            /// Unlike the base version, an optional rule on a path makes its content a rule of
            /// interest. The template then gets create and, for a single-symbol first set, the
            /// element type to build it with. Off the path, the content is visited in the current
            /// state.
            /// </summary>
            public override object VisitQuestionRule(QuestionRule r)
            {
                if (IsAfterRuleOfInterest())
                {
                    return "";
                }
                HashSet<Symbol> firstset = r.GetSubRule().GetPsiFirst();
                bool single = (firstset.Count == 1);

                var context = new VelocityContext();
                context.Put("lookahead", Rule.GeneratePsiLookahead(Owner.StartNonterminal.Grammar, firstset, Context.GetCodeWriter(), true));
                if (IsOnPath(r))
                {
                    context.Put("create", "yes");
                    EnterRuleOfInterest();
                    context.Put("subrule", r.GetSubRule().Accept(this));
                    LeaveRuleOfInterest();

                    context.Put("singular", single ? "yes" : "");
                    if (firstset.Count == 1)
                    {
                        context.Put("eltype", firstset.First().GetQualifiedElementType());
                    }
                }
                else
                {
                    context.Put("subrule", r.GetSubRule().Accept(this));
                }
                return Context.GetCodeWriter().ExpandTemplateToString("QuestionRule.SetChild", context);
            }
        }
    }
}
