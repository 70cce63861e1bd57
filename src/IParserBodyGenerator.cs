using JetBrains.MelbeTra.PsiGen.Generator;

namespace JetBrains.MelbeTra.PsiGen
{
  /// <summary>
  /// This interface is used for generation of some pieces of code - body of parser methods.
  /// It's implemented by both LL-rules and action-rules.
  /// </summary>
  public interface IParserBodyGenerator
  {
    /// <summary>
    /// Name of the parser method whose body GenerateParserBody writes.
    /// </summary>
    string GetParsingFunctionName();
    string GenerateParserBody(IGeneratorHelper helper, CodeWriter printer);
  }
}
