using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;
using NVelocity;
using NVelocity.App;
using NVelocity.Runtime;
using NVelocity.Runtime.Resource;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
  /// <summary>
  /// A rule that matches nothing yet counts as nullable for parsing. Every code-generation method
  /// throws, so generation fails if one of these is reached.
  /// </summary>
  public class AbstractRule : Rule
  {
    public override void First(HashSet<TerminalOccurrence> result)
    {
    }

    public override void FirstK(int k, HashSet<KSeq> result)
    {
      result.Add(KSeq.Epsilon(k));
    }

    public override bool FirstHasEpsilon()
    {
      return true;
    }

    public override string[] GetPhantoms()
    {
      return new string[0];
    }

    public override void Print(StringBuilder buffer)
    {
      buffer.Append("abstractRule");
    }

    public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
    {
    }

    public override string GenerateParser(IGeneratorHelper helper, CodeWriter printer)
    {
      throw new Exception("AbstractRule.generateParser");
    }

    public override Rule[] GetFirstSubRules()
    {
      return new Rule[0];
    }

    public override string GenerateGetChildRole(CodeWriter printer)
    {
      throw new Exception("AbstractRule.generateGetChildRole");
    }

    public override void PsiFirst(HashSet<Symbol> result)
    {
    }

    public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context)
    {
      throw new Exception("AbstractRule.generateCreateElementWithRole");
    }

    /// <summary>
    /// Unlike FirstHasEpsilon, the PSI view does not treat this rule as nullable.
    /// </summary>
    public override bool PsiFirstHasEpsilon()
    {
      return false;
    }

    public override object Accept(RuleVisitor visitor)
    {
      return visitor.VisitAbstractRule(this);
    }
  }

  /// <summary>
  /// Nullable for both parsing and PSI, and every generator returns empty text. Print shows it as
  /// &lt;NOT_DEFINED&gt;.
  /// </summary>
  public class EmptyRule : Rule
  {
    public override void First(HashSet<TerminalOccurrence> result)
    {
    }

    public override void FirstK(int k, HashSet<KSeq> result)
    {
      result.Add(KSeq.Epsilon(k));
    }

    public override bool FirstHasEpsilon()
    {
      return true;
    }

    public override string[] GetPhantoms()
    {
      return new string[0];
    }

    public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
    {
    }

    public override void Print(StringBuilder buffer)
    {
      buffer.Append("<NOT_DEFINED>");
    }

    public override string GenerateParser(IGeneratorHelper helper, CodeWriter printer)
    {
      return "";
    }

    public override Rule[] GetFirstSubRules()
    {
      return new Rule[0];
    }

    public override string GenerateGetChildRole(CodeWriter printer)
    {
      return "";
    }

    public override void PsiFirst(HashSet<Symbol> result)
    {
    }

    public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context)
    {
      return "";
    }

    public override bool PsiFirstHasEpsilon()
    {
      return true;
    }

    public override object Accept(RuleVisitor visitor)
    {
      return visitor.VisitEmptyRule(this);
    }
  }

  /// <summary>
  /// Consumes no tokens and adds nothing to any FIRST set. At parse time it reports myErrorMessage
  /// when any of the referenced names is non-null.
  /// </summary>
  public class ErrorIfNonNullRule : Rule
  {
    private readonly string myErrorMessage;
    private readonly string[] myReferencedNames;

    public ErrorIfNonNullRule(string[] referencedNames, string errorMessage)
    {
      myReferencedNames = referencedNames;
      myErrorMessage = errorMessage;
    }

    public override bool FirstHasEpsilon()
    {
      return true;
    }

    /// <summary>
    /// The referenced names are reported as phantoms, so they are known to the surrounding rule.
    /// </summary>
    public override string[] GetPhantoms()
    {
      return myReferencedNames;
    }

    public override void First(HashSet<TerminalOccurrence> result)
    {
    }

    public override void FirstK(int k, HashSet<KSeq> result)
    {
    }

    public override bool PsiFirstHasEpsilon()
    {
      return false;
    }

    public override void PsiFirst(HashSet<Symbol> result)
    {
    }

    public override string GenerateCreateElementWithRole(CodeWriter printer, Role role, TraversalContext context)
    {
      return "";
    }

    public override string GenerateGetChildRole(CodeWriter printer)
    {
      return "";
    }

    /// <summary>
    /// Example: names a and b with message m print as error(a,b,'m'); with no names the output is
    /// error('m'). The message is not escaped.
    /// </summary>
    public override void Print(StringBuilder buffer)
    {
      buffer.Append("error(");
      int i;
      for (i = 0; i < myReferencedNames.Length; i++)
      {
        var s = myReferencedNames[i];

        if (i > 0)
        {
          buffer.Append(",");
        }

        buffer.Append(s);
      }

      if (i > 0)
      {
        buffer.Append(",");
      }

      buffer.Append("'");
      buffer.Append(myErrorMessage);
      buffer.Append("')");
    }

    public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
    {
    }

    public override string GenerateParser(IGeneratorHelper helper, CodeWriter printer)
    {
      // With nothing to test, no parser code is emitted.
      if (myReferencedNames.Length == 0)
      {
        return "";
      }
      var context = new VelocityContext();

      var buffer = new StringBuilder();
      // Names are joined with "||", so a and b give "a != null||b != null".
      for (var i = 0; i < myReferencedNames.Length; i++)
      {
        var name = myReferencedNames[i];
        if (i > 0)
        {
          buffer.Append("||");
        }

        buffer.Append(name + " != null");
      }

      context.Put("condition", buffer.ToString());
      context.Put("errphantom", GenerateErrorElementForPhantoms(myErrorMessage, myReferencedNames, printer));
      context.Put("treeadd", GenerateTreeAdd(printer));

      // The template reads the condition, errphantom and treeadd values put into the context
      // above.
      return printer.ExpandTemplateToString("ErrorIfNonNullRule.Parser", context);
    }

    public override Rule[] GetFirstSubRules()
    {
      return new Rule[0];
    }

    public override object Accept(RuleVisitor visitor)
    {
      return visitor.VisitErrorIfNonNullRule(this);
    }
  }
}
