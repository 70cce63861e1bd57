using System.Collections.Generic;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen
{
  /// <summary>
  /// Collects errors and warnings without duplicates and orders them by source line.
  /// </summary>
  public class Diagnostics : System.Collections.Generic.IComparer<Diagnostics.Message>
  {
    private readonly HashSet<Error> myErrors = new HashSet<Error>();
    private readonly HashSet<Warning> myWarnings = new HashSet<Warning>();

    /// <summary>
    /// Orders by source line only; messages on the same line compare equal, and List.Sort keeps no
    /// fixed order among them.
    /// </summary>
    public int Compare(Message left, Message right)
    {
      if (left.GetSourceLine() == right.GetSourceLine())
      {
        return 0;
      }

      if (left.GetSourceLine() < right.GetSourceLine())
      {
        return -1;
      }

      return 1;
    }

    public ICollection<Error> GetErrors()
    {
      return myErrors;
    }

    public ICollection<Warning> GetWarnings()
    {
      return myWarnings;
    }

    /// <summary>
    /// Errors and warnings are merged into one list ordered by line; messages with no line (-1)
    /// come first.
    /// </summary>
    public System.Collections.Generic.List<Message> GetMessages()
    {
      List<Message> messages = new List<Message>();
      messages.AddAll(myErrors.Cast<Message>());
      messages.AddAll(myWarnings.Cast<Message>());
      messages.Sort(this);
      return messages;
    }

    /// <summary>
    /// HashSet already skips duplicates, so the Contains check changes nothing; equality is by line
    /// and text.
    /// </summary>
    private void AddError(Error error)
    {
      if (!myErrors.Contains(error))
      {
        myErrors.Add(error);
      }
    }

    private void AddWarning(Warning warning)
    {
      if (!myWarnings.Contains(warning))
      {
        myWarnings.Add(warning);
      }
    }

    public void AddError(string message)
    {
      AddError(new Error(message));
    }

    public void AddWarning(string message)
    {
      AddWarning(new Warning(message));
    }

    public void AddError(GrammarNode grammarNode, string message)
    {
      AddError(new Error(grammarNode, message));
    }

    public void AddWarning(GrammarNode grammarNode, string message)
    {
      AddWarning(new Warning(grammarNode, message));
    }

    public void AddError(int sourceLine, string message)
    {
      AddError(new Error(sourceLine, message));
    }

    public void AddWarning(int sourceLine, string message)
    {
      AddWarning(new Warning(sourceLine, message));
    }

    public bool HasErrors()
    {
      return myErrors.Count > 0;
    }

    public bool HasWarnings()
    {
      return myWarnings.Count > 0;
    }

    public bool HasMessages()
    {
      return myErrors.Count > 0 || myWarnings.Count > 0;
    }

    public string GetUnsupportedSuffix()
    {
      return " unsupported for the target language " + TargetLanguage.GetTargetLanguage();
    }

    public int ErrorsCount()
    {
      return myErrors.Count;
    }

    public int WarningsCount()
    {
      return myWarnings.Count;
    }

    /// <summary>
    /// Base for diagnostics; two messages with the same line and text count as equal.
    /// </summary>
    public class Message
    {
      /// <summary>
      /// source line of the issue
      /// </summary>
      protected int SourceLine;
      /// <summary>
      /// message text (user-readable description)
      /// </summary>
      protected string Text;

      protected Message(string text)
      {
        Text = text;
        // -1 means no line is known, and the coordinates prefix is then left empty.
        SourceLine = -1;
      }

      /// <summary>
      /// Takes the line from the grammar node; a null node throws.
      /// </summary>
      protected Message(GrammarNode node, string text) : this(node.GetSourceLine(), text)
      {
      }

      protected Message(int sourceLine, string text)
      {
        SourceLine = sourceLine;
        Text = text;
      }

      protected virtual string GetSourceCoords()
      {
        if (SourceLine != -1)
        {
          // Line 12 gives "(12;0)"; the column is always 0.
          return string.Format("({0};0)", SourceLine);
        }

        return "";
      }

      public virtual string GetText()
      {
        return Text;
      }

      public virtual int GetSourceLine()
      {
        return SourceLine;
      }

      public override bool Equals(object o)
      {
        if (this == o) return true;
        Message message = o as Message;
        if (message == null) return false;
        if (SourceLine != message.SourceLine) return false;
        if (!Text.Equals(message.Text)) return false;
        return true;
      }

      public override int GetHashCode()
      {
        // Matches Equals: the hash covers line and text only, so an Error and a Warning alike in
        // both get the same hash.
        int result = SourceLine;
        result = 29 * result + Text.GetHashCode();
        return result;
      }
    }

    public class Error : Message
    {
      public Error(string text) : base(text)
      {
      }

      public Error(GrammarNode node, string text) : base(node, text)
      {
      }

      public Error(int sourceLine, string text) : base(sourceLine, text)
      {
      }

      public override string GetText()
      {
        // Line 7 with text "x" gives "(7;0): error :x", with no space after the colon, unlike
        // warnings.
        return GetSourceCoords() + ": error :" + Text;
      }
    }

    public class Warning : Message
    {
      public Warning(string text) : base(text)
      {
      }

      public Warning(GrammarNode node, string text) : base(node, text)
      {
      }

      public Warning(int sourceLine, string text) : base(sourceLine, text)
      {
      }

      public override string GetText()
      {
        return GetSourceCoords() + ": warning : " + Text;
      }
    }
  }
}
