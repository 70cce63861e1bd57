using System.Collections.Generic;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Util;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	/// <summary>
	/// One generated class (a node stub or a navigator) as a set of methods keyed by name. Methods
	/// come out ordered by GeneratedMethodComparator: by kind first, then by name.
	/// </summary>
	public class GeneratedClass
	{
		private readonly Dictionary<string, GeneratedMethod> myMethods = new Dictionary<string, GeneratedMethod>();

		/// <summary>
		/// Keeps the methods whose names every class has and whose methods unify; each one is a copy
		/// with the common return type. An empty array gives an empty class.
		/// </summary>
		public static GeneratedClass FindCommonClass(GeneratedClass[] classes)
		{
			var result = new GeneratedClass();
			foreach (GeneratedMethod method in GeneratedMethod.FindCommonMethods(classes.Select(c => c.myMethods).ToList()).Values)
			{
				result.AddMethod(method);
			}
			return result;
		}

		/// <summary>
		/// A method with the name of one already present replaces it.
		/// </summary>
		public virtual void AddMethod(GeneratedMethod method)
		{
			method.SetEnclosingClass(this);
			myMethods[method.GetName()] = method;
		}

		public GeneratedMethod GetMethod(string name) => myMethods.TryGetValue(name);

		public IEnumerable<GeneratedMethod> GetMethods()
		{
			List<GeneratedMethod> methods = myMethods.Values.ToList();
			methods.Sort(GeneratedMethodComparator.INSTANCE);
			return methods;
		}

		/// <summary>
		/// No method kind declares a field of its own; the cache fields of cached getters are
		/// emitted by Nonterminal.GeneratePsiStub.
		/// </summary>
		public List<string> GetFields() => new List<string>();

		public List<string> GenerateMethods(CodeWriter writer) => GetMethods().Select(method => method.Generate(writer)).ToList();

		/// <summary>
		/// Adds the other class's methods whose names this class lacks; a method already here is
		/// kept.
		/// </summary>
		public void JoinWith(GeneratedClass other)
		{
			foreach (GeneratedMethod method in other.myMethods.Values)
			{
				if (!myMethods.ContainsKey(method.GetName()))
				{
					AddMethod(method);
				}
			}
		}
	}
}
