// Stand-in for NVelocity (assembly NVelocity), which no package registry serves.
// It holds only the members that src/Generator (MyVelocity, CodeWriter, TargetLanguage) and the
// context users call, and renders the small template language the generator's templates use:
// $x ${x} $!x $!{x}, one level of $x.Property, #if/#elseif/#else/#end with == != ! && and
// parentheses, #foreach with $velocityCount, ## comments. A line holding only whitespace and
// directives writes nothing. Templates are embedded resources loaded by AssemblyResourceLoader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Commons.Collections
{
  public class ExtendedProperties
  {
    private readonly Dictionary<string, string> myValues = new Dictionary<string, string>();

    internal void AddStringProperty(string key, string value)
    {
      myValues[key] = value;
    }

    internal string GetString(string key)
    {
      // A key that is not set throws here, whereas NVelocity's ExtendedProperties.GetString gives
      // null for it.
      if (!myValues.TryGetValue(key, out var value))
        throw new ArgumentException("Velocity property '" + key + "' is not set");
      return value;
    }
  }
}

namespace NVelocity
{
  public class VelocityContext
  {
    private readonly Dictionary<string, object> myValues = new Dictionary<string, object>();
    private readonly VelocityContext myInner;

    public VelocityContext()
    {
    }

    public VelocityContext(VelocityContext innerContext)
    {
      myInner = innerContext;
    }

    public object Put(string key, object value)
    {
      myValues.TryGetValue(key, out var old);
      myValues[key] = value;
      return old;
    }

    /// <summary>The value of the key here, else in the inner context; null when there is none.</summary>
    internal object Get(string key)
    {
      if (myValues.TryGetValue(key, out var value) && value != null)
        return value;
      return myInner?.Get(key);
    }
  }

  public class Template
  {
    private readonly List<Node> myNodes;

    internal Template(string name, string text)
    {
      myNodes = new TemplateParser(name, text).Parse();
    }

    /// <summary>Renders the template; a null context is taken as empty.</summary>
    public void Merge(VelocityContext context, TextWriter writer)
    {
      Node.RenderAll(myNodes, new Scope(context), writer);
    }
  }

  /// <summary>Context lookups plus the loop variables and $velocityCount of the running #foreach loops.</summary>
  internal class Scope
  {
    private readonly VelocityContext myContext;
    private readonly Dictionary<string, object> myLocals = new Dictionary<string, object>();

    public Scope(VelocityContext context)
    {
      myContext = context;
    }

    public object Get(string name)
    {
      return myLocals.TryGetValue(name, out var value) ? value : myContext?.Get(name);
    }

    /// <summary>Binds a local and returns an action that restores its previous state.</summary>
    public Action Bind(string name, object value)
    {
      var had = myLocals.TryGetValue(name, out var old);
      myLocals[name] = value;
      return () =>
      {
        if (had)
          myLocals[name] = old;
        else
          myLocals.Remove(name);
      };
    }
  }

  /// <summary>$name or $name.Property; the value is null when there is none.</summary>
  internal class Reference
  {
    public readonly string Name;
    public readonly string Property;

    public Reference(string name, string property)
    {
      Name = name;
      Property = property;
    }

    public object Evaluate(Scope scope)
    {
      var value = scope.Get(Name);
      if (value == null || Property == null)
        return value;
      return value.GetType().GetProperty(Property, BindingFlags.Public | BindingFlags.Instance)?.GetValue(value);
    }
  }

  internal abstract class Node
  {
    public abstract void Render(Scope scope, TextWriter writer);

    public static void RenderAll(List<Node> nodes, Scope scope, TextWriter writer)
    {
      foreach (var node in nodes)
        node.Render(scope, writer);
    }
  }

  internal class TextNode : Node
  {
    private readonly string myText;

    public TextNode(string text)
    {
      myText = text;
    }

    public override void Render(Scope scope, TextWriter writer)
    {
      writer.Write(myText);
    }
  }

  /// <summary>A reference in the text; with no value it writes its own source, or nothing in the quiet form.</summary>
  internal class ReferenceNode : Node
  {
    public readonly Reference Reference;
    public readonly bool Quiet;
    private readonly string mySource;

    public ReferenceNode(Reference reference, bool quiet, string source)
    {
      Reference = reference;
      Quiet = quiet;
      mySource = source;
    }

    public override void Render(Scope scope, TextWriter writer)
    {
      var value = Reference.Evaluate(scope);
      if (value != null)
        writer.Write(value.ToString());
      else if (!Quiet)
        writer.Write(mySource);
    }
  }

  /// <summary>An #if or #foreach; directives and nodes that follow go into Body until its #end.</summary>
  internal abstract class BlockNode : Node
  {
    public readonly string Directive;
    public readonly int Line;

