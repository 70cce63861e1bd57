/*
 * Declares one member that returns a value's generated text.
 */
namespace JetBrains.MelbeTra.PsiGen.Output
{
  public interface IGeneratedValue
  {
    string GetGeneratedText();
  }
}
