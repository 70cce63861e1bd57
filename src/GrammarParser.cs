using System;
using System.Collections.Generic;
using System.Linq;
using antlr;
using antlr.collections.impl;
using JetBrains.MelbeTra.PsiGen;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Multilevel;
using JetBrains.MelbeTra.PsiGen.Output;
using JetBrains.MelbeTra.PsiGen.Rules;

public 	class GrammarParser : antlr.LLkParser
{
	/// <summary>
	/// These values are compared against LA(1), so the token stream given to the parser must number
	/// its tokens the same way. They also index tokenNames_ and the bits of tokenSet_0_ and
	/// tokenSet_1_.
	/// </summary>
	public const int EOF = 1;
	public const int NULL_TREE_LOOKAHEAD = 3;
	public const int LITERAL_options = 4;
	public const int LBRACE = 5;
	public const int LITERAL_parserClassName = 6;
	public const int EQ = 7;
	public const int STRING_LITERAL = 8;
	public const int SEMI = 9;
	public const int LITERAL_acceptModifier = 10;
	public const int LITERAL_namespaceImports = 11;
	public const int LITERAL_parserPackage = 12;
	public const int LITERAL_psiInterfacePackageName = 13;
	public const int LITERAL_tokenTypePackageName = 14;
	public const int LITERAL_psiStubsPackageName = 15;
	public const int LITERAL_psiStubsBaseClass = 16;
	public const int LITERAL_tokenTypeBeforeFirst = 17;
	public const int LITERAL_tokenTypeFirst = 18;
	public const int LITERAL_tokenTypeLast = 19;
	public const int LITERAL_elementTypeBeforeFirst = 20;
	public const int LITERAL_tokenClassName = 21;
	public const int LITERAL_tokenTypeClassName = 22;
	public const int LITERAL_tokenTypeBaseIndex = 23;
	public const int INT_LITERAL = 24;
	public const int LITERAL_elementTypePrefix = 25;
	public const int LITERAL_visitorClassName = 26;
	public const int LITERAL_visitorMethodSuffix = 27;
	public const int LITERAL_visitorSuperClassName = 28;
	public const int LITERAL_customImplPackage = 29;
	public const int LITERAL_customInterfacePackage = 30;
	public const int LITERAL_defaultErrorHandling = 31;
	public const int LITERAL_disableReflection = 32;
	public const int LITERAL_parserTargetSubdir = 33;
	public const int LITERAL_tokenTypeTargetSubdir = 34;
	public const int LITERAL_psiInterfacesTargetSubdir = 35;
	public const int LITERAL_psiStubsTargetSubdir = 36;
	public const int LITERAL_testTargetSubdir = 37;
	public const int LITERAL_semanticVisitorClassName = 38;
	public const int LITERAL_hierarchicalSemanticVisitorClassName = 39;
	public const int LITERAL_separateHierarchies = 40;
	public const int LITERAL_tokenBitsetThreshold = 41;
	public const int LITERAL_suppressVisitor = 42;
	public const int LITERAL_elementTypeBaseClass = 43;
	public const int LITERAL_publicChildRolePrefix = 44;
	public const int LITERAL_publicChildRoleClass = 45;
	public const int LITERAL_generateWorkingPsi = 46;
	public const int LITERAL_parserMessagesClass = 47;
	public const int RBRACE = 48;
	public const int LITERAL_paths = 49;
	public const int IDENT = 50;
	public const int LITERAL_interfaces = 51;
	public const int DOT = 52;
	public const int LITERAL_token = 53;
	public const int LITERAL_private = 54;
	public const int LITERAL_abstract = 55;
	public const int LITERAL_interface = 56;
	public const int LITERAL_errorhandling = 57;
	public const int LITERAL_noerrorhandling = 58;
	public const int COMMA = 59;
	public const int LBRACKET = 60;
	public const int RBRACKET = 61;
	public const int COLON = 62;
	public const int LT_token = 63;
	public const int SLASH = 64;
	public const int GT = 65;
	public const int LITERAL_get = 66;
	public const int LITERAL_methodName = 67;
	public const int LITERAL_path = 68;
	public const int LITERAL_isCached = 69;
	public const int LITERAL_returnType = 70;
	public const int LITERAL_hidden = 71;
	public const int LITERAL_extras = 72;
	public const int LITERAL_customImpl = 73;
	public const int LITERAL_customInterface = 74;
	public const int LITERAL_customVisit = 75;
	public const int LITERAL_customNavigator = 76;
	public const int LITERAL_customConstructor = 77;
	public const int LITERAL_customToString = 78;
	public const int LITERAL_firstBitset = 79;
	public const int LITERAL_inheritableImpl = 80;
	public const int LITERAL_interfaceName = 81;
	public const int LITERAL_elementType = 82;
	public const int LITERAL_elementTypeSet = 83;
	public const int LITERAL_stubBase = 84;
	public const int LITERAL_fakeStub = 85;
	public const int LITERAL_result = 86;
	public const int LITERAL_multilevel = 87;
	public const int LPAREN = 88;
	public const int RPAREN = 89;
	public const int LITERAL_interfaceBaseName = 90;
	public const int LITERAL_customFollows = 91;
	public const int LITERAL_customParseFunction = 92;
	public const int LITERAL_noInternalParseFunction = 93;
	public const int LITERAL_hasSemanticInterface = 94;
	public const int LITERAL_noInterface = 95;
	public const int LITERAL_parsingContext = 96;
	public const int LITERAL_expectedSymbol = 97;
	public const int LITERAL_overrideGetters = 98;
	public const int LITERAL_righta = 99;
	public const int PLUS = 100;
	public const int MINUS = 101;
	public const int BAR = 102;
	public const int LITERAL_LIST = 103;
	public const int LITERAL_SEP = 104;
	public const int STAR = 105;
	public const int QUESTION_QUESTION = 106;
	public const int QUESTION = 107;
	public const int EXCLAMATION = 108;
	public const int AT = 109;
	public const int SHARP = 110;
	public const int ANTIAP = 111;
	public const int AMPERSAND = 112;
	public const int LITERAL_errorIfNonNull = 113;
	public const int COMMENT = 114;
	public const int MULTILINE_COMMENT = 115;
	public const int WS = 116;
	public const int DIGIT = 117;
	public const int LO_ALPHA = 118;
	public const int UP_ALPHA = 119;
	public const int ALPHA = 120;
	public const int LITERAL_propagateExpectedTokenTypes = 121;
	public const int LITERAL_preCheckExpected = 122;


	/// <summary>
	/// Every constructor calls this, so the base parser can name tokens in its messages.
	/// </summary>
	protected void initialize()
	{
		tokenNames = tokenNames_;
	}


	/// <summary>
	/// k is the lookahead depth. The public constructors pass 1, and every decision in this class
	/// reads only LA(1).
	/// </summary>
	protected GrammarParser(TokenBuffer tokenBuf, int k) : base(tokenBuf, k)
	{
		initialize();
	}
	
	public GrammarParser(TokenBuffer tokenBuf) : this(tokenBuf,1)
	{
	}
	
	protected GrammarParser(TokenStream lexer, int k) : base(lexer,k)
	{
		initialize();
	}
	
	public GrammarParser(TokenStream lexer) : this(lexer,1)
	{
	}
	
	public GrammarParser(ParserSharedInputState state) : base(state,1)
	{
		initialize();
	}
	
