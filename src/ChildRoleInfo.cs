/*
 * Describes what a child role's getter returns, as a type with a flag plus an integer kind, and
 * merges two such descriptions for alternatives or sequences, keeping the higher kind.
 */
using System;
using JetBrains.MelbeTra.PsiGen;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen
{
	public class ChildRoleInfo
	{
		private const int KindUndefined = 0;

		private readonly Tuple<INamedValueType, bool> myReturnType;
		private readonly int myKind;

		/// <summary>
		/// The kind is left at zero (KindUndefined), so it only rises when merged with an input
		/// carrying a higher kind.
		/// </summary>
		public ChildRoleInfo(Role r)
		{
			myReturnType = r.GetGetterType();
		}

		private ChildRoleInfo(Tuple<INamedValueType, bool> returnType, int kind)
		{
			myReturnType = returnType;
			myKind = kind;
		}

		public ChildRoleInfo CombineAlt(ChildRoleInfo other)
		{
			var commonType = Nonterminal.FindCommonType(myReturnType, other.myReturnType);

			return new ChildRoleInfo(commonType, Math.Max(myKind, other.myKind));
		}

		public ChildRoleInfo CombineSeq(ChildRoleInfo other)
		{
			var commonType = Nonterminal.FindCommonType(myReturnType, other.myReturnType);

			// Unlike CombineAlt, the flag is set to true whatever either side held; only the type
			// comes from FindCommonType.
			return new ChildRoleInfo(new Tuple<INamedValueType, bool>(commonType.Item1, true), Math.Max(myKind, other.myKind));
		}

		public Tuple<INamedValueType, bool> GetReturnType()
		{
			return myReturnType;
		}
	}
}
