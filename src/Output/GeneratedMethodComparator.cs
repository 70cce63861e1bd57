/*
 * Sorts generated methods by kind first and then by ordinal name within one runtime type. The
 * kinds run from getters through advanced getters, setters, adders-before and adders-after to
 * removers. When method1's own branch decides nothing, the comparison is retried with the
 * arguments swapped and the sign negated.
 */
using System;
using System.Collections.Generic;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	public class GeneratedMethodComparator : IComparer<GeneratedMethod>
	{
		/// <summary>
		/// The comparer holds no state, so one shared instance serves every sort.
		/// </summary>
		public static readonly GeneratedMethodComparator INSTANCE = new GeneratedMethodComparator();

		public int Compare(GeneratedMethod method1, GeneratedMethod method2)
		{
			// Compares exact runtime types, so a subclass and its base count as different kinds
			// here.
			if (method1.GetType() == method2.GetType())
			{
				return String.Compare(method1.GetName(), method2.GetName(), StringComparison.Ordinal);
			}
			if (method1 is GeneratedGetter)
			{
				return -1;
			}
			if (method1 is GeneratedAdvancedGetter)
			{
				if ((method2 is GeneratedSetter) || (method2 is GeneratedAdderAfter) ||
				    (method2 is GeneratedAdderBefore) || (method2 is GeneratedRemover))
				{
					return -1;
				}
			}
			else if (method1 is GeneratedSetter)
			{
				if ((method2 is GeneratedAdderAfter) || (method2 is GeneratedAdderBefore) ||
				    (method2 is GeneratedRemover))
				{
					return -1;
				}
			}
			else if (method1 is GeneratedAdderBefore)
			{
				if ((method2 is GeneratedAdderAfter) || (method2 is GeneratedRemover))
				{
					return -1;
				}
			}
			else if (method1 is GeneratedAdderAfter)
			{
				if (method2 is GeneratedRemover)
				{
					return -1;
				}
			}
			else if (method1 is GeneratedRemover)
			{
				return 1;
			}
			// Swapping lets each rule be written only from the earlier kind's side; for example, a
			// remover against a getter resolves as the negated getter-first result, giving 1.
			return -Compare(method2, method1);
		}
	}
}
