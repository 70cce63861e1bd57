// Stand-in for NVelocity (assembly NVelocity), which no package registry serves.
// Declarations only for now; the template engine lands with its own issue.
using System;
using System.Collections.Generic;
using System.IO;

namespace Commons.Collections
{
  public class ExtendedProperties
  {
    internal readonly Dictionary<string, string> myValues = new Dictionary<string, string>();

    internal void AddStringProperty(string key, string value)
    {
      myValues[key] = value;
    }
  }
}

namespace NVelocity
{
  public class VelocityContext
  {
    private readonly Dictionary<string, object> myValues = new Dictionary<string, object>();
    private readonly VelocityContext myInner;

    public VelocityContext()
    {
    }

    public VelocityContext(VelocityContext innerContext)
    {
      myInner = innerContext;
    }

    public object Put(string key, object value)
    {
      myValues.TryGetValue(key, out var old);
      myValues[key] = value;
      return old;
    }
  }

  public class Template
  {
    public void Merge(VelocityContext context, TextWriter writer)
    {
      throw new NotImplementedException();
    }
  }
}

namespace NVelocity.App
{
  public class VelocityEngine
  {
    public VelocityEngine(Commons.Collections.ExtendedProperties properties)
    {
    }

    public Template GetTemplate(string name)
    {
      throw new NVelocity.Exception.ResourceNotFoundException(name);
    }
  }
}

namespace NVelocity.Exception
{
  public class ResourceNotFoundException : System.Exception
  {
    public ResourceNotFoundException(string message) : base(message)
    {
    }
  }
}

namespace NVelocity.Runtime.Resource.Loader
{
  public class AssemblyResourceLoader
  {
  }
}
