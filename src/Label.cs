/*
 * Represents a named label attached to a grammar symbol, whose value type is computed once from
 * the symbol and a role when the label is built. Labels are made through CreateLabel, which yields
 * null when no name is given. They compare by name, symbol and type text, so they can be used in
 * hash-based collections.
 */
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen
{
    public class Label
    {
        private readonly INamedValueType myType;
        private readonly string myName;
        private readonly Symbol mySymbol;
        private readonly string myTypeText;
        /// <summary>
        /// The symbol is dereferenced here, so it must not be null; the type is fixed at
        /// construction and never recomputed.
        /// </summary>
        private Label(string name, Symbol symbol, Role role)
        {
            myName = name;
            mySymbol = symbol;
            myTypeText = null;
            myType = mySymbol.CreateTypeFromSymbol(role);
        }

        public string GetName()
        {
            return myName;
        }

        public INamedValueType GetType()
        {
            return myType;
        }

        public override string ToString()
        {
            return myName;
        }

        public override bool Equals(object o)
        {
            if (this == o)
            {
                return true;
            }

            Label label = o as Label;
            if (label == null)
            {
                return false;
            }

            if (!myName.Equals(label.myName))
            {
                return false;
            }

            if (mySymbol == null ? label.mySymbol != null : !mySymbol.Equals(label.mySymbol))
            {
                return false;
            }

            if (myTypeText == null ? label.myTypeText != null : !myTypeText.Equals(label.myTypeText))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines the same fields Equals compares, so equal labels hash alike; the name must be
        /// non-null.
        /// </summary>
        public override int GetHashCode()
        {
            var result = myName.GetHashCode();
            result = 29 * result + (myTypeText != null ? myTypeText.GetHashCode() : 0);
            result = 29 * result + (mySymbol != null ? mySymbol.GetHashCode() : 0);
            return result;
        }

        public static Label CreateLabel(string name, Symbol symbol, Role role)
        {
            if (name != null)
            {
                return new Label(name, symbol, role);
            }

            return null;
        }
    }
}
