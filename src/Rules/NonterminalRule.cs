/*
 * Represents a grammar rule that uses another nonterminal, together with an optional label, role,
 * parse-function arguments, role arguments and custom lookahead. Private nonterminals are inlined.
 * Reduce binds the role arguments into a ParameterBinding, pushes this rule onto a context stack
 * and replaces itself with the expanded body of the nonterminal, and ExpandPrivateNonterminals
 * repeats this for nested uses. Lookahead queries are delegated to the nonterminal and cached per
 * usage, and the Reentered flag cuts recursion through recursive nonterminals. Generation emits a
 * call to the nonterminal's parse function, wrapped in the "NonterminalRule.Parser" template
 * unless the nonterminal is private.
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
    public class NonterminalRule : RoledRule
    {
        /// <summary>
        /// Built from the label name, nonterminal and role, and reported by Labels only when it is
        /// not null.
        /// </summary>
        private readonly Label myLabel;
        private readonly Nonterminal myNonterminal;
        /// <summary>
        /// Role arguments of this usage, matched by position to the nonterminal's role parameters;
        /// an entry starting with "@" names an already bound role parameter instead of a literal
        /// role.
        /// </summary>
        private readonly string[] myRoleParams;
        /// <summary>
        /// When not null, this text replaces the computed FIRST set with one fake terminal
        /// occurrence, and it is also reported by GetCustomLookahead.
        /// </summary>
        private readonly string myCustomLookahead;

        /// <summary>
        /// Separate flag because false is a valid cached answer, so myFirstHasEpsilon alone cannot
        /// show whether it was computed.
        /// </summary>
        private bool myCalculatedFHE;
        /// <summary>
        /// Null until First has run once for this usage, after which later calls copy it into their
        /// result.
        /// </summary>
        private HashSet<TerminalOccurrence> myFirst;
        private bool myFirstHasEpsilon;
        /// <summary>
        /// Phantoms translated into this usage's argument names; null until GetPhantoms has
        /// computed them.
        /// </summary>
        private string[] myPhantoms;
        private readonly string[] myParams = new string[0];

        /// <summary>
        /// A bare usage with no label name, no arguments, no role, no role arguments and no custom
        /// lookahead.
        /// </summary>
        public NonterminalRule(Nonterminal nonterminal)
            : this(nonterminal, null, new string[0], null, new string[0], null)
        {
        }

        public NonterminalRule(Nonterminal nonterminal, string labelName, string[] para, Role role, string[] roleParams, string customLookahead)
            : base(role)
        {
            myNonterminal = nonterminal;
            myLabel = Label.CreateLabel(labelName, nonterminal, role);
            myParams = para;
            myRoleParams = roleParams;
            myCustomLookahead = customLookahead;
        }

        public string GetParameter(int i)
        {
            return myParams[i];
        }

        /// <summary>
        /// A rule skipped in the tree expands to null, which drops it. For a private nonterminal,
        /// the role arguments are bound and this usage is pushed so that phantoms inside the body
        /// can map parameter names through the call sites. The body is expanded, and then the push
        /// and the bind are undone in reverse order, so the stack and the binding are back as they
        /// were for sibling rules.
        /// </summary>
        public override Rule ExpandPrivateNonterminals(ParameterBinding parameterBinding, Stack<NonterminalRule> context)
        {
            if (IsSkipInTree())
                return null;
            if (myNonterminal.IsPrivate)
            {
                BindParameters(parameterBinding);
                context.Push(this);
                Rule expanded = myNonterminal.Rule.ExpandPrivateNonterminals(parameterBinding, context);
                context.Pop();
                UnbindParameters(parameterBinding);
                return expanded;
            }
            return base.ExpandPrivateNonterminals(parameterBinding, context);
        }

        // This function provides an opportunity to merge rule sequences into one
        // Private nonterminals are expanded
        public override void Reduce()
        {
            // Only private nonterminals change here; a public usage stays a call. The fresh
            // binding and the stack hold only this usage. ReplaceBy puts the expanded body in this
            // rule's place, and that body is then reduced in its new position before the binding
            // is released.
            if (myNonterminal.IsPrivate)
            {
                ParameterBinding roleBinding = new ParameterBinding();
                BindParameters(roleBinding);
                Stack<NonterminalRule> context = new Stack<NonterminalRule>();
                context.Push(this);
                Rule expanded = myNonterminal.Rule.ExpandPrivateNonterminals(roleBinding, context);
                ReplaceBy(expanded);
                expanded.Reduce();
                context.Pop();
                UnbindParameters(roleBinding);
            }
        }

        public Nonterminal GetNonterminal()
        {
            return myNonterminal;
        }

        /// <summary>
        /// On reentry nothing is added, which ends recursion through a nonterminal that leads back
        /// to itself. A custom lookahead short-circuits everything and is never cached.
        /// </summary>
        public override void First(HashSet<TerminalOccurrence> result)
        {
            if (Reentered)
            {
                return;
            }
            if (myCustomLookahead != null)
            {
                // A terminal with the fake name stands for the custom lookahead text; it takes the
                // nonterminal's grammar so it behaves like the grammar's other terminals.
                Terminal cannotExpressCustomLookahead = new Terminal(TerminalOccurrence.FakeTerminalNameForCustomLookahead)
                {
                    Grammar = myNonterminal.Grammar
                };
                result.Add(new TerminalOccurrence(cannotExpressCustomLookahead, myCustomLookahead));
                return;
            }
            // if we have already computed First() then add those terminals to result and return
            if (myFirst != null)
            {
                result.AddAll(myFirst);
                return;
            }

            Reentered = true;
            // The cache is created before the nonterminal is asked, and Reentered stays set until
            // the set is filled.
            myFirst = new HashSet<TerminalOccurrence>();
            myNonterminal.First(myFirst);
            result.AddAll(myFirst);
            Reentered = false;
        }

        /// <summary>
        /// Not cached: each call walks the nonterminal's rule again, and a reentered call adds
        /// nothing.
        /// </summary>
        public override void FirstK(int k, HashSet<KSeq> result)
        {
            if (Reentered)
            {
                return;
            }
            Reentered = true;
            myNonterminal.Rule.FirstK(k, result);
            Reentered = false;
        }

        public override bool FirstHasEpsilon()
        {
            // A recursive path back into the same usage counts as not empty, so emptiness must
            // come from some other alternative.
            if (Reentered)
            {
                return false;
            }
            if (myCalculatedFHE)
            {
                return myFirstHasEpsilon;
            }
            Reentered = true;
            bool isEmpty = myNonterminal.FirstHasEpsilon();
            myCalculatedFHE = true;
            myFirstHasEpsilon = isEmpty;
            Reentered = false;
            return isEmpty;
        }

        // preconditions: All private nonterminals are removed from the grammar
        public override string[] GetPhantoms()
        {
            if (Reentered)
            {
                return new string[0];
            }
            if (myPhantoms != null)
            {
                string[] answer = new string[myPhantoms.Length];
                Array.Copy(myPhantoms, 0, answer, 0, myPhantoms.Length);
                return answer;
            }
            Dictionary<string, string> nonterminalToRuleParams = new Dictionary<string, string>();

            NonterminalParameter[] @params = myNonterminal.Parameters;

            // A count mismatch throws before Reentered is set, so the flag is not left on.
            if (@params.Length != myParams.Length)
            {
                throw new Exception("Incorrect number of parameters in " + ToString());
            }
            Reentered = true;

            for (int i = 0; i < @params.Length; ++i)
            {
                NonterminalParameter nonterminalParam = @params[i];
                // Dictionary.Add throws if two parameters share a name.
                nonterminalToRuleParams.Add(nonterminalParam.GetName(), myParams[i]);
            }
            string[] phantomsInNonterminal = myNonterminal.GetPhantoms();
            List<string> phantomsOfNonterminal = new List<string>();
            foreach (string t in phantomsInNonterminal)
            {
                string mapValue = nonterminalToRuleParams.TryGetValue(t);
                if (mapValue != null)
                    phantomsOfNonterminal.Add(mapValue);
            }
            myPhantoms = phantomsOfNonterminal.ToArray();
            Reentered = false;
            return phantomsOfNonterminal.ToArray();
        }

        /// <summary>
        /// Every currently open tail first receives this nonterminal's FIRST set and emptiness;
        /// only then is a new tail opened for this nonterminal. Opening it before the loop would
        /// append the nonterminal's own FIRST set to its own tail and would also change the set
        /// while it is being enumerated.
        /// </summary>
        public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
        {
            foreach (NonterminalTail tail in nonterminalTails)
            {
                tail.Tail.Append(new TerminalSet(GetFirst(), FirstHasEpsilon()));
            }
            nonterminalTails.Add(new NonterminalTail(myNonterminal));
        }

        public override void Labels(List<Label> list)
        {
            if (myLabel != null)
            {
                list.Add(myLabel);
            }
        }

        /// <summary>
        /// Writes the nonterminal, then its role, then any arguments in brackets; without a role, N
        /// with arguments a and b prints as N[a,b].
        /// </summary>
        public override void Print(StringBuilder buffer)
        {
            myNonterminal.Write(buffer);
            if (Role != null)
            {
                Role.Print(buffer);
            }
            if (myParams.Length != 0)
            {
                buffer.Append("[");
                bool first = true;
                foreach (string t in myParams)
                {
                    if (!first)
                    {
                        buffer.Append(",");
                    }
                    buffer.Append(t);
                    first = false;
                }
                buffer.Append("]");
            }
        }

        /// <summary>
        /// A private call is emitted as a bare statement, since its parse function receives the
        /// caller's result variable. Any other call goes through the template with the essential
        /// flag as "yes" or "no", the element type, the label code and the tree-add code.
        /// </summary>
        public override string GenerateParser(bool isEssential, IGeneratorHelper helper, CodeWriter printer)
        {
            if (myNonterminal.IsPrivate)
            {
                return GenerateParseFunctionCall(helper, printer) + ";\n";
            }
            VelocityContext context = new VelocityContext();
            context.Put("parse", GenerateParseFunctionCall(helper, printer));
            context.Put("essential", isEssential ? "yes" : "no");
            context.Put("elemtype", myNonterminal.GetQualifiedElementType());
            context.Put("label", GenerateLabel(myLabel, printer));
            context.Put("treeadd", GenerateTreeAdd(printer));

            return printer.ExpandTemplateToString("NonterminalRule.Parser", context);
        }

        public override string GetErrorMessage()
        {
            return "'" + myNonterminal.Name + "' expected";
        }

        /// <summary>
        /// Parsing a nonterminal may reject the input, so callers must handle failure.
        /// </summary>
        public override bool CanFail()
        {
            return true;
        }

        /// <summary>
        /// No sub-rules: at this level a usage is a leaf.
        /// </summary>
        public override Rule[] GetFirstSubRules()
        {
            return new Rule[0];
        }

        // This builds a nonterminal-parse-function call
        private string GenerateParseFunctionCall(IGeneratorHelper helper, CodeWriter printer)
        {
            StringBuilder result = new StringBuilder();
            result.Append(helper.GenerateNonterminalParserName(myNonterminal, printer));
            result.Append("(");
            if (myNonterminal.IsPrivate)
            {
                result.Append(EnvironmentNames.VarResultName);
            }
            for (int i = 0; i < myParams.Length; i++)
            {
                string p = myParams[i];
                if (myNonterminal.IsPrivate || i > 0)
                    result.Append(", ");
                result.Append(p);
            }
            result.Append(")");
            return result.ToString();
        }

        public override String ToString()
        {
            return myNonterminal.ToString();
        }

        public override void PsiFirst(HashSet<Symbol> result)
        {
            PsiFirst(myNonterminal, result);
        }

        /// <summary>
        /// Only a matching role produces creation code; null tells the caller that this usage does
        /// not create the element for that role.
        /// </summary>
        public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context)
        {
            if (CheckRole(role))
            {
                context.ChildHasBeenAdded = true; // this is for flags.TrailingComposites
                return printer.ExpandTemplateToString("ElementCreation.NonterminalRule.MatchedRole",
                    new VelocityContext());
            }
            return null;
        }

        protected override void GetCustomLookahead(HashSet<string> result)
        {
            if (myCustomLookahead != null)
                result.Add(myCustomLookahead);
        }

        /// <summary>
        /// A public, non-interface nonterminal counts as never empty here. Private and interface
        /// nonterminals are looked through to their rule, with reentry answering false.
        /// </summary>
        public override bool PsiFirstHasEpsilon()
        {
            if (Reentered)
                return false;
            if (!myNonterminal.IsPrivate && !myNonterminal.IsInterface)
                return false;
            Reentered = true;
            bool result = myNonterminal.Rule.PsiFirstHasEpsilon();
            Reentered = false;
            return result;
        }

        private void BindParameters(ParameterBinding roleBinding)
        {
            string[] passedRoles = new string[myRoleParams.Length];

            for (int i = 0; i < passedRoles.Length; ++i)
            {
                string role;
                if (myRoleParams[i].StartsWith("@"))
                {
                    // This is a delegated role; we should find the actual role by looking up the other 
                    // role parameters.
                    role = roleBinding.GetParameterValue(myRoleParams[i].Substring(1));
                }
                else
                {
                    role = myRoleParams[i];
                }
                passedRoles[i] = role;
            }
            roleBinding.BindParameters(myNonterminal.RoleParameters, passedRoles);
        }

        /// <summary>
        /// Called after each BindParameters, in reverse nesting order, as Reduce and
        /// ExpandPrivateNonterminals do.
        /// </summary>
        private static void UnbindParameters(ParameterBinding roleBinding)
        {
            roleBinding.UnbindParameters();
        }

        /// <summary>
        /// Passes the role's constant name, or null when this usage has no role.
        /// </summary>
        public override string GenerateGetChildRole(CodeWriter printer)
        {
            return myNonterminal.GenerateGetChildRole(Role == null ? null :
                                                Role.ConstantName, printer);
        }

        /// <summary>
        /// Role arguments are allowed only on private nonterminals. The arity check runs only when
        /// that first check passes, so a misuse on a public nonterminal reports one error, not two.
        /// </summary>
        public override void ValidatePsi(Diagnostics diagnostics)
        {
            bool passed = true;

            // Test role parameter contract
            if (myRoleParams.Length != 0)
            {
                if (!myNonterminal.IsPrivate)
                {
                    diagnostics.AddError(this,
                                         "Error: role parameters cannot be specified for non-private nonterminal " +
                                         myNonterminal.Name);
                    passed = false;
                }
            }
            if (passed)
            {
                if (myRoleParams.Length != myNonterminal.RoleParameters.Length)
                {
                    diagnostics.AddError(this, "Number of role parameters in the usage of the nonterminal " +
                                      myNonterminal.Name + " and its definition do not match");
                }
            }
        }

        /// <summary>
        /// An undefined nonterminal stops all further checks, because its parameters cannot be
        /// compared. Otherwise, only the arguments that both lists share are type-checked, so an
        /// arity error does not also cause index errors.
        /// </summary>
        public override void ValidateParser(Diagnostics diagnostics)
        {
            base.ValidateParser(diagnostics);
            if (myNonterminal.IsUndefined())
            {
                diagnostics.AddError(this, "Usage of undefined nonterminal " + myNonterminal.Name);
                return;
            }
            NonterminalParameter[] ntParameters = myNonterminal.Parameters;
            if (Role != null && myNonterminal.IsPrivate)
            {
                diagnostics.AddError(this, "Role cannot be associated with private nonterminal " + myNonterminal.Name);
            }
            // Test arity equality for a nonterminal and its usage
            if (myParams.Length != ntParameters.Length)
            {
                diagnostics.AddError(this, "Number of parse function arguments in the usage of the nonterminal " +
                                  myNonterminal.Name + " and its definition do not match");
            }
            for (int i = 0; i < Math.Min(myParams.Length, ntParameters.Length); i++)
            {
                NonterminalParameter param = ntParameters[i];
                string name = myParams[i];
                INamedValueType nameType;
                // The literal argument "null" gets the null type; any other argument name is
                // looked up in the owner's name-to-type map.
                if (!name.Equals("null"))
                    nameType = GetOwner().GetNameToTypeMap().TryGetValue(name);
                else
                    nameType = NullNamedValueType.NullType;

                INamedValueType paramType = param.GetType();
                // An unknown argument name is only a warning, and its type check is skipped.
                if (nameType == null)
                {
                    diagnostics.AddWarning(this, "Undefined rule argument " + name + " in the usage of the nonterminal " +
                                           myNonterminal.Name);
                    continue;
                }
                if (!paramType.IsSuperTypeFor(nameType))
                {
                    diagnostics.AddWarning(this, "Type of the rule parameter \"" + param.GetName() +
                                           "\" is not a supertype for the rule argument \"" + name + "\"");
                }
            }
        }

        /// <summary>
        /// Only a usage with a role passes the nonterminal on as the source of the role's return
        /// type.
        /// </summary>
        public override void SetReturnTypeForRole()
        {
            if (Role != null)
            {
                Role.ObtainReturnType(myNonterminal);
            }
        }

        public override Symbol GetReferencedSymbol()
        {
            return GetNonterminal();
        }

        public override object Accept(RuleVisitor visitor)
        {
            return visitor.VisitNonterminalRule(this);
        }
    }
}
