/*
 * Represents a single terminal in a grammar rule, together with TerminalOccurrence, the value used
 * in first sets and tails. An occurrence pairs a terminal with an optional checking method.
 * TerminalRule builds one occurrence in its constructor and reuses it in First, FirstK and
 * UpdateTails. Parser generation matches the terminal, applies its label and adds the tree node.
 */
using System.Collections.Generic;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Data;
using JetBrains.MelbeTra.PsiGen.Generator;
using NVelocity;
using JetBrains.Annotations;

namespace JetBrains.MelbeTra.PsiGen.Rules
{
    public class TerminalOccurrence : System.IComparable<TerminalOccurrence> {

  private readonly string myCheckingMethod;
  private readonly Terminal myTerminal;
  public const string FakeTerminalNameForCustomLookahead = "CANT_EXPRESS_CUSTOM_LOOKAHEAD_AS_A_BITSET";

  public TerminalOccurrence(Terminal terminal, string checkingMethod) {
    myTerminal = terminal;
    myCheckingMethod = checkingMethod;
  }

  public TerminalOccurrence(Terminal terminal) : this(terminal, null) {
  }

  /// <summary>
  /// Orders by terminal only. Occurrences that differ only in checking method compare as 0 even
  /// though Equals tells them apart.
  /// </summary>
  public int CompareTo(TerminalOccurrence other) {
    return myTerminal.CompareTo(other.GetTerminal());
  }

  public Terminal GetTerminal() {
    return myTerminal;
  }

  public string GetCheckingMethod() {
    return myCheckingMethod;
  }

  public override string ToString() {
    return myTerminal + (myCheckingMethod != null ? " (" + myCheckingMethod + ")" : "");
  }

  /// <summary>
  /// Two occurrences are equal when their terminals are equal and their checking methods are both
  /// null or equal strings.
  /// </summary>
  public override bool Equals(object o) {
    if (this == o) return true;
    var occurrence = o as TerminalOccurrence;
    if (occurrence == null) {
      return false;
    }
    if (myCheckingMethod != null ? !myCheckingMethod.Equals(occurrence.myCheckingMethod) : occurrence.myCheckingMethod != null) {
      return false;
    }
    return myTerminal.Equals(occurrence.myTerminal);
  }

  /// <summary>
  /// Combines the terminal's hash with the checking method's hash, or 0 when it is null, as 29 ×
  /// terminal hash + method hash, consistent with Equals.
  /// </summary>
  public override int GetHashCode() {
    int result = myTerminal.GetHashCode();
    result = 29 * result + (myCheckingMethod != null ? myCheckingMethod.GetHashCode() : 0);
    return result;
  }
}

    public class TerminalRule : RoledRule {

  /// <summary>
  /// Null when Label.CreateLabel returns no label; Labels then adds nothing.
  /// </summary>
  [CanBeNull] private readonly Label myLabel;
  [CanBeNull] private readonly string mySpecialChecking;
  [NotNull] private readonly Terminal myTerminal;
  [NotNull] private readonly TerminalOccurrence myTerminalOccurrence;

  public TerminalRule(Terminal terminal) : this(terminal, null, null, null) {
  }

  public TerminalRule(Terminal terminal, Role role) : this(terminal, null, role, null)
  {
  }

  /// <summary>
  /// The occurrence is built once from the terminal and special checking, so every analysis shares
  /// the same instance.
  /// </summary>
  public TerminalRule([NotNull] Terminal terminal, [CanBeNull] string label, [CanBeNull] Role role, [CanBeNull] string specialChecking)
      : base(role)
  {
    myTerminal = terminal;
    mySpecialChecking = specialChecking;
    myLabel = Label.CreateLabel(label, terminal, role);
    myTerminalOccurrence = new TerminalOccurrence(myTerminal, mySpecialChecking);
  }

  [NotNull]
  public Terminal GetTerminal() {
    return myTerminal;
  }

  [CanBeNull]
  public string GetSpecialChecking() {
    return mySpecialChecking;
  }

  /// <summary>
  /// Does nothing when the rule has no role.
  /// </summary>
  public override void SetReturnTypeForRole() {
    if (Role != null) {
      Role.ObtainReturnType(myTerminal);
    }
  }

  public override Symbol GetReferencedSymbol() {
    return GetTerminal();
  }

  public override void First([NotNull] HashSet<TerminalOccurrence> result) {
    result.Add(myTerminalOccurrence);
  }

  public override void FirstK(int k, HashSet<KSeq> result) {
    result.Add(new KSeq(myTerminalOccurrence));
  }

  public override bool FirstHasEpsilon() {
    return false;
  }

  public override string[] GetPhantoms() {
    return new string[] {};
  }

  public override void Print(StringBuilder buffer) {
    myTerminal.Write(buffer);
    if (Role != null) Role.Print(buffer);
  }

  /// <summary>
  /// Appends this terminal's occurrence to the end of every tail passed in.
  /// </summary>
  public override void UpdateTails(HashSet<NonterminalTail> nonterminalTails)
  {
      foreach (NonterminalTail nonterminalTail in nonterminalTails)
      {
          nonterminalTail.Tail.Append(myTerminalOccurrence);
      }
  }

  /// <summary>
  /// The isEssential flag is not used: the output is always the match call, the label code and the
  /// tree-add code, separated by newlines.
  /// </summary>
  public override string GenerateParser(bool isEssential, [NotNull] IGeneratorHelper helper, [NotNull] CodeWriter printer) {
    return helper.GenerateMatch(myTerminal, mySpecialChecking, printer) + "\n"
      + GenerateLabel(myLabel, printer) + "\n"
      + GenerateTreeAdd(printer);
  }

  public override string GetErrorMessage() {
    return "'" + myTerminal.Name + "' expected";
  }

  public override bool CanFail() {
    return true;
  }

  public override Rule[] GetFirstSubRules()
  {
      return new Rule[]{};
  }

  public override void Labels(List<Label> list) {
    if (myLabel != null) {
      list.Add(myLabel);
    }
  }

  public override string ToString() {
    return myTerminal.ToString();
  }

  protected override void SpecialCheckings(HashSet<string> result) {
    if (mySpecialChecking != null)
      result.Add(mySpecialChecking);
  }

  public override void PsiFirst(HashSet<Symbol> result) {
    result.Add(myTerminal);
  }

  /// <summary>
  /// Ignores role and context and always emits the terminal's element creation from its element
  /// type and token-type package.
  /// </summary>
  public override string GenerateCreateElementWithRole([NotNull] CodeWriter printer, Role role, TraversalContext context)
  {
      VelocityContext velocityContext = new VelocityContext();
      velocityContext.Put("eltype", myTerminal.GetElementType());
      velocityContext.Put("stubpackage", myTerminal.Grammar.Options.GetTokenTypePackageName());
      return printer.ExpandTemplateToString("ElementCreation.TerminalRule", velocityContext);
  }

  /// <summary>
  /// A terminal skipped in the tree counts as empty for PSI purposes. PsiFirst still adds it,
  /// though.
  /// </summary>
  public override bool PsiFirstHasEpsilon() {
    return IsSkipInTree();
  }

  /// <summary>
  /// Passes the role's constant name, or null when there is no role.
  /// </summary>
  public override string GenerateGetChildRole(CodeWriter printer)
  {
      return myTerminal.GenerateGetChildRole(Role != null ? Role.ConstantName : null, printer);
  }

    public override object Accept(RuleVisitor visitor)
    {
        return visitor.VisitTerminalRule(this);
    }
  }
}
