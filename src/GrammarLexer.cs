using System;
using System.IO;
using antlr;

namespace JetBrains.MelbeTra.PsiGen
{
  public class GrammarLexer : TokenStream
  {
    public GrammarLexer(TextReader reader)
    {
    }

    public IToken nextToken() => throw new NotImplementedException();
  }
}
