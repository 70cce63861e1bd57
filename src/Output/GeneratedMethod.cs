/*
 * Models one method of a generated tree-node class and turns it into source text through NVelocity
 * templates expanded by a CodeWriter. Each method carries a name, a start nonterminal, a grammar
 * path supplied by the subclass and a return type made of an element type plus a collection flag.
 * CalcReturnType reads that path to fill in the return type, and GenerateGetterBody and
 * GenerateGetter use the same path to build the body. In the body, TopDownPathExpander nests one
 * step-down template inside the next. The FindCommonMethods overloads keep the names shared by
 * several method sets and merge each name's methods into one copy whose return type covers them
 * all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	public abstract class GeneratedMethod
	{
		/// <summary>
		/// Appended to the name of the enumerable variant, e.g. "Children" becomes
		/// "ChildrenEnumerable", and passed to templates as the collection type in place of
		/// "Collection".
		/// </summary>
		public const string ENUMERABLE_SUFFIX = "Enumerable";
		protected GeneratedClass EnclosingClass;
		protected string Name;
		public int SourceLine { get; set; }
		/// <summary>
		/// Item1 is the element type; Item2 is true when the method yields a collection, which
		/// switches on the TreeNodeCollection wrapping, IsMultiple and the extra enumerable getter.
		/// </summary>
		protected Tuple<INamedValueType, bool> ReturnType;
		public Nonterminal StartNonterminal;

		/// <summary>
		/// A source line of -1 means none is known; CalcReturnType reports diagnostics against
		/// SourceLine.
		/// </summary>
		public GeneratedMethod(Nonterminal startNonterminal, string name, Tuple<INamedValueType, bool> returnType) : this(startNonterminal, name, returnType, -1)
		{
		}

		public GeneratedMethod(Nonterminal startNonterminal, string name, Tuple<INamedValueType, bool> returnType, int sourceLine)
		{
			StartNonterminal = startNonterminal;
			Name = name;
			ReturnType = returnType;
			SourceLine = sourceLine;
		}

		/// <summary>
		/// Leaves every field unset; a subclass using it must assign the name, return type and
		/// start nonterminal itself, as GeneratedNavigationMethod does.
		/// </summary>
		public GeneratedMethod()
		{
		}

		/// <summary>
		/// Keeps a key only when it exists in both sets and the first set's value is not null; the
		/// stored value is a copy of the first method with its return type merged with the
		/// second's. Unlike the list overload, this one does not consult Unifies.
		/// </summary>
		public static Dictionary<string, GeneratedMethod> FindCommonMethods(Dictionary<string, GeneratedMethod> firstMethodSet, Dictionary<string, GeneratedMethod> secondMethodSet)
		{
			var result = new Dictionary<string, GeneratedMethod>();

			foreach (KeyValuePair<string, GeneratedMethod> pair in firstMethodSet)
			{
				GeneratedMethod secondMethod = secondMethodSet.TryGetValue(pair.Key);
				if (pair.Value != null && secondMethod != null)
				{
					result.Add(pair.Key, pair.Value.UnifyReturnType(secondMethod.GetReturnType()));
				}
			}

			return result;
		}

		/// <summary>
		/// Intersects the keys of all sets, then replaces each survivor with a unified copy. An
		/// empty list yields an empty dictionary, and a single set yields copies of its own
		/// methods.
		/// </summary>
		public static Dictionary<string, GeneratedMethod> FindCommonMethods(List<Dictionary<string, GeneratedMethod>> methodSet)
		{
			var result = new Dictionary<string, GeneratedMethod>();
			if (!methodSet.Any())
			{
				return result;
			}
			result.AddRangePsiGen(methodSet[0]);
			for (int i = 1; i < methodSet.Count; i++)
			{
				// Iterates a snapshot because removing entries while enumerating the dictionary
				// itself would throw.
				foreach (var methodPair in result.ToList())
				{
					if (!methodSet[i].ContainsKey(methodPair.Key))
					{
						result.Remove(methodPair.Key);
					}
				}
			}
			// Snapshot again, since the loop both reassigns and removes entries.
			foreach (var methodName in result.Keys.ToList())
			{
				var generatedMethods = new List<GeneratedMethod>();
				foreach (Dictionary<string, GeneratedMethod> singleResult in methodSet)
				{
					var method = singleResult.TryGetValue(methodName);
					if (method != null)
					{
						generatedMethods.Add(method);
					}
				}
				// Null means the same-named methods did not unify or could not be copied, so the
				// name is dropped; two navigation methods sharing a name but taking different
				// parameter types end this way.
				var unifiedMethod = UnifyReturnType(generatedMethods);
				if (unifiedMethod != null)
				{
					result[methodName] = unifiedMethod;
				}
				else
				{
					result.Remove(methodName);
				}
			}
			return result;
		}

		public virtual void SetEnclosingClass(GeneratedClass enclosingClass) => EnclosingClass = enclosingClass;

		public virtual string GetName() => Name;

		public virtual Tuple<INamedValueType, bool> GetReturnType() => ReturnType;

		/// <summary>
		/// Reads through the virtual GetReturnType, so a subclass override of the return type also
		/// changes this flag.
		/// </summary>
		public virtual bool IsMultiple() => GetReturnType().Item2;

		public virtual void SetReturnType(Tuple<INamedValueType, bool> type) => ReturnType = type;

		/// <summary>
		/// Works on a shallow copy, so the receiver keeps its own return type; fields such as
		/// EnclosingClass and the start nonterminal stay shared with the original. A failed copy
		/// gives null.
		/// </summary>
		public GeneratedMethod UnifyReturnType(Tuple<INamedValueType, bool> otherReturnType)
		{
			GeneratedMethod result;
			try
			{
				result = (GeneratedMethod)MemberwiseClone();
			}
			catch (Exception)
			{
				return null;
			}

			result.ReturnType = Nonterminal.FindCommonType(result.GetReturnType(), otherReturnType);
			return result;
		}

		protected virtual bool Unifies(GeneratedMethod method) => Name.Equals(method.Name);

		/// <summary>
		/// Every pair must unify both ways round. Unifies can be asymmetric in subclasses, so each
		/// later method is asked about each earlier one, and each earlier one about it.
		/// </summary>
		public static GeneratedMethod UnifyReturnType(List<GeneratedMethod> methods)
		{
			if (methods.Count == 0)
			{
				return null;
			}
			GeneratedMethod result;
			try
			{
				// The copy is taken from the first method, so the name, path and other fields of
				// the merged result come from it; only the return type is replaced below.
				result = (GeneratedMethod)methods[0].MemberwiseClone();
			}
			catch (Exception)
			{
				return null;
			}

			// With n methods this makes n(n-1)/2 pairs, for example 3 pairs for 3 methods.
			for (int i = 0; i < methods.Count; i++)
			{
				GeneratedMethod previous = methods[i];
				for (int j = i + 1; j < methods.Count; j++)
				{
					if (!methods[j].Unifies(previous) || !previous.Unifies(methods[j]))
					{
						return null;
					}
				}
			}

			var returnTypes = new List<Tuple<INamedValueType, bool>>();

			foreach (GeneratedMethod method in methods)
			{
				returnTypes.Add(method.GetReturnType());
			}

			// Only reached after every pair has passed both checks, so a single method simply gets
			// FindCommonType of its own return type.
			result.ReturnType = Nonterminal.FindCommonType(returnTypes);
			return result;
		}

		/// <summary>
		/// Supplies the "type" and "name" values read by the Getter, GetterPrototype, Remover and
		/// RemoverPrototype templates.
		/// </summary>
		protected virtual VelocityContext GetContextForPrototype()
		{
			var context = new VelocityContext();
			context.Put("type", GenerateReturnType(ReturnType));
			context.Put("name", GetName());
			return context;
		}

		protected VelocityContext GetContextForPrototypeEnumerable()
		{
			var context = new VelocityContext();
			context.Put("type", GenerateReturnTypeEnumerable(ReturnType));
			context.Put("name", GetName() + ENUMERABLE_SUFFIX);
			return context;
		}

		/// <summary>
		/// Generate only the type of the return value without handling if it is an array or not.
		/// </summary>
		/// <returns></returns>
		protected string GenerateElemReturnType()
		{
			return ReturnType.Item1.GetGeneratedText();
		}

		/// <summary>
		/// For example, an element type T with the flag set gives
		/// "JetBrains.MelbeTra.Psi.Tree.TreeNodeCollection&lt;T&gt;", and with it clear just T's
		/// text.
		/// </summary>
		public static string GenerateReturnType(Tuple<INamedValueType, bool> returnType)
		{
			if (returnType.Item2)
			{
				return $"JetBrains.MelbeTra.Psi.Tree.TreeNodeCollection<{returnType.Item1.GetGeneratedText()}>";
			}
			return returnType.Item1.GetGeneratedText();
		}

		public static string GenerateReturnTypeEnumerable(Tuple<INamedValueType, bool> returnType)
		{
			if (returnType.Item2)
			{
				return $"JetBrains.MelbeTra.Psi.Tree.TreeNodeEnumerable<{returnType.Item1.GetGeneratedText()}>";
			}
			return returnType.Item1.GetGeneratedText();
		}

		/// <summary>
		/// Produces the same text as GenerateReturnType; GeneratedNavigationMethod uses it for its
		/// declared return type.
		/// </summary>
		public static string GenerateReturnTypeForNavigator(Tuple<INamedValueType, bool> returnType)
		{
			if (returnType.Item2)
			{
				return $"JetBrains.MelbeTra.Psi.Tree.TreeNodeCollection<{returnType.Item1.GetGeneratedText()}>";
			}
			return returnType.Item1.GetGeneratedText();
		}

		/// <summary>
		/// The base form joins the return type and the name with a space, e.g.
		/// "TreeNodeCollection&lt;T&gt; Items"; the writer is not used here.
		/// </summary>
		public virtual string GeneratePrototype(CodeWriter writer)
		{
			return GenerateReturnType(ReturnType) + " " + Name;
		}

		/// <summary>
		/// An empty string means no enumerable prototype is emitted unless a subclass overrides
		/// this.
		/// </summary>
		public virtual string GeneratePrototypeEnumerable(CodeWriter writer)
		{
			return "";
		}

		/// <summary>
		/// Drops one trailing "s" only for collection methods: a multiple "Items" gives "Item",
		/// while a single "Items" or a multiple "Children" stays unchanged.
		/// </summary>
		public string GetSingularName()
		{
			string name = GetName();
			if (!IsMultiple() || !name.EndsWith("s"))
			{
				return name;
			}
			return name.Substring(0, name.Length - 1);
		}

		public bool IsInternal()
		{
			return Name.EndsWith("Internal");
		}

		public virtual void CalcReturnType()
		{
			ReturnType = CalcReturnType(null);
		}

		/// <summary>
		/// Splits the path at StartNonterminal and looks only at the top-down part. The result is a
		/// collection as soon as any step's role is an array, and the element type unifies all
		/// roles named by the last step. With no top-down part, the type is the last nonterminal's
		/// representing node type and the flag stays false.
		/// </summary>
		protected Tuple<INamedValueType, bool> CalcReturnType(INamedValueType customReturnType)
		{
			Grammar.PathElem lastStep = GrammarPath.LastElement;
			Nonterminal lastNonterminal = lastStep.Nonterminal;
			Grammar.Path topDownPath = GrammarPath.Split(StartNonterminal).Item2;
			INamedValueType type = null;
			bool multiple = false;
			if (topDownPath.PathElements.Any())
			{
				foreach (Grammar.PathElem step in topDownPath.PathElements)
				{
					Nonterminal nonterminal = step.Nonterminal;
					// One constant name can map to several roles; any array among them makes the
					// whole result plural, and the outer loop stops at the first such step.
					foreach (Role role in nonterminal.GetRolesByConstantName(step.ChildRole))
					{
						if (nonterminal.IsRoleArray(role))
						{
							multiple = true;
							break;
						}
					}
					if (multiple)
					{
						break;
					}
				}

				List<Role> finalRoles = lastNonterminal.GetRolesByConstantName(lastStep.ChildRole);

				// Missing roles are reported against SourceLine but processing goes on, leaving
				// type null.
				if (!finalRoles.Any())
				{
					lastNonterminal.Grammar.GetDiagnostics().AddError(SourceLine, "Nonterminal " + lastNonterminal.Name + " does not have children with role " + lastStep.ChildRole);
				}
				foreach (Role finalRole in finalRoles)
				{
					// With roles of types A and B the result is A.UnifyType(B); with a single role
					// its type is used unchanged.
					type = type == null ? finalRole.GetType() : type.UnifyType(finalRole.GetType());
				}
			}
			else
			{
				type = NonterminalNamedValueType.CreateTypeForSymbol(lastNonterminal.GetRepresentingNonterminal(), null);
			}
			if (IsSemantic())
			{
				// The null check covers the case where no role was found above.
				type = type?.GetSemanticType();
			}
			if (customReturnType != null)
			{
				// A custom type replaces only the element type; the collection flag computed from
				// the path still applies.
				type = customReturnType;
			}
			return new Tuple<INamedValueType, bool>(type, multiple);
		}

		public abstract string Generate(CodeWriter writer);

		public abstract bool IsSemantic();

		/// <summary>
		/// Assembles the GetterBody template input. Each bottom-up step expands
		/// "AdvancedGetter.CheckedStepUp" into stepUpList. A plain getter nests its top-down steps
		/// through TopDownPathExpander. An enumerable getter instead passes its top-down roles as
		/// one comma-separated string.
		/// </summary>
		protected string GenerateGetterBody(CodeWriter writer, bool enumerable)
		{
			Tuple<Grammar.Path, Grammar.Path> split = GrammarPath.Split(StartNonterminal);
			Grammar.Path bottomUpPath = split.Item1;
			Grammar.Path topDownPath = split.Item2;

			var context = new VelocityContext();
			context.Put("returntype", GenerateElemReturnType());

			List<string> stepUpList = new List<string>();
			List<string> stepDownList = new List<string>();

			if (bottomUpPath.PathElements.Any())
			{
				foreach (Grammar.PathElem step in bottomUpPath.PathElements)
				{
					var ctxStep = new VelocityContext();
					Nonterminal stepNonterminal = step.Nonterminal.GetRepresentingNonterminal();
					ctxStep.Put("collectionType", enumerable ? ENUMERABLE_SUFFIX : "Collection");
					ctxStep.Put("role", step.ChildRole);
					ctxStep.Put("type", stepNonterminal.GetFqPsiStubName());
					ctxStep.Put("returntype", GenerateElemReturnType());
					ctxStep.Put("multiple", GetReturnType().Item2 ? "yes" : "");

					stepUpList.Add(writer.ExpandTemplateToString("AdvancedGetter.CheckedStepUp", ctxStep));
				}
			}
			else
			{
				stepUpList = new List<string>();
			}

			bool optimized = true;
			if (topDownPath.PathElements.Any() && !enumerable)
			{
				Grammar.PathElem[] topDownPathAsArray = topDownPath.GetPathAsArray();
				// The last step is excluded, so only an array role on an intermediate step turns
				// the optimized form off.
				for (int i = 0; i < topDownPathAsArray.Length - 1; i++)
				{
					Grammar.PathElem step = topDownPathAsArray[i];
					Role role = step.Nonterminal.GetRoleByConstantName(step.ChildRole);
					if (role.IsArray())
					{
						optimized = false;
						break;
					}
				}
				// With no top-down steps and no enumerable flag, "stepDown" is never set and the
				// template relies on "onlyUp" being "yes".
				context.Put("stepDown", new TopDownPathExpander(0, this, optimized, enumerable, topDownPathAsArray, writer).Expand());
			}
			else if (enumerable)
			{
				// For steps (A, "X") and (B, "Y") this gives "FqA.X, FqB.Y", where FqA and FqB are
				// the nonterminals' fully qualified stub names; an empty top-down path gives an
				// empty string.
				var paramString = new System.Text.StringBuilder();
				Grammar.PathElem[] topDownPathAsArray = topDownPath.GetPathAsArray();
				for (int i = 0; i < topDownPathAsArray.Length; i++)
				{
					Grammar.PathElem step = topDownPathAsArray[i];
					if (i != 0)
						paramString.Append(", ");
					paramString.Append(step.Nonterminal.GetRepresentingNonterminal().GetFqPsiStubName());
					paramString.Append(".");
					paramString.Append(step.ChildRole);
				}
				context.Put("roles", paramString.ToString());
			}

			context.Put("resultname", NamedValueTypeUtil.GetVariableName(GetReturnType().Item1));
			context.Put("collectionType", enumerable ? ENUMERABLE_SUFFIX : "Collection");
			// Template flags are passed as "yes" or an empty string, so the template can treat any
			// non-empty value as true.
			context.Put("optimized", optimized ? "yes" : "");
			context.Put("stepUpList", stepUpList);
			context.Put("stepDownList", stepDownList);
			context.Put("onlyUp", !topDownPath.PathElements.Any() ? "yes" : "");
			context.Put("multiple", GetReturnType().Item2 ? "yes" : "");


			return writer.ExpandTemplateToString("GetterBody", context);
		}

		/// <summary>
		/// A getter through the Getter template; a collection getter also gets its enumerable
		/// variant, which is never cached.
		/// </summary>
		protected string GenerateGetter(CodeWriter writer, bool cached, string cacheName, bool hidden)
		{
			VelocityContext context = GetContextForPrototype();
			context.Put("body", GenerateGetterBody(writer, false));
			context.Put("cached", cached ? "yes" : "");
			context.Put("cachename", cacheName);
			context.Put("hidden", hidden ? "yes" : "");
			string result = writer.ExpandTemplateToString("Getter", context);
			// The enumerable variant reuses the hidden flag but gets no cachename.
			if (IsMultiple())
			{
				VelocityContext enumerableContext = GetContextForPrototypeEnumerable();
				enumerableContext.Put("body", GenerateGetterBody(writer, true));
				enumerableContext.Put("cached", "");
				enumerableContext.Put("hidden", hidden ? "yes" : "");
				result = result + "\n" + writer.ExpandTemplateToString("Getter", enumerableContext);
			}
			return result;
		}

		/// <summary>
		/// A getter's interface member through the GetterPrototype template; the enumerable variant
		/// exists only for a collection getter, else it is empty.
		/// </summary>
		protected string GenerateGetterPrototype(CodeWriter writer, bool enumerable, bool hidden)
		{
			if (enumerable && !IsMultiple())
			{
				return "";
			}
			VelocityContext context = enumerable ? GetContextForPrototypeEnumerable() : GetContextForPrototype();
			context.Put("hidden", hidden ? "yes" : "");
			return writer.ExpandTemplateToString("GetterPrototype", context);
		}
		/// <summary>
		/// Orders by ordinal name; the argument is cast directly, so anything other than a
		/// GeneratedMethod throws InvalidCastException.
		/// </summary>
		public int CompareTo(Object o)
		{
			var g = (GeneratedMethod)o;
			return String.Compare(GetName(), g.GetName(), StringComparison.Ordinal);
		}

		/// <summary>
		/// True when the path has exactly one element.
		/// </summary>
		public bool IsSingleStep() => GrammarPath.PathElements.Count == 1;

		/// <summary>
		/// Must be available before CalcReturnType or GenerateGetterBody runs, since both read it.
		/// </summary>
		public abstract Grammar.Path GrammarPath { get; }

		/// <summary>
		/// Expands the top-down path recursively, one instance per position. Each step's template
		/// receives the full expansion of the remaining steps as "nextstep", so the output nests
		/// from the outer step inward. Position Length ends the recursion with StepDownFinal; for a
		/// two-step path, positions 0 and 1 yield step templates and position 2 the final one.
		/// </summary>
		private class TopDownPathExpander
		{
			private readonly bool myEnumerable;
			private readonly bool myOptimized;
			private readonly GeneratedMethod myOwner;
			private readonly int myPathEntry;
			private readonly Grammar.PathElem[] myTopDownPathAsArray;
			private readonly CodeWriter myWriter;

			public TopDownPathExpander(int i, GeneratedMethod owner, bool optimized, bool enumerable, Grammar.PathElem[] topDownPathAsArray, CodeWriter writer)
			{
				myPathEntry = i;
				myOwner = owner;
				myOptimized = optimized;
				myEnumerable = enumerable;
				myTopDownPathAsArray = topDownPathAsArray;
				myWriter = writer;
			}

			public string Expand()
			{
				var context = new VelocityContext();
				context.Put("currInd", myPathEntry);
				// Position 0 has no predecessor and gets an empty string; position 3 gives "2".
				context.Put("prevInd", myPathEntry != 0 ? (myPathEntry - 1).ToString() : "");
				context.Put("returntype", myOwner.GenerateElemReturnType());
				context.Put("optimized", myOptimized ? "yes" : "");
				context.Put("collectionType", myEnumerable ? ENUMERABLE_SUFFIX : "Collection");
				context.Put("sourceroot", NamedValueTypeUtil.GetVariableName(NamedValueTypeConsts.SOURCE_ROOT_TYPE));
				if (myPathEntry == myTopDownPathAsArray.Length)
				{
					context.Put("multiple", myOwner.GetReturnType().Item2 ? "yes" : "");
					return myWriter.ExpandTemplateToString("AdvancedGetter.StepDownFinal", context);
				}
				Grammar.PathElem step = myTopDownPathAsArray[myPathEntry];
				Nonterminal nonterminal = step.Nonterminal;
				Role role = nonterminal.GetRoleByConstantName(step.ChildRole);
				// Marks the last real step, the one whose child is the final result.
				context.Put("leaf", (myPathEntry == myTopDownPathAsArray.Length - 1) ? "yes" : "");
				context.Put("role", step.ChildRole);
				bool roleArray = nonterminal.IsRoleArray(role);
				Nonterminal stepNonterminal = nonterminal.GetRepresentingNonterminal();

				context.Put("nextstep", new TopDownPathExpander(myPathEntry + 1, myOwner, myOptimized, myEnumerable, myTopDownPathAsArray, myWriter).Expand());
				context.Put("type", stepNonterminal.GetFqPsiStubName());
				if (roleArray)
				{
					// An array role uses the plural template, a single role the singular one.
					return myWriter.ExpandTemplateToString("AdvancedGetter.StepDownPlural", context);
				}
				return myWriter.ExpandTemplateToString("AdvancedGetter.StepDownSingle", context);
			}
		}
	}
}