	/// <summary>
	/// Builds a new Grammar from the stream. A syntax error surfaces as an exception from match or
	/// NoViableAltException, so no partial Grammar is returned.
	/// </summary>
	public Grammar  grammar() //throws RecognitionException, TokenStreamException
			{
		Grammar g = new Grammar();
		
		{
			// Sections are accepted only in this order: options, paths, nonterminal definitions,
			// interfaces. Each case list is the set of tokens that may follow a skipped section. A
			// new top-level keyword must be added to every list it can follow, or the
			// NoViableAltException branch fires.
			switch ( LA(1) )
			{
			case LITERAL_options:
			{
				optionsDefinition(g);
				break;
			}
			case EOF:
			case LITERAL_paths:
			case IDENT:
			case LITERAL_interfaces:
			case LITERAL_private:
			case LITERAL_abstract:
			case LITERAL_interface:
			case LITERAL_errorhandling:
			case LITERAL_noerrorhandling:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		{
			switch ( LA(1) )
			{
			case LITERAL_paths:
			{
				commonPathDefinition(g);
				break;
			}
			case EOF:
			case IDENT:
			case LITERAL_interfaces:
			case LITERAL_private:
			case LITERAL_abstract:
			case LITERAL_interface:
			case LITERAL_errorhandling:
			case LITERAL_noerrorhandling:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		{ // ( ... )*
			for (;;)
			{
				// Membership in tokenSet_0_ decides whether another definition follows. Any token
				// that can start nonTerminalDefinition must be in that set, which is also used by
				// interfacesSection.
				if ((tokenSet_0_.member(LA(1))))
				{
					nonTerminalDefinition(g);
				}
				else
				{
					break;
				}
				
			}
		}    // ( ... )*
		{
			switch ( LA(1) )
			{
			case LITERAL_interfaces:
			{
				interfacesSection(g);
				break;
			}
			case EOF:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		return g;
	}
	
	public void optionsDefinition(Grammar  g) //throws RecognitionException, TokenStreamException
			{
		
		IToken  parserClassName = null;
		IToken  acceptModifier = null;
		IToken  nsImport = null;
		IToken  parserPackageName = null;
		IToken  generatedPsiInterfacePackageName = null;
		IToken  generatedTokenTypePackageName = null;
		IToken  generatedPsiStubsPackageName = null;
		IToken  generatedPsiStubsBaseClass = null;
		IToken  tokenTypeBeforeFirstToken = null;
		IToken  tokenTypeFirstToken = null;
		IToken  tokenTypeLastToken = null;
		IToken  elementTypeBeforeFirstToken = null;
		IToken  tokenClassName = null;
		IToken  tokenTypeClassName = null;
		IToken  index = null;
		IToken  elementTypePrefix = null;
		IToken  visitorClassName = null;
		IToken  visitorMethodSuffixName = null;
		IToken  visitorSuperClassName = null;
		IToken  customImplPackage = null;
		IToken  customInterfacePackage = null;
		IToken  parserTargetSubdir = null;
		IToken  tokenTypeTargetSubdir = null;
		IToken  psiInterfacesTargetSubdir = null;
		IToken  psiStubsTargetSubdir = null;
		IToken  testTargetSubdir = null;
		IToken  semanticVisitorClassName = null;
		IToken  hierarchicalSemanticVisitorClassName = null;
		IToken  envName = null;
		IToken  envValue = null;
		IToken  tokenBitsetThreshold = null;
		IToken  elementTypeBaseClass = null;
		IToken  publicChildRolePrefix = null;
		IToken  publicChildRoleClass = null;
		IToken  parserMessagesClass = null;
		
		match(LITERAL_options);
		match(LBRACE);
		{ // ( ... )*
			bool done = false;
			while (!done)
			{
				// Options may appear in any order and any number of times. The first token that
				// starts no option ends the loop, and match(RBRACE) below then throws if that
				// token is not the closing brace.
				switch ( LA(1) )
				{
				case LITERAL_parserClassName:
				{
					match(LITERAL_parserClassName);
					match(EQ);
					parserClassName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.ParserClassName = parserClassName.getText();
					break;
				}
				case LITERAL_acceptModifier:
				{
					match(LITERAL_acceptModifier);
					match(EQ);
					acceptModifier = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.AcceptModifier = acceptModifier.getText();
					break;
				}
				case LITERAL_namespaceImports:
				{
					match(LITERAL_namespaceImports);
					match(EQ);
					nsImport = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					// Repeated options keep their last value, but namespaceImports appends
					// instead, so each occurrence adds one import in source order.
					g.Options.NamespaceImports.Add(nsImport.getText());
					break;
				}
				case LITERAL_parserPackage:
				{
					match(LITERAL_parserPackage);
					match(EQ);
					parserPackageName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.ParserPackage = parserPackageName.getText();
					break;
				}
				case LITERAL_psiInterfacePackageName:
				{
					match(LITERAL_psiInterfacePackageName);
					match(EQ);
					generatedPsiInterfacePackageName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.PsiInterfacePackageName = generatedPsiInterfacePackageName.getText();
					break;
				}
				case LITERAL_tokenTypePackageName:
				{
					match(LITERAL_tokenTypePackageName);
					match(EQ);
					generatedTokenTypePackageName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.TokenTypePackageName = generatedTokenTypePackageName.getText();
					break;
				}
				case LITERAL_psiStubsPackageName:
				{
					match(LITERAL_psiStubsPackageName);
					match(EQ);
					generatedPsiStubsPackageName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.PsiStubsPackageName = generatedPsiStubsPackageName.getText();
					break;
				}
				case LITERAL_psiStubsBaseClass:
				{
					match(LITERAL_psiStubsBaseClass);
					match(EQ);
					generatedPsiStubsBaseClass = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.StubBaseClassName = generatedPsiStubsBaseClass.getText();
					break;
				}
				case LITERAL_tokenTypeBeforeFirst:
				{
					match(LITERAL_tokenTypeBeforeFirst);
					match(EQ);
					tokenTypeBeforeFirstToken = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.TokenTypeBeforeFirst = tokenTypeBeforeFirstToken.getText();
					break;
				}
				case LITERAL_tokenTypeFirst:
				{
					match(LITERAL_tokenTypeFirst);
					match(EQ);
					tokenTypeFirstToken = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.TokenTypeFirst = tokenTypeFirstToken.getText();
					break;
				}
				case LITERAL_tokenTypeLast:
				{
					match(LITERAL_tokenTypeLast);
					match(EQ);
					tokenTypeLastToken = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.TokenTypeLast = tokenTypeLastToken.getText();
					break;
				}
				case LITERAL_elementTypeBeforeFirst:
				{
					match(LITERAL_elementTypeBeforeFirst);
					match(EQ);
					elementTypeBeforeFirstToken = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.ElementTypeBeforeFirst = elementTypeBeforeFirstToken.getText();
					break;
				}
				case LITERAL_tokenClassName:
				{
					match(LITERAL_tokenClassName);
					match(EQ);
					tokenClassName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.TokenClassName = tokenClassName.getText();
					break;
				}
				case LITERAL_tokenTypeClassName:
				{
					match(LITERAL_tokenTypeClassName);
					match(EQ);
					tokenTypeClassName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.TokenTypeClassName = tokenTypeClassName.getText();
					break;
				}
				case LITERAL_tokenTypeBaseIndex:
				{
					match(LITERAL_tokenTypeBaseIndex);
					match(EQ);
					index = LT(1);
					match(INT_LITERAL);
					match(SEMI);
					// A literal outside the Int32 range makes int.Parse throw OverflowException.
					// That is not a RecognitionException, so it escapes the usual syntax-error
					// handling.
					g.Options.TokenTypeBaseIndex = int.Parse(index.getText());
					break;
				}
				case LITERAL_elementTypePrefix:
				{
					match(LITERAL_elementTypePrefix);
					match(EQ);
					elementTypePrefix = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.ElementTypePrefix = elementTypePrefix.getText();
					break;
				}
				case LITERAL_visitorClassName:
				{
					match(LITERAL_visitorClassName);
					match(EQ);
					visitorClassName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.VisitorClassName = visitorClassName.getText();
					break;
				}
				case LITERAL_visitorMethodSuffix:
				{
					match(LITERAL_visitorMethodSuffix);
					match(EQ);
					visitorMethodSuffixName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.VisitorMethodSuffixName = visitorMethodSuffixName.getText();
					break;
				}
				case LITERAL_visitorSuperClassName:
				{
					match(LITERAL_visitorSuperClassName);
					match(EQ);
					visitorSuperClassName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.VisitorSuperClassName = visitorSuperClassName.getText();
					break;
				}
				case LITERAL_customImplPackage:
				{
					match(LITERAL_customImplPackage);
					match(EQ);
					customImplPackage = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.CustomImplPackage = customImplPackage.getText();
					break;
				}
				case LITERAL_customInterfacePackage:
				{
					match(LITERAL_customInterfacePackage);
					match(EQ);
					customInterfacePackage = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.CustomInterfacePackage = customInterfacePackage.getText();
					break;
				}
				case LITERAL_defaultErrorHandling:
				{
					match(LITERAL_defaultErrorHandling);
					match(SEMI);
					g.Options.DefaultErrorHandling = true;
					break;
				}
				case LITERAL_disableReflection:
				{
					match(LITERAL_disableReflection);
					match(SEMI);
					g.Options.DisableReflection = true;
					break;
				}
				case LITERAL_parserTargetSubdir:
				{
					match(LITERAL_parserTargetSubdir);
					match(EQ);
					parserTargetSubdir = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.ParserTargetSubdir = parserTargetSubdir.getText();
					break;
				}
				case LITERAL_tokenTypeTargetSubdir:
				{
					match(LITERAL_tokenTypeTargetSubdir);
					match(EQ);
					tokenTypeTargetSubdir = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.TokenTypeTargetSubdir = tokenTypeTargetSubdir.getText();
					break;
				}
				case LITERAL_psiInterfacesTargetSubdir:
				{
					match(LITERAL_psiInterfacesTargetSubdir);
					match(EQ);
					psiInterfacesTargetSubdir = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.PsiInterfacesTargetSubdir = psiInterfacesTargetSubdir.getText();
					break;
				}
				case LITERAL_psiStubsTargetSubdir:
				{
					match(LITERAL_psiStubsTargetSubdir);
					match(EQ);
					psiStubsTargetSubdir = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.PsiStubsTargetSubdir = psiStubsTargetSubdir.getText();
					break;
				}
				case LITERAL_testTargetSubdir:
				{
					match(LITERAL_testTargetSubdir);
					match(EQ);
					testTargetSubdir = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.TestTargetSubdir = testTargetSubdir.getText();
					break;
				}
				case LITERAL_semanticVisitorClassName:
				{
					match(LITERAL_semanticVisitorClassName);
					match(EQ);
					semanticVisitorClassName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.SemanticVisitorClassName = semanticVisitorClassName.getText();
					break;
				}
				case LITERAL_hierarchicalSemanticVisitorClassName:
				{
					match(LITERAL_hierarchicalSemanticVisitorClassName);
					match(EQ);
					hierarchicalSemanticVisitorClassName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.HierarchicalSemanticVisitorClassName = hierarchicalSemanticVisitorClassName.getText();
					break;
				}
				case LITERAL_separateHierarchies:
				{
					match(LITERAL_separateHierarchies);
					match(SEMI);
					g.Options.SeparateHierarchies = true;
					break;
				}
				case STRING_LITERAL:
				{
					envName = LT(1);
					match(STRING_LITERAL);
					match(EQ);
					envValue = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					// A string literal in place of an option keyword is not stored in g.Options.
					// It goes to the static EnvironmentNames, so its effect is not tied to this
					// Grammar instance.
					EnvironmentNames.SetEnvironmentName(envName.getText(), envValue.getText());
					break;
				}
				case LITERAL_tokenBitsetThreshold:
				{
					match(LITERAL_tokenBitsetThreshold);
					match(EQ);
					tokenBitsetThreshold = LT(1);
					match(INT_LITERAL);
					match(SEMI);
					// Same parsing as tokenTypeBaseIndex, with the same OverflowException on
					// out-of-range values.
					g.Options.TokenBitsetThreshold = int.Parse(tokenBitsetThreshold.getText());
					break;
				}
				case LITERAL_suppressVisitor:
				{
					match(LITERAL_suppressVisitor);
					match(SEMI);
					g.Options.SuppressVisitor = true;
					break;
				}
				case LITERAL_elementTypeBaseClass:
				{
					match(LITERAL_elementTypeBaseClass);
					match(EQ);
					elementTypeBaseClass = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.ElementTypeBaseClass = elementTypeBaseClass.getText();
					break;
				}
				case LITERAL_publicChildRolePrefix:
				{
					match(LITERAL_publicChildRolePrefix);
					match(EQ);
					publicChildRolePrefix = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.PublicChildRolePrefix = publicChildRolePrefix.getText();
					break;
				}
				case LITERAL_publicChildRoleClass:
				{
					match(LITERAL_publicChildRoleClass);
					match(EQ);
					publicChildRoleClass = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.PublicChildRoleClass = publicChildRoleClass.getText();
					break;
				}
				case LITERAL_generateWorkingPsi:
				{
					match(LITERAL_generateWorkingPsi);
					match(SEMI);
					g.Options.GenerateWorkingPsi = true;
					break;
				}
				case LITERAL_parserMessagesClass:
				{
					match(LITERAL_parserMessagesClass);
					match(EQ);
					parserMessagesClass = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					g.Options.ParserMessagesClass = parserMessagesClass.getText();
					break;
				}
				case LITERAL_propagateExpectedTokenTypes:
				{
					match(LITERAL_propagateExpectedTokenTypes);
					match(SEMI);
					g.Options.PropagateExpectedTokenTypes = true;
					break;
				}
				default:
				{
					done = true;
					break;
				}
				 }
			}
		}    // ( ... )*
		match(RBRACE);
	}
	
	/// <summary>
	/// Each "name EQ path SEMI" entry registers a named path via g.CreatePath, in source order. An
	/// empty block is allowed.
	/// </summary>
	public void commonPathDefinition(Grammar  g) //throws RecognitionException, TokenStreamException
			{
		
		IToken  pathName = null;
		List<Tuple<string, string>> pathContent;
		
		match(LITERAL_paths);
		match(LBRACE);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == IDENT))
				{
					pathName = LT(1);
					match(IDENT);
					match(EQ);
					pathContent=pathExpr();
					match(SEMI);
					g.CreatePath(pathName.getText(), pathContent);
				}
				else
				{
					break;
				}
				
			}
		}    // ( ... )*
		match(RBRACE);
	}
	
	public  Nonterminal  nonTerminalDefinition(Grammar  g) //throws RecognitionException, TokenStreamException
			{
		 Nonterminal n = null;
		
		IToken  pr = null;
		IToken  ab = null;
		IToken  intr = null;
		IToken  enableEH = null;
		IToken  disableEH = null;
		IToken  nameToken = null;
		Rule r = null;
		
		List<NonterminalParameter> namedParams = new List<NonterminalParameter>();
		List<string> roleParams = new List<string>();
		
		
		{ // ( ... )*
			bool done = false;
			while (!done)
			{
				// Modifiers may appear in any order and be repeated; a repeat only replaces the
				// stored token. After the name, the parts must follow this order: brace role
				// parameters, bracket parameters, options, extras, then either COLON and a rule or
				// nothing, and finally SEMI.
				switch ( LA(1) )
				{
				case LITERAL_private:
				{
					pr = LT(1);
					match(LITERAL_private);
					break;
				}
				case LITERAL_abstract:
				{
					ab = LT(1);
					match(LITERAL_abstract);
					break;
				}
				case LITERAL_interface:
				{
					intr = LT(1);
					match(LITERAL_interface);
					break;
				}
				case LITERAL_errorhandling:
				{
					enableEH = LT(1);
					match(LITERAL_errorhandling);
					break;
				}
				case LITERAL_noerrorhandling:
				{
					disableEH = LT(1);
					match(LITERAL_noerrorhandling);
					break;
				}
				default:
				{
					done = true;
					break;
				}
				 }
			}
		}    // ( ... )*
		nameToken = LT(1);
		match(IDENT);
		// The nonterminal is looked up by name before its body is parsed. References in rule
		// bodies, parameters and options use the same GetNonterminal call.
		n = g.GetNonterminal(nameToken.getText());
		
		{
			switch ( LA(1) )
			{
			case LBRACE:
			{
				match(LBRACE);
				roleParamDef(roleParams);
				{ // ( ... )*
					for (;;)
					{
						if ((LA(1) == COMMA))
						{
							match(COMMA);
							roleParamDef(roleParams);
						}
						else
						{
							break;
						}
						
					}
				}    // ( ... )*
				match(RBRACE);
				break;
			}
			case LITERAL_options:
			case SEMI:
			case LBRACKET:
			case COLON:
			case LITERAL_extras:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		{
			switch ( LA(1) )
			{
			case LBRACKET:
			{
				match(LBRACKET);
				paramDef(namedParams, g);
				{ // ( ... )*
					for (;;)
					{
						if ((LA(1) == COMMA))
						{
							match(COMMA);
							paramDef(namedParams, g);
						}
						else
						{
							break;
						}
						
					}
				}    // ( ... )*
				match(RBRACKET);
				break;
			}
			case LITERAL_options:
			case SEMI:
			case COLON:
			case LITERAL_extras:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		{
			switch ( LA(1) )
			{
			case LITERAL_options:
			{
				ntOptions(n);
				break;
			}
			case SEMI:
			case COLON:
			case LITERAL_extras:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		{
			switch ( LA(1) )
			{
			case SEMI:
			case COLON:
			{
				break;
			}
			case LITERAL_extras:
			{
				ntExtras(g, n);
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		{
			switch ( LA(1) )
			{
			case SEMI:
			{
				break;
			}
			case COLON:
			{
				match(COLON);
				r = rule(g, n);
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		match(SEMI);
		// The line is taken from the name token, not from the first modifier.
		n.SourceLine = nameToken.getLine();
		n.Rule = r;
		
		// Parameters is assigned only when at least one bracket parameter was given. With none, it
		// keeps whatever value the Nonterminal already had.
		if (namedParams.Count > 0)
			n.Parameters = namedParams.ToArray();
		if (intr != null)
		    n.IsInterface = true;
		// Order matters here. The grammar-wide default is applied first and skipped for
		// interfaces. The explicit keywords then override it, and noerrorhandling is checked last,
		// so it wins when both keywords are present. The default is read from g.Options, so it
		// only has effect because grammar() parses the options block before any definition.
		if (g.Options.DefaultErrorHandling && intr == null)
		    n.ErrorHandling = true;
		if (pr != null)
		    n.IsPrivate = true;
		if (ab != null)
		    n.IsAbstract = true;
		if (enableEH != null)
		    n.ErrorHandling = true;
		if (disableEH != null)
		    n.ErrorHandling = false;
		// A definition without a COLON body leaves Rule null. Only abstract ones get an
		// AbstractRule in its place, so consumers must expect a null Rule on every other
		// declaration-only nonterminal.
		if (n.IsAbstract && r == null)
			n.Rule = new AbstractRule();
		// Role parameters on a non-private nonterminal are reported through the grammar
		// diagnostics instead of being thrown. Parsing continues, and the parameters are dropped
		// for that nonterminal.
		if (roleParams.Count > 0)
		{
			if (!n.IsPrivate)
				g.GetDiagnostics().AddError("line "+nameToken.getLine()+": role parameters are allowed in private nonterminals only");
			else
				n.RoleParameters = roleParams.ToArray();
		}
		
		return n;
	}
	
	public void interfacesSection(Grammar  g) //throws RecognitionException, TokenStreamException
			{
		
		
		match(LITERAL_interfaces);
		match(LBRACE);
		{ // ( ... )*
			for (;;)
			{
				if ((tokenSet_0_.member(LA(1))))
				{
					Nonterminal  nt=nonTerminalDefinition(g);
					// IsSemanticDeclaration is set only after the definition has been fully parsed
					// and its other flags applied.
					nt.IsSemanticDeclaration = true;
				}
				else
				{
					break;
				}
				
			}
		}    // ( ... )*
		match(RBRACE);
	}
	
	public  List<Tuple<string, string>>  pathExpr() //throws RecognitionException, TokenStreamException
			{
		 List<Tuple<string, string>> symbols = new List<Tuple<string, string>>();
		
		// A path is one or more SLASH-separated elements between LT_token and GT. For example,
		// <A:a/B> yields ("A", "a") then ("B", null).
		match(LT_token);
		pathExprElem(symbols);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == SLASH))
				{
					match(SLASH);
					pathExprElem(symbols);
				}
				else
				{
					break;
				}
				
			}
		}    // ( ... )*
		match(GT);
		return symbols;
	}
	
	/// <summary>
	/// Dotted identifiers are joined with ".", so A DOT B DOT C yields "A.B.C".
	/// </summary>
	public  string  typename() //throws RecognitionException, TokenStreamException
			{
		 string s = "";
		
		IToken  name = null;
		IToken  name2 = null;
		
		name = LT(1);
		match(IDENT);
		s += name.getText();
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == DOT))
				{
					match(DOT);
					name2 = LT(1);
					match(IDENT);
					s += "." + name2.getText();
				}
				else
				{
					break;
				}
				
			}
		}    // ( ... )*
		return s;
	}
	
	public void paramDef(List<NonterminalParameter>  l, Grammar g) //throws RecognitionException, TokenStreamException
			{
		
		IToken  name = null;
		IToken  paramType = null;
		IToken  type = null;
		IToken  typ = null;
		IToken  paramName = null;
		
		switch ( LA(1) )
		{
		case IDENT:
		{
			// There are three parameter forms. "Type name" is resolved as a terminal or
			// nonterminal by spelling. "token name" gives a null Terminal. A string literal
			// followed by a name keeps the type as raw text. The name comes second in the source
			// but first in the constructor.
			type = LT(1);
			match(IDENT);
			paramName = LT(1);
			match(IDENT);
			if (Symbol.IsTerminalName(type.getText()))
			{
			l.Add(new NonterminalParameter(paramName.getText(),
			                               g.GetTerminal(type.getText())));
			}
			else
			{
			l.Add(new NonterminalParameter(paramName.getText(),
			                               g.GetNonterminal(type.getText())));
			}
			
			break;
		}
		case LITERAL_token:
		{
			match(LITERAL_token);
			name = LT(1);
			match(IDENT);
			// The cast selects the Terminal overload for the null argument.
			l.Add(new NonterminalParameter(name.getText(), (Terminal) null));
			break;
		}
		case STRING_LITERAL:
		{
			typ = LT(1);
			match(STRING_LITERAL);
			paramType = LT(1);
			match(IDENT);
			l.Add(new NonterminalParameter(paramType.getText(), typ.getText()));
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
	}
	
	public void roleParamDef(List<string>  l) //throws RecognitionException, TokenStreamException
			{
		
		IToken  name = null;
		
		name = LT(1);
		match(IDENT);
		l.Add(name.getText());
	}
	
	public void ntOptions(Nonterminal  nt) //throws RecognitionException, TokenStreamException
			{
		
		IToken  visitMethodName = null;
		IToken  interfaceName = null;
		IToken  type = null;
		IToken  typeSet = null;
		IToken  stubBase = null;
		IToken  resultToken = null;
		IToken  basename = null;
		
		match(LITERAL_options);
		match(LBRACE);
		{ // ( ... )*
			bool done = false;
			while (!done)
			{
				// Nonterminal options may appear in any order and be repeated; later values
				// overwrite earlier ones. An unknown token ends the loop, and match(RBRACE) then
				// throws unless it is the closing brace.
				switch ( LA(1) )
				{
				case LITERAL_customImpl:
				{
					match(LITERAL_customImpl);
					match(SEMI);
					nt.IsCustomImpl = true;
					break;
				}
				case LITERAL_customInterface:
				{
					match(LITERAL_customInterface);
					match(SEMI);
					nt.IsCustomInterface = true;
					break;
				}
				case LITERAL_customVisit:
				{
					match(LITERAL_customVisit);
					match(EQ);
					visitMethodName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					// The customVisit value is the method name string, stored in IsCustomVisit.
					nt.IsCustomVisit = visitMethodName.getText();
					break;
				}
				case LITERAL_customNavigator:
				{
					match(LITERAL_customNavigator);
					match(SEMI);
					nt.IsCustomNavigator = true;
					break;
				}
				case LITERAL_customConstructor:
				{
					match(LITERAL_customConstructor);
					match(SEMI);
					nt.IsCustomConstructor = true;
					break;
				}
				case LITERAL_customToString:
				{
					match(LITERAL_customToString);
					match(SEMI);
					nt.IsCustomToString = true;
					break;
				}
				case LITERAL_firstBitset:
				{
					match(LITERAL_firstBitset);
					match(SEMI);
					nt.GenFirstBitset = true;
					break;
				}
				case LITERAL_inheritableImpl:
				{
					match(LITERAL_inheritableImpl);
					match(SEMI);
					nt.IsInheritableImpl = true;
					break;
				}
				case LITERAL_interfaceName:
				{
					match(LITERAL_interfaceName);
					match(EQ);
					interfaceName = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					nt.InterfaceName = interfaceName.getText();
					break;
				}
				case LITERAL_elementType:
				{
					match(LITERAL_elementType);
					match(EQ);
					type = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					nt.CustomElementType = type.getText();
					break;
				}
				case LITERAL_elementTypeSet:
				{
					match(LITERAL_elementTypeSet);
					match(EQ);
					typeSet = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					nt.CustomElementTypeSet = typeSet.getText();
					break;
				}
				case LITERAL_stubBase:
				{
					match(LITERAL_stubBase);
					match(EQ);
					stubBase = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					nt.StubBase = stubBase.getText();
					break;
				}
				case LITERAL_fakeStub:
				{
					match(LITERAL_fakeStub);
					match(SEMI);
					nt.IsFakeStub = true;
					break;
				}
				case LITERAL_result:
				{
					match(LITERAL_result);
					match(EQ);
					resultToken = LT(1);
					match(IDENT);
					match(SEMI);
					// The result nonterminal is resolved through nt.Grammar with the same lookup
					// used for definitions.
					nt.ResultNonterminal = nt.Grammar.GetNonterminal(resultToken.getText());
					break;
				}
				// The syntax is "multilevel COLON LPAREN level { SEMI level } RPAREN SEMI". Levels
				// are handed to the generator in source order. The generator is built from nt and
				// is not stored by this method.
				case LITERAL_multilevel:
				{
					match(LITERAL_multilevel);
					match(COLON);
					match(LPAREN);
					MultilevelParserGenerator generator=new MultilevelParserGenerator(nt);
					parsingLevel(nt.Grammar, generator);
					{ // ( ... )*
						for (;;)
						{
							if ((LA(1) == SEMI))
							{
								match(SEMI);
								parsingLevel(nt.Grammar, generator);
							}
							else
							{
								break;
							}
							
						}
					}    // ( ... )*
					match(RPAREN);
					match(SEMI);
					break;
				}
				case LITERAL_interfaceBaseName:
				{
					match(LITERAL_interfaceBaseName);
					match(EQ);
					basename = LT(1);
					match(STRING_LITERAL);
					match(SEMI);
					nt.InterfaceBase = basename.getText();
					break;
				}
				case LITERAL_customFollows:
				{
					match(LITERAL_customFollows);
					match(COLON);
					customFollowsElem(nt);
					{ // ( ... )*
						for (;;)
						{
							if ((LA(1) == COMMA))
							{
								match(COMMA);
								customFollowsElem(nt);
							}
							else
							{
								break;
							}
							
						}
					}    // ( ... )*
					match(SEMI);
					break;
				}
				case LITERAL_customParseFunction:
				{
					match(LITERAL_customParseFunction);
					match(SEMI);
					nt.IsCustomParseFunction = true;
					break;
				}
				case LITERAL_noInternalParseFunction:
				{
					match(LITERAL_noInternalParseFunction);
					match(SEMI);
					nt.IsNoInternalParseFunction = true;
					break;
				}
				case LITERAL_hasSemanticInterface:
				{
					match(LITERAL_hasSemanticInterface);
					match(SEMI);
					nt.HasExternalSemanticInterface = true;
					break;
				}
				case LITERAL_noInterface:
				{
					match(LITERAL_noInterface);
					match(SEMI);
					nt.IsNoInterface = true;
					break;
				}
				case LITERAL_parsingContext:
				{
					match(LITERAL_parsingContext);
					match(SEMI);
					nt.IsParsingContext = true;
					break;
				}
				case LITERAL_expectedSymbol:
				{
					match(LITERAL_expectedSymbol);
					match(SEMI);
					nt.IsExpectedSymbol = true;
					break;
				}
				case LITERAL_overrideGetters:
				{
					match(LITERAL_overrideGetters);
					match(SEMI);
					nt.OverrideGetters = true;
					break;
				}
				case LITERAL_preCheckExpected:
				{
					match(LITERAL_preCheckExpected);
					match(SEMI);
					nt.PreCheckExpected = true;
					break;
				}
				default:
				{
					done = true;
					break;
				}
				 }
			}
		}    // ( ... )*
		match(RBRACE);
	}
	
	public void ntExtras(Grammar  g, Nonterminal nt) //throws RecognitionException, TokenStreamException
			{
		
		GeneratedAdvancedGetter adv;
		
		match(LITERAL_extras);
		match(LBRACE);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == LITERAL_get))
				{
					adv=advGetterDef(g, nt);
					match(SEMI);
					// Getters are added to GenerationInfo in source order, and each needs a SEMI
					// after its closing brace.
					nt.GenerationInfo.AddAdvancedGetter(adv);
				}
				else
				{
					break;
				}
				
			}
		}    // ( ... )*
		match(RBRACE);
	}
	
	public  Rule  rule(Grammar  g, Nonterminal nt) //throws RecognitionException, TokenStreamException
			{
		 Rule r = null;
		
		IToken  or = null;
		
		Rule r2;
		OrRule orRule = null;
		
		
		r2=rule25(g, nt);
		r=r2;
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == BAR))
				{
					or = LT(1);
					match(BAR);
					r2=rule25(g, nt);
					// The OrRule is created lazily on the first BAR, so a single alternative is
					// returned unwrapped. The first alternative is moved into the OrRule before
					// the second is added, and its SourceLine is the line of that first BAR.
					if (orRule == null)
					{
					orRule = new OrRule();
					orRule.SourceLine = or.getLine();
					orRule.AddSubRule(r);
					r = orRule;
					}
					orRule.AddSubRule(r2);
				}
				else
				{
					break;
				}
				
			}
		}    // ( ... )*
		return r;
	}
	
