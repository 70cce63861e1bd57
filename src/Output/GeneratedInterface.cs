using System.Collections.Generic;
using System.Linq;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	/// <summary>
	/// One generated PSI interface (the source or the semantic one of a nonterminal) as a set of
	/// methods keyed by name. The stub class holds the same method objects, so a return type
	/// computed on an interface method is also the one the stub implements.
	/// </summary>
	public class GeneratedInterface
	{
		private readonly Dictionary<string, GeneratedMethod> myMethods = new Dictionary<string, GeneratedMethod>();

		/// <summary>
		/// Keeps the methods whose names every interface has and whose methods unify; each one is a
		/// copy with the common return type. An empty array gives an empty interface.
		/// </summary>
		public static GeneratedInterface FindCommonInterface(GeneratedInterface[] interfaces)
		{
			var result = new GeneratedInterface();
			foreach (KeyValuePair<string, GeneratedMethod> pair in GeneratedMethod.FindCommonMethods(interfaces.Select(i => i.myMethods).ToList()))
			{
				result.myMethods.Add(pair.Key, pair.Value);
			}
			return result;
		}

		/// <summary>
		/// Returns the method the interface now holds under the name. That is the method itself for a
		/// new name; for a name already present it is a copy of the present method whose return type
		/// is common to both, and it replaces the present one.
		/// </summary>
		public GeneratedMethod AddMethod(GeneratedMethod method)
		{
			string name = method.GetName();
			GeneratedMethod present;
			if (myMethods.TryGetValue(name, out present))
			{
				method = present.UnifyReturnType(method.GetReturnType());
			}
			myMethods[name] = method;
			return method;
		}

		/// <summary>
		/// Ordered by name (GeneratedMethod.CompareTo).
		/// </summary>
		public IEnumerable<GeneratedMethod> GetMethods()
		{
			List<GeneratedMethod> methods = myMethods.Values.ToList();
			methods.Sort((method1, method2) => method1.CompareTo(method2));
			return methods;
		}

		/// <summary>
		/// One entry per prototype; a method with an enumerable variant adds its prototype right
		/// after its own.
		/// </summary>
		public List<string> GenerateMethodPrototypes(CodeWriter writer)
		{
			var result = new List<string>();
			foreach (GeneratedMethod method in GetMethods())
			{
				result.Add(method.GeneratePrototype(writer));
				string enumerablePrototype = method.GeneratePrototypeEnumerable(writer);
				if (!string.IsNullOrEmpty(enumerablePrototype))
				{
					result.Add(enumerablePrototype);
				}
			}
			return result;
		}

		public bool IsEmpty() => !myMethods.Any();

		/// <summary>
		/// Adds the other interface's methods whose names this interface lacks; a method already here
		/// is kept, as GeneratedClass.JoinWith does, so the stub keeps the same objects.
		/// </summary>
		public void JoinWith(GeneratedInterface other)
		{
			foreach (KeyValuePair<string, GeneratedMethod> pair in other.myMethods)
			{
				if (!myMethods.ContainsKey(pair.Key))
				{
					myMethods.Add(pair.Key, pair.Value);
				}
			}
		}

		/// <summary>
		/// Drops every method the super interface declares: this interface extends it, so the
		/// method is declared there once, with the super's return type (which
		/// Nonterminal.FixReturnTypes then gives the stub's method).
		/// </summary>
		public void PullUpMethods(GeneratedInterface superInterface)
		{
			foreach (string name in superInterface.myMethods.Keys)
			{
				myMethods.Remove(name);
			}
		}
	}
}
