/*
 * String helpers: quoting with single quotes, stripping a dotted qualifier, and escaping control
 * characters, quotes and backslashes into a buffer.
 */
using System;
using System.Text;

namespace JetBrains.MelbeTra.PsiGen.Util
{
  public static class StringUtil
  {
    /// <summary>
    /// Adds no escaping, so a quote inside s stays as it is.
    /// </summary>
    public static string Quote(string s)
    {
      return "'" + s + "'";
    }

    public static string GetShortName(string qualifiedName)
    {
      if (qualifiedName == null)
      {
        throw new ArgumentNullException(nameof(qualifiedName));
      }

      var lastDot = qualifiedName.LastIndexOf(".", StringComparison.Ordinal);
      if (lastDot != -1) return qualifiedName.Substring(lastDot + 1);
      return qualifiedName;
    }

    /// <summary>
    /// Escapes only the first length characters and throws if length exceeds str.Length; single
    /// quotes are copied unchanged.
    /// </summary>
    public static void EscapeStringCharacters(int length, string str, StringBuilder buffer)
    {
      for (var i = 0; i < length; i++)
      {
        var ch = str[i];
        switch (ch)
        {
          case '\b':
            buffer.Append("\\b");
            break;
          case '\t':
            buffer.Append("\\t");
            break;
          case '\n':
            buffer.Append("\\n");
            break;
          case '\f':
            buffer.Append("\\f");
            break;
          case '\r':
            buffer.Append("\\r");
            break;
          case '"':
            buffer.Append("\\\"");
            break;
          case '\\':
            buffer.Append("\\\\");
            break;
          default:
            if (char.IsSurrogate(ch))
            {
              var hex = ((int)ch).ToString("X");
              buffer.Append("\\x");
              var padding = 4 - hex.Length;
              while (padding-- > 0)
              {
                buffer.Append('0');
              }
              buffer.Append(hex);
            }
            else
            {
              buffer.Append(ch);
            }
            break;
        }
      }
    }
  }
}
