/*
 * Abstract grammar-graph node carrying its source line; by default it reports no incoming edges,
 * returning a fresh empty list on each call.
 */
using System.Collections.Generic;

namespace JetBrains.MelbeTra.PsiGen
{
    public abstract class GrammarNode
    {
        public int SourceLine { get; set; }

        public virtual List<GrammarEdge> GetInEdges()
        {
            return new List<GrammarEdge>();
        }

        public int GetSourceLine()
        {

            return SourceLine;
        }
    }
}
