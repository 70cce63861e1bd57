/*
 * Generates the body of an "add … before" method for a role; the method name is "add" + name +
 * "Before", capitalised by the target language. Generate adds the base class's steps-down code to
 * the prototype context and expands the "AddBefore" template. The prototype reuses the
 * "AdderPrototype" template shared with GeneratedAdderAfter.
 */
using System;
using JetBrains.MelbeTra.PsiGen.Generator;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Output
{
    public class GeneratedAdderBefore : GeneratedWriteMethodBase
    {
        public GeneratedAdderBefore(Nonterminal startNonterminal, string name, Tuple<INamedValueType, bool> returnType,
                                    GeneratedMethod getter)
            : base(startNonterminal, TargetLanguage.CapitalizeMethodName(@"add" + name + @"Before"), returnType,
                   getter.GrammarPath, getter.SourceLine)
        {
        }

        public override string Generate(CodeWriter writer)
        {
            VelocityContext context = GetContextForPrototype();
            context.Put("stepsDown", GenerateStepsDown(writer));
            return writer.ExpandTemplateToString("AddBefore", context);
        }

        public override bool IsSemantic() {
            return true;
        }

        public override string GeneratePrototype(CodeWriter writer)
        {
            return writer.ExpandTemplateToString("AdderPrototype", GetContextForPrototype());
        }
    }
}
