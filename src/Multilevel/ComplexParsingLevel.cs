/*
 * Generates the parser function for one level of a nonterminal whose elements may begin with that
 * nonterminal itself. The constructor names the function after the nonterminal's parser function
 * plus a suffix, and builds a body generator bound to this level. When the body is generated, the
 * elements are split by whether their head is the level's own nonterminal. The other elements
 * become tree-skipped alternatives. Failing those, the level parses through the next level's
 * function and then tries the common-head elements in a loop until none matches the lookahead.
 * Next must be set before GenerateParserBody runs, since that method dereferences it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Multilevel
{
    public class ComplexParsingLevel : ParsingLevel
    {
        private readonly LevelElement[] myLevelElements;
        private readonly Nonterminal myNonterminal;
        private readonly IParserBodyGenerator myParserBodyGenerator;
        private readonly string myParsingFunctionName;


        /// <summary>
        /// The function name is the nonterminal's parser function name with name appended; for
        /// example, a parser function parseExpr and name "1" give parseExpr1.
        /// </summary>
        public ComplexParsingLevel(Nonterminal nonterminal, String name, LevelElement[] levelElements)
        {
            myNonterminal = nonterminal;
            myParsingFunctionName = myNonterminal.GetParserFunctionName() + name;
            myLevelElements = levelElements;
            myParserBodyGenerator = new MyParserBodyGenerator(this);
        }

        /// <summary>
        /// Unions the first sets of all elements into a new set, so duplicate terminal occurrences
        /// collapse; a level with no elements gives an empty set.
        /// </summary>
        public override HashSet<TerminalOccurrence> GetFirst()
        {
            var result = new HashSet<TerminalOccurrence>();
            foreach (LevelElement element in myLevelElements)
            {
                foreach (TerminalOccurrence occurrence in element.GetFirst())
                {
                    result.Add(occurrence);
                }
            }
            return result;
        }

        /// <summary>
        /// Compares each element's GetNonterminal, not GetHead as the split does, and returns false
        /// for a level with no elements.
        /// </summary>
        public bool Contains(Nonterminal nt)
        {
            foreach (LevelElement element in myLevelElements)
            {
                if (element.GetNonterminal().Equals(nt))
                {
                    return true;
                }
            }
            return false;
        }

        public override IParserBodyGenerator GetParserBodyGenerator()
        {
            return myParserBodyGenerator;
        }

        public override string GetParsingFunctionName()
        {
            return myParsingFunctionName;
        }

        /// <summary>
        /// Partitions the elements, keeping their order, into those whose head equals the level's
        /// nonterminal (Item1) and all the rest (Item2). Example: with elements A and B where only
        /// A's head is the nonterminal, Item1 holds A and Item2 holds B.
        /// </summary>
        private Tuple<List<LevelElement>, List<LevelElement>> SplitByCommonHead()
        {
            var head = new List<LevelElement>();
            var rest = new List<LevelElement>();

            foreach (LevelElement element in myLevelElements)
            {
                Nonterminal nt = element.GetHead();
                if (myNonterminal.Equals(nt))
                {
                    head.Add(element);
                }
                else
                {
                    rest.Add(element);
                }
            }

            return new Tuple<List<LevelElement>, List<LevelElement>>(head, rest);
        }

        /// <summary>
        /// Body generator that reads the owner's private fields; the constructor creates one
        /// instance per level.
        /// </summary>
        private class MyParserBodyGenerator : IParserBodyGenerator
        {
            private readonly ComplexParsingLevel myOwner;

            public MyParserBodyGenerator(ComplexParsingLevel owner)
            {
                myOwner = owner;
            }

            public string GetParsingFunctionName()
            {
                return myOwner.myParsingFunctionName;
            }

            /// <summary>
            /// Builds the body text in a StringBuilder; the printer expands templates, and the
            /// helper supplies token-type reads and lookahead checks.
            /// </summary>
            public string GenerateParserBody(IGeneratorHelper helper, CodeWriter printer)
            {
                Tuple<List<LevelElement>, List<LevelElement>> split = myOwner.SplitByCommonHead();
                List<LevelElement> commonhead = split.Item1;
                List<LevelElement> others = split.Item2;
                var sb = new StringBuilder();

                // needtotalktoparent says an else block must wrap the rest. It starts true when
                // elements without the common head exist, and it is recomputed once their
                // alternatives are written.
                bool needtotalktoparent = others.Count > 0;
                bool needtotalktochildren = commonhead.Count > 0;

                if (needtotalktoparent)
                {
                    // Each element without the common head is parsed as a plain nonterminal call
                    // that is marked to be skipped in the tree.
                    var rules = new List<Rule>();
                    foreach (LevelElement element in others)
                    {
                        var rule = new NonterminalRule(element.GetNonterminal());
                        rule.SetSkipInTree(true);
                        rules.Add(rule);
                    }

                    var firstset = new HashSet<Symbol>();
                    // With no branch written (no lookahead), there is no if chain for an else to
                    // join, and the common-head path stands alone.
                    needtotalktoparent = !OrRule.GenerateAlternatives(rules, sb, firstset, helper, printer, myOwner.myNonterminal.Grammar, true);

                    // When this else is opened, it holds the common-head parse and loop, so they
                    // run only when none of the alternatives above matched; the matching closing
                    // brace is appended at the end.
                    if (needtotalktoparent)
                    {
                        sb.AppendLine("else");
                        sb.AppendLine("{");
                    }
                }

                var context = new VelocityContext();
                // The common-head template receives a call to the next level's parsing function,
                // which parses the leading part first.
                context.Put("parse", myOwner.Next.GetParserBodyGenerator().GetParsingFunctionName() + "()");
                sb.AppendLine(printer.ExpandTemplateToString("ComplexParsingLevel.ParserBody.CommonHead", context));

                // The loop reads the current token type and tests each common-head element's first
                // set in order as an if/else-if chain, leaving with break when none matches. The
                // first match wins, so order matters among elements with overlapping first sets.
                if (needtotalktochildren)
                {
                    sb.AppendLine(EnvironmentNames.RestartLevelLabelName + ":");
                    sb.AppendLine("while (true)");
                    sb.AppendLine("{");
                    sb.Append(helper.GenerateGetTokenType(printer));
                    for (int i = 0; i < commonhead.Count; i++)
                    {
                        LevelElement element = commonhead[i];
                        if (i > 0)
                        {
                            sb.AppendLine();
                            sb.Append("else ");
                        }
                        sb.Append("if (");
                        HashSet<TerminalOccurrence> firstset = element.GetFirst();
                        sb.Append(helper.GenerateLookaheadCheck(firstset, printer));
                        sb.AppendLine(")");
                        sb.AppendLine("{");
                        // Each element builds its own parsing code from this level's function name
                        // and the next level's function name.
                        sb.AppendLine(element.GenerateParser(myOwner.myNonterminal, myOwner.myParsingFunctionName, myOwner.Next.GetParsingFunctionName(), true, helper, printer));
                        sb.AppendLine("}");
                    }
                    sb.AppendLine("else break;");
                    sb.AppendLine("}");
                }

                if (needtotalktoparent)
                {
                    sb.Append("}");
                }

                return sb.ToString();
            }
        }

        public class NoCommonHeadError : Exception
        {
            public NoCommonHeadError(string message)
                : base(message)
            {
            }
        }
    }
}
