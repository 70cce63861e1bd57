/*
 * Forwards each of its methods unchanged to a wrapped helper, so a subclass can override only the
 * virtual methods it needs, such as the parser-name lookup, and inherit the rest. Overrides take
 * effect only for calls made on the wrapper, because the wrapped helper is given no reference back
 * to it.
 */
using System.Collections.Generic;
using JetBrains.MelbeTra.PsiGen.Multilevel;
using JetBrains.MelbeTra.PsiGen.Rules;

namespace JetBrains.MelbeTra.PsiGen.Generator
{
  public class DelegatingGeneratorHelper : IGeneratorHelper
  {
    private readonly IGeneratorHelper myDelegate;

    public DelegatingGeneratorHelper(IGeneratorHelper d)
    {
      myDelegate = d;
    }

    public virtual string GenerateGetTokenType(CodeWriter printer)
    {
      return myDelegate.GenerateGetTokenType(printer);
    }

    public virtual string GenerateLookaheadCheck(HashSet<TerminalOccurrence> first, CodeWriter printer)
    {
      return myDelegate.GenerateLookaheadCheck(first, printer);
    }

    public virtual string GenerateNotInFollowCheck(HashSet<TerminalOccurrence> follow,
      CodeWriter printer, bool withContextFollow)
    {
      return myDelegate.GenerateNotInFollowCheck(follow, printer, withContextFollow);
    }

    public virtual string GenerateMatch(Terminal terminal, string specialChecking,
      CodeWriter outputStream)
    {
      return myDelegate.GenerateMatch(terminal, specialChecking, outputStream);
    }

    public virtual string GenerateSkipErrorToken(CodeWriter outputStream)
    {
      return myDelegate.GenerateSkipErrorToken(outputStream);
    }

    public virtual string GenerateUnmatchedToken(IReadOnlyCollection<Symbol> expectedTerminals,
      CodeWriter outputStream, bool discardResult)
    {
      return myDelegate.GenerateUnmatchedToken(expectedTerminals, outputStream, discardResult);
    }

    /// <summary>
    /// This overload is not virtual, so subclasses cannot change it and it always forwards to the
    /// wrapped helper.
    /// </summary>
    public string GenerateUnmatchedToken(HashSet<TerminalOccurrence> expectedTerminals,
      CodeWriter outputStream, bool discardResult)
    {
      return myDelegate.GenerateUnmatchedToken(expectedTerminals, outputStream, discardResult);
    }

    public virtual string GenerateFollowsFailure(TerminalSet expectedTerminals, CodeWriter outputStream)
    {
      return myDelegate.GenerateFollowsFailure(expectedTerminals, outputStream);
    }

    /// <summary>
    /// Override point used by the multilevel generators to redirect references to one nonterminal
    /// to a different parsing function.
    /// </summary>
    public virtual string GenerateNonterminalParserName(Nonterminal nt, CodeWriter printer)
    {
      return myDelegate.GenerateNonterminalParserName(nt, printer);
    }
  }
}
