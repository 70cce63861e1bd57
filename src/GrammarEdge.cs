/*
 * Directed edge between two grammar nodes, usable as a key in hash-based collections.
 */
namespace JetBrains.MelbeTra.PsiGen
{
    public class GrammarEdge
    {
        private readonly GrammarNode myEnd;

        private readonly GrammarNode myStart;

        public GrammarEdge(GrammarNode start, GrammarNode end)
        {


            myStart = start;
            myEnd = end;
        }

        public GrammarNode GetStart()
        {

            return myStart;
        }

        public GrammarNode GetEnd()
        {
            return myEnd;
        }

        public override bool Equals(object o)
        {
            GrammarEdge e = o as GrammarEdge;
            // Nodes are matched by reference, since GrammarNode defines no == operator;
            // GetHashCode combines the same two nodes, so equal edges hash alike.
            return e != null && e.myEnd == myEnd && e.myStart == myStart;
        }

        public override int GetHashCode()
        {
            return 29 * myStart.GetHashCode() + myEnd.GetHashCode();
        }
    }
}
