/*
 * Generates a navigation method that takes a node of a given parameter type and returns the node
 * or nodes it reaches. It walks the inverted grammar path, starting from the nonterminal behind
 * that path's last child role. The name is built from "getBy" plus the getter's name. Two such
 * methods unify only when their parameter types are equal.
 */
using System.Runtime.CompilerServices;
using JetBrains.MelbeTra.PsiGen.Generator;
using NVelocity;
using Path = JetBrains.MelbeTra.PsiGen.Grammar.Path;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	public class GeneratedNavigationMethod : GeneratedMethod
	{
		private readonly bool myIsSemantic;
		private readonly INamedValueType myParameterType;

		public GeneratedNavigationMethod(string getterName, Path path, INamedValueType paramType, bool isSemantic)
		{
			// If the last element's role is not found, StartNonterminal stays null.
			var childRole = path.LastElement.Nonterminal.GetRoleByConstantName(path.LastElement.ChildRole);
			if (childRole != null)
				StartNonterminal = childRole.GetNonterminal();
			Name = GetNavigationMethodNameByGetterName(getterName);
			// Assigned before CalcReturnType because that method reads GrammarPath.
			GrammarPath = path.Invert();
			myParameterType = paramType;
			// myIsSemantic is still false during this call, so the semantic type conversion in
			// CalcReturnType does not apply to the stored return type.
			ReturnType = CalcReturnType(null);
			myIsSemantic = isSemantic;
		}

		public static string GetNavigationMethodNameByGetterName(string getterName) => TargetLanguage.CapitalizeMethodName("getBy" + getterName);

		public override string Generate(CodeWriter writer)
		{
			CalcReturnType(null);
			var context = new VelocityContext();
			context.Put("name", GetName());
			context.Put("returntype", GenerateReturnTypeForNavigator(ReturnType));
			context.Put("paramtype", myParameterType.GetGeneratedText());
			context.Put("body", GenerateGetterBody(writer, false));
			// This template's flag uses "no" rather than an empty string for a single result.
			context.Put("ismultiple", IsMultiple() ? "yes" : "no");
			if (IsMultiple())
				context.Put("elementreturntype", ReturnType.Item1.GetGeneratedText());
			return writer.ExpandTemplateToString("NavigationMethod", context);
		}

		public override bool IsSemantic() => myIsSemantic;

		/// <summary>
		/// Replaces the base same-name rule: the other method must also be a navigation method with
		/// an equal parameter type.
		/// </summary>
		protected override bool Unifies(GeneratedMethod method) => method is GeneratedNavigationMethod generatedNavigationMethod  && myParameterType.Equals(generatedNavigationMethod.myParameterType);

		public INamedValueType GetParameterType() => myParameterType;

		public override Path GrammarPath { get; }
	}
}
