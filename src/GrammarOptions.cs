/*
 * Holds the settings that steer code generation from a grammar: class, package and subdirectory
 * names, prefixes, numeric thresholds and feature switches. The constructor fills in defaults for
 * some of them and leaves the rest null or false until set. The getters below derive names in two
 * ways: they fall back to the stub settings when a token-type setting is null, and they join a
 * package with a class name.
 */
using System.Collections.Generic;

namespace JetBrains.MelbeTra.PsiGen
{
    public class GrammarOptions
    {
        public string ParserClassName { get; set; }

        public string LanguageType { get; set; }

        public string ParserPackage { get; set; }

        public string PsiInterfacePackageName { get; set; }

        public string ElementTypeBeforeFirst { get; set; }

        public string TokenTypeBeforeFirst { get; set; }

        public string TokenTypePackageName { get; set; }

        public string TokenTypeTargetSubdir { get; set; }

        public string PsiStubsPackageName { get; set; }

        public string ElementTypeInterfaceName { get; set; }

        public string FactoryClassName { get; set; }

        public string TokenClassName { get; set; }

        public string TokenTypeClassName { get; set; }

        public int TokenTypeBaseIndex { get; set; }

        public string ElementTypePrefix { get; set; }

        public string VisitorClassName { get; set; }

        public string VisitorMethodSuffixName { get; set; }

        public string VisitorSuperClassName { get; set; }

        public string StubBaseClassName { get; set; }

        public bool DefaultErrorHandling { get; set; }

        public string CustomImplPackage { get; set; }

        public string CustomInterfacePackage { get; set; }

        public string ElementTypeBitsetsInterfaceName { get; set; }

        public bool DisableReflection { get; set; }

        public string TokenTypeLast { get; set; }

        public string TokenTypeFirst { get; set; }

        public string ParserTargetSubdir { get; set; }

        public string PsiInterfacesTargetSubdir { get; set; }

        public string PsiStubsTargetSubdir { get; set; }

        public string TestTargetSubdir { get; set; }

        public string SemanticVisitorClassName { get; set; }

        public string HierarchicalSemanticVisitorClassName { get; set; }

        public bool SeparateHierarchies { get; set; }

        public int TokenBitsetThreshold { get; set; }

        public bool SuppressVisitor { get; set; }

        public string ElementTypeBaseClass { get; set; }

        public string PublicChildRolePrefix { get; set; }

        public string PublicChildRoleClass { get; set; }

        public bool GenerateWorkingPsi { get; set; }

        public string ParserMessagesClass { get; set; }

        public List<string> NamespaceImports { get; set; }

        public string AcceptModifier { get; set; }

        public bool PropagateExpectedTokenTypes { get; set; }

        /// <summary>
        /// Only these properties get defaults; every other string property starts as null and every
        /// bool as false, so callers must set them before the getters below produce usable names.
        /// </summary>
        public GrammarOptions()
        {
            AcceptModifier = "override";
            // Starts empty rather than null so callers can add imports without a null check.
            NamespaceImports = new List<string>();
            PublicChildRoleClass = "ChildRole";
            PublicChildRolePrefix = "CSHARP";
            TokenBitsetThreshold = 5;
            TestTargetSubdir = "";
            TokenTypeFirst = "";
            TokenTypeLast = "";
            ElementTypeBitsetsInterfaceName = "ElementBitsets";
            StubBaseClassName = "LengthCachingCompositePsiElement";
            VisitorMethodSuffixName = "Node";
            VisitorClassName = "TreeNodeVisitor";
            ElementTypePrefix = "";
            TokenClassName = "com.intellij.psi.impl.source.tree.LeafElement";
            FactoryClassName = "Factory";
            ElementTypeInterfaceName = "ElementType";
            PsiStubsPackageName = "";
            PsiInterfacePackageName = "OptionNotSet.PsiInterfaceStubsPackageName";
            TokenTypeBaseIndex = 2000;
        }

        public string GetTokenTypePackageName()
        {
            // Only null triggers the fallback; an explicitly set empty string is returned as is.
            if (TokenTypePackageName == null)
            {
                return PsiStubsPackageName;
            }

            return TokenTypePackageName;
        }

        public string GetTokenTypeTargetSubdir()
        {
            // Same fallback rule as the package name; with neither subdir set, the result is null.
            if (TokenTypeTargetSubdir == null)
            {
                return PsiStubsTargetSubdir;
            }

            return TokenTypeTargetSubdir;
        }

        public string GetTokenTypeFqName()
        {
            // Example with defaults: TokenTypePackageName is null, so the package falls back to
            // PsiStubsPackageName, which is empty, and the null TokenTypeClassName concatenates as
            // empty, giving just ".".
            return GetTokenTypePackageName() + "." + TokenTypeClassName;
        }

        public string GetElementTypeInterfaceFqName()
        {
            // Uses PsiStubsPackageName directly, with no fallback; with the defaults this yields
            // ".ElementType".
            return PsiStubsPackageName + "." + ElementTypeInterfaceName;
        }
    }
}
