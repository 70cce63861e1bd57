/*
 * Holds a mutable set of terminal occurrences and a flag for the empty sequence. Append
 * concatenates what follows, contributing only while this set can still be empty, and Union merges
 * another set and reports whether anything changed; Clone gives an independent copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Rules;
using JetBrains.MelbeTra.PsiGen.Util;
namespace JetBrains.MelbeTra.PsiGen {
  public class TerminalSet {
    /// <summary>
    /// Copies the given set, so later changes to the argument don't affect this instance.
    /// </summary>
    public TerminalSet(HashSet<TerminalOccurrence> set, bool hasEmptyElement) {
      TerminalOccurrences = new HashSet<TerminalOccurrence>();
      foreach (TerminalOccurrence t in set) {
        TerminalOccurrences.Add(t);
      }
      HasEmptyElement = hasEmptyElement;
    }

    public bool HasEmptyElement { get; private set; }
    public HashSet<TerminalOccurrence> TerminalOccurrences { get; }

    public HashSet<Terminal> GetTerminals() {
      HashSet<Terminal> result = new HashSet<Terminal>();
      foreach (TerminalOccurrence t in TerminalOccurrences) {
        result.Add(t.GetTerminal());
      }
      return result;
    }

    /// <summary>
    /// Once this set can't be empty, nothing after it contributes; otherwise the other set's
    /// terminals join and emptiness follows the other set, e.g. {a, epsilon} then {b} gives {a, b}
    /// without epsilon.
    /// </summary>
    public void Append(TerminalSet set) {
      if (!HasEmptyElement) {
        return;
      }
      foreach (TerminalOccurrence t in set.TerminalOccurrences) {
        TerminalOccurrences.Add(t);
      }
      HasEmptyElement = set.HasEmptyElement;
    }

    /// <summary>
    /// Appending a single terminal makes the set non-empty.
    /// </summary>
    public void Append(TerminalOccurrence t) {
      if (!HasEmptyElement) {
        return;
      }
      TerminalOccurrences.Add(t);
      HasEmptyElement = false;
    }

    /// <summary>
    /// True if any terminal was new or the empty flag turned on; the flag can only turn on here,
    /// never off.
    /// </summary>
    public bool Union(TerminalSet set) {
      bool modified = false;
      foreach (TerminalOccurrence t in set.TerminalOccurrences) {
        modified |= TerminalOccurrences.Add(t);
      }
      var hadEmptyElement = HasEmptyElement;
      HasEmptyElement = HasEmptyElement || set.HasEmptyElement;
      return modified || !(hadEmptyElement == HasEmptyElement);
    }

    public override bool Equals(object o) {
      if (this == o) return true;
      var t = o as TerminalSet;
      if (t == null) return false;
      if (HasEmptyElement != t.HasEmptyElement) return false;
      if (!TerminalOccurrences.SetEquals(t.TerminalOccurrences)) return false;
      return true;
    }

    /// <summary>
    /// HashSet does not override GetHashCode, so the hash adds up its elements' hashes, in any
    /// order, as Equals compares the two sets by contents.
    /// </summary>
    public override int GetHashCode() {
      int result = TerminalOccurrences.Aggregate(0, (sum, t) => sum + t.GetHashCode());
      result = 29*result + (HasEmptyElement ? 1 : 0);
      return result;
    }

    /// <summary>
    /// Sorted with TerminalOccurrence.CompareTo for stable output, and epsilon is listed first when
    /// the flag is set.
    /// </summary>
    public override string ToString() {
      var occurrences = new List<TerminalOccurrence>(TerminalOccurrences);
      occurrences.Sort((a, b) => a.CompareTo(b));
      var joined = string.Join(", ", occurrences.Select(x => x.ToString()).ToArray());
      return HasEmptyElement
        ? "epsilon, " + joined
        : joined;
    }

    public TerminalSet Clone() {
      return new TerminalSet(new HashSet<TerminalOccurrence>(TerminalOccurrences), HasEmptyElement);
    }
  }
}
