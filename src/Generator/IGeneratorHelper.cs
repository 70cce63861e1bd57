using System.Collections.Generic;
using JetBrains.MelbeTra.PsiGen.Rules;

namespace JetBrains.MelbeTra.PsiGen.Generator
{
  /// <summary>
  /// This interface is used for generation of *any* piece of code in the parser.
  /// it needs state to keep track of used actions, to be able to print
  /// state destructor function (which destructs the state - pops unnecessary actions from stack).
  /// Also, it holds the main lexer to be able to generate goto(), update() calls correctly.
  /// This interface is to be implemented only by GeneratorHelper class, it's declared here only
  /// to remove generator circular dependencies.
  /// </summary>
  public interface IGeneratorHelper
  {
    /// <summary>
    /// Generates token identifier of syntax token currently stored in <i>_token</i> field.
    /// </summary>
    /// <param name="printer">Code destination.</param>
    /// <returns>Chars to use as an expression which returns current token type.</returns>
    string GenerateGetTokenType(CodeWriter printer);

    /// <summary>
    /// Generates the check which ensures that specified set of terminals matches current lookahead token.
    /// </summary>
    /// <param name="first">Set of terminals to check.</param>
    /// <param name="printer">Code destination.</param>
    string GenerateLookaheadCheck(HashSet<TerminalOccurrence> first, CodeWriter printer);

    /// <summary>
    /// Builds a check that the current token is outside the given follow set; withContextFollow
    /// widens it with the caller's follow.
    /// </summary>
    string GenerateNotInFollowCheck(HashSet<TerminalOccurrence> follow, CodeWriter printer, bool withContextFollow);

    /// <summary>
    /// Emits consumption of the terminal, with specialChecking added to the match.
    /// </summary>
    string GenerateMatch(Terminal terminal, string specialChecking, CodeWriter outputStream);

    /// <summary>
    /// Emits code that skips the current erroneous token.
    /// </summary>
    string GenerateSkipErrorToken(CodeWriter outputStream);

    /// <summary>
    /// Reports an unexpected token against the expected symbols; discardResult controls whether the
    /// produced value is dropped.
    /// </summary>
    string GenerateUnmatchedToken(IReadOnlyCollection<Symbol> expectedSymbols, CodeWriter outputStream, bool discardResult);
    string GenerateUnmatchedToken(HashSet<TerminalOccurrence> expectedTerminals, CodeWriter outputStream, bool discardResult);

    /// <summary>
    /// Emits the error raised when the following token is not in expectedTerminals.
    /// </summary>
    string GenerateFollowsFailure(TerminalSet expectedTerminals, CodeWriter outputStream);

    /// <summary>
    /// Returns name of parser method for given nonterminal. Rules that appear multiple times in all rules
    /// don't have their own name, thus there is no parser method that corresponds to such rules.
    /// </summary>
    /// <param name="nt">Nonterminal in question.</param>
    /// <param name="printer">Code destination.</param>
    string GenerateNonterminalParserName(Nonterminal nt, CodeWriter printer);
  }
}
