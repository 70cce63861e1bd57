/// <summary>
/// Integer codes for the token kinds of a parser that reads a grammar description: punctuation such
/// as LBRACE, SEMI and BAR; keywords for option and attribute names, all prefixed LITERAL_; and
/// lexical classes such as IDENT, STRING_LITERAL, INT_LITERAL, comments, whitespace and character
/// classes. Each constant has a distinct value, so code can tell token kinds apart by comparing a
/// token's type against these names. Changing a value changes which kind a given code matches, so
/// any lexer or parser using these codes must agree on the same numbers.
/// </summary>
public class GrammarParserTokenTypes
{
  public const int EOF = 1;
  public const int NULL_TREE_LOOKAHEAD = 3;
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
}
