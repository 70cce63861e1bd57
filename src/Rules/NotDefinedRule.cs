/*
 * Stands in for a rule with no definition. It matches no tokens, is not empty, has no phantoms and
 * adds nothing to tails or PSI FIRST sets. It prints as "<NOT_DEFINED>", and its parser,
 * child-role and element-creation code are all empty strings.
 */
using System.Collections.Generic;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
    public class NotDefinedRule : Rule
    {
        public override void First(HashSet<TerminalOccurrence> result)
        {
        }

        public override void FirstK(int k, HashSet<KSeq> result)
        {
        }

        /// <summary>
        /// Not nullable and with empty FIRST sets, so an enclosing alternative or sequence finds no
        /// way either to match or to skip this rule.
        /// </summary>
        public override bool FirstHasEpsilon()
        {
            return false;
        }

        public override string[] GetPhantoms()
        {
            return new string[0];
        }

        public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
        {
        }

        public override void Print(StringBuilder buffer)
        {
            buffer.Append("<NOT_DEFINED>");
        }

        public override string GenerateParser(IGeneratorHelper helper, CodeWriter printer)
        {
            return "";
        }

        public override Rule[] GetFirstSubRules()
        {
            return new Rule[0];
        }

        public override string GenerateGetChildRole(CodeWriter printer)
        {
            return "";
        }

        public override void PsiFirst(HashSet<Symbol> result)
        {
        }

        public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context)
        {
            return "";
        }

        public override bool PsiFirstHasEpsilon()
        {
            return false;
        }

        public override object Accept(RuleVisitor visitor)
        {
            return visitor.VisitNotDefinedRule(this);
        }
    }
}
