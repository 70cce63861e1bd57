namespace JetBrains.MelbeTra.PsiGen
{
  /// <summary>
  /// This interface should describe all possible types of values that can be captured by
  /// the grammar. These types are: lists, semantic fields and other reference types. All types
  /// used in capture sets are represented as a single graph, type unifications would be then
  /// represented as edges in such graph.
  ///
  /// Primarily it describes values that will be somehow captured from production rules to fields of
  /// parsed tree of trees. So, implementors should be simple lists, nodes with semantic values, or node
  /// with obligatory child presence.
  /// </summary>
  public interface INamedValueType
  {
    /// <summary>
    /// Text emitted for this type in generated code.
    /// </summary>
    string GetGeneratedText();

    /// <summary>
    /// Unify local value type with given. Note that typically only one value type gets captured
    /// at each location of rule sequence but there can be rules and subrules that capture one value
    /// at once. This method is used to unify all such values. This operation should be commutative.
    /// </summary>
    /// <param name="t">Type with which this should be unified.</param>
    INamedValueType UnifyType(INamedValueType t);

    /// <summary>
    /// Semantic counterpart of this type, used when ordering semantic fields against obligatory
    /// terms.
    /// </summary>
    INamedValueType GetSemanticType();

    /// <summary>
    /// This methods should indicate whether given type is 'less than' this type. Note that relations here
    /// represent 'is or derived types' but in case of lists it's 'is super type of'. Such unusual
    /// asymmetry has reason because at each capture location there are lists of one type, and
    /// singular tokens belonging to different derivatives of one super-token type.
    /// </summary>
    /// <param name="t">Type in question.</param>
    /// <returns>True if t >= this, which should be treated as 'this is or derivation of t', or 'this is super type of t' for lists.</returns>
    bool IsSuperTypeFor(INamedValueType t);

    /// <summary>
    /// Returns terminal which value this value type holds.
    /// </summary>
    Symbol GetSymbol();

    /// <summary>
    /// This indicates whether this type is a type of a semantic property. This is needed to order types
    /// correctly where we have obligatory term and semantic field on the same level, but in different productions
    /// in same capture set.
    /// </summary>
    /// <returns>True if type of this object is semantic.</returns>
    bool IsSemantic();

    /// <summary>
    /// Type this one was derived from.
    /// </summary>
    INamedValueType GetSourceType();
  }
}
