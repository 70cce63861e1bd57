/*
 * Abstract link in a chain of parsing levels: each supplies its FIRST set, body generator and
 * function name, and SetNext points it at the following level.
 */
using System.Collections.Generic;
using JetBrains.MelbeTra.PsiGen.Rules;

namespace JetBrains.MelbeTra.PsiGen.Multilevel
{
  public abstract class ParsingLevel
  {
    protected ParsingLevel Next;

    public abstract HashSet<TerminalOccurrence> GetFirst();
    public abstract IParserBodyGenerator GetParserBodyGenerator();
    public abstract string GetParsingFunctionName();

    public void SetNext(ParsingLevel next)
    {
      Next = next;
    }
  }
}
