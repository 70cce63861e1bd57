using System;
using System.Collections.Generic;

namespace JetBrains.MelbeTra.PsiGen.Util {
    public static class Extensions {
        public static void AddRangePsiGen<T>(this ICollection<T> collection, IEnumerable<T> collectionToAdd) {
            foreach (var t in collectionToAdd) {
                collection.Add(t);
            }
        }

        /// <summary>
        /// Keys already present keep their existing value; later duplicates in the input are
        /// skipped instead of throwing as IDictionary.Add would.
        /// </summary>
        public static void AddRangePsiGen<TKey, TValue>(this IDictionary<TKey, TValue> collection, IEnumerable<KeyValuePair<TKey, TValue>> collectionToAdd) {
            foreach (var t in collectionToAdd) {
                if (!collection.ContainsKey(t.Key)) {
                    collection.Add(t);
                }
            }
        }

        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> collectionToAdd) {
            foreach (var t in collectionToAdd) {
                collection.Add(t);
            }
        }

        public static void RemoveAll<T>(this ICollection<T> collection, IEnumerable<T> collectionToAdd) {
            foreach (var t in collectionToAdd) {
                collection.Remove(t);
            }
        }

        /// <summary>
        /// Returns default(TValue) for a missing key, so a missing key and a stored default (null
        /// or 0) look the same to the caller.
        /// </summary>
        public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key) {
            TValue result;
            if (!dic.TryGetValue(key, out result)) {
                return default(TValue);
            }
            return result;
        }
        
        /// <summary>
        /// Both arrays must be non-null. Elements are compared with object.Equals, so two null
        /// elements count as equal.
        /// </summary>
        public static bool ArrayEquals<T>(T[] x, T[] y) {
            if (x.Length != y.Length) {
                return false;
            }
            for (var i = 0; i < x.Length; i++) {
                var xi = x[i];
                var yi = y[i];
                if (!Equals(xi, yi)) {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Throws on an empty or null name. Only the first char changes, e.g. "expr" gives "Expr".
        /// </summary>
        public static string FirstUpper(string name) {
            return Char.ToUpper(name[0]) + name.Substring(1);
        }
        
        /// <summary>
        /// Both directions are checked so neither set may hold an element the other lacks.
        /// Membership uses each set's own comparer.
        /// </summary>
        public static bool SetEquals<T>(HashSet<T> a, HashSet<T> b) {
            foreach (var t in a) {
                if (!b.Contains(t)) {
                    return false;
                }
            }
            foreach (var t in b) {
                if (!a.Contains(t)) {
                    return false;
                }
            }
            return true;
        }
    }
}
