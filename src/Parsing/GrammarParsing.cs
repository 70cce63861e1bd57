/*
 * Turns grammar source text into a preprocessed Grammar using the ANTLR lexer and parser. Lexer
 * and syntax errors are caught and written to Program.ErrorWriter as compiler-style messages
 * carrying the line number recovered from the exception text. Parsing is not retried or rethrown,
 * so callers get whatever grammar was built before the failure.
 */
using System;
using System.IO;
using antlr;
using JetBrains.Annotations;
using static JetBrains.MelbeTra.PsiGen.Diagnostics;
using JetBrains.MelbeTra.PsiGen.Rules;

namespace JetBrains.MelbeTra.PsiGen.Parsing
{
    public static class GrammarParsing
    {
        private static Grammar Parse(TextReader r)
        {
            GrammarParser parser = new GrammarParser(new GrammarLexer(r));
            Grammar grammar = null;
            // If grammar() itself throws, grammar stays null. If Preprocess throws one of these
            // exceptions, the already parsed grammar is still returned.
            try
            {
                grammar = parser.grammar();
                grammar.Preprocess();
            }
            catch (TokenStreamException e)
            {
                var lineNumber = ExtractLineNumber(e);
                var msg = Program.GetCscMessage(new Error(lineNumber, "Lexer error during grammar parsing, details:" + e));
                Program.ErrorWriter.WriteLine(msg);
            }
            catch (RecognitionException e)
            {
                var lineNumber = ExtractLineNumber(e);
                var msg = Program.GetCscMessage(new Error(lineNumber, "Syntax error during grammar parsing, details:" + e));
                Program.ErrorWriter.WriteLine(msg);
            }
            return grammar;
        }

        [NotNull]
        public static Grammar Parse(string s)
        {
            var g = Parse(new StringReader(s));
            // Runs after parsing whether or not it succeeded.
            NamedValueTypeConsts.InitValuesConsts();
            return g;
        }

        private static int ExtractLineNumber(ANTLRException e)
        {
            var s = e.ToString();
            var lineNumber = 0;
            if (s.StartsWith("line ")) {
                var rest = s.Substring(5);
                var pos = rest.IndexOf(':');
                try
                {
                    lineNumber = int.Parse(rest.Substring(0, pos));
                } catch (Exception)
                {
                    // do nothing... will return zero number
                }
            }
            return lineNumber;
        }
    }
}
