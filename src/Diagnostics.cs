/*
 * Collects errors and warnings, each tied to a source line or to none, and returns them per kind
 * or merged and ordered by line. Messages equal in line and text are kept once per kind, so
 * repeated reports collapse. The class is its own comparer for that ordering.
 */
using System.Collections.Generic;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen
{
	public class Diagnostics : IComparer<Diagnostics.Message>
	{
		private readonly HashSet<Error> myErrors = new HashSet<Error>();
		private readonly HashSet<Warning> myWarnings = new HashSet<Warning>();

		/// <summary>
		/// Compares source lines only: messages without a line carry -1 and sort before all
		/// numbered ones, and equal lines compare as equal.
		/// </summary>
		public int Compare(Message left, Message right)
		{
		var leftLine = left.GetSourceLine();
		var rightLine = right.GetSourceLine();
		
		if (leftLine == rightLine)
			return 0;
		
			return leftLine < rightLine ? -1 : 1;
		}

	public ICollection<Error> GetErrors()
	{
		// Returns the live set, so the caller sees later additions.
		return myErrors;
	}
	
	public ICollection<Warning> GetWarnings()
	{
		return myWarnings;
	}
	
	public List<Message> GetMessages()
	{
		var messages = new List<Message>();
		messages.AddAll(myErrors);
		messages.AddAll(myWarnings);
		// List.Sort is not stable, so messages on the same line may come back in any order.
		messages.Sort(this);
		return messages;
	}

	private void AddError(Error error)
	{
	// Equality is by line and text, so a second error with the same pair is dropped.
	if (!myErrors.Contains(error))
		myErrors.Add(error);
	}
	
	private void AddWarning(Warning warning)
	{
	if (!myWarnings.Contains(warning))
		myWarnings.Add(warning);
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
		return (myErrors.Count > 0) || (myWarnings.Count > 0);
	}

	public string GetUnsupportedSuffix()
	{
		// Built on each call, so it names the target language current at that moment.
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

	public class Message
	{
		/// <summary>
		/// Holds -1 when the message has no source line.
		/// </summary>
		protected int SourceLine;
		protected string Text;

		protected Message(string text)
		{
			Text = text;
			SourceLine = -1;
		}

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
			return (SourceLine != -1) ? string.Format("({0};0)", SourceLine) : "";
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

		// Accepts any Message subclass, so an Error and a Warning with the same line and text are
		// equal.
		var that = o as Message;

		return that != null && (SourceLine == that.SourceLine && Text.Equals(that.Text));
		}

		public override int GetHashCode()
		{
			var hash = SourceLine;
			hash = 29 * hash + Text.GetHashCode();
			return hash;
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
			// With no line, the result starts directly with ": warning : ".
			return GetSourceCoords() + ": warning : " + Text;
		}
	}
}
}
