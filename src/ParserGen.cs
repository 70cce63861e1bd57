/*
 * Calls MyVelocity.Init at most once per process with an optional template path. The flag is set
 * only after success, so a failure is rethrown wrapped, and a later call tries again.
 */
using System;
using JetBrains.MelbeTra.PsiGen.Generator;

#nullable enable

namespace JetBrains.MelbeTra.PsiGen {
  public class ParserGen {
    static bool ourInitialized;

    public static void Init() => Init(null);

    public static void Init(string? templatePath) {
      if (ourInitialized) return;
      try {
        MyVelocity.Init(templatePath);

        ourInitialized = true;
      }
      catch (Exception e) {
        throw new Exception("ParserGen: cannot initialize Velocity! " + e.Message, e);
      }
    }
  }
}
