/*
 * An IGeneratorHelper that emits short pseudo-code strings and is shared through INSTANCE; none of
 * its methods use the CodeWriter. Lookahead, follow and error texts are built from terminal
 * occurrences, and all three failure methods go through GenerateException, which lists the
 * expected terminals in sorted order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;
using JetBrains.MelbeTra.PsiGen.Util;
namespace JetBrains.MelbeTra.PsiGen {
  public class TestGeneratorHelper : IGeneratorHelper {
    public static IGeneratorHelper INSTANCE = new TestGeneratorHelper();

    private const String UnmatchedTokenException = "SyntaxError";

    public string GenerateGetTokenType(CodeWriter printer) {
      return "lookahead = getTokenType;\n";
    }

    /// <summary>
    /// Joins lookahead == "x" tests with ||, in the set's enumeration order rather than sorted, and
    /// an empty set yields an empty string.
    /// </summary>
    public string GenerateLookaheadCheck(HashSet<TerminalOccurrence> first, CodeWriter printer) {
      var code = new StringBuilder();
      var elementList = new List<TerminalOccurrence>(first);
      for (var i = 0; i < elementList.Count; i++) {
        var element = elementList[i];
        if (i > 0) {
          code.Append("||");
        }
        code.Append("lookahead == \"" + element + "\"");
      }
      return code.ToString();
    }

    /// <summary>
    /// Follow terminals are sorted for stable output, and withContextFollow is ignored.
    /// </summary>
    public string GenerateNotInFollowCheck(HashSet<TerminalOccurrence> follow, CodeWriter printer,
      bool withContextFollow) {
      var code = new StringBuilder();
      code.Append("!isFollowIn(");
      var followList = new List<TerminalOccurrence>(follow);
      followList.Sort((a, b) => a.CompareTo(b));
      for (var i = 0; i < followList.Count; i++) {
        var element = followList[i];
        if (i > 0) {
          code.Append(", ");
        }
        code.Append(element);
      }
      code.Append(")");
      return code.ToString();
    }

    public string GenerateMatch(Terminal terminal, string specialChecking, CodeWriter outputStream) {
      return "advance(" + terminal + ");\n";
    }

    public string GenerateSkipErrorToken(CodeWriter outputStream) {
      return "Skip();";
    }

    /// <summary>
    /// Nonterminals are expanded through First so the error names only terminals, and the set
    /// collapses duplicates; any symbol that is not a Terminal is cast to Nonterminal.
    /// </summary>
    public string GenerateUnmatchedToken(IReadOnlyCollection<Symbol> expectedSymbols, CodeWriter outputStream,
      bool discardResult) {
      var expectedTerminals = new HashSet<Terminal>();
      foreach (Symbol symbol in expectedSymbols) {
        if (symbol is Terminal) {
          expectedTerminals.Add((Terminal) symbol);
        } else {
          var first = new HashSet<TerminalOccurrence>();
          ((Nonterminal) symbol).First(first);
          foreach (TerminalOccurrence occurrence in first) {
            expectedTerminals.Add(occurrence.GetTerminal());
          }
        }
      }
      return GenerateException(UnmatchedTokenException, expectedTerminals, outputStream);
    }

    public string GenerateUnmatchedToken(HashSet<TerminalOccurrence> expectedTerminals, CodeWriter outputStream,
      bool discardResult) {
      return GenerateException(UnmatchedTokenException, expectedTerminals.Select(it => it.GetTerminal()).ToHashSet(),
        outputStream);
    }

    public string GenerateFollowsFailure(TerminalSet expectedTerminals, CodeWriter outputStream) {
      return GenerateException(UnmatchedTokenException, expectedTerminals.GetTerminals(), outputStream);
    }

    public string GenerateNonterminalParserName(Nonterminal nt, CodeWriter printer) {
      return nt.GetParserFunctionName();
    }

    /// <summary>
    /// Sorts terminals by name and separates them with single spaces, e.g. {PLUS, ID} gives throw
    /// new SyntaxError(ID PLUS);.
    /// </summary>
    private string GenerateException(string exceptionName, HashSet<Terminal> expectedTerminals, CodeWriter outputStream) {
      var code = new StringBuilder();
      code.Append("throw new " + exceptionName + "(");
      var terminalList = new List<Terminal>(expectedTerminals);
      terminalList.Sort((a, b) => a.CompareTo(b));
      bool first = true;
      foreach (var t in terminalList) {
        if (!first) code.Append(" ");
        first = false;
        code.Append(t);
      }
      code.Append(");");
      return code.ToString();
    }
  }
}
