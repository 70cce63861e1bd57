// Stand-in for the antlr 2 C# runtime (assembly antlr.runtime), which no package registry serves.
// It holds only the members that src/GrammarParser.cs and src/Parsing/GrammarParsing.cs call:
// a k-token lookahead buffer over a TokenStream, match/LA/LT, and the exception types.
using System;
using System.Collections.Generic;

namespace antlr
{
  public interface IToken
  {
    int Type { get; }
    string getText();
    int getLine();
    int getColumn();
  }

  /// <summary>A plain token: type, text and position.</summary>
  public class CommonToken : IToken
  {
    private readonly string myText;
    private readonly int myLine;
    private readonly int myColumn;

    public CommonToken(int type, string text, int line, int column)
    {
      Type = type;
      myText = text;
      myLine = line;
      myColumn = column;
    }

    public int Type { get; }
    public string getText() => myText;
    public int getLine() => myLine;
    public int getColumn() => myColumn;
    public override string ToString() => "[\"" + myText + "\",<" + Type + ">,line=" + myLine + ",col=" + myColumn + "]";
  }

  /// <summary>A source of tokens; a lexer implements it and ends with an end-of-file token.</summary>
  public interface TokenStream
  {
    IToken nextToken();
  }

  /// <summary>Buffers tokens of a TokenStream so that the parser can look k tokens ahead.</summary>
  public class TokenBuffer
  {
    private readonly TokenStream myInput;
    private readonly List<IToken> myQueue = new List<IToken>();

    public TokenBuffer(TokenStream input)
    {
      myInput = input;
    }

    /// <summary>The i-th token ahead, 1-based.</summary>
    public IToken LT(int i)
    {
      while (myQueue.Count < i)
        myQueue.Add(myInput.nextToken());
      return myQueue[i - 1];
    }

    public int LA(int i) => LT(i).Type;

    public void consume()
    {
      LT(1);
      myQueue.RemoveAt(0);
    }
  }

  public class ParserSharedInputState
  {
    public TokenBuffer input;
    public string filename;

    public ParserSharedInputState(TokenBuffer input)
    {
      this.input = input;
    }
  }

  /// <summary>A parser with k tokens of lookahead over a token buffer.</summary>
  public class LLkParser
  {
    protected ParserSharedInputState inputState;
    protected string[] tokenNames;
    protected readonly int k;

    public LLkParser(ParserSharedInputState state, int k)
    {
      inputState = state;
      this.k = k;
    }

    public LLkParser(TokenBuffer tokenBuf, int k) : this(new ParserSharedInputState(tokenBuf), k)
    {
    }

    public LLkParser(TokenStream lexer, int k) : this(new TokenBuffer(lexer), k)
    {
    }

    public string getFilename() => inputState.filename;

    public int LA(int i) => inputState.input.LA(i);

    public IToken LT(int i) => inputState.input.LT(i);

    /// <summary>Consumes the next token if it is of type t, else throws MismatchedTokenException.</summary>
    public void match(int t)
    {
      if (LA(1) != t)
        throw new MismatchedTokenException(tokenNames, LT(1), t, getFilename());
      inputState.input.consume();
    }
  }

  public class ANTLRException : Exception
  {
    public ANTLRException(string message) : base(message)
    {
    }
  }

  /// <summary>A lexer's failure; its message begins "line N:" so that the line can be read back.</summary>
  public class TokenStreamException : ANTLRException
  {
    public TokenStreamException(string message) : base(message)
    {
    }

    public override string ToString() => Message;
  }

  /// <summary>A syntax error at a position; ToString() is "[file:]line N:M: message".</summary>
  public class RecognitionException : ANTLRException
  {
    public readonly string fileName;
    public readonly int line;
    public readonly int column;

    public RecognitionException(string message, string fileName, int line, int column) : base(message)
    {
      this.fileName = fileName;
      this.line = line;
      this.column = column;
    }

    public override string ToString() =>
      (fileName != null ? fileName + ":" : "") + "line " + line + ":" + column + ": " + Message;
  }

  public class NoViableAltException : RecognitionException
  {
    public readonly IToken token;

    public NoViableAltException(IToken token, string fileName)
      : base("unexpected token: " + token, fileName, token.getLine(), token.getColumn())
    {
      this.token = token;
    }
  }

  public class MismatchedTokenException : RecognitionException
  {
    public readonly IToken token;
    public readonly int expecting;

    public MismatchedTokenException(string[] tokenNames, IToken token, int expecting, string fileName)
      : base("expecting " + NameOf(tokenNames, expecting) + ", found '" + token.getText() + "'",
        fileName, token.getLine(), token.getColumn())
    {
      this.token = token;
      this.expecting = expecting;
    }

    private static string NameOf(string[] tokenNames, int type) =>
      tokenNames != null && type >= 0 && type < tokenNames.Length ? tokenNames[type] : "<" + type + ">";
  }
}

namespace antlr.collections.impl
{
  /// <summary>A set of small non-negative integers kept as 64-bit words.</summary>
  public class BitSet
  {
    private readonly long[] myBits;

    public BitSet(long[] bits)
    {
      myBits = bits;
    }

    public bool member(int el)
    {
      var word = el >> 6;
      return el >= 0 && word < myBits.Length && (myBits[word] & (1L << (el & 63))) != 0;
    }
  }
}
