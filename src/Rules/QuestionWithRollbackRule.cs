/*
 * Works like an optional rule but wraps the sub-rule's parser code in the
 * "Parser.QuestionWithRollbackRule" template instead of emitting it directly. It keeps the same
 * FIRST-set guard, which is left out when that set is empty. Every other behaviour is inherited
 * from QuestionRule.
 */
using System;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
  public class QuestionWithRollbackRule : QuestionRule
  {
    public QuestionWithRollbackRule(Rule subRule)
      : base(subRule)
    {
    }

    public override String GenerateParser(IGeneratorHelper helper, CodeWriter printer)
    {
      var firstInTree = GetSubRule().GetFirst();

      StringBuilder result = new StringBuilder();
      if (firstInTree.Any())
      {
        result.Append(helper.GenerateGetTokenType(printer));
        result.Append("if (");
        result.Append(helper.GenerateLookaheadCheck(firstInTree, printer));
        result.AppendLine(")");
        result.AppendLine("{");
      }

      VelocityContext context = new VelocityContext();
      // The sub-rule's generated code becomes the template's innerParser value, and the template
      // supplies the code around it.
      context.Put("innerParser", GetSubRule().GenerateParser(helper, printer));
      result.Append(printer.ExpandTemplateToString("Parser.QuestionWithRollbackRule", context));

      if (firstInTree.Any())
      {
        result.AppendLine("}");
      }

      return result.ToString();
    }
  }
}
