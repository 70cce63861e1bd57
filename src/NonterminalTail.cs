/*
 * Pairs a nonterminal with the set of terminals that may follow it, and offers bulk operations
 * over sets of such pairs. SplitFuture and MergeFutures bracket alternative branches: each branch
 * appends to its own Clone copies, and merging replaces the original set with the union of all
 * branches.
 */
using System.Collections.Generic;
using JetBrains.MelbeTra.PsiGen.Rules;

#nullable enable

namespace JetBrains.MelbeTra.PsiGen {
  public class NonterminalTail {
    public Nonterminal Nonterminal { get; }

    public TerminalSet Tail { get; }

    public NonterminalTail(Nonterminal nonterminal, TerminalSet tail) {
      Nonterminal = nonterminal;
      Tail        = tail;
    }

    /// <summary>
    /// Starts with an empty tail marked with the flag passed as true, the same shape AppendEpsilon
    /// appends.
    /// </summary>
    public NonterminalTail(Nonterminal nonterminal) {
      Nonterminal = nonterminal;
      Tail        = new TerminalSet(new HashSet<TerminalOccurrence>(), true);
    }

    /// <summary>
    /// With 2 tails and n = 3 this returns three sets of two clones each. MergeFutures clears the
    /// input set before refilling it, so n = 0 leaves that set empty.
    /// </summary>
    public static HashSet<NonterminalTail>[] SplitFuture(HashSet<NonterminalTail> nonterminalTails, int n) {
      var futures = new HashSet<NonterminalTail>[n];
      for (var i = 0; i < n; i++) {
        futures[i] = new HashSet<NonterminalTail>();
        foreach (var nonterminalTail in nonterminalTails)
          futures[i].Add(nonterminalTail.Clone());
      }

      return futures;
    }

    public NonterminalTail Clone() => new(Nonterminal, Tail.Clone());

    public static void MergeFutures(
      HashSet<NonterminalTail> nonterminalTails, HashSet<NonterminalTail>[] futures
    ) {
      nonterminalTails.Clear();
      foreach (var future in futures)
      foreach (var nonterminalTail in future)
        nonterminalTails.Add(nonterminalTail);
    }

    public static void AppendEpsilon(HashSet<NonterminalTail> nonterminalTails) {
      // A single empty set flagged true is built once and passed to every Append call in the loop.
      var epsilonSet = new TerminalSet(new HashSet<TerminalOccurrence>(), true);
      foreach (var nonterminalTail in nonterminalTails)
        nonterminalTail.Tail.Append(epsilonSet);
    }

    public static void AppendTerminal(Terminal terminal, HashSet<NonterminalTail> nonterminalTails) {
      foreach (var nonterminalTail in nonterminalTails)
        nonterminalTail.Tail.Append(new TerminalOccurrence(terminal));
    }
  }
}
