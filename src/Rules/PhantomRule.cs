/*
 * Represents a "&name" reference to a parameter or label of the owning nonterminal. It consumes no
 * tokens: its FIRST sets are empty, it is nullable, it cannot fail, and its phantom list is just
 * the referenced name. When private nonterminals are inlined, ExpandPrivateNonterminals rewrites
 * the name through the chain of call sites to a symbol of the rule the body is inlined into. The
 * PSI-side methods resolve the name through the owner's name-to-type map.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
    public class PhantomRule : RoledRule
    {
        // This field is used only for generation
        private bool myIsOptional;
        /// <summary>
        /// Not readonly, because expansion writes the rewritten name into the clone.
        /// </summary>
        private string myReferencedName;

        public PhantomRule(string expression, Role role)
            : base(role)
        {
            myReferencedName = expression;
        }

        public override void SetReturnTypeForRole()
        {
            if (Role != null)
            {
                Role.ObtainReturnType(this);
            }
        }

        /// <summary>
        /// Follows the name outward, starting from its parameter position in the owner and walking
        /// the context stack from the innermost call site. At each call site it takes the argument
        /// at that position and then finds that name among the call site owner's parameters. An
        /// argument "null" drops the phantom. A name that is not a parameter ends the walk, either
        /// as a label or with an error. Example: P(x) with &amp;x, called as P[y] inside Q(y),
        /// which is called as Q[z] in R, resolves to z.
        /// </summary>
        public override Rule ExpandPrivateNonterminals(ParameterBinding parameterBinding, Stack<NonterminalRule> context)
        {
            if (IsSkipInTree())
                return null;
            PhantomRule clone = (PhantomRule) base.ExpandPrivateNonterminals(parameterBinding,
                                                                             context);
            string exprName = myReferencedName;
            int index = GetOwner().GetParameterPosition(exprName);
            foreach (NonterminalRule item in context)
            {
                exprName = item.GetParameter(index);
                if (exprName.Equals("null"))
                    return null;
                index = item.GetOwner().GetParameterPosition(exprName);
                if (index == -1)
                {
                    if (item.GetOwner().IsLabelDefined(exprName))
                    {
                        break;
                    }
                    GetOwner().Grammar.GetDiagnostics().AddError(this, "Cannot find symbol " + exprName +
                                                 " in the nonterminal " + item.GetOwner().Name);
                    break;
                }
            }
            clone.myReferencedName = exprName;
            return clone;
        }

        public override void First(HashSet<TerminalOccurrence> result)
        {
        }

        public override void FirstK(int k, HashSet<KSeq> result)
        {
        }

        /// <summary>
        /// Always empty, since no token is consumed.
        /// </summary>
        public override bool FirstHasEpsilon()
        {
            return true;
        }

        /// <summary>
        /// One-element list; OrRule keeps only the prefix that all alternatives share.
        /// </summary>
        public override string[] GetPhantoms()
        {
            return new[] { myReferencedName };
        }

        public override void Print(StringBuilder buffer)
        {
            buffer.Append("&");
            buffer.Append(myReferencedName);
            if (Role != null)
            {
                Role.Print(buffer);
            }
        }

        public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
        {
        }

        /// <summary>
        /// The optional flag is set from outside by SetIsOptional and only read here.
        /// </summary>
        public override string GenerateParser(bool isEssential, IGeneratorHelper helper, CodeWriter printer)
        {
            VelocityContext context = new VelocityContext();
            context.Put("optional", myIsOptional ? "yes" : "no");
            context.Put("name", myReferencedName);
            context.Put("treeadd", GenerateTreeAdd(printer));

            return printer.ExpandTemplateToString("PhantomRule.Parser", context);
        }

        public override Rule[] GetFirstSubRules()
        {
            return new Rule[0];
        }

        public override bool CanFail()
        {
            return false;
        }

        /// <summary>
        /// Passes the role constant, or an empty string and "no" when there is no role, together
        /// with the PSI advance code.
        /// </summary>
        public override string GenerateGetChildRole(CodeWriter printer)
        {
            VelocityContext context = new VelocityContext();
            context.Put("roleflag", Role != null ? "yes" : "no");
            context.Put("role", Role != null ? Role.ConstantName : "");
            context.Put("advance", GeneratePsiAdvance(printer));

            return printer.ExpandTemplateToString("PhantomRule.GetChildRole", context);
        }

        public string GetReferencedName()
        {
            return myReferencedName;
        }

        /// <summary>
        /// A nonterminal contributes its own PSI FIRST set; any other resolved symbol contributes
        /// itself, and an unresolved name contributes nothing.
        /// </summary>
        public override void PsiFirst(HashSet<Symbol> result)
        {
            Symbol symbol = GetReferencedSymbol();
            var nonterminal = symbol as Nonterminal;
            if (nonterminal != null)
            {
                PsiFirst(nonterminal, result);
                return;
            }
            if (symbol != null)
                result.Add(symbol);
        }

        /// <summary>
        /// Returns "" when the name has no symbol, and null when it refers to a nonterminal whose
        /// role does not match. Terminals always get the terminal template, whatever the role.
        /// </summary>
        public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context)
        {
            INamedValueType type = GetOwner().GetNameToTypeMap()[myReferencedName];
            Symbol symbol = type == null ? null : type.GetSymbol();
            if (symbol != null)
            {
                VelocityContext velocityContext = new VelocityContext();
                velocityContext.Put("eltype", symbol.GetElementType());
                velocityContext.Put("stubpackage", symbol.Grammar.Options.GetTokenTypePackageName());
                string template;
                if (symbol is Nonterminal)
                {
                    if (CheckRole(role))
                    {
                        template = "ElementCreation.NonterminalRule.MatchedRole";
                    }
                    else
                    {
                        template = null;
                    }
                }
                else
                {
                    template = "ElementCreation.TerminalRule";
                }
                if (template != null)
                {
                    return printer.ExpandTemplateToString(template, velocityContext);
                }
                return null;
            }
            return "";
        }

        /// <summary>
        /// Counts as empty only when the rule is skipped in the tree.
        /// </summary>
        public override bool PsiFirstHasEpsilon()
        {
            return IsSkipInTree();
        }

        public override void SetIsOptional(bool value)
        {
            myIsOptional = value;
        }

        public override string GetErrorMessage()
        {
            return "error message Not implemented yet";
        }

        public override object Accept(RuleVisitor visitor)
        {
            return visitor.VisitPhantomRule(this);
        }

        public Nonterminal GetReferencedNonterminal()
        {
            return GetReferencedSymbol() as Nonterminal;
        }

        /// <summary>
        /// Null when the owner's map has no entry for the name.
        /// </summary>
        public override Symbol GetReferencedSymbol()
        {
            INamedValueType type = GetOwner().GetNameToTypeMap().TryGetValue(myReferencedName);
            if (type != null)
            {
                return type.GetSymbol();
            }
            return null;
        }

        /// <summary>
        /// Adds an error when the referenced name is not in the owner's name-to-type map.
        /// </summary>
        public override void ValidateParser(Diagnostics diagnostics)
        {
            base.ValidateParser(diagnostics);
            if (GetOwner().GetNameToTypeMap().TryGetValue(GetReferencedName()) == null)
            {
                diagnostics.AddError(this, "Usage of undeclared parameter " + GetReferencedName() + " in nonterminal " + GetOwner().Name);
            }
        }
    }
}
