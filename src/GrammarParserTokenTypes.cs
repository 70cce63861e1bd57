/// <summary>
/// Integer token type codes for the grammar parser, one constant per token; the parser and lexer
/// compare against these values, so each code must stay unique and unchanged.
/// </summary>
public class GrammarParserTokenTypes
{
	/// <summary>
	/// Codes 1 and 3 keep the values the ANTLR runtime gives to end of input and to the null tree
	/// lookahead; user tokens start at 4.
	/// </summary>
	public const int EOF = 1;
	public const int NULL_TREE_LOOKAHEAD = 3;
	/// <summary>
	/// LITERAL_ names are keyword tokens, named after the word they match; option keywords share
	/// one range with other keywords.
	/// </summary>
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
	/// <summary>
	/// Identifiers that are not keywords get this code, so a new keyword must get its own fresh
	/// code or it is read as IDENT.
	/// </summary>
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
	/// <summary>
	/// Comment and whitespace codes are still distinct values, so a new token cannot reuse them.
	/// </summary>
	public const int COMMENT = 114;
	public const int MULTILINE_COMMENT = 115;
	public const int WS = 116;
	public const int DIGIT = 117;
	public const int LO_ALPHA = 118;
	public const int UP_ALPHA = 119;
	public const int ALPHA = 120;
	/// <summary>
	/// These keywords come after the character-class codes, so codes are not grouped by kind; a new
	/// token takes the next unused value, here 123.
	/// </summary>
	public const int LITERAL_propagateExpectedTokenTypes = 121;
	public const int LITERAL_preCheckExpected = 122;
}
