/*
 * Turns the token stream of a grammar-description language into an in-memory Grammar model made of
 * global options, named paths, nonterminal declarations with their rules, and an optional
 * interfaces section. Built on antlr.LLkParser with one token of lookahead, each method handles
 * one construct: it picks its branch from LA(1), consumes tokens with match (which throws when the
 * type differs) and reads token text through LT(1). grammar is the entry point and passes one
 * Grammar instance down to the other methods, which write options, nonterminals, rules and getters
 * into it. Rule bodies descend through rule, rule25, rule50, rule75 and rule100, from alternation
 * down to single symbol references, and each level wraps the Rule tree returned by the level
 * below. Unexpected tokens raise NoViableAltException, or the mismatch exception thrown by match,
 * and no method here catches them.
 */
using System;
using System.Collections.Generic;
using JetBrains.MelbeTra.PsiGen.Generator;
using JetBrains.MelbeTra.PsiGen.Multilevel;
using JetBrains.MelbeTra.PsiGen.Rules;
using JetBrains.MelbeTra.PsiGen.Output;
using antlr.collections.impl;
namespace  JetBrains.MelbeTra.PsiGen   {

#pragma warning disable 168
#pragma warning disable 219


using System;
using antlr;


/// <summary>
/// Recursive-descent parser whose token type codes are the constants below. Those codes must agree
/// with the lexer that feeds it and with the positions in tokenNames_, because antlr builds its
/// error text by indexing tokenNames_ with a token type.
/// </summary>
public  class GrammarParser : antlr.LLkParser
{
    /// <summary>
    /// new hides the inherited member of the same name. EOF is the type LA(1) reports at end of
    /// input, and the switches in grammar compare against it to accept input that ends after any
    /// section.
    /// </summary>
    public new const int EOF = 1;
    public new const int NULL_TREE_LOOKAHEAD = 3;
    /// <summary>
    /// Each constant is a token type code, and tokenNames_ holds its display name at the same
    /// index; for example, LITERAL_options is 4 and tokenNames_[4] is the options keyword.
    /// Renumbering any code means changing the lexer, tokenNames_ and the bitset data in
    /// mk_tokenSet_0_ and mk_tokenSet_1_ together.
    /// </summary>
    public const int LITERAL_options = 4;
    public const int LBRACE = 5;
    public const int LITERAL_parserClassName = 6;
    public const int EQ = 7;
    public const int STRING_LITERAL = 8;
    public const int SEMI = 9;
    public const int LITERAL_languageType = 10;
    public const int LITERAL_acceptModifier = 11;
    public const int LITERAL_namespaceImports = 12;
    public const int LITERAL_parserPackage = 13;
    public const int LITERAL_psiInterfacePackageName = 14;
    public const int LITERAL_tokenTypePackageName = 15;
    public const int LITERAL_psiStubsPackageName = 16;
    public const int LITERAL_psiStubsBaseClass = 17;
    public const int LITERAL_tokenTypeBeforeFirst = 18;
    public const int LITERAL_tokenTypeFirst = 19;
    public const int LITERAL_tokenTypeLast = 20;
    public const int LITERAL_elementTypeBeforeFirst = 21;
    public const int LITERAL_tokenClassName = 22;
    public const int LITERAL_tokenTypeClassName = 23;
    public const int LITERAL_tokenTypeBaseIndex = 24;
    public const int INT_LITERAL = 25;
    public const int LITERAL_elementTypePrefix = 26;
    public const int LITERAL_visitorClassName = 27;
    public const int LITERAL_visitorMethodSuffix = 28;
    public const int LITERAL_visitorSuperClassName = 29;
    public const int LITERAL_customImplPackage = 30;
    public const int LITERAL_customInterfacePackage = 31;
    public const int LITERAL_defaultErrorHandling = 32;
    public const int LITERAL_disableReflection = 33;
    public const int LITERAL_parserTargetSubdir = 34;
    public const int LITERAL_tokenTypeTargetSubdir = 35;
    public const int LITERAL_psiInterfacesTargetSubdir = 36;
    public const int LITERAL_psiStubsTargetSubdir = 37;
    public const int LITERAL_testTargetSubdir = 38;
    public const int LITERAL_semanticVisitorClassName = 39;
    public const int LITERAL_hierarchicalSemanticVisitorClassName = 40;
    public const int LITERAL_separateHierarchies = 41;
    public const int LITERAL_tokenBitsetThreshold = 42;
    public const int LITERAL_suppressVisitor = 43;
    public const int LITERAL_elementTypeBaseClass = 44;
    public const int LITERAL_publicChildRolePrefix = 45;
    public const int LITERAL_publicChildRoleClass = 46;
    public const int LITERAL_generateWorkingPsi = 47;
    public const int LITERAL_parserMessagesClass = 48;
    public const int LITERAL_propagateExpectedTokenTypes = 49;
    public const int RBRACE = 50;
    public const int LITERAL_paths = 51;
    public const int IDENT = 52;
    public const int LITERAL_interfaces = 53;
    public const int DOT = 54;
    public const int LITERAL_token = 55;
    public const int LITERAL_private = 56;
    public const int LITERAL_abstract = 57;
    public const int LITERAL_interface = 58;
    public const int LITERAL_errorhandling = 59;
    public const int LITERAL_noerrorhandling = 60;
    public const int COMMA = 61;
    public const int LBRACKET = 62;
    public const int RBRACKET = 63;
    public const int COLON = 64;
    public const int LT_token = 65;
    public const int SLASH = 66;
    public const int GT = 67;
    public const int LITERAL_get = 68;
    public const int LITERAL_methodName = 69;
    public const int LITERAL_path = 70;
    public const int LITERAL_isCached = 71;
    public const int LITERAL_returnType = 72;
    public const int LITERAL_hidden = 73;
    public const int LITERAL_extras = 74;
    public const int LITERAL_customImpl = 75;
    public const int LITERAL_customInterface = 76;
    public const int LITERAL_customVisit = 77;
    public const int LITERAL_customNavigator = 78;
    public const int LITERAL_customConstructor = 79;
    public const int LITERAL_customToString = 80;
    public const int LITERAL_firstBitset = 81;
    public const int LITERAL_inheritableImpl = 82;
    public const int LITERAL_interfaceName = 83;
    public const int LITERAL_elementType = 84;
    public const int LITERAL_elementTypeSet = 85;
    public const int LITERAL_stubBase = 86;
    public const int LITERAL_fakeStub = 87;
    public const int LITERAL_result = 88;
    public const int LITERAL_multilevel = 89;
    public const int LPAREN = 90;
    public const int RPAREN = 91;
    public const int LITERAL_interfaceBaseName = 92;
    public const int LITERAL_customFollows = 93;
    public const int LITERAL_customParseFunction = 94;
    public const int LITERAL_noInternalParseFunction = 95;
    public const int LITERAL_hasSemanticInterface = 96;
    public const int LITERAL_noInterface = 97;
    public const int LITERAL_parsingContext = 98;
    public const int LITERAL_expectedSymbol = 99;
    public const int LITERAL_overrideGetters = 100;
    public const int LITERAL_preCheckExpected = 101;
    public const int LITERAL_righta = 102;
    public const int PLUS = 103;
    public const int MINUS = 104;
    public const int BAR = 105;
    public const int LITERAL_LIST = 106;
    public const int LITERAL_SEP = 107;
    public const int STAR = 108;
    public const int QUESTION_QUESTION = 109;
    public const int QUESTION = 110;
    public const int EXCLAMATION = 111;
    public const int AT = 112;
    public const int SHARP = 113;
    public const int ANTIAP = 114;
    public const int AMPERSAND = 115;
    public const int LITERAL_errorIfNonNull = 116;
    public const int COMMENT = 117;
    public const int MULTILINE_COMMENT = 118;
    public const int WS = 119;
    public const int DIGIT = 120;
    public const int LO_ALPHA = 121;
    public const int UP_ALPHA = 122;
    public const int ALPHA = 123;

