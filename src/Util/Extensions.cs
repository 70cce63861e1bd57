/*
 * Small generic helpers for bulk adding and removing on collections, dictionary lookup with a
 * default value, element-wise array comparison, capitalising the first letter of a string and
 * two-way set comparison.
 */
using System;
using System.Collections.Generic;

namespace JetBrains.MelbeTra.PsiGen.Util
{
  public static class Extensions
  {
    public static void AddRangePsiGen<T>(this ICollection<T> collection, IEnumerable<T> collectionToAdd)
    {
      foreach (var t in collectionToAdd)
      {
        collection.Add(t);
      }
    }

    /// <summary>
    /// Keys already present are skipped rather than overwritten, so the first value for a key wins
    /// and duplicate keys never throw.
    /// </summary>
    public static void AddRangePsiGen<TKey, TValue>(this IDictionary<TKey, TValue> collection,
      IEnumerable<KeyValuePair<TKey, TValue>> collectionToAdd)
    {
      foreach (var keyValuePair in collectionToAdd)
      {
        if (!collection.ContainsKey(keyValuePair.Key))
        {
          collection.Add(keyValuePair);
        }
      }
    }

    /// <summary>
    /// Behaves exactly like the collection overload of AddRangePsiGen.
    /// </summary>
    public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> collectionToAdd)
    {
      foreach (var t in collectionToAdd)
      {
        collection.Add(t);
      }
    }

    /// <summary>
    /// Calls Remove once per item, so on a list each item removes only its first occurrence, and
    /// items that are missing are ignored.
    /// </summary>
    public static void RemoveAll<T>(this ICollection<T> collection, IEnumerable<T> itemsToRemove)
    {
      foreach (var t in itemsToRemove)
      {
        collection.Remove(t);
      }
    }

    /// <summary>
    /// Returns default for a missing key, for example null for string values, so a missing key
    /// looks the same as one stored with a default value.
    /// </summary>
    public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key)
    {
      if (dic.TryGetValue(key, out var value)) return value;
      return default(TValue);
    }

    /// <summary>
    /// Compares with object.Equals position by position after a length check; a null array throws.
    /// </summary>
    public static bool ArrayEquals<T>(this T[] x, T[] y)
    {
      if (x.Length != y.Length)
        return false;

      for (var i = 0; i < x.Length; ++i)
      {
        if (!Equals(x[i], y[i]))
          return false;
      }

      return true;
    }

    /// <summary>
    /// Throws on an empty string, because name[0] does not exist.
    /// </summary>
    public static string FirstUpper(this string name)
    {
      return char.ToUpper(name[0]) + name.Substring(1);
    }

    /// <summary>
    /// Checks containment in both directions, each lookup using the other set's own comparer.
    /// </summary>
    public static bool SetEquals<T>(HashSet<T> a, HashSet<T> b)
    {
      foreach (var t in a)
      {
        if (!b.Contains(t))
        {
          return false;
        }
      }

      foreach (var t in b)
      {
        if (!a.Contains(t))
        {
          return false;
        }
      }

      return true;
    }
  }
}
