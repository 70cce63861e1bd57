/*
 * Carries a mutable flag telling rule traversals whether a child element was already added.
 */
namespace JetBrains.MelbeTra.PsiGen.Rules
{
    public class TraversalContext {
        public TraversalContext(bool childHasBeenAdded) {
    ChildHasBeenAdded = childHasBeenAdded;
  }
        public bool ChildHasBeenAdded { get; set; }
    }
}
