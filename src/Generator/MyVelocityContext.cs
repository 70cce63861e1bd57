/*
 * A Velocity context seeded with the visit method prefix as it stands when the context is
 * constructed.
 */
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen.Generator
{
  public class MyVelocityContext : VelocityContext
  {
    public MyVelocityContext()
    {
      Put("visitprefix", EnvironmentNames.VisitMethodPrefix);
    }
  }
}
