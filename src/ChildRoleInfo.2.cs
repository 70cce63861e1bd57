namespace JetBrains.MelbeTra.PsiGen
{
  /// <summary>
  /// Return type and kind of a child role, merged across alternatives and sequences of a rule.
  /// </summary>
  public class ChildRoleInfo
  {
    /// <summary>
    /// The default kind; Max in the combine methods keeps the higher kind, so this value never wins
    /// against a set one.
    /// </summary>
    private const int KindUndefined = 0;

    private readonly System.Tuple<INamedValueType, bool> myReturnType;
    private readonly int myKind;

    /// <summary>
    /// Kind stays KindUndefined for roles built this way.
    /// </summary>
    public ChildRoleInfo(Role r)
    {
      myReturnType = r.GetGetterType();
    }

    private ChildRoleInfo(System.Tuple<INamedValueType, bool> returnType, int kind)
    {
      myReturnType = returnType;
      myKind = kind;
    }

    /// <summary>
    /// Merging two alternatives: the common type keeps the flag that FindCommonType returns.
    /// </summary>
    public ChildRoleInfo CombineAlt(ChildRoleInfo other)
    {
      return new ChildRoleInfo(Nonterminal.FindCommonType(myReturnType, other.myReturnType), System.Math.Max(myKind, other.myKind));
    }

    /// <summary>
    /// Merging within a sequence: the type is shared but the flag is always forced to true, since
    /// the role occurs more than once.
    /// </summary>
    public ChildRoleInfo CombineSeq(ChildRoleInfo other)
    {
      return new ChildRoleInfo(new System.Tuple<INamedValueType, bool>(Nonterminal.FindCommonType(myReturnType, other.myReturnType).Item1, true), System.Math.Max(myKind, other.myKind));
    }

    public System.Tuple<INamedValueType, bool> GetReturnType()
    {
      return myReturnType;
    }
  }
}
