/*
 * Turns the program's argument array into a settings object in one left-to-right pass: -s, -i and
 * -t take the next argument as a path, while -v and -c set switches.
 */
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

		public static CommandLineArgs Parse(string[] args)
		{
			var commandLineArgs = new CommandLineArgs();

			for (var argIndex = 0; argIndex < args.Length; ++argIndex)
			{
				var arg = args[argIndex];

				if (arg.Equals("-s"))
				{
					// Steps past the value so the loop does not read it again as an option; these
					// flags need a following argument.
					++argIndex;
					commandLineArgs.ImplementationPath = args[argIndex];
				}
				else if (arg.Equals("-i"))
				{
					++argIndex;
					commandLineArgs.InterfacePath = args[argIndex];
				}
				else if (arg.Equals("-t"))
				{
					++argIndex;
					commandLineArgs.TemplatePath = args[argIndex];
				}
				else if (arg.Equals("-v"))
				{
					commandLineArgs.Verbose = true;
				}
				else if (arg.Equals("-c"))
				{
					commandLineArgs.GenerateAll = true;
				}
				else
				{
					// Any other argument, an unknown flag included, becomes the grammar file, and
					// a later one replaces an earlier one.
					commandLineArgs.GrammarFile = args[argIndex];
				}
			}

			return commandLineArgs;
		}
	}
}
