/*
 * Implements alternation between sub-rules. FIRST and PSI FIRST sets are the union of the
 * alternatives' sets, and the rule counts as empty when any alternative can be empty. The parser
 * is an if/else-if chain built by GenerateAlternatives from each alternative's lookahead check. It
 * ends with either the first alternative that can be empty, as an else branch, or a fail clause
 * that reports phantoms and the unmatched token. GenerateGetChildRole builds a similar chain over
 * PSI FIRST sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
    public class OrRule : Rule
    {
        public OrRule(Rule[] rules)
            : base(rules)
        {
        }

        public OrRule()
        {
        }

        public override void First(HashSet<TerminalOccurrence> result)
        {
            foreach (Rule rule in SubRules)
                rule.First(result);
        }

        public override void FirstK(int k, HashSet<KSeq> result)
        {
            foreach (Rule rule in SubRules)
                rule.FirstK(k, result);
        }

        public override bool FirstHasEpsilon()
        {
            foreach (Rule t in SubRules)
            {
                if (t.FirstHasEpsilon())
                    return true;
            }
            return false;
        }

        public override string[] GetPhantoms()
        {
            // The result is the longest common prefix of every alternative's phantoms. Example:
            // [a,b,c] and [a,b,d] give [a,b]. With no sub-rules the result is empty.
            string[] result = null;
            foreach (Rule rule in SubRules)
            {
                if (result == null)
                {
                    result = rule.GetPhantoms();
                }
                else
                {
                    string[] s = rule.GetPhantoms();
                    String[] r = new String[result.Length];

                    int min = Math.Min(s.Length, result.Length);
                    int i;
                    for (i = 0; i < min; i++)
                    {
                        if (!s[i].Equals(result[i]))
                            break;
                        r[i] = result[i];
                    }
                    // The result only ever shrinks: when s matches every element and is at least
                    // as long, result is kept unchanged.
                    if (i < result.Length)
                    {
                        result = new String[i];
                        Array.Copy(r, 0, result, 0, i);
                    }
                }
            }
            return result ?? new string[0];
        }

        /// <summary>
        /// Each alternative appends to its own share of the open tails, so tokens from one
        /// alternative do not continue another's tail; the shares are merged back afterwards.
        /// </summary>
        public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
        {
            List<Rule> subRules = SubRules;
            // split nonterminal tails into 'subRules.size()' parts
            HashSet<NonterminalTail>[] futureSet = NonterminalTail.SplitFuture(nonterminalTails, subRules.Count);
            for (int i = 0; i < subRules.Count; i++)
            {
                subRules[i].UpdateTails(futureSet[i]);
            }

            NonterminalTail.MergeFutures(nonterminalTails, futureSet);
        }

        /// <summary>
        /// Prints as "( a | b | c )", with separators only between alternatives.
        /// </summary>
        public override void Print(StringBuilder buffer)
        {
            buffer.Append("( ");
            List<Rule> subRules = SubRules;
            for (int i = 0; i < subRules.Count; i++)
            {
                subRules[i].Print(buffer);
                if (i != subRules.Count - 1)
                {
                    buffer.Append(" | ");
                }
            }
            buffer.Append(" )");
        }

        /// <summary>
        /// The flag first stays true while no branch has been written. A nullable alternative that
        /// also has a lookahead check appears twice: once as its own if branch and again as the
        /// trailing else.
        /// </summary>
        public override string GenerateParser(IGeneratorHelper helper, CodeWriter printer)
        {
            HashSet<Symbol> expectedSymbols = new HashSet<Symbol>();
            StringBuilder sb = new StringBuilder();
            bool first = GenerateAlternatives(SubRules, sb, expectedSymbols, helper, printer,
                                              GetOwner().Grammar, false);
            bool epsilonParserIsGenerated = false;

            if (SubRules.Any())
            {
                foreach (Rule rule in SubRules)
                {
                    if (rule.FirstHasEpsilon())
                    {
                        // The first alternative that can be empty becomes the trailing else
                        // branch; an if chain has room for one, so the loop stops there.
                        if (!first)
                        {
                            sb.AppendLine("else");
                            sb.AppendLine("{");
                        }
                        sb.Append(rule.GenerateParser(helper, printer));
                        if (!first)
                        {
                            sb.AppendLine();
                            sb.AppendLine("}");
                        }
                        first = false;
                        epsilonParserIsGenerated = true;
                        break;
                    }
                }
            }

            if (!epsilonParserIsGenerated)
            {
                // Fail clause. With no branch written (no alternatives, or none with a
                // lookahead), no if/else chain is generated, so it must not open with "else".
                if (!first)
                {
                    sb.AppendLine("else");
                    sb.AppendLine("{");
                }
                string[] phantoms = GetPhantoms();
                if (phantoms.Length != 0)
                {
                    sb.Append(GenerateErrorElementForPhantoms("", phantoms, printer));
                    sb.Append(GenerateTreeAdd(printer));
                }
                // For a top-level alternation, the expected symbols are replaced by the owning
                // nonterminal, so the error names it rather than the tokens of its alternatives.
                if (GetParentRule() == null)
                {
                    expectedSymbols.Clear();
                    expectedSymbols.Add(GetOwner());
                }
                sb.AppendLine(helper.GenerateUnmatchedToken(expectedSymbols, printer, !GetOwner().IsInterface && !GetOwner().IsPrivate));
                if (!first)
                {
                    sb.AppendLine("}");
                }
            }
            return sb.ToString();
        }

        // if forMultilevel=true, set result=tempParsingResult after successful parsing
        public static bool GenerateAlternatives(List<Rule> subRules, StringBuilder sb, HashSet<Symbol> expectedSymbols,
             IGeneratorHelper helper, CodeWriter printer, Grammar g, bool forMultilevel)
        {
            sb.Append(helper.GenerateGetTokenType(printer));

            bool first = true;

            foreach (Rule rule in subRules)
            {
                HashSet<TerminalOccurrence> ruleFirst = rule.GetFirst();
                string condition = helper.GenerateLookaheadCheck(ruleFirst, printer);
                if (!condition.Equals(""))
                {
                    if (!first)
                    {
                        sb.Append("else ");
                    }
                    sb.Append("if (");
                    sb.Append(condition);
                    sb.AppendLine(")");
                    sb.AppendLine("{");
                    sb.AppendLine(rule.GenerateParser(helper, printer));
                    if (forMultilevel)
                        sb.AppendLine("result = (CompositeElement) tempParsingResult;");
                    sb.AppendLine("}");

                    first = false;
                }
                RuleUtil.AddExpectedSymbols(expectedSymbols, rule);
            }
            return first;
        }

        public override Rule[] GetFirstSubRules()
        {
            return SubRules.ToArray();
        }

        /// <summary>
        /// Branches are collected as separate strings for the template to place. finish becomes
        /// "no" as soon as any alternative can be PSI-empty, and stays "yes" otherwise.
        /// </summary>
        public override string GenerateGetChildRole(CodeWriter printer)
        {
            List<string> alternativeList = new List<string>();
            bool first = true;
            bool finish = false;

            foreach (Rule rule in SubRules)
            {
                HashSet<Symbol> ruleFirst = rule.GetPsiFirst();
                StringBuilder result = new StringBuilder();
                string condition = GeneratePsiLookahead(Owner.Grammar, ruleFirst, printer, false);
                if (!condition.Equals(""))
                {
                    if (!first)
                    {
                        result.Append("else ");
                    }
                    result.Append("if (");
                    result.Append(condition);
                    result.AppendLine(")");
                    result.AppendLine("{");
                    result.AppendLine(rule.GenerateGetChildRole(printer));
                    result.AppendLine("}");
                    alternativeList.Add(result.ToString());

                    first = false;
                }
                finish = finish || rule.PsiFirstHasEpsilon();
            }

            VelocityContext context = new VelocityContext();
            context.Put("actionlist", alternativeList);
            context.Put("finish", !finish ? "yes" : "no");

            return printer.ExpandTemplateToString("OrRule.GetChildRole", context);
        }

        public override void PsiFirst(HashSet<Symbol> result)
        {
            foreach (Rule rule in SubRules)
                rule.PsiFirst(result);
        }

        /// <summary>
        /// Without a role, the first alternative decides. With a role, every non-empty result must
        /// be the same text: "A", "", "A" gives "A", while "A", "B" gives null. When no alternative
        /// produces code, the result is null.
        /// </summary>
        public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context)
        {
            List<Rule> subRules = SubRules;
            string common = null;
            if (role == null)
                return subRules[0].GenerateCreateElementWithRole(printer, null, context);
            foreach (Rule rule in subRules)
            {
                string tmp = rule.GenerateCreateElementWithRole(printer, role, context);
                if (tmp != null && !tmp.Equals(""))
                {
                    if (common != null && !common.Equals(tmp))
                        return null;
                    common = tmp;
                }
            }
            return common;
        }

        public override bool PsiFirstHasEpsilon()
        {
            foreach (Rule t in SubRules)
            {
                if (t.PsiFirstHasEpsilon())
                    return true;
            }
            return false;
        }

        public override object Accept(RuleVisitor visitor)
        {
            return visitor.VisitOrRule(this);
        }

        /// <summary>
        /// Every alternative can end the rule, so each contributes its own trailing leaf rules.
        /// </summary>
        public override void GetTrailingLeafRules(ICollection<Rule> collection)
        {
            foreach (Rule rule in SubRules)
            {
                rule.GetTrailingLeafRules(collection);
            }
        }
    }
}
