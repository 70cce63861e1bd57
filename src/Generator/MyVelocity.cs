/*
 * Keeps one process-wide NVelocity engine, configured to load templates as resources embedded in
 * the executing assembly. Init must run before GetInstance, which otherwise returns null.
 */
using System;
using System.Reflection;
using Commons.Collections;
using NVelocity.App;
using NVelocity.Runtime.Resource.Loader;

namespace JetBrains.MelbeTra.PsiGen.Generator
{
  public class MyVelocity
  {
    private static VelocityEngine ourEngine;

    public static void Init()
    {
      Init(null);
    }

    private static void AddStringProperty(ExtendedProperties p, string key, string value)
    {
      // The property is added through a non-public method found by reflection; if the library
      // lacks that method, Init fails with an exception naming the type's assembly.
      var method = p.GetType().GetMethod("AddStringProperty", BindingFlags.Instance | BindingFlags.NonPublic);
      if (method == null)
        throw new Exception("Method AddStringProperty is not found in " + p.GetType().AssemblyQualifiedName);
      method.Invoke(p, new object[] {key, value});
    }

    public static void Init(string templatePath)
    {
      var p = new ExtendedProperties();
      AddStringProperty(p, "resource.loader", "assembly");
      AddStringProperty(p, "assembly.resource.loader.class", typeof (AssemblyResourceLoader).AssemblyQualifiedName);
      AddStringProperty(p, "assembly.resource.loader.assembly", Assembly.GetExecutingAssembly().GetName().FullName);
      ourEngine = new VelocityEngine(p);
    }

    public static VelocityEngine GetInstance()
    {
      return ourEngine;
    }
  }
}
