using System;

namespace JetBrains.MelbeTra.PsiGen.Util {
    public static class NamedValueTypeUtil {
        public static string GetVariableName(INamedValueType namedValueType) {
            var text = namedValueType.GetGeneratedText();
            if (text == null) {
                throw new InvalidOperationException($"Text is null for type {namedValueType.GetType()}");
            }
            return StringUtil.GetShortName(text);
        }

        /// <summary>
        /// Mixed semantic and source types widen to OBJECT_TYPE. Otherwise both map to the root
        /// type of their shared kind, regardless of the specific types.
        /// </summary>
        public static INamedValueType UnifyDifferentTypes(INamedValueType first, INamedValueType second) {
            if (first.IsSemantic() != second.IsSemantic()) {
                return NamedValueTypeConsts.OBJECT_TYPE;
            }
            return first.IsSemantic() ? NamedValueTypeConsts.SEMANTIC_ROOT_TYPE : NamedValueTypeConsts.SOURCE_ROOT_TYPE;
        }

        /// <summary>
        /// Returns null for an empty array. An all-nonterminal input first tries a shared
        /// super-nonterminal, and the result is semantic if any input is.
        /// </summary>
        public static INamedValueType FindCommonType(INamedValueType[] types) {
            if (types.Length == 0) {
                return null;
            }
            var allNonterminals = true;
            foreach (var t in types) {
                if (!(t is NonterminalNamedValueType)) {
                    allNonterminals = false;
                }
            }
            if (allNonterminals) {
                var isSemantic = false;
                var nonTerminals = new Nonterminal[types.Length];
                for (var i = 0; i < types.Length; i++) {
                    var nonterminalType = types[i];
                    nonTerminals[i] = (Nonterminal) nonterminalType.GetSymbol();
                    if (nonterminalType.IsSemantic()) {
                        isSemantic = true;
                    }
                }
                var commonNonterminal = Nonterminal.FindCommonSuperNonterminal(nonTerminals);
                if (commonNonterminal != null) {
                    return new NonterminalNamedValueType(commonNonterminal, isSemantic);
                }
            }
            // Fallback used when the types are not all nonterminals or have no common
            // super-nonterminal. Folds left pairwise, so the result depends on UnifyType for each
            // step.
            INamedValueType unified = types[0];
            for (var i = 1; i < types.Length; i++) {
                var type = types[i];
                unified = unified.UnifyType(type);
            }
            return unified;
        }
    }
}
