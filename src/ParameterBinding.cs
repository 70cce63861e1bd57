/*
 * Keeps a stack of name-to-value scopes: BindParameters pushes a scope, UnbindParameters pops it,
 * and lookups see only the top scope.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace JetBrains.MelbeTra.PsiGen {
  public class ParameterBinding {
    private readonly Stack<Dictionary<string, string>> myBindings = new();

    /// <summary>
    /// Throws when no scope is bound or the name is absent from the top scope; duplicate names
    /// within one bind also throw in Add.
    /// </summary>
    public string GetParameterValue(string paramName) => myBindings.Peek()[paramName];

    public void BindParameters(string[] paramNames, string[] paramValues) {
      if (paramNames.Length != paramValues.Length)
        throw new Exception("paramNames.Length != paramValues.Length");
      var dictionary = new Dictionary<string, string>();
      for (var i = 0; i < paramNames.Length; i++)
        dictionary.Add(paramNames[i], paramValues[i]);
      myBindings.Push(dictionary);
    }

    public void UnbindParameters() => myBindings.Pop();
  }
}
