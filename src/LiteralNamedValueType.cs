/*
 * Value type given by a fixed type text and flagged as semantic or source, plus three shared root
 * types. Converting between the semantic and source forms creates a new instance with the same
 * text and the other flag. Unification either keeps an equal type or hands both types to
 * NamedValueTypeUtil.
 */
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen
{
    public class LiteralNamedValueType : INamedValueType
    {
        private readonly bool myIsSemantic;

        private readonly string myText;
        public LiteralNamedValueType(string text, bool isSemantic)
        {
            myText = text;
            myIsSemantic = isSemantic;
        }

        public string GetGeneratedText()
        {
            return myText;
        }

        public INamedValueType UnifyType(INamedValueType t)
        {
            // Equality ignores the semantic flag, so a semantic and a source literal with the same
            // text unify to the argument t.
            if (t.Equals(this))
            {
                return t;
            }

            return NamedValueTypeUtil.UnifyDifferentTypes(this, t);
        }

        public INamedValueType GetSemanticType()
        {
            return new LiteralNamedValueType(myText, true);
        }

        public bool IsSuperTypeFor(INamedValueType t)
        {
            // A literal is a supertype only of the null type and of types equal to it by text;
            // there is no subtyping between different texts.
            return t is NullNamedValueType || t.Equals(this);
        }

        public Symbol GetSymbol()
        {
            return null;
        }

        public bool IsSemantic()
        {
            return myIsSemantic;
        }

        public INamedValueType GetSourceType()
        {
            return new LiteralNamedValueType(myText, false);
        }

        public override bool Equals(object o)
        {
            if (this == o)
            {
                return true;
            }

            LiteralNamedValueType that = o as LiteralNamedValueType;
            return that != null && myText.Equals(that.myText);
        }

        public override int GetHashCode()
        {
            return myText.GetHashCode();
        }

        public override string ToString()
        {
            return "\"" + myText + "\"";
        }
    }

    public static class NamedValueTypeConsts
    {
        /// <summary>
        /// These fields stay null until InitValuesConsts runs, so it must be called before any code
        /// reads them.
        /// </summary>
        public static LiteralNamedValueType SOURCE_ROOT_TYPE;

        public static LiteralNamedValueType OBJECT_TYPE;

        public static LiteralNamedValueType SEMANTIC_ROOT_TYPE;

        public static void InitValuesConsts()
        {
            SOURCE_ROOT_TYPE = new LiteralNamedValueType(EnvironmentNames.PsiElementClassFQName, false);
            OBJECT_TYPE = new LiteralNamedValueType(EnvironmentNames.ObjectClassFqName, false);
            SEMANTIC_ROOT_TYPE = new LiteralNamedValueType(EnvironmentNames.SemanticPsiElementClassFqName, true);
        }
    }
}
