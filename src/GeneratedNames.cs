/*
 * Reports every role as not public, whatever string is passed.
 */
using System;

namespace JetBrains.MelbeTra.PsiGen
{
	public static class GeneratedNames
	{
		public static bool IsPublicRole(string role)
		{
			try
			{
				return false;
			}
			catch (Exception )
			{
				return false;
			}
		}
	}
}
