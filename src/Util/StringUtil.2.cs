using System;
using System.Text;

namespace JetBrains.MelbeTra.PsiGen.Util {
    public static class StringUtil {
        public static string Quote(string s) {
            return "'" + s + "'";
        }

        /// <summary>
        /// Returns the text after the last dot, e.g. "A.B.Node" gives "Node". A name with no dot
        /// comes back unchanged.
        /// </summary>
        public static string GetShortName(string qualifiedName) {
            if (qualifiedName == null) {
                throw new ArgumentNullException(nameof(qualifiedName));
            }
            var dotIndex = qualifiedName.LastIndexOf(".", StringComparison.Ordinal);
            return dotIndex != -1 ? qualifiedName.Substring(dotIndex + 1) : qualifiedName;
        }
        
        /// <summary>
        /// Only the first length chars of str are read, so length must not exceed str.Length.
        /// </summary>
        public static void EscapeStringCharacters(int length, string str, StringBuilder buffer) {
            for (var i = 0; i < length; i++) {
                var c = str[i];
                switch (c) {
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
                        // Each surrogate half is written on its own as \x plus four hex digits,
                        // left-padded with zeros, e.g. U+D83D gives \xD83D.
                        if (Char.IsSurrogate(c)) {
                            var s = ((int) c).ToString("X");
                            buffer.Append("\\x");
                            var pad = 4 - s.Length;
                            while ((pad--) > 0) {
                                buffer.Append("0");
                            }
                            buffer.Append(s);
                        }
                        else {
                            buffer.Append(c);
                        }
                        break;
                }
            }
        }
    }
}
