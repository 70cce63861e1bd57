namespace JetBrains.MelbeTra.PsiGen
{
  public class CommandLineArgs
  {
    public bool Verbose;
    public bool GenerateAll;
    public string ImplementationPath;
    public string InterfacePath;
    public string GrammarFile;
    public string TemplatePath;

    /// <summary>
    /// Unknown arguments are taken as the grammar file; if several appear, the last one wins.
    /// </summary>
    public static CommandLineArgs Parse(string[] args)
    {
      CommandLineArgs parsedArgs = new CommandLineArgs();
      for (int i = 0; i < args.Length; ++i)
      {
        string s = args[i];
        if (s.Equals("-s"))
        {
          // The value follows the flag; a flag given last runs past the array and throws
          // IndexOutOfRangeException.
          i++;
          parsedArgs.ImplementationPath = args[i];
        }
        else if (s.Equals("-i"))
        {
          i++;
          parsedArgs.InterfacePath = args[i];
        }
        else if (s.Equals("-t"))
        {
          i++;
          parsedArgs.TemplatePath = args[i];
        }
        else if (s.Equals("-v"))
        {
          parsedArgs.Verbose = true;
        }
        else if (s.Equals("-c"))
        {
          parsedArgs.GenerateAll = true;
        }
        else
        {
          parsedArgs.GrammarFile = args[i];
        }
      }

      return parsedArgs;
    }
  }
}
