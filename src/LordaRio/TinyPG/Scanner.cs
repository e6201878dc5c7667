using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TinyPG {
    /// <summary>
    /// The terminals and rules of the mail search query grammar. Terminals come first, in the
    /// order that breaks ties between matches of equal length: the lower value wins, so a field
    /// keyword beats KW_UNKNOWN and AND/OR beat WORD.
    /// </summary>
    public enum TokenType {
        //Special tokens:
        _NONE_ = 0,
        _UNDETERMINED_ = 1,

        //Non terminal tokens:
        Start = 2,
        AndExpr = 3,
        OrExpr = 4,
        Expr = 5,
        FromExpr = 6,
        ToExpr = 7,
        SubjExpr = 8,
        BodyExpr = 9,
        InExpr = 10,
        AttNameExpr = 11,
        UnknownExpr = 12,
        ExcludeExpr = 13,
        SimpleExpr = 14,

        //Terminal tokens:
        BROPEN = 15,
        BRCLOSE = 16,
        ANDOPERATOR = 17,
        OROPERATOR = 18,
        KW_FROM = 19,
        KW_TO = 20,
        KW_SUBJECT = 21,
        KW_BODY = 22,
        KW_IN = 23,
        KW_ATTNAME = 24,
        KW_AFTER = 25,
        KW_BEFORE = 26,
        KW_NEWER = 27,
        KW_OLDER = 28,
        KW_CREATETIME = 29,
        KW_ATTACH = 30,
        KW_SIZE = 31,
        KW_LARGER = 32,
        KW_SMALLER = 33,
        KW_EXCLUDE = 34,
        KW_UNKNOWN = 35,
        WORD = 36,
        EOF = 37,
        WHITESPACE = 38
    }

    /// <summary>
    /// Splits a search query into tokens for the Parser. Field keywords end with ':'; the date and
    /// size keywords carry their value in the same token ("after:2020-01-31", "larger:10M"); a
    /// leading '-' excludes; a word is a quoted phrase or a run of characters other than blanks,
    /// brackets, quotes and ':'. Blanks are skipped and kept in Skipped.
    /// </summary>
    public class Scanner {
        public string Input;
        public int StartPos = 0;
        public List<Token> Skipped;

        private readonly Dictionary<TokenType, Regex> Patterns = new Dictionary<TokenType, Regex>();
        private readonly List<TokenType> SkipList = new List<TokenType>();

        public Scanner() {
            const string value = @"[^\s()""]+";
            Patterns.Add(TokenType.BROPEN, new Regex(@"\G\("));
            Patterns.Add(TokenType.BRCLOSE, new Regex(@"\G\)"));
            Patterns.Add(TokenType.ANDOPERATOR, new Regex(@"\GAND\b"));
            Patterns.Add(TokenType.OROPERATOR, new Regex(@"\GOR\b"));
            Patterns.Add(TokenType.KW_FROM, new Regex(@"\Gfrom:", RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_TO, new Regex(@"\Gto:", RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_SUBJECT, new Regex(@"\Gsubject:", RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_BODY, new Regex(@"\Gbody:", RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_IN, new Regex(@"\Gin:", RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_ATTNAME, new Regex(@"\Gattname:", RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_AFTER, new Regex(@"\Gafter:" + value, RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_BEFORE, new Regex(@"\Gbefore:" + value, RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_NEWER, new Regex(@"\Gnewer:" + value, RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_OLDER, new Regex(@"\Golder:" + value, RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_CREATETIME, new Regex(@"\Gcreatetime:" + value, RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_ATTACH, new Regex(@"\Ghas:attachment\b", RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_SIZE, new Regex(@"\Gsize:" + value, RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_LARGER, new Regex(@"\Glarger:" + value, RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_SMALLER, new Regex(@"\Gsmaller:" + value, RegexOptions.IgnoreCase));
            Patterns.Add(TokenType.KW_EXCLUDE, new Regex(@"\G-"));
            Patterns.Add(TokenType.KW_UNKNOWN, new Regex(@"\G[A-Za-z_]+:"));
            Patterns.Add(TokenType.WORD, new Regex(@"\G(""[^""]*""|[^\s()"":\-][^\s()"":]*)"));
            Patterns.Add(TokenType.EOF, new Regex(@"\G\z"));
            Patterns.Add(TokenType.WHITESPACE, new Regex(@"\G\s+"));
            SkipList.Add(TokenType.WHITESPACE);
        }

        public void Init(string input) {
            Input = input;
            StartPos = 0;
            Skipped = new List<Token>();
        }

        /// <summary>
        /// An empty token of a rule type at the current position; the rule widens it over the
        /// tokens it takes.
        /// </summary>
        public Token GetToken(TokenType type) {
            Token t = new Token(StartPos, StartPos);
            t.Type = type;
            return t;
        }

        /// <summary>
        /// Takes the next token when it is one of the expected types: the position moves past it.
        /// Otherwise the token found is returned and the position stays.
        /// </summary>
        public Token Scan(params TokenType[] expectedtokens) {
            Token tok = LookAhead(expectedtokens);
            if (Array.IndexOf(expectedtokens, tok.Type) >= 0) {
                StartPos = tok.EndPos;
                foreach (Token skip in tok.Skipped)
                    Skipped.Add(skip);
            }
            return tok;
        }

        /// <summary>
        /// Reads the next token without taking it: the longest match among the expected types
        /// after the skipped blanks. When none matches, the token is _NONE_ and holds the next
        /// character (empty at the end of the input).
        /// </summary>
        public Token LookAhead(params TokenType[] expectedtokens) {
            int pos = StartPos;
            List<Token> skipped = new List<Token>();
            while (true) {
                int len = -1;
                TokenType found = TokenType._NONE_;
                foreach (TokenType type in expectedtokens) {
                    Match m = Patterns[type].Match(Input, pos);
                    if (m.Success && m.Index == pos && (m.Length > len || (m.Length == len && type < found))) {
                        len = m.Length;
                        found = type;
                    }
                }
                Match blank = Patterns[TokenType.WHITESPACE].Match(Input, pos);
                if (blank.Success && blank.Index == pos && blank.Length > len) {
                    Token skip = new Token(pos, pos + blank.Length);
                    skip.Type = TokenType.WHITESPACE;
                    skip.Text = blank.Value;
                    skipped.Add(skip);
                    pos += blank.Length;
                    continue;
                }

                Token tok;
                if (len >= 0) {
                    tok = new Token(pos, pos + len);
                    tok.Type = found;
                    tok.Text = Input.Substring(pos, len);
                } else {
                    tok = new Token(pos, pos < Input.Length ? pos + 1 : pos);
                    tok.Text = Input.Substring(pos, tok.EndPos - pos);
                }
                tok.Skipped = skipped;
                return tok;
            }
        }
    }

    /// <summary>
    /// A piece of the query: its type, text and place in the input.
    /// </summary>
    [Serializable]
    public class Token {
        public int StartPos;
        public int EndPos;
        public string Text = "";
        public TokenType Type = TokenType._UNDETERMINED_;
        public List<Token> Skipped = new List<Token>();

        public Token() : this(0, 0) { }

        public Token(int start, int end) {
            StartPos = start;
            EndPos = end;
        }

        public int Length {
            get { return EndPos - StartPos; }
        }

        /// <summary>
        /// Widens this token's range to cover the given one.
        /// </summary>
        public void UpdateRange(Token token) {
            if (token.StartPos < StartPos) StartPos = token.StartPos;
            if (token.EndPos > EndPos) EndPos = token.EndPos;
        }

        public override string ToString() {
            if (Text != null && Text.Length > 0)
                return Type.ToString() + " '" + Text + "'";
            return Type.ToString();
        }
    }
}
