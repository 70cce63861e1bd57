/*
 * Bundles a CodeWriter with one Velocity context that the generation steps holding this object
 * share. The one-argument constructor starts with a new, empty context.
 */
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Generator
{
  public class GenerationContext
  {
    private readonly CodeWriter myCodeWriter;
    private readonly VelocityContext myCommonContext;

    public GenerationContext(CodeWriter writer, VelocityContext context)
    {
      myCodeWriter = writer;
      myCommonContext = context;
    }

    public GenerationContext(CodeWriter writer)
    {
      myCodeWriter = writer;
      myCommonContext = new VelocityContext();
    }

    public CodeWriter GetCodeWriter()
    {
      return myCodeWriter;
    }

    public VelocityContext GetCommonContext()
    {
      return myCommonContext;
    }
  }
}
