/*
 * Two small helpers: one escapes the characters of a string through StringUtil and returns the
 * result as a new string, the other returns a new type pair with the same type and its flag set to
 * false.
 */
using System;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Rules;
using JetBrains.MelbeTra.PsiGen.Util;

#nullable enable

namespace JetBrains.MelbeTra.PsiGen {
  public static class NonterminalUtil {
    public static string EscapeStringCharacters(string s) {
      var sb = new StringBuilder();
      StringUtil.EscapeStringCharacters(s.Length, s, sb);
      return sb.ToString();
    }

    public static Tuple<INamedValueType, bool> GetSingularType(Tuple<INamedValueType, bool> type) {
      return new Tuple<INamedValueType, bool>(type.Item1, false);
    }
  }
}