	public void pathExprElem(List<Tuple<string, string>>  list) //throws RecognitionException, TokenStreamException
			{
		
		IToken  name = null;
		IToken  alias = null;
		
		name = LT(1);
		match(IDENT);
		{
			switch ( LA(1) )
			{
			case COLON:
			{
				match(COLON);
				alias = LT(1);
				match(IDENT);
				break;
			}
			case SLASH:
			case GT:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		// The alias is null when no COLON follows the element name.
		list.Add(new Tuple<string, string>(name.getText(), alias == null ? null : alias.getText()));
	}
	
	public GeneratedAdvancedGetter  advGetterDef(Grammar  g, Nonterminal nt) //throws RecognitionException, TokenStreamException
			{
		 GeneratedAdvancedGetter g2 = null;
		
		IToken  name = null;
		IToken  interf = null;
		IToken  isCached = null;
		IToken  returnType = null;
		IToken  hidden = null;
		List<Tuple<string, string>>  path = null;
		
		
		// Clauses come in a fixed order with no separators between them. methodName and path are
		// required. interface, isCached, returnType and hidden are optional, each at most once and
		// in that order. The path is registered through the unnamed CreatePath overload, unlike
		// the named paths of commonPathDefinition.
		match(LITERAL_get);
		match(LBRACE);
		match(LITERAL_methodName);
		match(EQ);
		name = LT(1);
		match(STRING_LITERAL);
		match(LITERAL_path);
		match(EQ);
		path=pathExpr();
		{
			switch ( LA(1) )
			{
			case LITERAL_interface:
			{
				match(LITERAL_interface);
				match(EQ);
				interf = LT(1);
				match(STRING_LITERAL);
				break;
			}
			case RBRACE:
			case LITERAL_isCached:
			case LITERAL_returnType:
			case LITERAL_hidden:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		{
			switch ( LA(1) )
			{
			case LITERAL_isCached:
			{
				isCached = LT(1);
				match(LITERAL_isCached);
				break;
			}
			case RBRACE:
			case LITERAL_returnType:
			case LITERAL_hidden:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		{
			switch ( LA(1) )
			{
			case LITERAL_returnType:
			{
				match(LITERAL_returnType);
				match(EQ);
				returnType = LT(1);
				match(STRING_LITERAL);
				break;
			}
			case RBRACE:
			case LITERAL_hidden:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		{
			switch ( LA(1) )
			{
			case RBRACE:
			{
				break;
			}
			case LITERAL_hidden:
			{
				match(LITERAL_hidden);
				match(EQ);
				hidden = LT(1);
				match(STRING_LITERAL);
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		match(RBRACE);
		// The constructor without a return type is used when returnType is absent. hidden is true
		// only when the string text equals "true" exactly, compared ordinally and
		// case-sensitively, so any other value, including "True", gives false.
		if (returnType == null)
		{
		g2=new GeneratedAdvancedGetter(g, nt, name.getText(), g.CreatePath(path),
		                               interf == null ? null : interf.getText(),
		                               hidden != null && hidden.getText().Equals("true"));
		}
		else
		{
		g2=new GeneratedAdvancedGetter(g, nt, name.getText(), g.CreatePath(path),
		                               returnType.getText(),
		                               interf == null ? null : interf.getText(),
		                               hidden != null && hidden.getText().Equals("true"));
		}
		// The line comes from the method name string, not from the get keyword.
		g2.SourceLine = name.getLine();
		g2.SetIsCached(isCached != null);
		return g2;
	}
	
	public void parsingLevel(Grammar  g, MultilevelParserGenerator  generator) //throws RecognitionException, TokenStreamException
			{
		
		IToken  op = null;
		
		List<LevelElement> ops=new List<LevelElement>();
		
		
		op = LT(1);
		match(STRING_LITERAL);
		levelElement(g, ops);
		{ // ( ... )*
			for (;;)
			{
				if ((LA(1) == COMMA))
				{
					match(COMMA);
					levelElement(g, ops);
				}
				else
				{
					break;
				}
				
			}
		}    // ( ... )*
		// Each level records its leading string together with at least one element, in the order
		// written.
		generator.AddLevel(op.getText(), ops.ToArray());
	}
	
	public void customFollowsElem(Nonterminal  nt) //throws RecognitionException, TokenStreamException
			{
		
		IToken  terminalNameInc = null;
		IToken  terminalNameExc = null;
		
		// PLUS adds the terminal to AdditionalFollows, and MINUS adds it to NotInFollows.
		// Terminals are resolved through nt.Grammar because no grammar argument is passed in.
		switch ( LA(1) )
		{
		case PLUS:
		{
			match(PLUS);
			terminalNameInc = LT(1);
			match(IDENT);
			nt.AdditionalFollows.Add(new TerminalOccurrence(nt.Grammar.GetTerminal(terminalNameInc.getText())));
			break;
		}
		case MINUS:
		{
			match(MINUS);
			terminalNameExc = LT(1);
			match(IDENT);
			nt.NotInFollows.Add(new TerminalOccurrence(nt.Grammar.GetTerminal(terminalNameExc.getText())));
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
	}
	
	public void levelElement(Grammar  g, List<LevelElement>  a) //throws RecognitionException, TokenStreamException
			{
		
		IToken  lr = null;
		IToken  nt = null;
		
		switch ( LA(1) )
		{
		case IDENT:
		{
			break;
		}
		case LITERAL_righta:
		{
			lr = LT(1);
			match(LITERAL_righta);
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		nt = LT(1);
		match(IDENT);
		// A righta prefix gives RIGHTA. Without it, the element defaults to LEFTA.
		a.Add(new LevelElement(g.GetNonterminal(nt.getText()),
		                       lr == null ? LevelElement.LEFTA : LevelElement.RIGHTA));
	}
	
	public  Rule  rule25(Grammar  g, Nonterminal nt) //throws RecognitionException, TokenStreamException
			{
		 Rule r = null;
		
		Rule r1;
		SequenceRule seqRule = null;
		
		r1=rule50(g, nt);
		r=r1; 
		{ // ( ... )*
			for (;;)
			{
				// tokenSet_1_ is the set of tokens that can start another rule50. A token missing
				// from it ends the sequence here.
				if ((tokenSet_1_.member(LA(1))))
				{
					r1=rule50(g, nt);
					// Same lazy wrapping as in rule: one element is returned as is, and a
					// SequenceRule appears only from the second element on, without a SourceLine.
					if (seqRule == null)
					{
					seqRule = new SequenceRule();
					seqRule.AddSubRule(r);
					r = seqRule;
					}
					seqRule.AddSubRule(r1); 
				}
				else
				{
					break;
				}
				
			}
		}    // ( ... )*
		return r;
	}
	
	public  Rule  rule50(Grammar  g, Nonterminal nt) //throws RecognitionException, TokenStreamException
			{
		 Rule r = null;
		
		Role ro = null;
		IToken  terminalName = null;
		
		switch ( LA(1) )
		{
		case LITERAL_LIST:
		{
			match(LITERAL_LIST);
			r=rule75(g, nt);
			match(LITERAL_SEP);
			terminalName = LT(1);
			match(IDENT);
			{
				switch ( LA(1) )
				{
				case LT_token:
				{
					ro=roleDef();
					break;
				}
				case SEMI:
				case IDENT:
				case LPAREN:
				case RPAREN:
				case BAR:
				case LITERAL_LIST:
				case EXCLAMATION:
				case SHARP:
				case AMPERSAND:
				case LITERAL_errorIfNonNull:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}
			// The separator is resolved with GetTerminal directly, without the IsTerminalName
			// check used for element names.
			r = new ListRule(r, g.GetTerminal(terminalName.getText()), ro);
			break;
		}
		case IDENT:
		case LPAREN:
		case EXCLAMATION:
		case SHARP:
		case AMPERSAND:
		case LITERAL_errorIfNonNull:
		{
			r=rule75(g, nt);
			{
				switch ( LA(1) )
				{
				case SEMI:
				case IDENT:
				case LPAREN:
				case RPAREN:
				case BAR:
				case LITERAL_LIST:
				case EXCLAMATION:
				case SHARP:
				case AMPERSAND:
				case LITERAL_errorIfNonNull:
				{
					break;
				}
				// At most one suffix is applied to an element. The LIST form above takes none.
				case STAR:
				{
					match(STAR);
					r = new StarRule(r);
					break;
				}
				case QUESTION_QUESTION:
				{
					match(QUESTION_QUESTION);
					r = new QuestionWithRollbackRule(r);
					break;
				}
				case QUESTION:
				{
					match(QUESTION);
					r = new QuestionRule(r);
					break;
				}
				case PLUS:
				{
					match(PLUS);
					r = new PositiveStarRule(r);
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		return r;
	}
	
	public  Rule  rule75(Grammar  g, Nonterminal nt) //throws RecognitionException, TokenStreamException
			{
		 Rule r = null;
		
		IToken  ex = null;
		
		switch ( LA(1) )
		{
		case IDENT:
		case SHARP:
		case AMPERSAND:
		case LITERAL_errorIfNonNull:
		{
			r=rule100(g, nt);
			break;
		}
		case LPAREN:
		case EXCLAMATION:
		{
			{
				switch ( LA(1) )
				{
				case LPAREN:
				{
					break;
				}
				case EXCLAMATION:
				{
					ex = LT(1);
					match(EXCLAMATION);
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}
			match(LPAREN);
			r=rule(g, nt);
			match(RPAREN);
            // The EXCLAMATION prefix is only accepted before a parenthesised group. It marks the
            // group's combined rule (alternatives, sequence or single element) as a whole, not
            // each element inside it.
            if (ex != null) r.SetUserSkipInTree();
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		return r;
	}
	
	public  Role  roleDef() //throws RecognitionException, TokenStreamException
			{
		 Role ro = null;
		
		List<Role.NamedParameter> namedParams = new List<Role.NamedParameter>();
		IToken  lt = null;
		IToken  ex = null;
		IToken  repair = null;
		IToken  name = null;
		IToken  subscript = null;
		IToken  listSubscript = null;
		
		lt = LT(1);
		match(LT_token);
		{
			switch ( LA(1) )
			{
			case EXCLAMATION:
			{
				ex = LT(1);
				match(EXCLAMATION);
				break;
			}
			case IDENT:
			case AT:
			{
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		{
			switch ( LA(1) )
			{
			case IDENT:
			{
				break;
			}
			case AT:
			{
				repair = LT(1);
				match(AT);
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		name = LT(1);
		match(IDENT);
		{
			switch ( LA(1) )
			{
			case GT:
			{
				break;
			}
			case COMMA:
			{
				match(COMMA);
				{
					switch ( LA(1) )
					{
					case IDENT:
					{
						break;
					}
					case AT:
					{
						subscript = LT(1);
						match(AT);
						break;
					}
					default:
					{
						throw new NoViableAltException(LT(1), getFilename());
					}
					 }
				}
				listSubscript = LT(1);
				match(IDENT);
				{
					switch ( LA(1) )
					{
					case GT:
					{
						break;
					}
					case COMMA:
					{
						match(COMMA);
						namedParam(namedParams);
						{ // ( ... )*
							for (;;)
							{
								if ((LA(1) == COMMA))
								{
									match(COMMA);
									namedParam(namedParams);
								}
								else
								{
									break;
								}
								
							}
						}    // ( ... )*
						break;
					}
					default:
					{
						throw new NoViableAltException(LT(1), getFilename());
					}
					 }
				}
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		match(GT);
		// Role syntax is LT_token, then an optional EXCLAMATION, an optional AT and the name. An
		// optional COMMA, optional AT and list subscript may follow, then further COMMA-separated
		// named parameters, then GT. Named parameters can only follow a list subscript, and only
		// that longer form reaches the second constructor.
		if (listSubscript == null)
		    ro = new Role(ex != null, name.getText(), repair != null);
		else
		    ro = new Role(ex != null, name.getText(), listSubscript.getText(),
		                  repair != null, subscript != null,
		                  namedParams==null ? null : namedParams.ToArray());
		ro.SourceLine = lt.getLine();
		
		return ro;
	}
	
	public  Rule  rule100(Grammar  g, Nonterminal n) //throws RecognitionException, TokenStreamException
			{
		 Rule r = null;
		
		List<string> l = new List<string>();
		List<string> roleParams = new List<string>();
		Role  ro = null;
		
		IToken  phantomName = null;
		IToken  predType = null;
		IToken  name = null;
		IToken  resultPhantom = null;
		IToken  t = null;
		
		switch ( LA(1) )
		{
		case IDENT:
		case SHARP:
		{
			{
				switch ( LA(1) )
				{
				case SHARP:
				{
					// A SHARP, identifier and COLON before the element name give it a phantom
					// name.
					match(SHARP);
					phantomName = LT(1);
					match(IDENT);
					match(COLON);
					break;
				}
				case IDENT:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}
			name = LT(1);
			match(IDENT);
			{
				switch ( LA(1) )
				{
				// After the name, the optional parts must come in this order: ANTIAP with the
				// result phantom, the role, brace role parameters, then bracket parameters.
				case ANTIAP:
				{
					match(ANTIAP);
					resultPhantom = LT(1);
					match(IDENT);
					break;
				}
				case SEMI:
				case LT_token:
				case IDENT:
				case LBRACKET:
				case LPAREN:
				case RPAREN:
				case PLUS:
				case BAR:
				case LITERAL_LIST:
				case LITERAL_SEP:
				case STAR:
				case QUESTION_QUESTION:
				case QUESTION:
				case EXCLAMATION:
				case SHARP:
				case LBRACE:
				case AMPERSAND:
				case LITERAL_errorIfNonNull:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}
			{
				switch ( LA(1) )
				{
				case LT_token:
				{
					ro=roleDef();
					break;
				}
				case SEMI:
				case IDENT:
				case LBRACKET:
				case LPAREN:
				case RPAREN:
				case PLUS:
				case BAR:
				case LITERAL_LIST:
				case LITERAL_SEP:
				case STAR:
				case QUESTION_QUESTION:
				case QUESTION:
				case EXCLAMATION:
				case SHARP:
				case LBRACE:
				case AMPERSAND:
				case LITERAL_errorIfNonNull:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}
			{
				switch ( LA(1) )
				{
				case LBRACE:
				{
					match(LBRACE);
					roleParam(roleParams);
					{ // ( ... )*
						for (;;)
						{
							if ((LA(1) == COMMA))
							{
								match(COMMA);
								roleParam(roleParams);
							}
							else
							{
								break;
							}
							
						}
					}    // ( ... )*
					match(RBRACE);
					break;
				}
				case SEMI:
				case IDENT:
				case LBRACKET:
				case LPAREN:
				case RPAREN:
				case PLUS:
				case BAR:
				case LITERAL_LIST:
				case LITERAL_SEP:
				case STAR:
				case QUESTION_QUESTION:
				case QUESTION:
				case EXCLAMATION:
				case SHARP:
				case AMPERSAND:
				case LITERAL_errorIfNonNull:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}
			{
				switch ( LA(1) )
				{
				case LBRACKET:
				{
					match(LBRACKET);
					param(l);
					{ // ( ... )*
						for (;;)
						{
							if ((LA(1) == COMMA))
							{
								match(COMMA);
								param(l);
							}
							else
							{
								break;
							}
							
						}
					}    // ( ... )*
					match(RBRACKET);
					break;
				}
				case SEMI:
				case IDENT:
				case LPAREN:
				case RPAREN:
				case PLUS:
				case BAR:
				case LITERAL_LIST:
				case LITERAL_SEP:
				case STAR:
				case QUESTION_QUESTION:
				case QUESTION:
				case EXCLAMATION:
				case SHARP:
				case AMPERSAND:
				case LITERAL_errorIfNonNull:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}
 
				// Whether a name is a terminal is decided by Symbol.IsTerminalName on its spelling
				// alone. A TerminalRule takes neither the brace role parameters nor the bracket
				// parameters, so for a terminal those lists are parsed and then not passed on.
				if (Symbol.IsTerminalName(name.getText()))
				{
				r = new TerminalRule(g.GetTerminal(name.getText()),
				           phantomName == null ? null : phantomName.getText(),
				           ro,
				           resultPhantom == null ? null : resultPhantom.getText());
				}
				else
				{
				r = new NonterminalRule(g.GetNonterminal(name.getText()),
				           phantomName == null ? null : phantomName.getText(),
				           l.ToArray(),
				           ro,
				           roleParams.ToArray(),
				           resultPhantom == null ? null : resultPhantom.getText());
				}
				r.SourceLine = name.getLine();
			
			break;
		}
		case AMPERSAND:
		{
			match(AMPERSAND);
			t = LT(1);
			match(IDENT);
			{
				switch ( LA(1) )
				{
				case LT_token:
				{
					ro=roleDef();
					break;
				}
				case SEMI:
				case IDENT:
				case LPAREN:
				case RPAREN:
				case PLUS:
				case BAR:
				case LITERAL_LIST:
				case LITERAL_SEP:
				case STAR:
				case QUESTION_QUESTION:
				case QUESTION:
				case EXCLAMATION:
				case SHARP:
				case AMPERSAND:
				case LITERAL_errorIfNonNull:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}
			// The name after AMPERSAND is kept as text and is not looked up in the grammar.
			r = new PhantomRule(t.getText(), ro);
			r.SourceLine = t.getLine();
			break;
		}
		case LITERAL_errorIfNonNull:
		{
			match(LITERAL_errorIfNonNull);
			match(LBRACKET);
			param(l);
			{ // ( ... )*
				for (;;)
				{
					if ((LA(1) == COMMA))
					{
						match(COMMA);
						param(l);
					}
					else
					{
						break;
					}
					
				}
			}    // ( ... )*
			match(COLON);
			predType = LT(1);
			match(STRING_LITERAL);
			match(RBRACKET);
			// The line is taken from the type string, since the errorIfNonNull keyword token is
			// not kept.
			r = new ErrorIfNonNullRule(l.ToArray(), predType.getText());
			r.SourceLine = predType.getLine();
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		return r;
	}
	
	public void param(List< string >  l) //throws RecognitionException, TokenStreamException
			{
		
		IToken  name = null;
		
		name = LT(1);
		match(IDENT);
		l.Add(name.getText());
	}
	
	public void namedParam(List<Role.NamedParameter>  namedParams) //throws RecognitionException, TokenStreamException
			{
		
		IToken  key = null;
		IToken  value = null;
		IToken  parameter = null;
		
		key = LT(1);
		match(IDENT);
		match(EQ);
		{
			switch ( LA(1) )
			{
			case STRING_LITERAL:
			{
				value = LT(1);
				match(STRING_LITERAL);
				// The bool records whether the value came after AT. It is false for a string value
				// and true for an AT identifier, where the identifier text is stored.
				namedParams.Add(new Role.NamedParameter(key.getText(), value.getText(), false));
				break;
			}
			case AT:
			{
				LT(1);
				match(AT);
				parameter = LT(1);
				match(IDENT);
				namedParams.Add(new Role.NamedParameter(key.getText(), parameter.getText(), true));
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
	}
	
	public void roleParam(List<string>  l) //throws RecognitionException, TokenStreamException
			{
		
		IToken  name = null;
		IToken  listName = null;
		IToken  str = null;
		
		string listElement;
		
		
		switch ( LA(1) )
		{
		case AT:
		case IDENT:
		{
			{
				switch ( LA(1) )
				{
				case IDENT:
				{
					break;
				}
				case AT:
				{
					name = LT(1);
					match(AT);
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}
			listName = LT(1);
			match(IDENT);
			listElement=listName.getText();
		// An AT-prefixed role parameter is stored as its name with a leading "@", so @items
		// becomes "@items". A bare identifier or string literal is stored as its text, and this
		// prefix is the only mark of the AT form in the list.
		if (name != null)
		    listElement = "@" + listElement;
		l.Add(listElement);
			
			break;
		}
		case STRING_LITERAL:
		{
			str = LT(1);
			match(STRING_LITERAL);
			l.Add(str.getText());
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
	}
	
	private void initializeFactory()
	{
	}
	
	/// <summary>
	/// Each long holds 64 bits of a BitSet indexed by token type. Renumbering a constant above
	/// changes set membership without touching this array.
	/// </summary>
	private static long[] mk_tokenSet_0_()
	{
		long[] data = { 559572253700784128L, 0L};
		return data;
	}
	private static long[] mk_tokenSet_1_()
	{
		long[] data = { 1125899906842624L, 932935632945152L, 0L, 0L};
		return data;
	}
	
	/// <summary>
	/// Entry i is the display name of token type i, with placeholders at 0 and 2. The constants
	/// above must stay equal to these indices, or messages name the wrong token.
	/// </summary>
	public static readonly string[] tokenNames_ = new string[] {
		@"""<0>""",
		@"""EOF""",
		@"""<2>""",
		@"""NULL_TREE_LOOKAHEAD""",
		@"""options""",
		@"""LBRACE""",
		@"""parserClassName""",
		@"""EQ""",
		@"""STRING_LITERAL""",
		@"""SEMI""",
		@"""acceptModifier""",
		@"""namespaceImports""",
		@"""parserPackage""",
		@"""psiInterfacePackageName""",
		@"""tokenTypePackageName""",
		@"""psiStubsPackageName""",
		@"""psiStubsBaseClass""",
		@"""tokenTypeBeforeFirst""",
		@"""tokenTypeFirst""",
		@"""tokenTypeLast""",
		@"""elementTypeBeforeFirst""",
		@"""tokenClassName""",
		@"""tokenTypeClassName""",
		@"""tokenTypeBaseIndex""",
		@"""INT_LITERAL""",
		@"""elementTypePrefix""",
		@"""visitorClassName""",
		@"""visitorMethodSuffix""",
		@"""visitorSuperClassName""",
		@"""customImplPackage""",
		@"""customInterfacePackage""",
		@"""defaultErrorHandling""",
		@"""disableReflection""",
		@"""parserTargetSubdir""",
		@"""tokenTypeTargetSubdir""",
		@"""psiInterfacesTargetSubdir""",
		@"""psiStubsTargetSubdir""",
		@"""testTargetSubdir""",
		@"""semanticVisitorClassName""",
		@"""hierarchicalSemanticVisitorClassName""",
		@"""separateHierarchies""",
		@"""tokenBitsetThreshold""",
		@"""suppressVisitor""",
		@"""elementTypeBaseClass""",
		@"""publicChildRolePrefix""",
		@"""publicChildRoleClass""",
		@"""generateWorkingPsi""",
		@"""parserMessagesClass""",
		@"""RBRACE""",
		@"""paths""",
		@"""IDENT""",
		@"""interfaces""",
		@"""DOT""",
		@"""token""",
		@"""private""",
		@"""abstract""",
		@"""interface""",
		@"""errorhandling""",
		@"""noerrorhandling""",
		@"""COMMA""",
		@"""LBRACKET""",
		@"""RBRACKET""",
		@"""COLON""",
		@"""LT_token""",
		@"""SLASH""",
		@"""GT""",
		@"""get""",
		@"""methodName""",
		@"""path""",
		@"""isCached""",
		@"""returnType""",
		@"""hidden""",
		@"""extras""",
		@"""customImpl""",
		@"""customInterface""",
		@"""customVisit""",
		@"""customNavigator""",
		@"""customConstructor""",
		@"""customToString""",
		@"""firstBitset""",
		@"""inheritableImpl""",
		@"""interfaceName""",
		@"""elementType""",
		@"""elementTypeSet""",
		@"""stubBase""",
		@"""fakeStub""",
		@"""result""",
		@"""multilevel""",
		@"""LPAREN""",
		@"""RPAREN""",
		@"""interfaceBaseName""",
		@"""customFollows""",
		@"""customParseFunction""",
		@"""noInternalParseFunction""",
		@"""hasSemanticInterface""",
		@"""noInterface""",
		@"""parsingContext""",
		@"""expectedSymbol""",
		@"""overrideGetters""",
		@"""righta""",
		@"""PLUS""",
		@"""MINUS""",
		@"""BAR""",
		@"""LIST""",
		@"""SEP""",
		@"""STAR""",
		@"""QUESTION_QUESTION""",
		@"""QUESTION""",
		@"""EXCLAMATION""",
		@"""AT""",
		@"""SHARP""",
		@"""ANTIAP""",
		@"""AMPERSAND""",
		@"""errorIfNonNull""",
		@"""COMMENT""",
		@"""MULTILINE_COMMENT""",
		@"""WS""",
		@"""DIGIT""",
		@"""LO_ALPHA""",
		@"""UP_ALPHA""",
		@"""ALPHA""",
		@"""propagateExpectedTokenTypes""",
		@"""preCheckExpected"""
	};
	
	public static readonly BitSet tokenSet_0_ = new BitSet(mk_tokenSet_0_());
	public static readonly BitSet tokenSet_1_ = new BitSet(mk_tokenSet_1_());
}
