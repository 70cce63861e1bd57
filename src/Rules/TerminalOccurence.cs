/*
 * Pairs a terminal with an optional checking method name, where null means none. Ordering looks
 * only at the terminal, while equality and hashing use both fields, so two occurrences can sort as
 * equal yet not be Equals.
 */
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
  public class TerminalOccurence : System.IComparable<TerminalOccurence>
  {
    private readonly string myCheckingMethod;
    private readonly Terminal myTerminal;

    public TerminalOccurence(Terminal terminal, string checkingMethod)
    {
      myTerminal = terminal;
      myCheckingMethod = checkingMethod;
    }

    public TerminalOccurence(Terminal terminal)
      : this(terminal, null)
    {
    }

    public int CompareTo(TerminalOccurence other)
    {
      // The checking method is ignored here, so a sorted collection using this order would treat
      // occurrences of one terminal as duplicates.
      return myTerminal.CompareTo(other.getTerminal());
    }

    public Terminal getTerminal()
    {
      return myTerminal;
    }

    public string getCheckingMethod()
    {
      return myCheckingMethod;
    }

    public override string ToString()
    {
      return myTerminal + (myCheckingMethod != null ? " (" + myCheckingMethod + ")" : "");
    }

    public override bool Equals(object o)
    {
      if ((object) this == o)
      {
        return true;
      }
      if (!(o is TerminalOccurence))
      {
        return false;
      }

      TerminalOccurence other = (TerminalOccurence) o;

      // A null checking method matches only another null; otherwise the names are compared as
      // string values.
      if (myCheckingMethod != null ? !myCheckingMethod.Equals(other.myCheckingMethod) : other.myCheckingMethod != null)
      {
        return false;
      }
      if (!myTerminal.Equals(other.myTerminal))
      {
        return false;
      }

      return true;
    }

    public override int GetHashCode()
    {
      int result = myTerminal.GetHashCode();
      // Uses 0 for a null method, keeping the hash consistent with the two fields Equals compares.
      result = 29*result + (myCheckingMethod != null ? myCheckingMethod.GetHashCode() : 0);
      return result;
    }
  }
}
