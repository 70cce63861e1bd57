using System;
using System.Collections.Generic;
using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen.Output
{
	public class GeneratedInterface
	{
		public static GeneratedInterface FindCommonInterface(GeneratedInterface[] interfaces) => throw new NotImplementedException();
		public GeneratedMethod AddMethod(GeneratedMethod method) => throw new NotImplementedException();
		public IEnumerable<GeneratedMethod> GetMethods() => throw new NotImplementedException();
		public List<string> GenerateMethodPrototypes(CodeWriter writer) => throw new NotImplementedException();
		public bool IsEmpty() => throw new NotImplementedException();
		public void JoinWith(GeneratedInterface other) => throw new NotImplementedException();
		public void PullUpMethods(GeneratedInterface superInterface) => throw new NotImplementedException();
	}
}
