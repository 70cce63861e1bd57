/*
 * Helpers for named value types: deriving a variable name from a type's generated text and finding
 * one type that covers several types.
 */
using System;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Rules;

namespace JetBrains.MelbeTra.PsiGen.Util
{
  public static class NamedValueTypeUtil
  {
    public static string GetVariableName(INamedValueType namedValueType)
    {
      var javaClassName = namedValueType.GetGeneratedText();
      if (javaClassName == null)
      {
        throw new InvalidOperationException($"Text is null for type {namedValueType.GetType()}");
      }

      // For example, "a.b.Foo" gives "Foo".
      return StringUtil.GetShortName(javaClassName);
    }

    public static INamedValueType UnifyDifferentTypes(INamedValueType first, INamedValueType second)
    {
      var firstSemantic = first.IsSemantic();
      var secondSemantic = second.IsSemantic();

      // Same semantic flag gives the matching root type, with two semantic types giving the
      // semantic root; a mixed pair falls back to the object type.
      if (firstSemantic == secondSemantic)
      {
        if (!firstSemantic) return NamedValueTypeConsts.SOURCE_ROOT_TYPE;
        return NamedValueTypeConsts.SEMANTIC_ROOT_TYPE;
      }

      return NamedValueTypeConsts.OBJECT_TYPE;
    }

    /// <summary>
    /// Returns null for an empty array. When every type is a nonterminal type and a common super
    /// nonterminal exists, the result wraps it and is semantic if any input was.
    /// </summary>
    public static INamedValueType FindCommonType(INamedValueType[] types)
    {
      if (types.Length == 0) return null;

      var all = true;
      foreach (var type in types)
      {
        if (!(type is NonterminalNamedValueType))
        {
          all = false;
        }
      }

      if (all)
      {
        var hasSemanticTypes = false;

        var symbols = new Nonterminal[types.Length];
        for (var i = 0; i < types.Length; i++)
        {
          var type = types[i];
          symbols[i] = (Nonterminal)type.GetSymbol();
          if (type.IsSemantic())
          {
            hasSemanticTypes = true;
          }
        }

        var nonterminal = Nonterminal.FindCommonSuperNonterminal(symbols);

        if (nonterminal != null)
        {
          return new NonterminalNamedValueType(nonterminal, hasSemanticTypes);
        }
      }

      // Used when some type is not a nonterminal type or no common nonterminal was found: folds
      // left to right, so [a, b, c] becomes a.UnifyType(b).UnifyType(c).
      var first = types[0];
      for (var i = 1; i < types.Length; i++)
      {
        first = first.UnifyType(types[i]);
      }

      return first;
    }
  }
}
