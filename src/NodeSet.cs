/*
 * Collects generated bitset declarations for sets of tokens and grammar symbols and emits them
 * together in one generated type. Each set is sorted, turned into qualified element-type names,
 * rendered through the Grammar.TokenBitset template and appended to a shared text list. Two
 * dictionaries with content-based comparers map already rendered sets to their names, so a set
 * with the same members is emitted once and reused. GenerateTokenBitsets should run after all sets
 * are added, since it only copies the list accumulated so far into the Grammar.Bitsets template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;
using JetBrains.MelbeTra.PsiGen.Util;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen
{
    public class NodeSet
    {
        private readonly Grammar myGrammar;

        private readonly List<string> myTokenBitsets = new List<string>();

        /// <summary>
        /// Keys are compared by set contents through MyComparerForSymbols, so a set must not be
        /// modified after it is stored or later lookups will miss it.
        /// </summary>
        private readonly Dictionary<HashSet<Symbol>, string> myElementSetToBitsetName = new Dictionary<HashSet<Symbol>, string>(new MyComparerForSymbols());

        private readonly Dictionary<HashSet<TerminalOccurrence>, string> myTokenSetToBitsetName = new Dictionary<HashSet<TerminalOccurrence>, string>(new MyComparer());

        public NodeSet(Grammar grammar)
        {
            myGrammar = grammar;
        }

        public void GenerateTokenBitsets(CodeWriter writer)
        {
            VelocityContext context = new VelocityContext();
            context.Put("stubpackage", myGrammar.Options.ParserPackage);
            context.Put("name", "TokenBitsets");
            List<string> li = new List<string>();
            foreach (string s in myTokenBitsets)
            {
                li.Add(s);
            }

            context.Put("bitsets", li);
            writer.ExpandTemplate("Grammar.Bitsets", context);
        }

        public string GenerateElementSet(CodeWriter writer, HashSet<Symbol> elementSet)
        {
            string name;
            // A non-null result means an equal set was rendered before; its existing name is
            // returned and no new text is emitted.
            if ((name = myElementSetToBitsetName.TryGetValue(elementSet)) != null)
            {
                return name;
            }

            // Names come from the entry count before adding, so the first distinct set is
            // ElementBitset_0, the second ElementBitset_1, and so on.
            string bitsetName = "ElementBitset_" + myElementSetToBitsetName.Count;
            AddSymbolBitset(bitsetName, elementSet, writer);
            myElementSetToBitsetName.Add(elementSet, bitsetName);
            return bitsetName;
        }

        public bool TryGetTokenBitset(HashSet<TerminalOccurrence> termset, out string name)
        {
            return (name = myTokenSetToBitsetName.TryGetValue(termset)) != null;
        }

        public string GenerateTokenBitset(CodeWriter writer, HashSet<TerminalOccurrence> termset)
        {
            string name;
            if ((name = myTokenSetToBitsetName.TryGetValue(termset)) != null)
            {
                return name;
            }

            // Same numbering as for element bitsets but counted separately, so TokenBitset_0 and
            // ElementBitset_0 can both exist.
            string bitsetName = "TokenBitset_" + myTokenSetToBitsetName.Count;
            AddTokenBitset(bitsetName, termset, writer);
            myTokenSetToBitsetName.Add(termset, bitsetName);
            return bitsetName;
        }

        public void AddAllFirstBitsets(CodeWriter writer, ICollection<Nonterminal> nonterminals)
        {
            foreach (Nonterminal nonterm in nonterminals)
            {
                if (nonterm.GenFirstBitset)
                {
                    // FIRST_ bitsets are rendered from the nonterminal's FIRST set but never
                    // stored in the token dictionary, so GenerateTokenBitset will not reuse them
                    // for an equal set.
                    string name = "FIRST_" + nonterm.Name;
                    HashSet<TerminalOccurrence> termset = new HashSet<TerminalOccurrence>();
                    nonterm.First(termset);
                    AddTokenBitset(name, termset, writer);
                }
            }
        }

        private void AddTokenBitset(string name, HashSet<TerminalOccurrence> termset, CodeWriter writer)
        {
            VelocityContext context = new VelocityContext();
            List<string> li = new List<string>();
            List<TerminalOccurrence> terminalOccurrences = termset.ToList();
            // Sorting by TerminalOccurrence.CompareTo gives the same listing order for equal sets,
            // whatever the hash-set iteration order.
            terminalOccurrences.Sort((x, y) => x.CompareTo(y));
            foreach (TerminalOccurrence pair in terminalOccurrences)
            {
                Terminal terminal = pair.GetTerminal();
                li.Add(terminal.GetQualifiedElementType());
            }

            context.Put("name", name);
            context.Put("tokentypes", li);
            string text = writer.ExpandTemplateToString("Grammar.TokenBitset", context);
            myTokenBitsets.Add(text);
        }

        private void AddSymbolBitset(string name, HashSet<Symbol> symbolset, CodeWriter writer)
        {
            VelocityContext context = new VelocityContext();
            List<string> li = new List<string>();
            List<Symbol> symbols = symbolset.ToList();
            symbols.Sort((x, y) => x.CompareTo(y));
            foreach (Symbol symbol in symbols)
            {
                li.Add(symbol.GetQualifiedElementType());
            }

            context.Put("name", name);
            context.Put("tokentypes", li);
            // Unlike token bitsets, symbol bitsets also pass a package, and it is the raw
            // TokenTypePackageName, not the fallback from GetTokenTypePackageName.
            context.Put("stubpackage", myGrammar.Options.TokenTypePackageName);
            string text = writer.ExpandTemplateToString("Grammar.TokenBitset", context);
            myTokenBitsets.Add(text);
        }
    }

    internal class MyComparer : IEqualityComparer<HashSet<TerminalOccurrence>>
    {

        public bool Equals(HashSet<TerminalOccurrence> x, HashSet<TerminalOccurrence> y)
        {
            return Extensions.SetEquals(x, y);
        }

        public int GetHashCode(HashSet<TerminalOccurrence> obj)
        {
            var sum = 0;
            foreach (TerminalOccurrence term in obj)
            {
                // Summing member hashes makes the hash independent of iteration order, so two sets
                // with the same members hash alike.
                sum += term.GetHashCode();
            }

            return sum;
        }
    }

    internal class MyComparerForSymbols : IEqualityComparer<HashSet<Symbol>>
    {
        public bool Equals(HashSet<Symbol> x, HashSet<Symbol> y)
        {
            return Extensions.SetEquals(x, y);
        }

        public int GetHashCode(HashSet<Symbol> obj)
        {
            var sum = 0;
            foreach (Symbol term in obj)
            {
                sum += term.GetHashCode();
            }

            return sum;
        }
    }
}
