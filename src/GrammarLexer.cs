/*
 * Turns the whole grammar text into tokens on demand. The constructor reads the reader to its end,
 * and each nextToken call skips whitespace and comments, notes where the token starts, and scans
 * one token from myPos. Keywords come from a table built by reflection over the token type
 * constants; punctuation comes from a fixed character map. Advance is the only step that moves
 * myPos, and it keeps line and column in step with it. Text that cannot be scanned ends in a
 * TokenStreamException carrying line and column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using antlr;

namespace JetBrains.MelbeTra.PsiGen {
  /// <summary>
  /// Lexer of the grammar file language. It yields the GrammarParserTokenTypes numbers: keywords
  /// (the LITERAL_ constants) in place of identifiers, IDENT, STRING_LITERAL (text without the
  /// quotes, no escapes), INT_LITERAL, punctuation and, at the end, EOF again and again. Whitespace,
  /// "//" and "/* */" comments are skipped. Lines and columns are 1-based; "\r\n", "\r" and "\n"
  /// each end a line.
  /// </summary>
  public class GrammarLexer : TokenStream {
    /// <summary>
    /// Static, so it is built once for all lexers; lookups are ordinal and case-sensitive, and an
    /// identifier missing from it becomes IDENT.
    /// </summary>
    private static readonly Dictionary<string, int> ourKeywords = CollectKeywords();

    /// <summary>
    /// '?' maps to QUESTION here, but nextToken tests for "??" before this map, so the pair gives
    /// one QUESTION_QUESTION token.
    /// </summary>
    private static readonly Dictionary<char, int> ourPunctuation = new Dictionary<char, int> {
      {'{', GrammarParserTokenTypes.LBRACE}, {'}', GrammarParserTokenTypes.RBRACE},
      {'=', GrammarParserTokenTypes.EQ}, {';', GrammarParserTokenTypes.SEMI},
      {',', GrammarParserTokenTypes.COMMA}, {'.', GrammarParserTokenTypes.DOT},
      {'[', GrammarParserTokenTypes.LBRACKET}, {']', GrammarParserTokenTypes.RBRACKET},
      {':', GrammarParserTokenTypes.COLON}, {'<', GrammarParserTokenTypes.LT_token},
      {'/', GrammarParserTokenTypes.SLASH}, {'>', GrammarParserTokenTypes.GT},
      {'(', GrammarParserTokenTypes.LPAREN}, {')', GrammarParserTokenTypes.RPAREN},
      {'+', GrammarParserTokenTypes.PLUS}, {'-', GrammarParserTokenTypes.MINUS},
      {'|', GrammarParserTokenTypes.BAR}, {'*', GrammarParserTokenTypes.STAR},
      {'?', GrammarParserTokenTypes.QUESTION}, {'!', GrammarParserTokenTypes.EXCLAMATION},
      {'@', GrammarParserTokenTypes.AT}, {'#', GrammarParserTokenTypes.SHARP},
      {'`', GrammarParserTokenTypes.ANTIAP}, {'&', GrammarParserTokenTypes.AMPERSAND},
    };

    private readonly string myText;
    /// <summary>
    /// myLine and myColumn always describe the character at myPos, because only Advance moves it.
    /// </summary>
    private int myPos;
    private int myLine = 1;
    private int myColumn = 1;

    public GrammarLexer(TextReader reader) {
      myText = reader.ReadToEnd();
    }

    /// <summary>
    /// The keyword texts are the parser's token names of the LITERAL_ constants, without quotes.
    /// </summary>
    private static Dictionary<string, int> CollectKeywords() {
      var keywords = new Dictionary<string, int>();
      foreach (var field in typeof(GrammarParserTokenTypes).GetFields()) {
        if (!field.Name.StartsWith("LITERAL_")) continue;
        // The constant's value indexes tokenNames_, whose entry is trimmed of surrounding quotes;
        // two constants with the same text would make Add throw.
        var type = (int) field.GetValue(null);
        keywords.Add(GrammarParser.tokenNames_[type].Trim('"'), type);
      }
      return keywords;
    }

    public IToken nextToken() {
      SkipWhitespaceAndComments();
      // Taken after skipping, so a token reports the line and column of its first character, and
      // EOF reports the end of the text.
      int line = myLine, column = myColumn;
      if (myPos >= myText.Length)
        return new CommonToken(GrammarParserTokenTypes.EOF, null, line, column);

      var c = myText[myPos];
      if (c == '"') {
        // The literal ends at the very next quote, even lines later; Advance counts any line
        // breaks inside it.
        var end = myText.IndexOf('"', myPos + 1);
        if (end < 0)
          throw Error(line, column, "string literal is not closed");
        var text = myText.Substring(myPos + 1, end - myPos - 1);
        // For "ab" with its opening quote at myPos 10, end is 13, so Advance(4) moves past both
        // quotes.
        Advance(end + 1 - myPos);
        return new CommonToken(GrammarParserTokenTypes.STRING_LITERAL, text, line, column);
      }
      if (IsDigit(c)) {
        var start = myPos;
        while (myPos < myText.Length && IsDigit(myText[myPos])) Advance(1);
        // Digits only and no sign, since '-' is its own MINUS token; the text is kept unconverted.
        return new CommonToken(GrammarParserTokenTypes.INT_LITERAL, myText.Substring(start, myPos - start), line, column);
      }
      if (IsLetter(c)) {
        var start = myPos;
        while (myPos < myText.Length && (IsLetter(myText[myPos]) || IsDigit(myText[myPos]))) Advance(1);
        var text = myText.Substring(start, myPos - start);
        var type = ourKeywords.TryGetValue(text, out var keyword) ? keyword : GrammarParserTokenTypes.IDENT;
        return new CommonToken(type, text, line, column);
      }
      // Checked before the punctuation map, which would otherwise give two QUESTION tokens.
      if (c == '?' && Peek(1) == '?') {
        Advance(2);
        return new CommonToken(GrammarParserTokenTypes.QUESTION_QUESTION, "??", line, column);
      }
      if (ourPunctuation.TryGetValue(c, out var punctuation)) {
        Advance(1);
        return new CommonToken(punctuation, c.ToString(), line, column);
      }
      throw Error(line, column, "unexpected char: '" + c + "'");
    }

    private void SkipWhitespaceAndComments() {
      while (myPos < myText.Length) {
        var c = myText[myPos];
        if (c == ' ' || c == '\t' || c == '\f' || c == '\r' || c == '\n') {
          Advance(1);
        }
        else if (c == '/' && Peek(1) == '/') {
          while (myPos < myText.Length && myText[myPos] != '\r' && myText[myPos] != '\n') Advance(1);
        }
        else if (c == '/' && Peek(1) == '*') {
          // Saved so that an unclosed comment is reported where it starts.
          int line = myLine, column = myColumn;
          var end = myText.IndexOf("*/", myPos + 2, StringComparison.Ordinal);
          if (end < 0)
            throw Error(line, column, "comment is not closed");
          Advance(end + 2 - myPos);
        }
        else {
          return;
        }
      }
    }

    private char Peek(int offset) {
      // Past the end it gives '\0', which matches none of the callers' tests.
      return myPos + offset < myText.Length ? myText[myPos + offset] : '\0';
    }

    /// <summary>
    /// Moves over count characters, counting a line for "\n", for "\r" not followed by "\n".
    /// </summary>
    private void Advance(int count) {
      for (var i = 0; i < count; i++, myPos++) {
        var c = myText[myPos];
        if (c == '\n' || c == '\r' && Peek(1) != '\n') {
          myLine++;
          myColumn = 1;
        }
        else {
          myColumn++;
        }
      }
    }

    private static bool IsDigit(char c) {
      return c >= '0' && c <= '9';
    }

    private static bool IsLetter(char c) {
      return c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c == '_';
    }

    private static TokenStreamException Error(int line, int column, string message) {
      return new TokenStreamException("line " + line + ":" + column + ": " + message);
    }
  }
}