    protected BlockNode(string directive, int line)
    {
      Directive = directive;
      Line = line;
    }

    public abstract List<Node> Body { get; }
  }

  internal class IfNode : BlockNode
  {
    private readonly List<Tuple<Func<Scope, object>, List<Node>>> myBranches = new List<Tuple<Func<Scope, object>, List<Node>>>();
    public List<Node> Else;

    public IfNode(Func<Scope, object> condition, int line) : base("#if", line)
    {
      AddBranch(condition);
    }

    public override List<Node> Body => Else ?? myBranches[myBranches.Count - 1].Item2;

    public void AddBranch(Func<Scope, object> condition)
    {
      myBranches.Add(Tuple.Create(condition, new List<Node>()));
    }

    public override void Render(Scope scope, TextWriter writer)
    {
      foreach (var branch in myBranches)
      {
        if (IsTrue(branch.Item1(scope)))
        {
          RenderAll(branch.Item2, scope, writer);
          return;
        }
      }
      if (Else != null)
        RenderAll(Else, scope, writer);
    }

    /// <summary>Null is false, a bool is its value, anything else is true.</summary>
    public static bool IsTrue(object value)
    {
      return value is bool b ? b : value != null;
    }

    /// <summary>By string form; a bool on either side makes the comparison case-insensitive.</summary>
    public static bool AreEqual(object left, object right)
    {
      if (left == null || right == null)
        return left == null && right == null;
      return string.Equals(left.ToString(), right.ToString(),
        left is bool || right is bool ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    }
  }

  internal class ForeachNode : BlockNode
  {
    private readonly List<Node> myBody = new List<Node>();
    private readonly string myVariable;
    private readonly Reference myList;

    public ForeachNode(string variable, Reference list, int line) : base("#foreach", line)
    {
      myVariable = variable;
      myList = list;
    }

    public override List<Node> Body => myBody;

    /// <summary>A null value, a string or anything else that is not IEnumerable gives no iterations.</summary>
    public override void Render(Scope scope, TextWriter writer)
    {
      var items = myList.Evaluate(scope) as IEnumerable;
      if (items == null || items is string)
        return;
      var count = 0;
      foreach (var item in items)
      {
        var restoreVariable = scope.Bind(myVariable, item);
        var restoreCount = scope.Bind("velocityCount", ++count);
        RenderAll(myBody, scope, writer);
        restoreCount();
        restoreVariable();
      }
    }
  }

  /// <summary>
  /// Reads a template line by line into a tree. Each line is first cut into text, references and
  /// directives (kept as actions on the tree); a line of only whitespace, directives and a comment
  /// then contributes its directives alone, without its whitespace and newline.
  /// </summary>
  internal class TemplateParser
  {
    /// <summary>
    /// Only these five directives are known; #set, #macro, #parse and #include, which Velocity has,
    /// stay literal text here.
    /// </summary>
    private static readonly string[] ourDirectives = {"elseif", "else", "end", "if", "foreach"};
    private readonly string myName;
    private readonly string myText;
    private readonly List<Node> myRoot = new List<Node>();
    private readonly Stack<BlockNode> myOpen = new Stack<BlockNode>();
    private int myLine;
    private string myLineText;
    private int myPos;

    public TemplateParser(string name, string text)
    {
      myName = name;
      myText = text;
    }

    public List<Node> Parse()
    {
      var start = 0;
      while (start < myText.Length)
      {
        myLine++;
        var end = myText.IndexOf('\n', start);
        end = end < 0 ? myText.Length : end + 1;
        var line = myText.Substring(start, end - start);
        var newline = line.EndsWith("\r\n") ? "\r\n" : line.EndsWith("\n") ? "\n" : "";
        ParseLine(line.Substring(0, line.Length - newline.Length), newline);
        start = end;
      }
      if (myOpen.Count > 0)
      {
        myLine = myOpen.Peek().Line;
        throw Error(myOpen.Peek().Directive + " has no #end");
      }
      return myRoot;
    }

    private void ParseLine(string content, string newline)
    {
      myLineText = content;
      myPos = 0;
      var items = new List<object>();
      var text = new StringBuilder();
      var hasComment = false;
      while (myPos < content.Length)
      {
        // Only the line comment is handled; Velocity's #* *# block comment is not recognised, so
        // its text is written out.
        if (At("##"))
        {
          hasComment = true;
          break;
        }
        // A backslash before '$' or '#' is no escape here, unlike Velocity: it is written as text,
        // and the reference or directive after it still takes effect.
        var item = content[myPos] == '#' ? TryDirective() : content[myPos] == '$' ? (object) TryReference() : null;
        if (item == null)
        {
          text.Append(content[myPos++]);
          continue;
        }
        items.Add(text.ToString());
        text.Clear();
        items.Add(item);
      }
      items.Add(text.ToString());

      var directiveOnly = (hasComment || items.Exists(item => item is Action))
                          && items.TrueForAll(item => item is Action || item is string s && s.Trim().Length == 0);
      items.Add(newline);
      foreach (var item in items)
      {
        if (item is Action directive)
          directive();
        else if (item is Node node)
          Current().Add(node);
        else if (!directiveOnly && (string) item != "")
          Current().Add(new TextNode((string) item));
      }
    }

