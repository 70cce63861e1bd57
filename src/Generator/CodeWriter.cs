/*
 * Wraps a TextWriter and re-indents generated code as it passes through. Each line's leading
 * spaces are dropped and replaced by two spaces per nesting level. The level is a running count of
 * opening minus closing brackets in everything written through Write so far. WriteLine splits
 * multi-line text, sends each line through Write and collapses runs of blank lines into one.
 * Templates are loaded through the shared Velocity engine, cached by name for the whole process,
 * merged with a context and written back through the same indentation logic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Multilevel;
using NVelocity;
using NVelocity.Exception;

namespace JetBrains.MelbeTra.PsiGen.Generator
{
  public class CodeWriter : TextWriter
  {
    private static readonly char[] ourWhitespace = {'\t', ' '};
    private static readonly string[] LineBreaks = {Environment.NewLine, "\n", "\r\n"};
    private static readonly Dictionary<string, NVelocity.Template> ourCache = new Dictionary<string, NVelocity.Template>();
    private readonly TextWriter myWriter;
    private readonly int myIndent;
    /// <summary>
    /// Net count of unmatched opening brackets; it is never reset, so unbalanced output shifts
    /// every later line.
    /// </summary>
    private int myIndentLevel;

    public CodeWriter(TextWriter writer)
    {
      myWriter = writer;
      myIndent = 2;
    }

    public override Encoding Encoding => Encoding.Default;

    protected override void Dispose(bool disposing)
    {
      myWriter.Dispose();
      base.Dispose(disposing);
    }

    public override void Write(string value)
    {
      Indent(value);
      myWriter.Write(value.TrimStart(ourWhitespace));

      // Brackets are counted anywhere in the text, including inside string literals and comments;
      // for example "f(a[0]) {" leaves the level one higher.
      for (var i = 0; i < value.Length; i++)
      {
        if (IsOpenBrace(value, i))
          myIndentLevel++;
        if (IsCloseBrace(value, i))
          myIndentLevel--;
      }
    }

    private static bool IsCloseBrace(string s, int index)
    {
      switch (s[index])
      {
        case ')':
        case ']':
        case '}':
          return true;
      }
      return false;
    }

    private static bool IsOpenBrace(string s, int index)
    {
      switch (s[index])
      {
        case '(':
        case '[':
        case '{':
          return true;
      }
      return false;
    }

    private void Indent(string line)
    {
      int charsAtBegin = 0;
      int tabsAtBegin = 0;
      for (; charsAtBegin < line.Length; charsAtBegin++)
      {
        switch (line[charsAtBegin])
        {
          case ' ':
            break;
          case '\t':
            tabsAtBegin++;
            break;
          default:
            var needIncrement = false;
            // A line starting with a closing bracket is dedented to its opener's level for this
            // line only, and the loop in Write then makes the decrement lasting. Example: at level
            // 2 the line "\t}" gives 2*(1+1)=4 spaces, because the leading tab adds one step, and
            // then leaves the level at 1.
            if (IsCloseBrace(line, charsAtBegin))
            {
              myIndentLevel--;
              needIncrement = true;
            }
            var spaces = myIndent*(myIndentLevel + tabsAtBegin);
            // Whitespace-only lines never reach this branch and get no padding, and a negative
            // level also writes no padding.
            if (spaces > 0)
              myWriter.Write(new string(' ', spaces));
            if (needIncrement)
              myIndentLevel++;
            return;
        }
      }
    }

    /// <summary>Writes a string followed by a line terminator to the text string or stream.</summary>
    /// <param name="s">The string to write.</param>
    public override void WriteLine(string s)
    {
      var wasEmpty = false;
      // Example: "a\n\n\nb" splits into a, two empty strings and b, and is written as a, one blank
      // line, b.
      var lines = s.Split(LineBreaks, StringSplitOptions.None);
      foreach (var line in lines)
      {
        if (string.IsNullOrWhiteSpace(line))
        {
          if (!wasEmpty)
            myWriter.WriteLine();
          wasEmpty = true;
          continue;
        }
        Write(line);
        myWriter.WriteLine();
        wasEmpty = false;
      }
    }

    public string ExpandTemplateToString(string templateName, VelocityContext vc)
    {
      try
      {
        var template = Template(templateName);
        var writer = new StringWriter();
        template.Merge(vc, writer);
        return writer.ToString();
      }
      catch (Exception e)
      {
        throw new Exception(Program.GetCscErrorMessage("Cannot expand template " + templateName + "."), e);
      }
    }

    private static NVelocity.Template Template(string templateName)
    {
      NVelocity.Template result;
      if (ourCache.TryGetValue(templateName, out result))
        return result;
      // Requires MyVelocity.Init to have run first. The cache key is the base name, while the
      // loaded resource is the one resolved for the current target language.
      result = MyVelocity.GetInstance().GetTemplate(TargetLanguage.GetTemplateName(templateName));
      ourCache[templateName] = result;
      return result;
    }

    public void ExpandTemplate(string templateName, VelocityContext vc)
    {
      // Going through WriteLine re-indents the expanded text at the current level and collapses
      // its blank lines.
      WriteLine(ExpandTemplateToString(templateName, vc));
    }
  }
}