    /// <summary>
    /// Installs the name table that antlr error messages use. Every constructor reaches this call,
    /// either directly or through the protected overloads.
    /// </summary>
    protected void initialize() {
        tokenNames = tokenNames_;
    }
    
    
    /// <summary>
    /// k is the lookahead depth passed to the base. The public overloads fix it at 1, which matches
    /// the single LA(1) tests made by every parse method.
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
    
    /// <summary>
    /// Shares input state with another parser, again with one token of lookahead.
    /// </summary>
    public GrammarParser(ParserSharedInputState state) : base(state,1)
    {
        initialize();
    }
    
	/// <summary>
	/// Entry point. In this order it accepts an optional options block, an optional paths block,
	/// any number of nonterminal definitions and an optional interfaces section, then returns the
	/// Grammar those calls filled. Empty input, where LA(1) is EOF at once, yields a fresh Grammar
	/// with nothing added.
	/// </summary>
	public  Grammar  grammar() //throws RecognitionException, TokenStreamException
	{
		Grammar g = new Grammar();
		
		
		{
		// The cases other than options list what may legally come first when the block is absent.
		// Any other first token is rejected before anything is parsed.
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
		// Sections are tried in a fixed order, so a paths block is only recognised after options
		// and before the first nonterminal definition.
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
		{
		// Repeats while LA(1) is in tokenSet_0_, the set this parser consults to decide that
		// another nonterminal definition begins. The first token outside it ends the loop and
		// falls through to the interfaces check.
		for (;;)
		{
			if ((tokenSet_0_.member(LA(1))))
			{
				nonTerminalDefinition(g);
			}
			else
			{
				goto _loop5_breakloop;
			}
			
		}
		_loop5_breakloop:		;
		}    // ( ... )*
		{
		// After the definitions, only end of input or the interfaces keyword is accepted. EOF is
		// tested by lookahead here but is never consumed.
		switch ( LA(1) )
		{
		case EOF:
		{
			break;
		}
		case LITERAL_interfaces:
		{
			interfacesSection(g);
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
	
	/// <summary>
	/// Parses options { ... } into g.Options. Entries may appear in any order and any number of
	/// times. A repeated scalar entry overwrites the earlier value, while namespaceImports entries
	/// accumulate. A token that starts no known entry ends the loop and the closing brace is then
	/// required, so an unknown keyword surfaces as a mismatch at match(RBRACE).
	/// </summary>
	public  void optionsDefinition(
		Grammar g
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  p = null;
		IToken  languageTypeName = null;
		IToken  acceptModifier = null;
		IToken  namespaceImportType = null;
		IToken  parserPackage = null;
		IToken  psiInterfacePackage = null;
		IToken  tokenTypePackage = null;
		IToken  psiStubsPackage = null;
		IToken  psiStubsBaseClass = null;
		IToken  tokenTypeBeforeFirst = null;
		IToken  tokenTypeFirst = null;
		IToken  tokenTypeLast = null;
		IToken  elementTypeBeforeFirst = null;
		IToken  tokenClassNameName = null;
		IToken  tokenTypeClassNameName = null;
		IToken  tokenTypeBaseIndexInt = null;
		IToken  elementTypePrefixName = null;
		IToken  visitorClassNameName = null;
		IToken  visitorMethodSuffixName = null;
		IToken  visitorSuperClassNameName = null;
		IToken  customImplPackageName = null;
		IToken  customInterfacePackageName = null;
		IToken  parserTargetSubdirName = null;
		IToken  tokenTypeTargetSubdirName = null;
		IToken  psiInterfacesTargetSubdirName = null;
		IToken  psiStubsTargetSubdirName = null;
		IToken  testTargetSubdirName = null;
		IToken  semanticVisitorClassNameName = null;
		IToken  hierarchicalSemanticVisitorClassNameName = null;
		IToken  envName = null;
		IToken  envValue = null;
		IToken  tokenBitsetThresholdInt = null;
		IToken  elementTypeBaseClass = null;
		IToken  publicChildRolePrefixName = null;
		IToken  publicChildRoleClassName = null;
		IToken  parserMessagesClass = null;
		
		
		match(LITERAL_options);
		match(LBRACE);
		{
		for (;;)
		{
			switch ( LA(1) )
			{
			case LITERAL_parserClassName:
			{
				// Valued entries share the shape key = "text";. The literal token is captured with
				// LT(1) before match consumes it, because after match LT(1) already points at the
				// following token.
				match(LITERAL_parserClassName);
				match(EQ);
				p = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.ParserClassName = p.getText();
				break;
			}
			case LITERAL_languageType:
			{
				match(LITERAL_languageType);
				match(EQ);
				languageTypeName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.LanguageType = languageTypeName.getText();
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
				namespaceImportType = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				// Appended rather than assigned, so each namespaceImports entry adds one more
				// import; two entries give a list of two.
				g.Options.NamespaceImports.Add( namespaceImportType.getText() );
				break;
			}
			case LITERAL_parserPackage:
			{
				match(LITERAL_parserPackage);
				match(EQ);
				parserPackage = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.ParserPackage = parserPackage.getText();
				break;
			}
			case LITERAL_psiInterfacePackageName:
			{
				match(LITERAL_psiInterfacePackageName);
				match(EQ);
				psiInterfacePackage = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.PsiInterfacePackageName = psiInterfacePackage.getText();
				break;
			}
			case LITERAL_tokenTypePackageName:
			{
				match(LITERAL_tokenTypePackageName);
				match(EQ);
				tokenTypePackage = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.TokenTypePackageName = tokenTypePackage.getText();
				break;
			}
			case LITERAL_psiStubsPackageName:
			{
				match(LITERAL_psiStubsPackageName);
				match(EQ);
				psiStubsPackage = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.PsiStubsPackageName = psiStubsPackage.getText();
				break;
			}
			case LITERAL_psiStubsBaseClass:
			{
				match(LITERAL_psiStubsBaseClass);
				match(EQ);
				psiStubsBaseClass = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.StubBaseClassName = psiStubsBaseClass.getText();
				break;
			}
			case LITERAL_tokenTypeBeforeFirst:
			{
				match(LITERAL_tokenTypeBeforeFirst);
				match(EQ);
				tokenTypeBeforeFirst = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.TokenTypeBeforeFirst = tokenTypeBeforeFirst.getText();
				break;
			}
			case LITERAL_tokenTypeFirst:
			{
				match(LITERAL_tokenTypeFirst);
				match(EQ);
				tokenTypeFirst = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.TokenTypeFirst = tokenTypeFirst.getText();
				break;
			}
			case LITERAL_tokenTypeLast:
			{
				match(LITERAL_tokenTypeLast);
				match(EQ);
				tokenTypeLast = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.TokenTypeLast = tokenTypeLast.getText();
				break;
			}
			case LITERAL_elementTypeBeforeFirst:
			{
				match(LITERAL_elementTypeBeforeFirst);
				match(EQ);
				elementTypeBeforeFirst = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.ElementTypeBeforeFirst = elementTypeBeforeFirst.getText();
				break;
			}
			case LITERAL_tokenClassName:
			{
				match(LITERAL_tokenClassName);
				match(EQ);
				tokenClassNameName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.TokenClassName = tokenClassNameName.getText();
				break;
			}
			case LITERAL_tokenTypeClassName:
			{
				match(LITERAL_tokenTypeClassName);
				match(EQ);
				tokenTypeClassNameName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.TokenTypeClassName = tokenTypeClassNameName.getText();
				break;
			}
			case LITERAL_tokenTypeBaseIndex:
			{
				match(LITERAL_tokenTypeBaseIndex);
				match(EQ);
				tokenTypeBaseIndexInt = LT(1);
				match(INT_LITERAL);
				match(SEMI);
				// The INT_LITERAL text goes through int.Parse, so a literal too large for int
				// throws OverflowException from int.Parse rather than a parser exception.
				g.Options.TokenTypeBaseIndex = int.Parse( tokenTypeBaseIndexInt.getText() );
				break;
			}
			case LITERAL_elementTypePrefix:
			{
				match(LITERAL_elementTypePrefix);
				match(EQ);
				elementTypePrefixName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.ElementTypePrefix = elementTypePrefixName.getText();
				break;
			}
			case LITERAL_visitorClassName:
			{
				match(LITERAL_visitorClassName);
				match(EQ);
				visitorClassNameName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.VisitorClassName = visitorClassNameName.getText();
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
				visitorSuperClassNameName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.VisitorSuperClassName = visitorSuperClassNameName.getText();
				break;
			}
			case LITERAL_customImplPackage:
			{
				match(LITERAL_customImplPackage);
				match(EQ);
				customImplPackageName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.CustomImplPackage = customImplPackageName.getText();
				break;
			}
			case LITERAL_customInterfacePackage:
			{
				match(LITERAL_customInterfacePackage);
				match(EQ);
				customInterfacePackageName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.CustomInterfacePackage = customInterfacePackageName.getText();
				break;
			}
			// Flag entries take no value: the keyword followed directly by ';' sets the option to
			// true, and no entry in this block can set it back to false.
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
				parserTargetSubdirName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.ParserTargetSubdir = parserTargetSubdirName.getText();
				break;
			}
			case LITERAL_tokenTypeTargetSubdir:
			{
				match(LITERAL_tokenTypeTargetSubdir);
				match(EQ);
				tokenTypeTargetSubdirName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.TokenTypeTargetSubdir = tokenTypeTargetSubdirName.getText();
				break;
			}
			case LITERAL_psiInterfacesTargetSubdir:
			{
				match(LITERAL_psiInterfacesTargetSubdir);
				match(EQ);
				psiInterfacesTargetSubdirName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.PsiInterfacesTargetSubdir = psiInterfacesTargetSubdirName.getText();
				break;
			}
			case LITERAL_psiStubsTargetSubdir:
			{
				match(LITERAL_psiStubsTargetSubdir);
				match(EQ);
				psiStubsTargetSubdirName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.PsiStubsTargetSubdir = psiStubsTargetSubdirName.getText();
				break;
			}
			case LITERAL_testTargetSubdir:
			{
				match(LITERAL_testTargetSubdir);
				match(EQ);
				testTargetSubdirName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.TestTargetSubdir = testTargetSubdirName.getText();
				break;
			}
			case LITERAL_semanticVisitorClassName:
			{
				match(LITERAL_semanticVisitorClassName);
				match(EQ);
				semanticVisitorClassNameName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.SemanticVisitorClassName = semanticVisitorClassNameName.getText();
				break;
			}
			case LITERAL_hierarchicalSemanticVisitorClassName:
			{
				match(LITERAL_hierarchicalSemanticVisitorClassName);
				match(EQ);
				hierarchicalSemanticVisitorClassNameName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.HierarchicalSemanticVisitorClassName = hierarchicalSemanticVisitorClassNameName.getText();
				break;
			}
			case LITERAL_separateHierarchies:
			{
				match(LITERAL_separateHierarchies);
				match(SEMI);
				g.Options.SeparateHierarchies = true;
				break;
			}
			// An entry of the form "name" = "value"; is not stored on g.Options; it goes to the
			// static EnvironmentNames table, so it affects every grammar processed afterwards in
			// the same process.
			case STRING_LITERAL:
			{
				envName = LT(1);
				match(STRING_LITERAL);
				match(EQ);
				envValue = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				
				EnvironmentNames.SetEnvironmentName(envName.getText(), envValue.getText());
				
				
				break;
			}
			case LITERAL_tokenBitsetThreshold:
			{
				match(LITERAL_tokenBitsetThreshold);
				match(EQ);
				tokenBitsetThresholdInt = LT(1);
				match(INT_LITERAL);
				match(SEMI);
				// Parsed the same way as tokenTypeBaseIndex, with the same OverflowException for
				// literals that exceed the int range.
				g.Options.TokenBitsetThreshold = int.Parse( tokenBitsetThresholdInt.getText() );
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
				publicChildRolePrefixName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.PublicChildRolePrefix = publicChildRolePrefixName.getText();
				break;
			}
			case LITERAL_publicChildRoleClass:
			{
				match(LITERAL_publicChildRoleClass);
				match(EQ);
				publicChildRoleClassName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				g.Options.PublicChildRoleClass = publicChildRoleClassName.getText();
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
				// Any token not handled above ends the entries, including the closing brace that
				// the following match then consumes.
				goto _loop10_breakloop;
			}
			 }
		}
		_loop10_breakloop:			;
		}    // ( ... )*
		match(RBRACE);
	}
	
	/// <summary>
	/// Parses paths { name = &lt;...&gt;; ... } and hands each name with its parsed element list to
	/// g.CreatePath, in source order. An empty block is accepted.
	/// </summary>
	public  void commonPathDefinition(
		Grammar g
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  i = null;
		List<Tuple<string, string>> l; // list of PathElements
		
		
		match(LITERAL_paths);
		match(LBRACE);
		{
		for (;;)
		{
			if ((LA(1)==IDENT))
			{
				i = LT(1);
				match(IDENT);
				match(EQ);
				l=pathExpr();
				match(SEMI);
				
				g.CreatePath(i.getText(), l);
				
				
			}
			else
			{
				goto _loop34_breakloop;
			}
			
		}
		_loop34_breakloop:			;
		}    // ( ... )*
		match(RBRACE);
	}
	
	/// <summary>
	/// Parses one nonterminal declaration and returns the Nonterminal that g gives back for its
	/// name. The parts come in a fixed order: modifiers, the name, {role parameters}, [parameters],
	/// an options block, an extras block, then either ':' rule or nothing, and a closing ';'. Each
	/// switch lists exactly the tokens allowed after the part before it, so parts out of order
	/// raise NoViableAltException. Modifiers are recorded as tokens first and applied only after
	/// the ';' is matched.
	/// </summary>
	public  Nonterminal  nonTerminalDefinition(
		Grammar g
	) //throws RecognitionException, TokenStreamException
{
		Nonterminal nt=null;
		
		IToken  privateModifier = null;
		IToken  abstractModifier = null;
		IToken  interfaceModifier = null;
		IToken  errorHandlingModifier = null;
		IToken  noErrorHandlingModifier = null;
		IToken  i = null;
		Rule r = null;
		List<NonterminalParameter> l=new List<NonterminalParameter>();
		
		
		List<string> roleParams = new List<string>();
		
		
		{
		// Modifiers may come in any order and may repeat; only whether each kind was seen matters
		// later.
		for (;;)
		{
			switch ( LA(1) )
			{
			case LITERAL_private:
			{
				privateModifier = LT(1);
				match(LITERAL_private);
				break;
			}
			case LITERAL_abstract:
			{
				abstractModifier = LT(1);
				match(LITERAL_abstract);
				break;
			}
			case LITERAL_interface:
			{
				interfaceModifier = LT(1);
				match(LITERAL_interface);
				break;
			}
			case LITERAL_errorhandling:
			{
				errorHandlingModifier = LT(1);
				match(LITERAL_errorhandling);
				break;
			}
			case LITERAL_noerrorhandling:
			{
				noErrorHandlingModifier = LT(1);
				match(LITERAL_noerrorhandling);
				break;
			}
			default:
			{
				goto _loop18_breakloop;
			}
			 }
		}
		_loop18_breakloop:			;
		}    // ( ... )*
		i = LT(1);
		match(IDENT);
		
		// The object is fetched before the options and extras blocks are parsed, because ntOptions
		// and ntExtras write into it directly.
		nt = g.GetNonterminal(i.getText());
		
		
		switch ( LA(1) )
		{
		case LBRACE:
		{
			match(LBRACE);
			// Once the brace opens, at least one role parameter is required, and further ones are
			// separated by commas.
			roleParamDef(roleParams);
			{
			for (;;)
			{
				if ((LA(1)==COMMA))
				{
					match(COMMA);
					roleParamDef(roleParams);
				}
				else
				{
					goto _loop20_breakloop;
				}
				
			}
			_loop20_breakloop:				;
			}    // ( ... )*
			match(RBRACE);
			break;
		}
		case LITERAL_options:
		case LBRACKET:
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
		// Parameter list such as [Expr left, "text" label, token op]; paramDef turns each entry
		// into a NonterminalParameter in l.
		switch ( LA(1) )
		{
		case LBRACKET:
		{
			match(LBRACKET);
			paramDef(l, g);
			{
			for (;;)
			{
				if ((LA(1)==COMMA))
				{
					match(COMMA);
					paramDef(l, g);
				}
				else
				{
					goto _loop23_breakloop;
				}
				
			}
			_loop23_breakloop:				;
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
		switch ( LA(1) )
		{
		case LITERAL_options:
		{
			ntOptions(nt);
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
		switch ( LA(1) )
		{
		case SEMI:
		case COLON:
		{
			break;
		}
		case LITERAL_extras:
		{
			ntExtras(g, nt);
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		// A bare ';' leaves r null, which declares the nonterminal without a body.
		switch ( LA(1) )
		{
		case SEMI:
		{
			break;
		}
		case COLON:
		{
			match(COLON);
			r=rule(g, nt);
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		// The ';' is matched before any modifier or rule is applied. A syntax error therefore
		// leaves modifiers and rule unapplied, although options and extras parsed earlier are
		// already written into nt.
		match(SEMI);
		
		// check semantic properties
		nt.SourceLine = i.getLine();
		// Replaces whatever Rule the object held, with null when no body was given.
		nt.Rule = r;
		// Parameters is left untouched when the bracket list was absent.
		if (l.Count > 0) {
		  nt.Parameters = l.ToArray();
		}
		if (interfaceModifier != null) {
			nt.IsInterface  = true;
		}
		// Error-handling precedence follows statement order. The grammar default applies first,
		// except on interface nonterminals; the errorhandling modifier then forces true;
		// noerrorhandling, checked last, forces false. With defaultErrorHandling on, 'interface
		// X;' gets nothing from the default, and 'errorhandling noerrorhandling X;' ends false.
		if (g.Options.DefaultErrorHandling && interfaceModifier == null) {
    	nt.ErrorHandling = true;
		}
		if (privateModifier != null) {
			nt.IsPrivate = true;
		}
		if (abstractModifier != null) {
			nt.IsAbstract = true;
		}
		if (errorHandlingModifier != null) {
			nt.ErrorHandling = true;
		}
		if (noErrorHandlingModifier != null) {
			nt.ErrorHandling = false;
		}
		// An abstract nonterminal declared without a body receives an AbstractRule instead of
		// keeping a null Rule. A body given to an abstract nonterminal is kept as it is.
		if (nt.IsAbstract && r == null) {
			nt.Rule = new AbstractRule();
		}
		// Role parameters are kept only on private nonterminals. On any other nonterminal, an
		// error naming the source line goes to the grammar diagnostics, the parameters are
		// dropped, and parsing continues instead of throwing.
		if (roleParams.Count > 0) {
		  if (!nt.IsPrivate) {
		    g.GetDiagnostics().AddError("line " + i.getLine() + ": role parameters are allowed in private nonterminals only");
		  } else {
		    nt.RoleParameters = roleParams.ToArray();
		  }
		}
		
		return nt;
	}
	
	/// <summary>
	/// Parses interfaces { ... } using the same declaration syntax as the main body. Each
	/// declaration inside is flagged IsSemanticDeclaration only after it has been fully parsed and
	/// its modifiers applied.
	/// </summary>
	public  void interfacesSection(
		Grammar g
	) //throws RecognitionException, TokenStreamException
{
		
		match(LITERAL_interfaces);
		match(LBRACE);
		{
		for (;;)
		{
			if ((tokenSet_0_.member(LA(1))))
			{
				Nonterminal nt = nonTerminalDefinition(g);
				nt.IsSemanticDeclaration = true;
			}
			else
			{
				goto _loop26_breakloop;
			}
			
		}
		_loop26_breakloop:			;
		}    // ( ... )*
		match(RBRACE);
	}
	
	/// <summary>
	/// Parses a path written as &lt;elem/elem/...&gt;, with at least one element, into an ordered
	/// list of (name, qualifier) pairs. For example, &lt;A:B/C&gt; gives [(A, B), (C, null)].
	/// </summary>
	public  List<Tuple<string, string>>  pathExpr() //throws RecognitionException, TokenStreamException
{
		List<Tuple<string, string>> list=new List<Tuple<string, string>>();
		
		
		match(LT_token);
		pathExprElem(list);
		{
		for (;;)
		{
			if ((LA(1)==SLASH))
			{
				match(SLASH);
				pathExprElem(list);
			}
			else
			{
				goto _loop31_breakloop;
			}
			
		}
		_loop31_breakloop:			;
		}    // ( ... )*
		match(GT);
		return list;
	}
	
	/// <summary>
	/// Reads IDENT tokens joined by DOT and rebuilds them as one dotted string: a . b . c becomes
	/// "a", then "a.b", then "a.b.c". A single IDENT returns just its text.
	/// </summary>
	public  string  typename() //throws RecognitionException, TokenStreamException
{
		string str = "";
		
		IToken  name = null;
		IToken  id = null;
		
		name = LT(1);
		match(IDENT);
		
		str = name.getText();
		
		{
		for (;;)
		{
			if ((LA(1)==DOT))
			{
				match(DOT);
				id = LT(1);
				match(IDENT);
				
				str = str + "." + id.getText();
				
			}
			else
			{
				goto _loop64_breakloop;
			}
			
		}
		_loop64_breakloop:			;
		}    // ( ... )*
		return str;
	}
	
	/// <summary>
	/// Parses one entry of a nonterminal's parameter list into l, in one of three forms. 'Type
	/// name' resolves Type as a terminal or a nonterminal of g; '"text" name' passes the literal's
	/// text; 'token name' creates a parameter with no terminal attached.
	/// </summary>
	public  void paramDef(
		List<NonterminalParameter> l, Grammar g
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  id1 = null;
		IToken  id = null;
		IToken  stringID1 = null;
		IToken  stringID = null;
		
		switch ( LA(1) )
		{
		case IDENT:
		{
			id1 = LT(1);
			match(IDENT);
			id = LT(1);
			match(IDENT);
			
			// Symbol.IsTerminalName decides, from the type's name alone, whether the lookup goes
			// through GetTerminal or GetNonterminal.
			if (Symbol.IsTerminalName(id1.getText()))
			  l.Add(new NonterminalParameter(id.getText(), g.GetTerminal(id1.getText())));
			else
			  l.Add(new NonterminalParameter(id.getText(), g.GetNonterminal(id1.getText())));
			
			break;
		}
		case STRING_LITERAL:
		{
			stringID1 = LT(1);
			match(STRING_LITERAL);
			stringID = LT(1);
			match(IDENT);
			
			l.Add(new NonterminalParameter(stringID.getText(), stringID1.getText()));
			
			break;
		}
		case LITERAL_token:
		{
			match(LITERAL_token);
			IToken text = LT(1);
			match(IDENT);
			
			// The (Terminal) cast makes null select the constructor overload that takes a
			// Terminal; a bare null could fit the string and Nonterminal overloads as well.
			l.Add(new NonterminalParameter(text.getText(), (Terminal)null));
			
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
	}
	
	/// <summary>
	/// Adds one role parameter to l. Only plain identifiers are accepted here, unlike roleParam,
	/// which is used inside rule bodies.
	/// </summary>
	public  void roleParamDef(
		List<string> l
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  str = null;
		
		str = LT(1);
		match(IDENT);
		
		l.Add(str.getText());
	}
	
	/// <summary>
	/// Parses a nonterminal's options { ... } block and writes each entry onto nt. As in
	/// optionsDefinition, entries come in any order, flags set true, valued entries overwrite, and
	/// the first unrecognised token ends the loop before the closing brace is required.
	/// </summary>
	public  void ntOptions(
		Nonterminal nt
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  customVisitMethodName = null;
		IToken  interfaceNameName = null;
		IToken  elemTypeType = null;
		IToken  elemTypeSetType = null;
		IToken  stubBase = null;
		IToken  resultNonterminal = null;
		IToken  interfaceBaseNameName = null;
		
		
		match(LITERAL_options);
		match(LBRACE);
		{
		for (;;)
		{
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
				customVisitMethodName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				nt.CustomVisitMethodName = customVisitMethodName.getText();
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
				interfaceNameName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				nt.InterfaceName = interfaceNameName.getText();
				break;
			}
			case LITERAL_elementType:
			{
				match(LITERAL_elementType);
				match(EQ);
				elemTypeType = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				nt.CustomElementType = elemTypeType.getText();
				break;
			}
			case LITERAL_elementTypeSet:
			{
				match(LITERAL_elementTypeSet);
				match(EQ);
				elemTypeSetType = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				nt.CustomElementTypeSet = elemTypeSetType.getText();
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
				resultNonterminal = LT(1);
				match(IDENT);
				match(SEMI);
				
				// The result nonterminal is named by an IDENT, not a string, and is resolved
				// through the grammar that owns nt.
				nt.ResultNonterminal = nt.Grammar.GetNonterminal(resultNonterminal.getText());
				
				
				break;
			}
			// Syntax is multilevel: ( "name" elem, elem ; "name" elem ... );. Levels are separated
			// by ';' inside the parentheses and at least one is required.
			case LITERAL_multilevel:
			{
				match(LITERAL_multilevel);
				match(COLON);
				match(LPAREN);
				  
				// Built from nt. parsingLevel adds each level to this one instance, in source
				// order.
				MultilevelParserGenerator generator = new MultilevelParserGenerator(nt);
				
				parsingLevel(nt.Grammar, generator);
				{
				for (;;)
				{
					if ((LA(1)==SEMI))
					{
						match(SEMI);
						parsingLevel(nt.Grammar, generator);
					}
					else
					{
						goto _loop43_breakloop;
					}
					
				}
				_loop43_breakloop:					;
				}    // ( ... )*
				match(RPAREN);
				match(SEMI);
				break;
			}
			case LITERAL_interfaceBaseName:
			{
				match(LITERAL_interfaceBaseName);
				match(EQ);
				interfaceBaseNameName = LT(1);
				match(STRING_LITERAL);
				match(SEMI);
				nt.InterfaceBase = interfaceBaseNameName.getText();
				break;
			}
			// Syntax is customFollows: +T, -U; with at least one element. Each element is handled
			// by customFollowsElem, and ';' ends the list.
			case LITERAL_customFollows:
			{
				match(LITERAL_customFollows);
				match(COLON);
				customFollowsElem(nt);
				{
				for (;;)
				{
					if ((LA(1)==COMMA))
					{
						match(COMMA);
						customFollowsElem(nt);
					}
					else
					{
						goto _loop46_breakloop;
					}
					
				}
				_loop46_breakloop:					;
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
				goto _loop48_breakloop;
			}
			 }
		}
		_loop48_breakloop:			;
		}    // ( ... )*
		match(RBRACE);
	}
	
	/// <summary>
	/// Parses extras { get { ... }; ... }. Each getter is built by advGetterDef, must end with ';',
	/// and is added to nt.GenerationInfo in source order.
	/// </summary>
	public  void ntExtras(
		Grammar g, Nonterminal nt
	) //throws RecognitionException, TokenStreamException
{
		
		GeneratedAdvancedGetter p;
		
		
		p = null;
		
		
		match(LITERAL_extras);
		match(LBRACE);
		{
		for (;;)
		{
			if ((LA(1)==LITERAL_get))
			{
				p=advGetterDef(g, nt);
				match(SEMI);
				nt.GenerationInfo.AddAdvancedGetter(p);
			}
			else
			{
				goto _loop85_breakloop;
			}
			
		}
		_loop85_breakloop:			;
		}    // ( ... )*
		match(RBRACE);
	}
	
	/// <summary>
	/// Alternation level: parses alternatives separated by '|' with rule25. A single alternative is
	/// returned unwrapped. For A | B | C, the first bar creates an OrRule and adds A then B, and
	/// the second bar adds C, giving one OrRule of three rather than nested pairs.
	/// </summary>
	public  Rule  rule(
		Grammar g, Nonterminal nt
	) //throws RecognitionException, TokenStreamException
{
		Rule r = null;
		
		IToken  bar = null;
		
		Rule r1;
		// top-level RULE is OrRule;
		OrRule orRule=null;
		
		
		r1=rule25(g, nt);
		r = r1;
		{
		for (;;)
		{
			if ((LA(1)==BAR))
			{
				bar = LT(1);
				match(BAR);
				r1=rule25(g, nt);
				if (orRule == null) {
				  orRule = new OrRule();
				  // The OrRule takes the line of its first '|' token.
				  orRule.SourceLine = bar.getLine();
				  orRule.AddSubRule(r);
				  r=orRule;
				}
				
				orRule.AddSubRule(r1);
				
				
			}
			else
			{
				goto _loop58_breakloop;
			}
			
		}
		_loop58_breakloop:		;
		}    // ( ... )*
		return r;
	}
	
	/// <summary>
	/// Parses one path element, an IDENT optionally followed by ':' IDENT, and appends it to list
	/// as a pair whose second item is null when no qualifier was given. Only '/' or '&gt;' may
	/// follow an element.
	/// </summary>
	public  void pathExprElem(
		List<Tuple<string, string>> list
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  i = null;
		IToken  j = null;
		
		
		i = LT(1);
		match(IDENT);
		switch ( LA(1) )
		{
		case COLON:
		{
			match(COLON);
			j = LT(1);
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
		
		list.Add(new Tuple<string, string>(i.getText(), (j == null) ? null : j.getText()));
	}
	
	/// <summary>
	/// Parses get { methodName = "m" path = &lt;...&gt; [interface = "I"] [isCached] [returnType =
	/// "T"] [hidden = "v"] } into a GeneratedAdvancedGetter. The optional parts must appear in
	/// exactly that order, because each switch accepts only later parts or the closing brace.
	/// </summary>
	public  GeneratedAdvancedGetter  advGetterDef(
		Grammar g, Nonterminal nt
	) //throws RecognitionException, TokenStreamException
{
		GeneratedAdvancedGetter p=null;
		
		IToken  methodName = null;
		IToken  returnInterface = null;
		IToken  isCached = null;
		IToken  returnNt = null;
		
		IToken  hidden = null;
		List<Tuple<string, string>> l = null;
		
		
		match(LITERAL_get);
		match(LBRACE);
		match(LITERAL_methodName);
		match(EQ);
		methodName = LT(1);
		match(STRING_LITERAL);
		match(LITERAL_path);
		match(EQ);
		l=pathExpr();
		switch ( LA(1) )
		{
		case LITERAL_interface:
		{
			match(LITERAL_interface);
			match(EQ);
			returnInterface = LT(1);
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
		switch ( LA(1) )
		{
		case LITERAL_returnType:
		{
			match(LITERAL_returnType);
			match(EQ);
			returnNt = LT(1);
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
		switch ( LA(1) )
		{
		case LITERAL_hidden:
		{
			match(LITERAL_hidden);
			match(EQ);
			hidden = LT(1);
			match(STRING_LITERAL);
			break;
		}
		case RBRACE:
		{
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		match(RBRACE);
		
		// Without returnType, the shorter constructor is used; with it, the returnType text is
		// passed after the path. Both calls turn the element list into a path through
		// g.CreatePath(l). Both set the hidden flag only when the hidden token's text equals
		// "true"; no hidden entry, or any other text, gives false.
		if (returnNt == null)
		{
		  p = new GeneratedAdvancedGetter(g, nt, methodName.getText(), g.CreatePath(l), (returnInterface == null) ? null : returnInterface.getText(), (hidden != null && hidden.getText() == "true") ? true : false);
		}
		else
		{
		  p = new GeneratedAdvancedGetter(g, nt, methodName.getText(), g.CreatePath(l), returnNt.getText(), (returnInterface == null) ? null : returnInterface.getText(), (hidden != null && hidden.getText() == "true") ? true : false);
		}
		// The getter's line is that of its method name literal.
		p.SourceLine = methodName.getLine();
		// isCached takes no value; its presence alone makes the getter cached.
		p.SetIsCached(isCached != null);
		
		return p;
	}
	
	/// <summary>
	/// Parses one level of a multilevel declaration: a string name followed by one or more
	/// comma-separated level elements. The elements are then registered with the generator as an
	/// array in source order.
	/// </summary>
	public  void parsingLevel(
		Grammar g, MultilevelParserGenerator generator
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  levelName = null;
		List<LevelElement> l=new List<LevelElement>();
		
		
		levelName = LT(1);
		match(STRING_LITERAL);
		levelElement(g,l);
		{
		for (;;)
		{
			if ((LA(1)==COMMA))
			{
				match(COMMA);
				levelElement(g,l);
			}
			else
			{
				goto _loop45_breakloop;
			}
			
		}
		_loop45_breakloop:			;
		}    // ( ... )*
		
		generator.AddLevel(levelName.getText(), l.ToArray());
	}
	
	/// <summary>
	/// '+T' appends terminal T to nt.AdditionalFollows, and '-T' appends it to nt.NotInFollows. The
	/// terminal is looked up through nt.Grammar and wrapped in a new TerminalOccurrence; any other
	/// leading token is rejected.
	/// </summary>
	public  void customFollowsElem(
		Nonterminal nt
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  i = null;
		IToken j = null;
		
		switch ( LA(1) )
		{
		case PLUS:
		{
			match(PLUS);
			i = LT(1);
			match(IDENT);
			nt.AdditionalFollows.Add(new TerminalOccurrence(nt.Grammar.GetTerminal(i.getText())));
			break;
		}
		case MINUS:
		{
			match(MINUS);
			j = LT(1);
			match(IDENT);
			nt.NotInFollows.Add(new TerminalOccurrence(nt.Grammar.GetTerminal(j.getText())));
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
	}
	
	/// <summary>
	/// Parses an optional righta keyword followed by a nonterminal name into a LevelElement.
	/// Without the keyword the element gets LevelElement.LEFTA; with it, LevelElement.RIGHTA.
	/// </summary>
	public  void levelElement(
		Grammar g, List<LevelElement> l
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  righta = null;
		IToken  nontermName = null;
		
		switch ( LA(1) )
		{
		case IDENT:
		{
			break;
		}
		case LITERAL_righta:
		{
			righta = LT(1);
			match(LITERAL_righta);
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		nontermName = LT(1);
		match(IDENT);
		
		  l.Add(new LevelElement(g.GetNonterminal(nontermName.getText()),
		        (righta == null)
		          ? LevelElement.LEFTA
		          : LevelElement.RIGHTA)
		  );
	}
	
	/// <summary>
	/// Sequence level: one or more rule50 items in a row. It continues while LA(1) is in
	/// tokenSet_1_, the set this parser uses to decide that another item follows. A single item is
	/// returned as it is. A second item creates one SequenceRule holding the first, and later items
	/// are appended to it, so A B C yields one SequenceRule of three.
	/// </summary>
	public  Rule  rule25(
		Grammar g, Nonterminal nt
	) //throws RecognitionException, TokenStreamException
{
		Rule r = null;
		
		Rule r2;
		SequenceRule sequenceRule = null;
		
		
		r2=rule50(g, nt);
		r = r2;
		{
		for (;;)
		{
			if ((tokenSet_1_.member(LA(1))))
			{
				r2=rule50(g, nt);
				if (sequenceRule == null) { sequenceRule = new SequenceRule(); sequenceRule.AddSubRule(r); r=sequenceRule; }
				sequenceRule.AddSubRule(r2);
				
			}
			else
			{
				goto _loop60_breakloop;
			}
			
		}
		_loop60_breakloop:		;
		}    // ( ... )*
		return r;
	}
	
	/// <summary>
	/// Repetition level. 'LIST elem SEP d &lt;role&gt;' builds a ListRule with element rule elem
	/// and separator terminal d. Otherwise one rule75 item is parsed and may take one suffix: '*'
	/// gives StarRule, '??' QuestionWithRollbackRule, '?' QuestionRule and '+' PositiveStarRule.
	/// With no suffix the item is returned unwrapped.
	/// </summary>
	public  Rule  rule50(
		Grammar g, Nonterminal nt
	) //throws RecognitionException, TokenStreamException
{
		Rule r = null;
		
		Role role = null; Rule r2;
		IToken  delimToken = null;
		
		switch ( LA(1) )
		{
		case LITERAL_LIST:
		{
			match(LITERAL_LIST);
			r2=rule75(g, nt);
			match(LITERAL_SEP);
			delimToken = LT(1);
			match(IDENT);
			
			
			
			// The role after the separator is optional and stays null when absent.
			switch ( LA(1) )
			{
			case LT_token:
			{
				role=roleDef();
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
			// The separator name is always looked up as a terminal through g.GetTerminal, without
			// the IsTerminalName check that rule100 applies to references.
			r = new ListRule(r2, g.GetTerminal(delimToken.getText()), role);
			break;
		}
		case IDENT:
		case LPAREN:
		case EXCLAMATION:
		case SHARP:
		case AMPERSAND:
		case LITERAL_errorIfNonNull:
		{
			r2=rule75(g, nt);
			// The tokens accepted without a suffix are those that may follow an item; any other
			// token here is rejected rather than ending the item.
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
				r = r2;
				break;
			}
			case STAR:
			{
				match(STAR);
				r = new StarRule(r2);
				break;
			}
			case QUESTION_QUESTION:
			{
				match(QUESTION_QUESTION);
				r = new QuestionWithRollbackRule(r2);
				break;
			}
			case QUESTION:
			{
				match(QUESTION);
				r = new QuestionRule(r2);
				break;
			}
			case PLUS:
			{
				match(PLUS);
				r = new PositiveStarRule(r2);
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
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
	
	/// <summary>
	/// Atom level: either a symbol reference handled by rule100, or a parenthesized group '( rule
	/// )' with an optional '!' prefix. A group returns the inner rule itself, so '(A)' yields the
	/// same rule as A. With '!', that inner rule gets SetUserSkipInTree.
	/// </summary>
	public  Rule  rule75(
		Grammar g, Nonterminal nt
	) //throws RecognitionException, TokenStreamException
{
		Rule r = null;
		
		IToken  skipInTreeToken = null;
		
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
			switch ( LA(1) )
			{
			case LPAREN:
			{
				break;
			}
			case EXCLAMATION:
			{
				skipInTreeToken = LT(1);
				match(EXCLAMATION);
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
			match(LPAREN);
			// Recursing into rule here lets a group hold a full alternation, so (A | B)* nests an
			// OrRule inside a StarRule.
			r=rule(g, nt);
			match(RPAREN);
			
			if (skipInTreeToken != null) {
			  r.SetUserSkipInTree();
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
	
	public  Role  roleDef() //throws RecognitionException, TokenStreamException
{
		Role role = null;
			
		List<Role.NamedParameter> roleNamedParams = new List<Role.NamedParameter>();
		
		IToken  roleTok = null;
		IToken  essentialToken = null;
		IToken  roleName = null;
		IToken  value = null;
		IToken  roleNameAttr = null;
		IToken  valueAttr = null;
		
		roleTok = LT(1);
		match(LT_token);
		switch ( LA(1) )
		{
		case EXCLAMATION:
		{
			essentialToken = LT(1);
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
		switch ( LA(1) )
		{
		case IDENT:
		{
			break;
		}
		case AT:
		{
			roleNameAttr = LT(1);
			match(AT);
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		roleName = LT(1);
		match(IDENT);
		switch ( LA(1) )
		{
		case GT:
		{
			break;
		}
		case COMMA:
		{
			{ // ( ... )+
			// This (...)+ loop runs its body once. After the value, '>' exits through the goto.
			// After named parameters, LA(1) is no longer a comma, so the next pass breaks out
			// because _cnt118 is already 1.
			int _cnt118=0;
			for (;;)
			{
				if ((LA(1)==COMMA))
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
						valueAttr = LT(1);
						match(AT);
						break;
					}
					default:
					{
						throw new NoViableAltException(LT(1), getFilename());
					}
					 }
					}
					value = LT(1);
					match(IDENT);
					switch ( LA(1) )
					{
					case GT:
					{
						goto _loop118_breakloop;
					}
					case COMMA:
					{
						match(COMMA);
						namedParam(roleNamedParams);
						{
						for (;;)
						{
							if ((LA(1)==COMMA))
							{
								match(COMMA);
								namedParam(roleNamedParams);
							}
							else
							{
								goto _loop120_breakloop;
							}
							
						}
						_loop120_breakloop:							;
						}    // ( ... )*
						break;
					}
					default:
					{
						throw new NoViableAltException(LT(1), getFilename());
					}
					 }
				}
				else
				{
					if (_cnt118 >= 1) { goto _loop118_breakloop; } else { throw new NoViableAltException(LT(1), getFilename());; }
				}
				
				_cnt118++;
			}
			_loop118_breakloop:				;
			}    // ( ... )+
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		match(GT);
		
		// With no value, the short constructor is used. Otherwise the value text, both '@' flags
		// and the named parameters, possibly an empty array, are passed.
		if (value == null) {
			role = new Role(essentialToken != null, roleName.getText(), roleNameAttr != null);
		} else {
			role = new Role(essentialToken != null, roleName.getText(), value.getText(), roleNameAttr != null, valueAttr != null, roleNamedParams == null ? null : roleNamedParams.ToArray());
		}
		// The role's line is that of the opening '<'.
		role.SourceLine = roleTok.getLine();
		
		return role;
	}
	
	/// <summary>
	/// Symbol level, three forms. A reference '[#alias:] name [^companion] [&lt;role&gt;] [{role
	/// params}] [[params]]' becomes a TerminalRule or NonterminalRule. '&amp;name [&lt;role&gt;]'
	/// becomes a PhantomRule. 'errorIfNonNull [a, b : "msg"]' becomes an ErrorIfNonNullRule. The
	/// optional parts of a reference must keep the listed order, because each switch accepts only
	/// later parts or tokens that may follow the symbol.
	/// </summary>
	public  Rule  rule100(
		Grammar g, Nonterminal n
	) //throws RecognitionException, TokenStreamException
{
		Rule r = null;
		
		
		List<string> l = new List<string>();
		List<string> escapedParams = new List<string>();
		
		Role role = null;
		IToken  nonTermAlias = null;
		IToken  name = null;
		IToken companionAPI = null;
		
		
		switch ( LA(1) )
		{
		case IDENT:
		case SHARP:
		{
			switch ( LA(1) )
			{
			case IDENT:
			{
				break;
			}
			// '#alias:' before the name supplies the alias passed to the rule constructor.
			case SHARP:
			{
				match(SHARP);
				nonTermAlias = LT(1);
				match(IDENT);
				match(COLON);
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
			name = LT(1);
			match(IDENT);
			switch ( LA(1) )
			{
			case ANTIAP:
			{
				match(ANTIAP);
				companionAPI = LT(1);
				match(IDENT);
				break;
			}
			case LBRACE:
			case SEMI:
			case LBRACKET:
			case LT_token:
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
			switch ( LA(1) )
			{
			case LT_token:
			{
				role=roleDef();
				break;
			}
			case LBRACE:
			case SEMI:
			case LBRACKET:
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
			switch ( LA(1) )
			{
			case LBRACE:
			{
				match(LBRACE);
				roleParam(escapedParams);
				{
				for (;;)
				{
					if ((LA(1)==COMMA))
					{
						match(COMMA);
						roleParam(escapedParams);
					}
					else
					{
						goto _loop111_breakloop;
					}
					
				}
				_loop111_breakloop:					;
				}    // ( ... )*
				match(RBRACE);
				break;
			}
			case SEMI:
			case LBRACKET:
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
			switch ( LA(1) )
			{
			case LBRACKET:
			{
				match(LBRACKET);
				param(l);
				{
				for (;;)
				{
					if ((LA(1)==COMMA))
					{
						match(COMMA);
						param(l);
					}
					else
					{
						goto _loop114_breakloop;
					}
					
				}
				_loop114_breakloop:					;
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
			
			// Symbol.IsTerminalName decides from the name's spelling which rule is built.
			// TerminalRule receives only the alias, role and companion name; the {...} and [...]
			// lists are passed only to NonterminalRule.
			if (Symbol.IsTerminalName(name.getText()))
			  r = new TerminalRule(g.GetTerminal(name.getText()), (nonTermAlias != null) ? nonTermAlias.getText() : null, role, (companionAPI != null) ? companionAPI.getText() : null);
			else
			  r = new NonterminalRule(g.GetNonterminal(name.getText()), (nonTermAlias != null) ? nonTermAlias.getText() : null, l.ToArray(), role, escapedParams.ToArray(), (companionAPI != null) ? companionAPI.getText() : null);
			// SourceLine is the line of the referenced name, not of an alias or prefix before it.
			r.SourceLine = name.getLine();
			
			break;
		}
		case AMPERSAND:
		{
			match(AMPERSAND);
			name = LT(1);
			match(IDENT);
			switch ( LA(1) )
			{
			case LT_token:
			{
				role=roleDef();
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
			r = new PhantomRule(name.getText(), role);
			r.SourceLine = name.getLine();
			
			break;
		}
		// At least one parameter name is required before ':', and the message must be a string
		// literal. The rule takes the line of the message.
		case LITERAL_errorIfNonNull:
		{
			match(LITERAL_errorIfNonNull);
			match(LBRACKET);
			param(l);
			{
			for (;;)
			{
				if ((LA(1)==COMMA))
				{
					match(COMMA);
					param(l);
				}
				else
				{
					goto _loop123_breakloop;
				}
				
			}
			_loop123_breakloop:				;
			}    // ( ... )*
			match(COLON);
			IToken tok = LT(1);
			match(STRING_LITERAL);
			match(RBRACKET);
			
			r = new ErrorIfNonNullRule(l.ToArray(), tok.getText());
			r.SourceLine = tok.getLine();
			
			
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		return r;
	}
	
	/// <summary>
	/// Appends one identifier to l; used by the [...] lists of rule100 and errorIfNonNull.
	/// </summary>
	public  void param(
		List<string> l
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  id = null;
		
		id = LT(1);
		match(IDENT);
		
		l.Add(id.getText());
	}
	
	public  void  namedParam(
		List<Role.NamedParameter> namedParams
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  paramName = null;
		IToken  paramValue = null;
		IToken  paramValueIdent = null;
		
		paramName = LT(1);
		match(IDENT);
		match(EQ);
		{
		switch ( LA(1) )
		{
		case STRING_LITERAL:
		{
			paramValue = LT(1);
			match(STRING_LITERAL);
			namedParams.Add(new Role.NamedParameter(paramName.getText(), paramValue.getText(), false));
			break;
		}
		case AT:
		{
			LT(1);
			match(AT);
			paramValueIdent = LT(1);
			match(IDENT);
			namedParams.Add(new Role.NamedParameter(paramName.getText(), paramValueIdent.getText(), true));
			break;
		}
		default:
		{
			throw new NoViableAltException(LT(1), getFilename());
		}
		 }
		}
	}
	
	public  void roleParam(
		List<string> l
	) //throws RecognitionException, TokenStreamException
{
		
		IToken  attr = null;
		IToken  param = null;
		IToken  lit = null;
		
		switch ( LA(1) )
		{
		case AT:
		case IDENT:
		{
			switch ( LA(1) )
			{
			case IDENT:
			{
				break;
			}
			case AT:
			{
				attr = LT(1);
				match(AT);
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
			param = LT(1);
			match(IDENT);
			
			string p = param.getText();
			if (attr != null) p = "@" + p;
			l.Add(p);
			
			break;
		}
		case STRING_LITERAL:
		{
			lit = LT(1);
			match(STRING_LITERAL);
			l.Add(lit.getText());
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
	/// Backing words for tokenSet_0_. antlr's BitSet treats each long as 64 membership bits, with
	/// token type t at bit t mod 64 of word t / 64, so two words cover types 0 to 127.
	/// </summary>
	private static long[] mk_tokenSet_0_()
	{
		long[] data = {2238289014803136512L, 0L};
		return data;
	}
	/// <summary>
	/// Backing words for tokenSet_1_, read the same way. This data must change together with the
	/// token constants if any type code moves.
	/// </summary>
	private static long[] mk_tokenSet_1_()
	{
		long[] data = {4503599627370496L, 7463484996452352L, 0L, 0L};
		return data;
	}
	
	/// <summary>
	/// Display names indexed by token type and installed by initialize. Positions 0 and 2 hold
	/// placeholders because no constant here uses those codes, and entry t must stay aligned with
	/// the constant whose value is t.
	/// </summary>
	public new static readonly string[] tokenNames_ = new string[] {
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
		@"""languageType""",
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
		@"""propagateExpectedTokenTypes""",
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
		@"""preCheckExpected""",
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
		@"""ALPHA"""
		};
	
	/// <summary>
	/// Static readonly fields initialize in textual order. Both sets are shared by every parser
	/// instance and are read here only through member.
	/// </summary>
	public static readonly BitSet tokenSet_0_ = new BitSet(mk_tokenSet_0_());
	public static readonly BitSet tokenSet_1_ = new BitSet(mk_tokenSet_1_());
}
}
#pragma warning restore 168
#pragma warning restore 219