    private List<Node> Current()
    {
      return myOpen.Count == 0 ? myRoot : myOpen.Peek().Body;
    }

    /// <summary>A directive at '#' as an action on the tree, or null when '#' is literal text here.</summary>
    private Action TryDirective()
    {
      var name = Array.Find(ourDirectives, d => At("#" + d) && !IsIdentifierPart(CharAt(myPos + 1 + d.Length)));
      if (name == null)
        return null;
      myPos += 1 + name.Length;
      var line = myLine;
      switch (name)
      {
        case "if":
        {
          var condition = ParseCondition();
          return () => Open(new IfNode(condition, line));
        }
        case "elseif":
        {
          var condition = ParseCondition();
          return () => OpenIf("#elseif").AddBranch(condition);
        }
        case "else":
          return () => OpenIf("#else").Else = new List<Node>();
        case "end":
          return () =>
          {
            if (myOpen.Count == 0)
              throw Error("#end without #if or #foreach");
            myOpen.Pop();
          };
        default:
        {
          Expect("(");
          SkipSpaces();
          var variable = CharAt(myPos) == '$' ? TryReference() : null;
          if (variable == null || variable.Quiet || variable.Reference.Property != null)
            throw Error("#foreach expects a loop variable such as $item");
          SkipSpaces();
          Expect("in");
          SkipSpaces();
          var list = CharAt(myPos) == '$' ? TryReference() : null;
          if (list == null)
            throw Error("#foreach expects a list reference after 'in'");
          Expect(")");
          return () => Open(new ForeachNode(variable.Reference.Name, list.Reference, line));
        }
      }
    }

    private void Open(BlockNode block)
    {
      Current().Add(block);
      myOpen.Push(block);
    }

    private IfNode OpenIf(string directive)
    {
      if (myOpen.Count > 0 && myOpen.Peek() is IfNode node && node.Else == null)
        return node;
      throw Error(directive + " without #if" + (myOpen.Count > 0 && myOpen.Peek() is IfNode ? " (after #else)" : ""));
    }

    /// <summary>
    /// $name, $!name, ${name}, $!{name}, each optionally with one .Property; null, with the
    /// position unchanged, when '$' does not start a reference.
    /// </summary>
    private ReferenceNode TryReference()
    {
      var start = myPos;
      var pos = myPos + 1;
      var quiet = CharAt(pos) == '!';
      if (quiet)
        pos++;
      var braced = CharAt(pos) == '{';
      if (braced)
        pos++;
      var name = ReadIdentifier(ref pos);
      if (name == null)
        return null;
      string property = null;
      // Only one .Property is read and no method call; in $a.b.c or $a.m() the rest stays text,
      // unlike Velocity, which follows the whole chain.
      if (CharAt(pos) == '.' && IsIdentifierStart(CharAt(pos + 1)))
      {
        pos++;
        property = ReadIdentifier(ref pos);
      }
      if (braced && CharAt(pos++) != '}')
        return null;
      myPos = pos;
      return new ReferenceNode(new Reference(name, property), quiet, myLineText.Substring(start, pos - start));
    }

    // condition := '(' and ')'; and := unary ('&&' unary)*; unary := '!' unary | operand [('=='|'!=') operand];
    // operand := '(' and ')' | reference | "string" | integer | true | false
    private Func<Scope, object> ParseCondition()
    {
      Expect("(");
      var condition = ParseAnd();
      Expect(")");
      return condition;
    }

    private Func<Scope, object> ParseAnd()
    {
      var result = ParseUnary();
      // Only && joins conditions here; Velocity's || and its <, >, <= and >= operators are not
      // parsed, and a condition using them fails at the closing parenthesis.
      while (SkipSpaces() && At("&&"))
      {
        myPos += 2;
        var left = result;
        var right = ParseUnary();
        result = scope => IfNode.IsTrue(left(scope)) && IfNode.IsTrue(right(scope));
      }
      return result;
    }

    private Func<Scope, object> ParseUnary()
    {
      if (SkipSpaces() && At("!") && !At("!="))
      {
        myPos++;
        var operand = ParseUnary();
        return scope => !IfNode.IsTrue(operand(scope));
      }
      var left = ParseOperand();
      SkipSpaces();
      if (!At("==") && !At("!="))
        return left;
      var negated = At("!=");
      myPos += 2;
      var right = ParseOperand();
      return scope => IfNode.AreEqual(left(scope), right(scope)) != negated;
    }

