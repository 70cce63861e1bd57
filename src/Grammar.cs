/*
 * Stores a grammar's terminals, nonterminals and named role paths, and generates the parser,
 * element and token types, factories, visitors, tests and related code from them by filling
 * NVelocity contexts and expanding named templates through a CodeWriter. Symbols are created on
 * first lookup by name through GetTerminal and GetNonterminal, and both go through Add, which
 * keeps terminals sorted and invalidates the sorted nonterminal cache. PrepareForPsiGeneration
 * runs rule transformation, preprocessing, cache reset, role typing and generation-info
 * computation in a fixed order. FOLLOW and pre-check sets are computed lazily on first request and
 * then reused; they feed the lookahead, error-recovery and error-message code that the nested
 * GrammarGeneratorHelper emits. Path, PathElem and ValidatePath describe and check chains of child
 * roles, and DerivationFinder enumerates derivation chains over GrammarNode in-edges. Errors are
 * collected in a Diagnostics object rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Rules;
using JetBrains.MelbeTra.PsiGen.Util;
using NVelocity;

namespace JetBrains.MelbeTra.PsiGen
{
	public class Grammar
	{
		/// <summary>
		/// Expanded text of the GetTokenType template. It is static, so the first expansion is
		/// shared by every Grammar instance and every printer for the rest of the process.
		/// </summary>
		private static string ourGetTokenType;
		/// <summary>
		/// Every symbol that has appeared in a generated error message is added here by
		/// GenerateErrorMessage.
		/// </summary>
		private readonly HashSet<Symbol> myAllExpectedSymbols = new HashSet<Symbol>();
		private readonly Diagnostics myDiagnostics = new Diagnostics();
		/// <summary>
		/// Resource-backed error message texts. A message's position in this list is the id written
		/// into the generated code, so entries are only ever appended.
		/// </summary>
		private readonly List<string> myErrorMessages = new List<string>();
		/// <summary>
		/// Nonterminals keyed by name. Add uses Dictionary.Add, so registering a second nonterminal
		/// under an existing name throws.
		/// </summary>
		private readonly Dictionary<string, Nonterminal> myNonTerminals = new Dictionary<string, Nonterminal>();
		/// <summary>
		/// Named paths registered by CreatePath(alias, expr). Later path expressions can refer to
		/// them by alias, and they are expanded inline.
		/// </summary>
		private readonly Dictionary<string, Path> myPaths = new Dictionary<string, Path>();
		private readonly List<Terminal> myTerminals = new List<Terminal>();
		private readonly NodeSet myNodeSet;

		/// <summary>
		/// Sorted copy of myNonTerminals.Values. It is built on demand and set back to null by Add
		/// whenever a nonterminal is registered.
		/// </summary>
		private List<Nonterminal> myCachedNonterminalsAsList;
		/// <summary>
		/// Lazily computed FOLLOW sets, filled on the first Follow call and reused after that.
		/// </summary>
		private Dictionary<Nonterminal, TerminalSet> myFollows;
		/// <summary>
		/// Lazily computed pre-check sets: FIRST, plus FOLLOW when the nonterminal can derive the
		/// empty string.
		/// </summary>
		private Dictionary<Nonterminal, HashSet<TerminalOccurrence>> myPreChecks;

		public Grammar()
		{
			Options = new GrammarOptions();
			myNodeSet = new NodeSet(this);
		}

		public GrammarOptions Options { get; }

		public Terminal[] GetTerminals()
		{
			return myTerminals.ToArray();
		}

		/// <summary>
		/// Returns null instead of throwing when the alias has not been registered, so CreatePath
		/// can report the error as a diagnostic.
		/// </summary>
		private Path GetPath(string alias)
		{
			Path path;
			return myPaths.TryGetValue(alias, out path) ? path : null;
		}

		/// <summary>
		/// Each tuple is either (alias or "/", null) or (nonterminal name, child role). "/" becomes
		/// a level-up element with no nonterminal, an alias is replaced by the elements of its
		/// stored path, and a named pair becomes one element. For example, [("Expr","LEFT"),
		/// ("/",null)] yields &lt;Expr:LEFT,/&gt;. An unknown alias records an error and returns
		/// null. The result is always left to right.
		/// </summary>
		public Path CreatePath(List<Tuple<string, string>> pathExpr)
		{
			var path = new List<PathElem>();

			foreach (var elem in pathExpr)
			{
				if (elem.Item2 == null)
				{
					var alias = elem.Item1;
					if (elem.Item1 == PathElem.LEVEL_UP)
					{
						path.Add(new PathElem(null, null));
					}
					else
					{
						var alreadyDefinedPath = GetPath(alias);

						if (alreadyDefinedPath == null)
						{
							myDiagnostics.AddError("Can't find path " + StringUtil.Quote(alias));
							return null;
						}

						foreach (var elem2 in alreadyDefinedPath.GetPathAsArray())
							path.Add(elem2);
					}
				}
				else
				{
					// GetNonterminal creates and registers the nonterminal if the name has not
					// been seen yet, so a misspelled name here produces a new, empty nonterminal
					// rather than an error.
					var nonterminal = GetNonterminal(elem.Item1);

					path.Add(new PathElem(nonterminal, elem.Item2));
				}
			}
			return new Path(path, true);
		}

		/// <summary>
		/// Only a successfully built path is registered. Dictionary.Add throws if the alias is
		/// already taken.
		/// </summary>
		public Path CreatePath(string pathAlias, List<Tuple<string, string>> pathExpr)
		{
			var path = CreatePath(pathExpr);
			if (path != null)
				myPaths.Add(pathAlias, path);
			return path;
		}

		/// <summary>
		/// Nonterminals are sorted with their own CompareTo, so every generator that iterates this
		/// list emits output in a stable order regardless of dictionary order.
		/// </summary>
		public List<Nonterminal> GetNonterminals()
		{
			if (myCachedNonterminalsAsList == null)
			{
				myCachedNonterminalsAsList = new List<Nonterminal>();
				foreach (var nonterminal in myNonTerminals.Values)
				{
					myCachedNonterminalsAsList.Add(nonterminal);
				}
				myCachedNonterminalsAsList.Sort((a, b) => a.CompareTo(b));
			}
			return myCachedNonterminalsAsList;
		}

		/// <summary>
		/// The FIRST set is gathered by the nonterminal itself into a fresh set. It does not say
		/// whether the nonterminal can derive the empty string; FirstHasEpsilon does that.
		/// </summary>
		public static HashSet<TerminalOccurrence> First(Nonterminal nt)
		{
			var first = new HashSet<TerminalOccurrence>();
			nt.First(first);
			return first;
		}

		public Diagnostics GetDiagnostics()
		{
			return myDiagnostics;
		}

		public NodeSet GetNodeSet()
		{
			return myNodeSet;
		}

		/// <summary>
		/// Builds one parse method per nonterminal, plus an error handler and a pre-check handler
		/// where the nonterminal asks for them, collects parsing-context names and their follow
		/// cases, and expands the Grammar.Parser template. With verbose output on, the FOLLOW sets
		/// are printed first, which also triggers their computation.
		/// </summary>
		public void GenerateParser(CodeWriter printer)
		{
			if (Program.CommandLineArgs.Verbose)
			{
				PrintFollows(Console.Out);
			}

			var parsingContextNames = new List<string>();
			var followCases = new List<string>();
			var parseList = new List<string>();

			IGeneratorHelper generatorHelper = new GrammarGeneratorHelper(this);

			// These are sets so that a special check or custom lookahead used by several rules
			// produces only one declaration.
			var specialCheckingDeclarations = new HashSet<string>();
			var customLookaheadDeclarations = new HashSet<string>();

			foreach (var nt in GetNonterminals())
			{
				if (nt.IsParsingContext)
				{
					parsingContextNames.Add(nt.GetParsingContextName());
					followCases.Add(nt.GenerateIsInFollowsCase(printer));
				}

                parseList.Add(nt.GenerateParser(generatorHelper, printer));
				if (nt.ErrorHandling)
                    parseList.Add(nt.GenerateErrorHandler(generatorHelper, printer));
                if (nt.PreCheckExpected)
                    parseList.Add(nt.GeneratePreCheckErrorHandler(generatorHelper, printer));

			    specialCheckingDeclarations.AddAll(nt.Rule.GetSpecialChecks());

			    customLookaheadDeclarations.AddAll(nt.Rule.GetCustomLookahead());
            }

		    // Custom lookahead declarations are appended to the same list as the special checks,
		    // so the template gets both under "specialCheckList".
		    var specialCheckingList = new List<string>();
			foreach (var specialChecking in specialCheckingDeclarations)
			{
			    var specialCheckingContext = new VelocityContext();
			    specialCheckingContext.Put("specialChecking", specialChecking);
			    specialCheckingList.Add(printer.ExpandTemplateToString("Parser.SpecialCheckingDeclarations", specialCheckingContext));
			}

		    foreach (var customLookahead in customLookaheadDeclarations)
		    {
		        var lookaheadContext = new VelocityContext();
		        lookaheadContext.Put("lookaheadName", customLookahead);
		        specialCheckingList.Add(printer.ExpandTemplateToString("Parser.CustomLookaheadDeclarations", lookaheadContext));
            }

            var vc = new VelocityContext();

			// The parser class is abstract as soon as any nonterminal is abstract.
			vc.Put("abstract", IsParserClassAbstract() ? "yes" : "no");
			vc.Put("parserpackage", Options.ParserPackage);
			vc.Put("stubpackage", Options.PsiStubsPackageName);
			vc.Put("factory", Options.FactoryClassName);
			vc.Put("eltype", Options.ElementTypeInterfaceName);
			vc.Put("tokentype", Options.TokenTypeClassName);
			vc.Put("tokentypepackage", Options.GetTokenTypePackageName());
			vc.Put("parser", Options.ParserClassName);
			vc.Put("lexer", EnvironmentNames.LexerClassName);
			vc.Put("parselist", parseList);
			vc.Put("parsingContexts", parsingContextNames);
			vc.Put("followCases", followCases);
            vc.Put("specialCheckList", specialCheckingList);
            vc.Put("parserMessages", Options.ParserMessagesClass);
			
			printer.ExpandTemplate("Grammar.Parser", vc);
		}

		private bool IsParserClassAbstract() {
			foreach (var nt in GetNonterminals()) {
				if (nt.IsAbstract) return true;
			}
			return false;
		}

		/// <summary>
		/// Terminals are re-sorted after every insertion so that the token types generated from
		/// myTerminals come out in sorted order. Any symbol that is not a Terminal is cast to
		/// Nonterminal. Either way the symbol is bound back to this grammar.
		/// </summary>
		public void Add(Symbol symbol)
		{
			var terminal = symbol as Terminal;
			if (terminal != null)
			{
				myTerminals.Add(terminal);
				myTerminals.Sort((a, b) => a.CompareTo(b));
			}
			else
			{
				var nonterminal = (Nonterminal) symbol;
				myNonTerminals.Add(nonterminal.Name, nonterminal);
				myCachedNonterminalsAsList = null;
			}
			symbol.Grammar = this;
		}

		/// <summary>
		/// Prints each nonterminal as "Name : rule;", one per line, in sorted order, with no
		/// trailing newline.
		/// </summary>
		public void Write(StringBuilder buffer)
		{
			var isFirst = true;
			foreach (var nt in GetNonterminals())
			{
				if (!isFirst)
					buffer.Append('\n');
				buffer.Append(nt.Name);
				buffer.Append(" : ");
				nt.Rule.Print(buffer);
				buffer.Append(";");
				isFirst = false;
			}
		}

		public void Dump()
		{
			var buffer = new StringBuilder();
			Write(buffer);
			Console.Out.WriteLine(buffer);
		}


		/// <summary>
		/// Compares error counts before and after validation, so errors recorded earlier do not
		/// make this method fail; only new PSI errors do.
		/// </summary>
		public bool ValidatePsi()
		{
			var errorsCount = myDiagnostics.ErrorsCount();
			foreach (var nt in GetNonterminals())
			{
				nt.ValidatePsi(myDiagnostics);
			}

			return myDiagnostics.ErrorsCount() == errorsCount;
		}

		/// <summary>
		/// Unlike ValidatePsi, this returns false if any error is present, including errors
		/// recorded before this call.
		/// </summary>
		public bool ValidateParser()
		{
			foreach (var nt in GetNonterminals())
			{
				nt.ValidateParser(myDiagnostics);
			}

			return !myDiagnostics.HasErrors();
		}

		/// <summary>
		/// Order matters: rules are rewritten first, then preprocessed, cached data is cleared so
		/// that nothing computed on the old rules survives, roles get return types, and generation
		/// info is computed last.
		/// </summary>
		public void PrepareForPsiGeneration()
		{
			Transform();
			Preprocess();
			ResetCachedData();
			SetReturnTypesForRoles();
			ComputeGenerationInfo();
		}

		/// <summary>
		/// Visits every rule tree and asks each roled rule to set its return type. The action
		/// returns null because the visitor's result is not used.
		/// </summary>
		private void SetReturnTypesForRoles()
		{
			foreach (var nt in GetNonterminals())
				nt.Rule.Accept(new RuleVisitorEx()
				{
					RoledRuleAction = r =>
					{
						r.SetReturnTypeForRole();
						return null;
					}
				});
		}

		public void Preprocess()
		{
			foreach (var nt in GetNonterminals())
			{
				nt.Preprocess();
			}
		}

		private void ResetCachedData()
		{
			foreach (var nt in GetNonterminals())
			{
				nt.ResetCachedData();
			}
		}

		/// <summary>
		/// Every nonterminal is prepared before any rule is transformed, so no transformation runs
		/// against a nonterminal that has not been prepared yet.
		/// </summary>
		private void Transform()
		{
			foreach (var nt in GetNonterminals())
			{
				nt.PrepareToTransform();
			}

			foreach (var nt in GetNonterminals())
			{
				nt.TransformRule();
			}
		}

		/// <summary>
		/// Four passes: generation info for ordinary nonterminals, propagation across all of them,
		/// then interfaces, which therefore see the propagated data, and finally method pull-up,
		/// which auxiliary nonterminals skip.
		/// </summary>
		private void ComputeGenerationInfo()
		{
			foreach (var nt in GetNonterminals())
			{
				if (!nt.IsInterface)
					nt.ComputeGenerationInfo();
			}
			foreach (var nt in GetNonterminals())
			{
				nt.PropagateGenerationInfo();
			}
			foreach (var nt in GetNonterminals())
			{
				if (nt.IsInterface)
					nt.ComputeGenerationInfo();
			}
			foreach (var nt in GetNonterminals())
			{
				if (nt.IsAuxiliary())
					continue;
				nt.PullUpMethods();
			}
		}

		/// <summary>
		/// Fixed-point FOLLOW computation. Each nonterminal A's rule contributes tails (B, T),
		/// meaning B occurs in A followed by T. FOLLOW(B) gets T, and also FOLLOW(A) when T can be
		/// empty. Passes repeat until one changes nothing. For example, with A : B c and S : A,
		/// FOLLOW(B) gains c; with A : B alone, the tail is empty and FOLLOW(B) gains FOLLOW(A).
		/// Manual additions and exclusions are applied only after convergence.
		/// </summary>
		private Dictionary<Nonterminal, TerminalSet> CalculateFollows()
		{
			var varFollows = new Dictionary<Nonterminal, HashSet<NonterminalTail>>();
			var follows = new Dictionary<Nonterminal, TerminalSet>();
			foreach (var nt in GetNonterminals())
			{
				// Every nonterminal starts with an empty set, so looking up any nonterminal named
				// in a tail cannot fail.
				follows.Add(nt,
					new TerminalSet(new HashSet<TerminalOccurrence>(), true));
				var ts = new HashSet<NonterminalTail>();
				varFollows.Add(nt, ts);
				nt.Rule.UpdateTails(ts);
			}

			bool hasChanges;

			do
			{
				hasChanges = false;
				foreach (var varEntry in varFollows)
				{
					var list = varEntry.Value;
					var currentTS = follows[varEntry.Key];
					foreach (var tail in
						list)
					{
						var currNt = tail.Nonterminal;
						var currentFollow = follows[currNt];
						var changed = currentFollow.Union(tail.Tail);
						// An empty tail means B can end A, so whatever follows A can follow B as
						// well.
						if (tail.Tail.HasEmptyElement)
							changed |= currentFollow.Union(currentTS);
						hasChanges |= changed;
					}
				}
			} while (hasChanges);

			// AdditionalFollows and NotInFollows are applied after the fixed point, so they never
			// spread to other nonterminals through the propagation above.
			foreach (var nt in GetNonterminals())
			{
				var definedFollows = follows[nt];
				definedFollows.TerminalOccurrences.AddAll(nt.AdditionalFollows);
				definedFollows.TerminalOccurrences.RemoveAll(nt.NotInFollows);
			}

			return follows;
		}

		/// <summary>
		/// For each nonterminal, the tokens that may legitimately start it: FIRST, plus FOLLOW when
		/// the nonterminal can derive the empty string. Calling Follow here may trigger the FOLLOW
		/// computation.
		/// </summary>
		private Dictionary<Nonterminal, HashSet<TerminalOccurrence>> CalculatePreChecks()
		{
			var nonterminals = GetNonterminals();
			var preChecks = new Dictionary<Nonterminal, HashSet<TerminalOccurrence>>(nonterminals.Count);

			foreach (var nonterminal in nonterminals)
			{
				var first = new HashSet<TerminalOccurrence>();
				nonterminal.First(first);
				if (nonterminal.FirstHasEpsilon())
					first.UnionWith(Follow(nonterminal).TerminalOccurrences);

				preChecks[nonterminal] = first;
			}

			return preChecks;
		}

		private void PrintFollows(TextWriter outputStream)
		{
			foreach (var nt in GetNonterminals())
			{
				outputStream.Write("Follows for " + nt + ":");
				foreach (var follow in Follow(nt).TerminalOccurrences)
				{
					outputStream.Write(follow + " ");
				}
				outputStream.WriteLine();
			}
		}

		/// <summary>
		/// Computed for all nonterminals on the first call. A nonterminal missing from the cached
		/// dictionary throws KeyNotFoundException.
		/// </summary>
		public HashSet<TerminalOccurrence> PreCheck(Nonterminal nt)
		{
			if (myPreChecks == null)
				myPreChecks = CalculatePreChecks();
			return myPreChecks[nt];
		}

		/// <summary>
		/// The first call computes FOLLOW for every nonterminal at once; later calls only look the
		/// result up.
		/// </summary>
		public TerminalSet Follow(Nonterminal nt)
		{
			if (myFollows == null)
				myFollows = CalculateFollows();
			return myFollows[nt];
		}

		/// <summary>
		/// Linear search by name; a terminal not found is created and added, which also re-sorts
		/// the terminal list.
		/// </summary>
		public Terminal GetTerminal(string text)
		{
			foreach (var terminal in myTerminals)
				if (terminal.Name.Equals(text))
					return terminal;
			var result = new Terminal(text);
			Add(result);
			return result;
		}

		/// <summary>
		/// Looks the name up and, when it is missing, creates and registers a new nonterminal, so
		/// this never returns null.
		/// </summary>
		public Nonterminal GetNonterminal(string text)
		{
			Nonterminal nonterminal;
			if (myNonTerminals.TryGetValue(text, out nonterminal))
				return nonterminal;
			nonterminal = new Nonterminal(text);
			Add(nonterminal);
			return nonterminal;
		}

		public override string ToString()
		{
			var buffer = new StringBuilder();
			Write(buffer);
			return buffer.ToString();
		}

		/// <summary>
		/// Returns the token type's fully qualified name only when reflection is disabled, and
		/// otherwise an empty string, which callers treat as "no predefined type".
		/// </summary>
		private string TryToLocatePredefinedTokenType(string tokenType)
		{
		    if (Options.DisableReflection)
		        return Options.GetTokenTypeFqName() + "." + tokenType;

		    return "";
		}

		/// <summary>
		/// Emits one element type per nonterminal that produces one. Concrete nonterminals get
		/// consecutive indices starting at baseNodeTypeIndex, for example 100, 101 and 102 for
		/// three of them. Abstract nonterminals only get an alias constant and use no index.
		/// previousType ends as the last concrete element type and becomes "lasttype" for C#.
		/// </summary>
		public void GenerateElementTypes(CodeWriter writer, int baseNodeTypeIndex)
		{
			var typeList = new List<string>();
			var previousType = Options.ElementTypeBeforeFirst;

		    var currNodeTypeIndex = baseNodeTypeIndex;
			foreach (var nt in GetNonterminals())
			{
				if (nt.DoesNotProduceElementType())
					continue;
				if (nt.IsAbstract)
				{
					// Abstract nonterminals that have CustomElementTypeSet are skipped entirely;
					// otherwise an explicit custom element type wins over a predefined token type.
					if (nt.CustomElementTypeSet == null)
					{
						if (nt.CustomElementType != null)
						{
							if (!TargetLanguage.IsTargetCSharp())
							{
								typeList.Add(nt.GetElementType() + " = " + nt.CustomElementType);
							}
							else
							{
								var newVc = new VelocityContext();
								newVc.Put("constname", nt.GetElementType());
								newVc.Put("othername", nt.CustomElementType);
								typeList.Add(writer.ExpandTemplateToString("ElementType.AbstractConst", newVc));
							}
						}
						else
						{
							// The predefined lookup uses the element type name without its first
							// character.
							var predefinedTokenName = TryToLocatePredefinedTokenType(nt.GetElementType().Substring(1));
							if (!predefinedTokenName.Equals(""))
							{
								if (!TargetLanguage.IsTargetCSharp())
								{
									typeList.Add(nt.GetElementType() + " = " + predefinedTokenName);
								}
								else
								{

									var newVc = new VelocityContext();
									newVc.Put("constname", nt.GetElementType());
									newVc.Put("othername", predefinedTokenName);
									typeList.Add(writer.ExpandTemplateToString("ElementType.AbstractConst", newVc));
								}
							}
						}
					}
					// Abstract nonterminals never advance the index or previousType, so "lasttype"
					// always names a concrete type.
					continue;
				}

				if (TargetLanguage.IsTargetCSharp())
				{
					typeList.Add(GetCSharpElementType(nt, currNodeTypeIndex++, writer));
				}
				else
				{
					typeList.Add(GetJavaElementType(nt));
				}

				previousType = nt.GetElementType();
			}

			var vc = new VelocityContext();
			vc.Put("stubpackage", Options.PsiStubsPackageName);
			vc.Put("constlist", typeList);
			vc.Put("firstelementtype", Options.ElementTypeBeforeFirst);

			if (TargetLanguage.IsTargetCSharp())
			{
				vc.Put("languageType", Options.LanguageType);
				vc.Put("firsttype", Options.ElementTypeBeforeFirst + " + 1");
				vc.Put("lasttype", previousType);
			}

			writer.ExpandTemplate("ElementType", vc);
		}

		private string GetJavaElementType(Nonterminal nonterminal)
		{
			return nonterminal.GetElementType()
				   + " = new IAspectElementType(\""
				   + nonterminal.GetElementType() + "\")";
		}

		/// <summary>
		/// The generated class name is the constant name with "_INTERNAL" appended, and the stub
		/// name comes from GetPsiStubName, so custom implementations are created in their place.
		/// </summary>
		private string GetCSharpElementType(Nonterminal nonterminal, int index, CodeWriter codeWriter)
		{
			var vc = new VelocityContext();
			vc.Put("constname", nonterminal.GetElementType());
			vc.Put("classname", nonterminal.GetElementType() + "_INTERNAL");
			vc.Put("stubname", GetPsiStubName(nonterminal));
			vc.Put("elementTypeBaseClass", Options.ElementTypeBaseClass);
			vc.Put("index", index);

			return codeWriter.ExpandTemplateToString("ElementType.Const", vc);
		}

		/// <summary>
		/// Emits one token type per terminal in sorted order. For C#, each non-predefined terminal
		/// is previous + 1, which chains them; with TokenTypeBeforeFirst X and terminals A and B
		/// this gives A = X + 1 and B = A + 1. Predefined tokens reuse an existing constant and do
		/// not advance the chain.
		/// </summary>
		public void GenerateTokenTypes(CodeWriter writer)
		{
			var typeList = new List<string>();
			var previousType = Options.TokenTypeBeforeFirst;
			foreach (var terminal in myTerminals)
			{
				var predefinedTokenName = TryToLocatePredefinedTokenType(terminal.Name);
				if (!predefinedTokenName.Equals(""))
				{
					// A predefined token gets two declarations in one entry: the alias and its
					// _NODE_TYPE_INDEX companion. The list item supplies the text between the
					// template's "public const int" and the semicolon.
					var newType = string.Format(
						"{0} = {1};\n public const int {0}_NODE_TYPE_INDEX = {1}_NODE_TYPE_INDEX", terminal.GetElementType(),
						predefinedTokenName);
					typeList.Add(newType);
				}
				else
				{
					if (JetBrains.MelbeTra.PsiGen.Generator.TargetLanguage.IsTargetCSharp())
					{
						typeList.Add(terminal.GetElementType() + " = "
										+ previousType + " + 1");
					}
					else
					{
						typeList.Add(terminal.GetElementType()
										+ " = new IAspectElementType(\""
										+ terminal.GetElementType() + "\")");
					}

					previousType = terminal.GetElementType();
					}
				}

			var vc = new VelocityContext();

			vc.Put("stubpackage", Options.GetTokenTypePackageName());
			vc.Put("constlist", typeList);

			if (TargetLanguage.IsTargetCSharp())
			{
				// Explicit TokenTypeFirst and TokenTypeLast options override the computed range
				// bounds when they are non-empty.
				vc.Put("firsttype", Options.TokenTypeFirst.Equals("") ? Options.TokenTypeBeforeFirst + " + 1" : Options.TokenTypeFirst);
				vc.Put("lasttype", Options.TokenTypeLast.Equals("") ? previousType : Options.TokenTypeLast);
			}

			writer.ExpandTemplate("TokenType", vc);
		}

		/// <summary>
		/// Follows ResultNonterminal links to the end of the chain. A cycle in those links would
		/// make this loop forever.
		/// </summary>
		private Nonterminal GetResultNonterminal(Nonterminal nt)
		{
			var result = nt;
			while (result.ResultNonterminal != null)
			{
				result = result.ResultNonterminal;
			}

			return result;
		}

		/// <summary>
		/// Custom implementations are named by the custom-impl package and name rather than the
		/// generated stub name.
		/// </summary>
		private string GetPsiStubName(Nonterminal nt)
		{
			if (!nt.IsCustomImpl)
				return nt.GetPsiStubName();
			return Options.CustomImplPackage + "." + nt.GetPsiCustomImplName();
		}

		/// <summary>
		/// Produces one creation case per nonterminal that produces a stub, creating the class of
		/// the end of its ResultNonterminal chain. For C# the cases are switch cases; otherwise
		/// they form an if/else chain in which every entry ends with "else " for the template to
		/// complete.
		/// </summary>
		public void GenerateFactory(CodeWriter writer)
		{
			var caseList = new List<string>();
			foreach (var nt in GetNonterminals())
			{
				if (nt.DoesNotProduceStub())
					continue;

				var psiType = GetPsiStubName(GetResultNonterminal(nt));
				var elementType = Options.ElementTypeInterfaceName + "." + nt.GetElementType();
				if (TargetLanguage.IsTargetCSharp())
					caseList.Add("case " + elementType + " : element = new " + psiType + "(); break;");
				else
					caseList.Add("if (type == " + elementType + ") { element = new " + psiType + "(); }\nelse ");
			}

			var vc = new VelocityContext();

			vc.Put("tokentypepackage", Options.GetTokenTypePackageName());
			vc.Put("tokentype", Options.TokenClassName);
			vc.Put("stubpackage", Options.PsiStubsPackageName);
			vc.Put("caselist", caseList);

			writer.ExpandTemplate("FactoryStub", vc);
		}

		/// <summary>
		/// Shared by the three node visitor kinds. Only concrete, non-private, non-auxiliary
		/// nonterminals get visit methods, and every one is prepared before any is generated, so
		/// GenerateVisit can depend on state set for all of them.
		/// </summary>
		private void GenerateVisitorImpl(CodeWriter writer, string classTemplate, string methodTemplate)
		{
			var vc = new VelocityContext();

			vc.Put("istubpackage", Options.PsiInterfacePackageName);
			vc.Put("visitor", Options.VisitorClassName);
			vc.Put("visitorsuper", Options.VisitorSuperClassName);
			vc.Put("visitsuffix", Options.VisitorMethodSuffixName);

			var visitList = new List<string>();
			var nonterminals = GetNonterminals()
				.Where(nonterminal => !nonterminal.IsAbstract && !nonterminal.IsPrivate && !nonterminal.IsAuxiliary())
				.ToArray();

			foreach (var nonterminal in nonterminals)
			{
				nonterminal.PrepareToGenerateVisit();
			}

			foreach (var nonterminal in nonterminals)
			{
				visitList.Add(nonterminal.GenerateVisit(writer, methodTemplate));
			}

			vc.Put("visitlist", visitList);

			writer.ExpandTemplate(classTemplate, vc);
		}

		public void GenerateVisitor(CodeWriter writer)
		{
			GenerateVisitorImpl(writer, "Grammar.NodeVisitor", "Nonterminal.NodeVisit");
		}

		public void GenerateParametrizedVisitor(CodeWriter writer)
		{
			GenerateVisitorImpl(writer, "Grammar.ParametrizedNodeVisitor", "Nonterminal.ParametrizedNodeVisit");
		}

		public void GenerateParametrizedVisitor2(CodeWriter writer)
		{
			GenerateVisitorImpl(writer, "Grammar.ParametrizedNodeVisitor2", "Nonterminal.ParametrizedNodeVisit2");
		}

		/// <summary>
		/// Semantic visitors cover only stub-producing, concrete, public, non-auxiliary,
		/// non-interface nonterminals that have a semantic interface.
		/// </summary>
		public void GenerateSemanticVisitor(CodeWriter writer)
		{
			var vc = new VelocityContext();

			vc.Put("istubpackage", Options.PsiInterfacePackageName);
			vc.Put("visitor", Options.SemanticVisitorClassName);

			var visitList = new List<string>();

			foreach (var nt in GetNonterminals())
			{
				if (nt.DoesNotProduceStub() || nt.IsAbstract || nt.IsPrivate || nt.IsAuxiliary()
					|| !nt.HasSemanticInterface() || nt.IsInterface)
					continue;
				visitList.Add(nt.GenerateSemanticVisit(writer));
			}

			vc.Put("visitlist", visitList);

			writer.ExpandTemplate("Grammar.Visitor", vc);
		}

		/// <summary>
		/// Same filter as GenerateSemanticVisitor, but it uses the parametrized visit method and
		/// the Grammar.ParametrizedVisitor template.
		/// </summary>
		public void GenerateParametrizedSemanticVisitor(CodeWriter writer)
		{
			var vc = new VelocityContext();

			vc.Put("istubpackage", Options.PsiInterfacePackageName);
			vc.Put("visitor", Options.SemanticVisitorClassName);

			var visitList = new List<string>();

			foreach (var nt in GetNonterminals())
			{
				if (nt.DoesNotProduceStub() || nt.IsAbstract || nt.IsPrivate || nt.IsAuxiliary()
					|| !nt.HasSemanticInterface() || nt.IsInterface)
					continue;
				visitList.Add(nt.GenerateParametrizedSemanticVisit(writer));
			}

			vc.Put("visitlist", visitList);

			writer.ExpandTemplate("Grammar.ParametrizedVisitor", vc);
		}

		/// <summary>
		/// Handles direct left recursion in the PSI view of the grammar. For a nonterminal N whose
		/// PSI FIRST contains N, every nonterminal reference in first position must point to a
		/// private or interface nonterminal with an OrRule; each such reference is replaced by a
		/// new OrRule made of the alternatives that come before the first one referring back to N.
		/// For example, I : A | B | N | C gives Or(A, B).
		/// </summary>
		public void EliminateRecursion()
		{
			foreach (var nt in GetNonterminals())
			{
				if (nt.DoesNotProduceStub())
					continue;
				var first = new HashSet<Symbol>();
				nt.Rule.PsiFirst(first);
				if (!first.Contains(nt)) continue;
				if (Program.CommandLineArgs.Verbose)
					Console.Out.WriteLine("Left recursion found in " + nt);

				// A set, so a rule reference reached twice through different first-position paths
				// is rewritten only once.
				var set = new HashSet<NonterminalRule>();
				CollectFirstNtSubRules(set, nt.Rule);
				var isEliminated = true;
				// References are checked and rewritten one at a time, so when a later one fails,
				// rewrites already made for earlier ones stay in place.
				foreach (var currRule in set)
				{
					var targetNt = currRule.GetNonterminal();
					if (!targetNt.IsInterface && !targetNt.IsPrivate)
					{
						Console.Out.WriteLine(
							"Recursion can't be eleminated - non-interface and non-private recursive element type ");
						isEliminated = false;
						break;
					}
					if (!(targetNt.Rule is OrRule))
					{
						Console.Out.WriteLine(
							"Recursion can't be eleminated - non-or rule");
						isEliminated = false;
						break;
					}
					var parent = FindParentRule(nt.Rule, currRule);
					var subRules = parent.SubRules;
					var newSubRules = new List<Rule>();
					Rule newOrRule = new OrRule();
					// Each alternative is cast to NonterminalRule, and copying stops at the first
					// alternative that refers to N; that alternative and all later ones are
					// dropped.
					foreach (var subRule in targetNt.Rule.SubRules)
					{
						if (((NonterminalRule) subRule).GetNonterminal() == nt)
							break;
						newOrRule.AddSubRule(subRule);
					}
					foreach (var subRule in subRules)
					{
						if (subRule == currRule)
							newSubRules.Add(newOrRule);
						else
							newSubRules.Add(subRule);
					}
					parent.SetSubRules(newSubRules);
				}
				if (!isEliminated)
					continue;
				if (Program.CommandLineArgs.Verbose)
					Console.Out.WriteLine("Recursion eliminated");
			}
		}

		/// <summary>
		/// Depth-first search by reference equality for the rule whose direct SubRules contain
		/// desc. Returns null when desc is not below anc.
		/// </summary>
		private static Rule FindParentRule(Rule anc, Rule desc)
		{
			foreach (var subRule in anc.SubRules)
			{
				if (subRule == desc)
					return anc;
				var rule = FindParentRule(subRule, desc);
				if (rule != null)
					return rule;
			}
			return null;
		}


		/// <summary>
		/// Descends only through first-position sub-rules and stops at the first NonterminalRule on
		/// each branch, so it collects the nonterminal references that can begin the rule.
		/// </summary>
		private void CollectFirstNtSubRules(HashSet<NonterminalRule> result, Rule rule)
		{
			var ntRule = rule as NonterminalRule;
			if (ntRule != null)
			{
				result.Add(ntRule);
				return;
			}
			foreach (var subRule in rule.GetFirstSubRules())
			{
				CollectFirstNtSubRules(result, subRule);
			}
		}

		public void GenerateElementTypeBitsets(CodeWriter writer)
		{
			var vc = new VelocityContext();

			vc.Put("stubpackage", Options.PsiStubsPackageName);
			vc.Put("name", Options.ElementTypeBitsetsInterfaceName);

			var bitsetList = new List<string>();

			foreach (Nonterminal nt in GetNonterminals())
				bitsetList.Add(nt.GenerateBitset(writer));

			vc.Put("bitsets", bitsetList);

			writer.ExpandTemplate("Grammar.Bitsets", vc);
		}

		/// <summary>
		/// Chooses how to test the current token against a set. A bitset is used only when the
		/// target supports optimized lookahead and the plain terminals, those without a checking
		/// method, number at least TokenBitsetThreshold. With a threshold of 4, five plain
		/// terminals and one special one give a bitset test for the five OR'ed with an Expect call
		/// for the special one. Below the threshold, everything is compared one by one.
		/// </summary>
		public string GenerateTermSetCheck(HashSet<TerminalOccurrence> termset, CodeWriter printer, bool checkEof)
		{
			if (TargetLanguage.GetTargetLanguageInfo().IsOptimizedLookaheadSupported() &&
                NoSpecialCheckingTerminals(termset) >= Options.TokenBitsetThreshold)
			{
			    if (NoSpecialCheckingTerminals(termset) == termset.Count)
			    {
			        return GenerateTermSetCheckUsingBitset(termset, printer, checkEof);
                }

                var specialCheckingTerminals = new HashSet<TerminalOccurrence>();
			    var simpleTerminals = new HashSet<TerminalOccurrence>();

			    foreach (var terminal in termset)
			    {
			        if (terminal.GetCheckingMethod() == null)
			            simpleTerminals.Add(terminal);
			        else
			            specialCheckingTerminals.Add(terminal);
			    }

			    return  GenerateTermSetCheckUsingBitset(simpleTerminals, printer, checkEof) + 
                                                Environment.NewLine + "|| " +
			            GenerateTermSetCheckUsingEquality(specialCheckingTerminals, printer);
			}

			return GenerateTermSetCheckUsingEquality(termset, printer);
		}

        /// <summary>
        /// Sorts the occurrences so the output is stable, then emits either "tokenType ==
        /// &lt;fq&gt;.&lt;type&gt;" or a call named Lookahead or Expect plus the checking method.
        /// The fake custom-lookahead terminal selects Lookahead. Entries are joined with "\n||". An
        /// empty set yields an empty token list.
        /// </summary>
        private string GenerateTermSetCheckUsingEquality(HashSet<TerminalOccurrence>  termset, CodeWriter printer)
        {
            var vc = new VelocityContext();
            var tokenChecks = new List<string>();

            var list = termset.ToList();
            list.Sort(( a,  b) => a.CompareTo(b));

            for (var i = 0; i < list.Count; i++)
            {
                var term = list[i];
                string  s;
                if (term.GetCheckingMethod() == null)
                {
                    s = "tokenType == " + Options.GetTokenTypeFqName() + "." + term.GetTerminal()
                        .GetElementType();
                }
                else
                {
                    s = ((term.GetTerminal().Name == TerminalOccurrence.FakeTerminalNameForCustomLookahead)
                            ? "Lookahead"
                            : "Expect") + term.GetCheckingMethod() + "()";
                }
                if (i != list.Count - 1)
                    s += "\n|| ";

                tokenChecks.Add(s);
            }

            vc.Put("tokens", tokenChecks);
            return printer.ExpandTemplateToString("Grammar.TermSetCheck", vc);
        }

        /// <summary>
        /// checkEof is passed through to the template; lookahead checks pass true and not-in-follow
        /// checks pass false.
        /// </summary>
        private string GenerateTermSetCheckUsingBitset(HashSet<TerminalOccurrence> termset, CodeWriter printer, bool checkEof)
        {
            var vc = new VelocityContext();
            var bitset = GetNodeSet().GenerateTokenBitset(printer, termset);

            vc.Put("checkEOF", checkEof ? "yes" : "no");
            vc.Put("bitset", bitset);

            return printer.ExpandTemplateToString("Grammar.BitsetTermSetCheck", vc);
        }

        private bool HasSpecialCheckingTerminals(HashSet<TerminalOccurrence> termset)
        {
            foreach (var terminalOccurrence in termset)
            {
                if (terminalOccurrence.GetCheckingMethod() != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Despite the name, this counts the terminals that have no checking method, which are the
        /// ones a bitset can test.
        /// </summary>
        private int NoSpecialCheckingTerminals(HashSet<TerminalOccurrence> termset)
        {
            int count = 0;
            foreach (var terminalOccurrence in termset)
            {
                if (terminalOccurrence.GetCheckingMethod() == null)
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Collects distinct derivation chains. Paths is a set, so chains that compare equal entry
        /// by entry are stored once.
        /// </summary>
        public class DerivationInfo
        {
            public DerivationInfo()
            {
                Paths = new HashSet<Derivation>();
            }

            private HashSet<Derivation> Paths { get; }

            /// <summary>
            /// The search pushes edges from the target upward and the stack enumerates from top to
            /// bottom, so iterating from index 0 walks from the root edge down to the target. Once a
            /// multiple rule is crossed, every later public nonterminal entry is flagged as composite.
            /// </summary>
            public void AddPath(Stack<GrammarEdge> path)
            {
                // construct path info
                var derivationPath = new List<Derivation.DerivationEntry>();
                var isLastComposite = false;
                // ElementAt(i) enumerates the stack from the top each time, so building one path
                // costs quadratic time in the path length.
                for (var i = 0; i < path.Count; i++)
                {
                    var node = path.ElementAt(i).GetStart();

                    var nt = node as Nonterminal;
                    if (nt != null)
                    {
                        // Private and interface nonterminals are left out of the recorded chain,
                        // but a multiple rule anywhere above still marks the entries that come
                        // after it.
                        if (!nt.IsPrivate && !nt.IsInterface)
                            derivationPath.Add(new Derivation.DerivationEntry(nt, isLastComposite));
                    }
                    else
                    {
                        if (((Rule) node).IsMultiple())
                            isLastComposite = true;
                    }
                }

                Paths.Add(new Derivation(derivationPath));
            }
        }
        
        /// <summary>
        /// An ordered chain of derivation entries whose equality and hash are defined by its
        /// entries in order.
        /// </summary>
        public class Derivation
        {
            private List<DerivationEntry> Path { get; }

            public Derivation(List<DerivationEntry> path)
            {
                Path = path;
            }

            public class DerivationEntry
            {
                private readonly bool myIsMultiple;

                private readonly Nonterminal myNonterminal;

                public DerivationEntry(Nonterminal nt, bool isMultiple)
                {
                    myNonterminal = nt;
                    myIsMultiple = isMultiple;
                }

                /// <summary>
                /// Entries are equal when they refer to the same nonterminal instance and agree on
                /// the multiple flag.
                /// </summary>
                public override bool Equals(object o)
                {
                    var otherDE = o as DerivationEntry;
                    if (otherDE == null)
                        return false;

                    return otherDE.myNonterminal == myNonterminal && otherDE.myIsMultiple == myIsMultiple;
                }

                /// <summary>
                /// Combines the nonterminal's hash with the flag; for example, a hash of 7 gives
                /// 203 when the flag is false and 204 when it is true.
                /// </summary>
                public override int GetHashCode()
                {
                    var accumulator = myNonterminal.GetHashCode();
                    accumulator = 29 * accumulator + (myIsMultiple ? 1 : 0);
                    return accumulator;
                }
            }

            /// <summary>
            /// Compares the counts first, then the entries pairwise in order; two empty chains are
            /// equal.
            /// </summary>
            public override bool Equals(object o)
            {
                var otherPath = o as Derivation;
                if (otherPath == null)
                    return false;

                if (otherPath.Count != Count)
                    return false;

                using (var e1 = Path.GetEnumerator())
                {
                    using (var e2 = otherPath.Path.GetEnumerator())
                    {
                        while (e1.MoveNext() && e2.MoveNext())
                        {
                            var item1 = e1.Current;
                            var item2 = e2.Current;

                            if (!item1.Equals(item2))
                                return false;
                        }
                        return true;
                    }
                }
            }

            /// <summary>
            /// Polynomial hash over the entries in order; entries hashing to h1 and h2 give 29 * h1
            /// + h2, so the same entries in another order usually hash differently.
            /// </summary>
            public override int GetHashCode()
            {
                var result = 0;
                foreach (var entry in Path)
                    result = 29 * result + entry.GetHashCode();
                return result;
            }

            private int Count => Path.Count;
        }

        /// <summary>
        /// Depth-first walk backwards from a target node along in-edges. myCurrPath holds the edges
        /// of the current branch, and each time a node with no in-edges is reached, the whole
        /// branch is recorded as one derivation.
        /// </summary>
        private class DerivationFinder
        {
            private readonly DerivationInfo myDerivationInfo;
            private readonly Stack<GrammarEdge> myCurrPath = new Stack<GrammarEdge>();
            private readonly GrammarNode myTarget;

            public DerivationFinder(GrammarNode target, DerivationInfo di)
            {
                myTarget = target;
                myDerivationInfo = di;
            }

            /// <summary>
            /// Push and pop bracket the recursion, so the stack always holds exactly the edges from
            /// the current node down to the target.
            /// </summary>
            private void FindDerivationsThrough(GrammarEdge edge)
            {
                myCurrPath.Push(edge);
                FindAllDerivations(edge);
                myCurrPath.Pop();
            }

            public void FindAllDerivations()
            {
                foreach (var edge in myTarget.GetInEdges())
                {
                    FindDerivationsThrough(edge);
                }
            }

            /// <summary>
            /// Reaching a node with no in-edges means a root was found, and the stack is recorded
            /// as it is. Edges already on the stack are skipped, which stops the walk from looping
            /// on cycles. A node whose only in-edges are all on the stack records nothing.
            /// </summary>
            private void FindAllDerivations(GrammarEdge currEdge)
            {
                var inEdges = currEdge.GetStart().GetInEdges();

                if (!inEdges.Any())
                {
                    // new path to direct derivation
                    myDerivationInfo.AddPath(myCurrPath);
                    return;
                }

                foreach (var inEdge in inEdges)
                {
                    if (myCurrPath.Contains(inEdge))
                        continue;
                    
                    FindDerivationsThrough(inEdge);
                }
            }
        }

        /// <summary>
        /// Returns every recorded chain from root nodes down to the given node; a node with no
        /// in-edges yields no chains.
        /// </summary>
        public DerivationInfo FindAllDerivations(GrammarNode to)
		{
			var di = new DerivationInfo();
			var df = new DerivationFinder(to, di);
			df.FindAllDerivations();

			return di;
		}

		/// <summary>
		/// An empty path is accepted without checks. Otherwise, if the first element names the
		/// start nonterminal and a role it has, the path is read top-down from the start; if not,
		/// it is read bottom-up, with the start nonterminal as the child below the first element.
		/// </summary>
		public static void ValidatePath(Nonterminal startNonterminal, Path path, Diagnostics diagnostics)
		{
			Nonterminal prevNt = null;
			Nonterminal prev = null;
			if (!path.PathElements.Any())
				return;

			var pathElem = path.PathElements.First();
			var currDirectionUp = true;
			if (startNonterminal.GetRoleByConstantName(pathElem.ChildRole) != null
				&& startNonterminal.Equals(pathElem.Nonterminal))
			{
				currDirectionUp = false;
			}
			if (currDirectionUp)
				prev = startNonterminal;

			var pathAsArray = path.GetPathAsArray();
			if (!ValidatePath(diagnostics, pathAsArray, prevNt, currDirectionUp, prev))
				diagnostics.AddError(startNonterminal, "Path " + path
				                                       + " declared in nonterminal " + startNonterminal.Name + " is invalid");
		}

		/// <summary>
		/// Walks the elements. A level-up element is allowed only in first position. Two
		/// consecutive elements naming the same nonterminal switch from bottom-up to top-down.
		/// Bottom-up, a role is chosen whose type is a supertype of the nonterminal below;
		/// top-down, its type must be a supertype of the next element's nonterminal, and the last
		/// element takes the first role with that name. Returns false at the first element that
		/// cannot be matched, after recording the reason.
		/// </summary>
		private static bool ValidatePath(Diagnostics diagnostics, PathElem[] pathAsArray, Nonterminal prevNt,
			bool currDirectionUp, Nonterminal prev)
		{
			for (var i = 0; i < pathAsArray.Length; i++)
			{
				var pathElem = pathAsArray[i];
				var nonterminal = pathElem.Nonterminal;
				if (nonterminal == null)
				{
					if (i != 0)
						return false;
					continue;
				}

				// A repeated nonterminal is the turning point of the path, where the walk stops
				// climbing toward the parent and starts descending.
				if (prevNt != null && prevNt.Equals(nonterminal))
				{
					currDirectionUp = false;
					prev = null;
				}

				Role currRole = null;
				var roleAlternatives = nonterminal.GetRolesByConstantName(pathElem.ChildRole);
				if (!roleAlternatives.Any())
				{
					diagnostics.AddError("Can't find role " + StringUtil.Quote(pathElem.ChildRole + " in nonterminal " + StringUtil.Quote(nonterminal.Name))
						);
					return false;
				}

				foreach (var role in roleAlternatives)
				{
					var type = role.GetNonterminal();
					if (currDirectionUp)
					{
						if (type == null || !type.IsSuperNonterminalFor(prev))
						{
							continue;
						}
						currRole = role;
						break;
					}
					// Top-down, every element but the last is checked against the next element's
					// nonterminal; a role with no nonterminal type records an error and stops the
					// search, which leaves currRole null.
					if (i < pathAsArray.Length - 1)
					{
						var nextPathElem = pathAsArray[i + 1];
						if (type == null)
						{
							diagnostics.AddError(role.Rule, "Can't find nonterminal used in role " + StringUtil.Quote(role.ConstantName));
							break;
						}
						if (!type.IsSuperNonterminalFor(nextPathElem.Nonterminal))
						{
							continue;
						}
						currRole = role;
						break;
					}
					currRole = role;
					break;
				}
				if (currRole == null)
				{
					if (currDirectionUp)
					{
						diagnostics.AddError("Can't find child role " + StringUtil.Quote(pathElem.ChildRole) + " in nonterminal "
							+ StringUtil.Quote(nonterminal.Name) + ". The type of this role must be c super-type for nonterminal "
							+ StringUtil.Quote(prev.Name) + " on bottom-up path");
					}
					else if (i < pathAsArray.Length - 1)
					{
						var nextPathElem = pathAsArray[i + 1];
						diagnostics.AddError("Can't find child role " + StringUtil.Quote(pathElem.ChildRole) + " in nonterminal "
							+ StringUtil.Quote(nonterminal.Name) + ". The type of this role must be super-type for nonterminal "
							+ StringUtil.Quote(nextPathElem.Nonterminal.Name) + " on top-down path");
					}
					return false;
				}
				// Bottom-up, the element just matched becomes the child of the next one; top-down,
				// the role's type becomes the parent that the next element must fit under.
				var currType = currRole.GetNonterminal();
				if (currDirectionUp)
				{
					prev = nonterminal;
				}
				else
				{
					prev = currType;
				}
				prevNt = nonterminal;
			}
			return true;
		}

		/// <summary>
		/// Unsupported targets get only a diagnostic.
		/// </summary>
		public void GenerateTests(CodeWriter writer)
		{
		    // The unsupported-target error is recorded, and no template is expanded.
		    if (!TargetLanguage.GetTargetLanguageInfo().IsTestsGenerationSupported())
		    {
		        myDiagnostics.AddError("Tests generation" + myDiagnostics.GetUnsupportedSuffix());
		        return;
		    }

            var vc = new VelocityContext();
			var testList = new List<string>();
			foreach (var nt in GetNonterminals())
			{
				// Tests are generated only for public, non-auxiliary nonterminals that have an
				// interface.
				if (nt.IsPrivate || nt.IsAuxiliary() || nt.IsNoInterface)
					continue;
				testList.Add(nt.GenerateTest(writer));
			}
			vc.Put("testlist", testList);
			vc.Put("stubpackage", Options.PsiStubsPackageName);
			writer.ExpandTemplate("Test", vc);
		}

		/// <summary>
		/// Writes every message accumulated in myErrorMessages, so it yields the complete list only
		/// after the parser and error handlers have been generated.
		/// </summary>
		public void GenerateErrorMessages(CodeWriter writer)
		{
			var vc = new VelocityContext();
			vc.Put("package", Options.ParserPackage);
			vc.Put("messages", myErrorMessages);
			writer.ExpandTemplate("Grammar.ErrorMessages", vc);
		}

		/// <summary>
		/// Passes the unsorted dictionary values, unlike the other generators, which use the sorted
		/// list.
		/// </summary>
		public void AddAllFirstBitsets(CodeWriter writer)
		{
			myNodeSet.AddAllFirstBitsets(writer, myNonTerminals.Values);
		}

		/// <summary>
		/// Each public, non-auxiliary, non-interface nonterminal may contribute several creators,
		/// and all of them go into one flat list.
		/// </summary>
		public void GenerateParentFactory(CodeWriter writer)
		{
			var vc = new VelocityContext();
			var creatorsList = new List<string>();
			foreach (var nt in GetNonterminals())
			{
				if (nt.IsPrivate || nt.IsAuxiliary() || nt.IsInterface)
					continue;
				creatorsList.AddAll(nt.GenerateParentCreators(writer));
			}
			vc.Put("creators", creatorsList);
			vc.Put("stubpackage", Options.PsiStubsPackageName);
			writer.ExpandTemplate("ParentFactory", vc);
		}

		/// <summary>
		/// Names one generated empty-array constant. Equality, hashing and ordering all use only
		/// the variable name derived from the type, so two types that map to the same name produce
		/// one constant.
		/// </summary>
		private class EmptyArray : IComparable
		{
			private readonly string myName;
			private readonly INamedValueType myType;

			public EmptyArray(INamedValueType type)
			{
				myType = type;
				myName = NamedValueTypeUtil.GetVariableName(myType);
			}

			public int CompareTo(object o)
			{
				var right = (EmptyArray) o;
				return string.Compare(GetName(), right.GetName(), StringComparison.Ordinal);
			}

			private string GetName()
			{
				return myName;
			}

			public override bool Equals(object o)
			{
				if (this == o) return true;
				var that = o as EmptyArray;
				if (that == null) return false;

				return myName.Equals((that.myName));
			}

			public override int GetHashCode()
			{
				return myName.GetHashCode();
			}

			public override string ToString()
			{
				return "EmptyArray:" + myName;
			}
		}

		/// <summary>
		/// Adds one array per public, non-auxiliary nonterminal type, a second for its semantic
		/// type when it has one, and three fixed root and token types. It then removes duplicates
		/// by name through a HashSet and sorts the result by name so the output order is stable.
		/// </summary>
		public void GenerateEmptyArrays(CodeWriter writer)
		{
			var vc = new VelocityContext();
			var emptyArrays = new List<EmptyArray>();
			vc.Put("stubpackage", Options.PsiInterfacePackageName);

			foreach (var nonterminal in GetNonterminals())
			{
				if (nonterminal.IsPrivate || nonterminal.IsAuxiliary())
					continue;
				var nonSemanticType = NonterminalNamedValueType.CreateTypeForSymbol(nonterminal, false);
				emptyArrays.Add(new EmptyArray(nonSemanticType));
				if (nonterminal.HasSemanticInterface())
				{
					var semanticType = NonterminalNamedValueType.CreateTypeForSymbol(nonterminal, true);
					emptyArrays.Add(new EmptyArray(semanticType));
				}
			}
			emptyArrays.Add(new EmptyArray(TerminalNamedValueType.TOKEN_TYPE));
			emptyArrays.Add(new EmptyArray(NamedValueTypeConsts.SOURCE_ROOT_TYPE));
			emptyArrays.Add(new EmptyArray(NamedValueTypeConsts.SEMANTIC_ROOT_TYPE));

			var uniqueList = new List<EmptyArray>(new HashSet<EmptyArray>(emptyArrays));
			uniqueList.Sort((a, b) => a.CompareTo(b));
			vc.Put("arrays", uniqueList);
			writer.ExpandTemplate("EmptyArrays", vc);
		}

		/// <summary>
		/// An ordered list of role steps with a reading direction. Inverting keeps the elements and
		/// flips the direction, which changes LastElement and the order Split reads them in.
		/// </summary>
		public class Path
		{
			private readonly bool myIsLeftToRight;

			public Path(List<PathElem> path, bool isLeftToRight)
			{
				PathElements = path;
				myIsLeftToRight = isLeftToRight;
			}

			public Path(PathElem pathElem)
			{
				PathElements = new List<PathElem>();
				PathElements.Add(pathElem);
				myIsLeftToRight = true;
			}

			public List<PathElem> PathElements { get; }

		    public Path Invert()
			{
				// The element list is copied, so later changes to one path's list do not affect
				// the other.
				return new Path(new List<PathElem>(PathElements), !myIsLeftToRight);
			}

			public override string ToString()
			{
				var result = new StringBuilder();
				result.Append("<");
				var isFirst = true;
				foreach (var pathElem in PathElements)
				{
					if (!isFirst)
						result.Append(",");
					result.Append(pathElem);
					isFirst = false;
				}
				result.Append(">");
				return result.ToString();
			}

			/// <summary>
			/// Splits the path into a bottom-up head and a top-down tail, reading in the path's
			/// direction. The tail begins at the first element whose nonterminal repeats the
			/// previous one, or at once if a left-to-right path starts at startNonterminal.
			/// Level-up elements are dropped from both parts. For example, &lt;A:x,B:y,B:z,C:w&gt;
			/// gives head &lt;A:x,B:y&gt; and tail &lt;B:z,C:w&gt;. An empty path returns itself
			/// and a null tail.
			/// </summary>
			public Tuple<Path, Path> Split(Nonterminal startNonterminal)
			{
				if (!PathElements.Any())
					return new Tuple<Path, Path>(this, null);
				Nonterminal prev = null;
				var head = new List<PathElem>();
				var tail = new List<PathElem>();
				var isTailStarted = true;
				if (myIsLeftToRight)
				{
					var first = PathElements[0];
					if (first.Nonterminal != null && first.Nonterminal.Equals(startNonterminal))
					{
						isTailStarted = false;
					}

					foreach (var elem in PathElements)
					{
						if (elem.Nonterminal != null)
						{
							if (elem.Nonterminal.Equals(prev))
								isTailStarted = false;
							if (isTailStarted)
								head.Add(elem);
							else
								tail.Add(elem);
							prev = elem.Nonterminal;
						}
					}
				}
				else
				{
					// A right-to-left path is read from its end, so the head and tail lists are
					// built in reverse of the stored order.
					for (var i = PathElements.Count - 1; i >= 0; i--)
					{
						var elem = PathElements[i];
						if (elem.Nonterminal != null)
						{
							if (elem.Nonterminal.Equals(prev))
								isTailStarted = false;
							if (isTailStarted)
								head.Add(elem);
							else
								tail.Add(elem);
							prev = elem.Nonterminal;
						}
					}
				}
				return new Tuple<Path, Path>(new Path(head, myIsLeftToRight), new Path(tail, myIsLeftToRight));
			}

			/// <summary>
			/// The element at the reading end: the last one left to right, the first one otherwise.
			/// An empty path throws ArgumentOutOfRangeException.
			/// </summary>
			public PathElem LastElement
			{
				get { return myIsLeftToRight ? PathElements[PathElements.Count - 1] : PathElements[0]; }
			}


			public PathElem[] GetPathAsArray()
			{
				return PathElements.ToArray();
			}
		}

		/// <summary>
		/// One step of a path: a nonterminal and a child role name. A null nonterminal means one
		/// level up and prints as "/".
		/// </summary>
		public class PathElem
		{
			public const string LEVEL_UP = "/";

			public PathElem(Nonterminal nt, string childRole)
			{
				Nonterminal = nt;
				ChildRole = childRole;
			}

			public Nonterminal Nonterminal { get; }

		    public string ChildRole { get; }

		    public override string ToString()
			{
				if (Nonterminal == null)
					return LEVEL_UP;
				return Nonterminal.Name + ":" + ChildRole;
			}
		}

		/// <summary>
		/// Supplies the pieces of parser code that nonterminals request while generating their
		/// parse methods: token-type access, lookahead and follow checks, token matches and error
		/// reporting. It writes generated error messages back into the owning grammar's lists.
		/// </summary>
		class GrammarGeneratorHelper : IGeneratorHelper
		{
			private readonly Grammar myGrammar;
			/// <summary>
			/// Messages naming one or two expected symbols get the "expected" flag in the resource
			/// template; longer lists do not.
			/// </summary>
			private const int MAX_EXPECTED_SYMBOLS = 2;

			public GrammarGeneratorHelper(Grammar grammar)
			{
				myGrammar = grammar;
			}

			public string GenerateGetTokenType(CodeWriter printer)
			{
				if (ourGetTokenType == null)
				{
					ourGetTokenType = printer.ExpandTemplateToString("GetTokenType", new VelocityContext());
				}
				return ourGetTokenType;
			}

			public string GenerateLookaheadCheck(HashSet<TerminalOccurrence> first, CodeWriter printer)
			{
				return myGrammar.GenerateTermSetCheck(first, printer, true);
			}

			/// <summary>
			/// The "follow" flag is "no" for an empty set, but the check text is still generated
			/// for it.
			/// </summary>
			public string GenerateNotInFollowCheck(HashSet<TerminalOccurrence> follow, CodeWriter printer,
				bool withContextFollow)
			{
				var vc = new VelocityContext();
				vc.Put("follow", follow.Any() ? "yes" : "no");
				vc.Put("followcheck", myGrammar.GenerateTermSetCheck(follow, printer, false));
				vc.Put("contextfollow", withContextFollow ? "yes" : "");
				return printer.ExpandTemplateToString("Grammar.NotInFollowCheck", vc);
			}

			/// <summary>
			/// A null specialChecking produces a plain token-type match carrying an escaped, quoted
			/// error message; otherwise the special-checking template is used and no message is
			/// built here.
			/// </summary>
			public string GenerateMatch(Terminal terminal, string specialChecking, CodeWriter printer)
			{
				var vc = new VelocityContext();
				if (specialChecking == null)
				{
					vc.Put("tokentype", myGrammar.Options.GetTokenTypeFqName());
					vc.Put("termtype", terminal.GetElementType());
					vc.Put("errmsg", "\"" + NonterminalUtil.EscapeStringCharacters(terminal.GetErrorMessageText(printer)) + "\"");
					return printer.ExpandTemplateToString("Grammar.Match", vc);
				}
				vc.Put("specialChecking", specialChecking);
				return printer.ExpandTemplateToString("Grammar.Match.Special", vc);
			}

			public string GenerateSkipErrorToken(CodeWriter outputStream)
			{
				return outputStream.ExpandTemplateToString("Grammar.SkipErrorToken", null);
			}

			/// <summary>
			/// With PropagateExpectedTokenTypes off, only a message is produced; with it on, the
			/// expected tokens are also passed to the generated error.
			/// </summary>
			public string GenerateFollowsFailure(TerminalSet expectedTerminals, CodeWriter outputStream)
			{
				var terms = expectedTerminals.GetTerminals();
				if (!myGrammar.Options.PropagateExpectedTokenTypes)
					return GenerateSyntaxError("FollowsFailure", terms, outputStream, false);
				return GenerateUnexpectedTokenError("FollowsFailure", terms, expectedTerminals.TerminalOccurrences
					, outputStream, false);
			}

			/// <summary>
			/// Reduces occurrences to their distinct terminals for the message, while the
			/// occurrences themselves are used to build the expected-token value.
			/// </summary>
			public string GenerateUnmatchedToken(HashSet<TerminalOccurrence> expectedTerminals, CodeWriter outputStream,
				bool discardResult)
			{
				var symbols = new HashSet<Symbol>();
				foreach (var occurrence in expectedTerminals)
				{
					symbols.Add(occurrence.GetTerminal());
				}
				if (!myGrammar.Options.PropagateExpectedTokenTypes)
					return GenerateSyntaxError("UnexpectedToken", symbols, outputStream, discardResult);
				return GenerateUnexpectedTokenError("UnexpectedToken", symbols, expectedTerminals, outputStream, discardResult);
			}

			/// <summary>
			/// Nonterminals in the expected list are expanded into their FIRST sets for the token
			/// value, but they keep their own names in the message.
			/// </summary>
			public string GenerateUnmatchedToken(IReadOnlyCollection<Symbol> expectedSymbols, CodeWriter outputStream, bool discardResult)
			{
				if (!myGrammar.Options.PropagateExpectedTokenTypes)
					return GenerateSyntaxError("UnexpectedToken", expectedSymbols, outputStream, discardResult);
				var terminalOccurrences = new HashSet<TerminalOccurrence>();
				foreach (var symbol in expectedSymbols)
				{
					var terminal = symbol as Terminal;
					if (terminal != null)
					{
						terminalOccurrences.Add(new TerminalOccurrence(terminal));
					}
					else
					{
						((Nonterminal) symbol).First(terminalOccurrences);
					}
				}

				return GenerateUnexpectedTokenError("UnexpectedToken", expectedSymbols, terminalOccurrences, outputStream,
				                                    discardResult);
			}

			public string GenerateNonterminalParserName(Nonterminal nt, CodeWriter printer)
			{
				return nt.GetParserFunctionName();
			}

            /// <summary>
            /// With any special-checking terminal there is no token value (null, not a bitset). A
            /// single terminal gives its fully qualified constant; any other count, including zero,
            /// gives a generated bitset.
            /// </summary>
            private string GetExpectedTokens(CodeWriter codeWriter, HashSet<TerminalOccurrence> terminalOccurrences, out bool isBitset)
            {
                if (myGrammar.HasSpecialCheckingTerminals(terminalOccurrences))
                {            
                    isBitset = false;
                    return null;
                }

			    switch (terminalOccurrences.Count)
			    {
			        case 1:
			            isBitset = false;
			            return myGrammar.Options.GetTokenTypeFqName() + "." + terminalOccurrences.First().GetTerminal()
			                .GetElementType();
			        default:
			            isBitset = true;
			            return myGrammar.GetNodeSet().GenerateTokenBitset(codeWriter, terminalOccurrences);
			    }
			}

			/// <summary>
			/// Builds the error-raising code with both the expected-token value and the message;
			/// GenerateErrorMessage may also write an "id" into vc.
			/// </summary>
			private string GenerateUnexpectedTokenError(string exceptionName,
			                                  IEnumerable<Symbol> expectedSymbols,
			                                  HashSet<TerminalOccurrence> expectedTerminals,
			                                  CodeWriter outputStream, bool discardResult)
			{
				var vc = new VelocityContext();
				vc.Put("discardResult", discardResult ? "yes" : "");
				vc.Put("exception", exceptionName);
                bool isBitset;
			    var expectedTokens = GetExpectedTokens(outputStream, expectedTerminals, out isBitset);
                vc.Put("expectedTokens", expectedTokens);
				vc.Put("isBitset", isBitset ? "yes" : "no");

				vc.Put("errmsg", GenerateErrorMessage(expectedSymbols, outputStream, vc));
				return outputStream.ExpandTemplateToString("Grammar.UnexpectedTokenError", vc);
			}

			private string GenerateSyntaxError(string exceptionName, IEnumerable<Symbol> expectedSymbols, CodeWriter outputStream,
				bool discardResult)
			{
				var vc = new VelocityContext();
				vc.Put("discardResult", discardResult ? "yes" : "");
				vc.Put("exception", exceptionName);
				vc.Put("errmsg", GenerateErrorMessage(expectedSymbols, outputStream, vc));
				return outputStream.ExpandTemplateToString("Grammar.SyntaxError", vc);
			}

			/// <summary>
			/// Joins the symbols' message texts in ordinal order as "a or b expected"; a null list
			/// gives "Unexpected token". On targets with resources, it also stores a resource
			/// message whose id is the current count of stored messages, so ids run 0, 1, 2 in
			/// generation order, and it puts the same id into vc for the calling template.
			/// </summary>
			private string GenerateErrorMessage(IEnumerable<Symbol> expectedSymbols, CodeWriter outputStream, VelocityContext vc)
			{
				var result = new StringBuilder();
				if (expectedSymbols != null)
				{
					// The sequence is enumerated here and again below, so the caller must pass one
					// that can be enumerated repeatedly.
					myGrammar.myAllExpectedSymbols.AddAll(expectedSymbols);

					var expectedSymbolNames = new List<string>();
					foreach (var symbol in expectedSymbols)
					{
						expectedSymbolNames.Add(symbol.GetErrorMessageText(outputStream));
					}
					expectedSymbolNames.Sort((a, b) => string.Compare(a, b, StringComparison.Ordinal));
					for (var i = 0; i < expectedSymbolNames.Count; i++)
					{
						var symbolName = expectedSymbolNames[i];
						result.Append(symbolName);
						if (i != expectedSymbolNames.Count - 1)
							result.Append(" or ");
					}
					result.Append(" expected");

					if (TargetLanguage.GetTargetLanguageInfo().AreResourcesSupported())
					{
						var vc2 = new VelocityContext();
						var expectedSymbolsText = new StringBuilder();
						for (var i = 0; i < expectedSymbolNames.Count; i++)
						{
							var symbolName = expectedSymbolNames[i];
							expectedSymbolsText.Append(symbolName);
							// The resource form joins names with plain commas, unlike the " or "
							// text used for the message.
							if (i != expectedSymbolNames.Count - 1)
								expectedSymbolsText.Append(",");
						}
						vc2.Put("expectedSymbols", expectedSymbolsText);
					    var count = expectedSymbolNames.Count;
						vc2.Put("expected", count > 0 && count <= MAX_EXPECTED_SYMBOLS ? "yes" : "");
						var currIndex = myGrammar.myErrorMessages.Count.ToString();

						vc2.Put("id", currIndex);
						vc.Put("id", currIndex);
						vc2.Put("parserMessages", myGrammar.Options.ParserMessagesClass);
						var exceptionMessage = outputStream.ExpandTemplateToString("Parser.GetErrorMessage", vc2);
						myGrammar.myErrorMessages.Add(exceptionMessage);
					}
				}
				else
					result.Append("Unexpected token");

				return result.ToString();
			}
		}

	}
}
