using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen
{
  public static class GeneratedNames
  {
    /// <summary>
    /// Returns false for every role.
    /// </summary>
    public static bool IsPublicRole(string role)
    {
      try
      {
        return false;
      }
      catch (System.Exception)
      {
      }
      return false;
    }
  }
}
