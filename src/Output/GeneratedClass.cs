using System;
using System.Collections.Generic;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	public class GeneratedClass
	{
		public static GeneratedClass FindCommonClass(GeneratedClass[] classes) => throw new NotImplementedException();
		public virtual void AddMethod(GeneratedMethod method) => throw new NotImplementedException();
		public GeneratedMethod GetMethod(string name) => throw new NotImplementedException();
		public IEnumerable<GeneratedMethod> GetMethods() => throw new NotImplementedException();
		public List<string> GetFields() => throw new NotImplementedException();
		public List<string> GenerateMethods(CodeWriter writer) => throw new NotImplementedException();
		public void JoinWith(GeneratedClass other) => throw new NotImplementedException();
	}
}
