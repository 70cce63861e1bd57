/*
 * Models a sequence of terminal occurrences capped at length k, and concatenates sets of such
 * sequences pairwise with truncation to k. Append reports whether any concatenation produced a new
 * instance. Ordering, equality and hashing use only the elements, so k plays no part in set
 * membership. A sequence built from a single occurrence has k of zero, so Append always returns it
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Rules;
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen.Data
{
  /// <summary>
  /// This data class represents a k-sequence of some terminal symbols. All honestly it does not
  /// contain any terminal symbols at all, it just contains term occurrences.
  /// </summary>
  public class KSeq : IComparable<KSeq>
  {
    int myK;

    TerminalOccurrence[] myTerminalOccurrences;

    KSeq(int k)
    {
      myK = k;
      myTerminalOccurrences = new TerminalOccurrence[0];
    }

    public KSeq(TerminalOccurrence o)
    {
      myK = 0;
      myTerminalOccurrences = new[] { o };
    }

    KSeq(int k, TerminalOccurrence[] data)
    {
      myK = k;
      myTerminalOccurrences = data;
    }

    /// <summary>
    /// Orders the sequences by their elements, one position at a time. When one sequence is a
    /// prefix of the other, the shorter one sorts first, so [a] comes before [a,b].
    /// </summary>
    public int CompareTo(KSeq kSeq)
    {
      var len1 = myTerminalOccurrences.Length;
      var len2 = kSeq.myTerminalOccurrences.Length;

      for (int i = 0; i < Math.Min(len1, len2); i++)
      {
        var s1 = myTerminalOccurrences[i];
        var s2 = kSeq.myTerminalOccurrences[i];

        var m = s1.CompareTo(s2);
        if (m != 0)
          return m;
      }

      if (len1 < len2)
        return -1;
      return len1 == len2 ? 0 : 1;
    }

    /// <summary>
    /// Copies only as many of seq's occurrences as fit under k. For example, with k=3, two own
    /// occurrences and two in seq, the result has length 3.
    /// </summary>
    KSeq Append(KSeq seq)
    {
      if (myTerminalOccurrences.Length >= myK)
        return this;

      var ownLen = myTerminalOccurrences.Length;
      var otherLen = seq.myTerminalOccurrences.Length;
      var newLen = Math.Min(ownLen + otherLen, myK);

      var newArr = new TerminalOccurrence[newLen];
      Array.Copy(myTerminalOccurrences, 0, newArr, 0, ownLen);
      Array.Copy(seq.myTerminalOccurrences, 0, newArr, ownLen, newLen - ownLen);
      return new KSeq(myK, newArr);
    }

    public override bool Equals(object o)
    {
      if (this == o)
        return true;
      if (!(o is KSeq)) return false;

      var other = (KSeq)o;
      if (!myTerminalOccurrences.ArrayEquals(other.myTerminalOccurrences))
        return false;

      return true;
    }

    public override int GetHashCode()
    {
      // Folds the element hashes with a multiplier of 13. Like Equals, it ignores myK.
      return myTerminalOccurrences.Aggregate(0, (current, e) => current * 13 + e.GetHashCode());
    }

    public static KSeq Epsilon(int k)
    {
      return new KSeq(k);
    }

    public static HashSet<KSeq> EpsilonSet(int k)
    {
      return new HashSet<KSeq>( new[] { Epsilon(k) });
    }

    public static bool Append(HashSet<KSeq> result, HashSet<KSeq> first, HashSet<KSeq> second)
    {
      var wasChanged = false;
      foreach (var fir in first)
      {
        foreach (var sec in second)
        {
          var newF = fir.Append(sec);
          // Compares references, so any new instance counts as a change even when its contents
          // match fir, for example when sec is empty.
          if (newF != fir)
            wasChanged = true;
          result.Add(newF);
        }
      }

      return wasChanged;
    }
  }
}