    private Func<Scope, object> ParseOperand()
    {
      SkipSpaces();
      var c = CharAt(myPos);
      if (c == '(')
        return ParseCondition();
      if (c == '$')
      {
        var reference = TryReference();
        if (reference == null)
          throw Error("bad reference in condition");
        return reference.Reference.Evaluate;
      }
      if (c == '"')
      {
        var end = myLineText.IndexOf('"', myPos + 1);
        if (end < 0)
          throw Error("unterminated string in condition");
        var value = myLineText.Substring(myPos + 1, end - myPos - 1);
        myPos = end + 1;
        return scope => value;
      }
      var start = myPos;
      if (char.IsDigit(c))
      {
        while (char.IsDigit(CharAt(myPos)))
          myPos++;
        var number = int.Parse(myLineText.Substring(start, myPos - start));
        return scope => number;
      }
      var word = ReadIdentifier(ref myPos);
      if (word == "true" || word == "false")
      {
        var value = word == "true";
        return scope => value;
      }
      myPos = start;
      throw Error("unexpected " + Rest() + " in condition");
    }

    private void Expect(string token)
    {
      SkipSpaces();
      if (!At(token))
        throw Error("expected '" + token + "' but found " + Rest());
      myPos += token.Length;
    }

    private string Rest()
    {
      return myPos < myLineText.Length ? "'" + myLineText.Substring(myPos) + "'" : "end of line";
    }

    /// <summary>Always true, to chain in conditions.</summary>
    private bool SkipSpaces()
    {
      while (CharAt(myPos) == ' ' || CharAt(myPos) == '\t')
        myPos++;
      return true;
    }

    private bool At(string token)
    {
      return string.CompareOrdinal(myLineText, myPos, token, 0, token.Length) == 0;
    }

    private char CharAt(int pos)
    {
      return pos < myLineText.Length ? myLineText[pos] : '\0';
    }

    private string ReadIdentifier(ref int pos)
    {
      if (!IsIdentifierStart(CharAt(pos)))
        return null;
      var start = pos;
      while (IsIdentifierPart(CharAt(pos)))
        pos++;
      return myLineText.Substring(start, pos - start);
    }

    private static bool IsIdentifierStart(char c)
    {
      return c == '_' || c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z';
    }

    private static bool IsIdentifierPart(char c)
    {
      return IsIdentifierStart(c) || c >= '0' && c <= '9';
    }

    private System.Exception Error(string message)
    {
      // Syntax errors come out as FormatException, whereas NVelocity raises its
      // ParseErrorException.
      return new FormatException("Template " + myName + ", line " + myLine + ": " + message);
    }
  }
}

namespace NVelocity.App
{
  public class VelocityEngine
  {
    private readonly NVelocity.Runtime.Resource.Loader.AssemblyResourceLoader myLoader;

    /// <summary>
    /// Creates the loader that "resource.loader" names through its "&lt;name&gt;.resource.loader.class"
    /// property; the loader reads its own further properties.
    /// </summary>
    public VelocityEngine(Commons.Collections.ExtendedProperties properties)
    {
      var prefix = properties.GetString("resource.loader") + ".resource.loader.";
      var loaderType = Type.GetType(properties.GetString(prefix + "class"), true);
      myLoader = (NVelocity.Runtime.Resource.Loader.AssemblyResourceLoader) Activator.CreateInstance(loaderType);
      myLoader.Init(properties, prefix);
    }

    public Template GetTemplate(string name)
    {
      return new Template(name, myLoader.Load(name));
    }
  }
}

namespace NVelocity.Exception
{
  public class ResourceNotFoundException : System.Exception
  {
    public ResourceNotFoundException(string message) : base(message)
    {
    }
  }
}

namespace NVelocity.Runtime.Resource.Loader
{
  /// <summary>Loads templates from the embedded resources of the assembly named by "&lt;prefix&gt;assembly".</summary>
  public class AssemblyResourceLoader
  {
    private Assembly myAssembly;

    internal void Init(Commons.Collections.ExtendedProperties properties, string prefix)
    {
      myAssembly = Assembly.Load(properties.GetString(prefix + "assembly"));
    }

    internal string Load(string name)
    {
      var stream = myAssembly.GetManifestResourceStream(name);
      if (stream == null)
        throw new NVelocity.Exception.ResourceNotFoundException("Resource '" + name + "' is not found in " + myAssembly.GetName().Name);
      using (var reader = new StreamReader(stream))
        return reader.ReadToEnd();
    }
  }
}
