using System;
using System.Collections.Generic;

namespace TinyPG {
    /// <summary>
    /// A syntax problem found by the Parser: the message, its code (0x1001 a token other than the
    /// one expected, 0x0002 no alternative matched) and where it is in the query.
    /// </summary>
    [Serializable]
    public class ParseError {
        public string Message;
        public int Code;
        public int Line;
        public int Column;
        public int Position;
        public int Length;

        public ParseError(string message, int code, int line, int col, int pos, int length) {
            Message = message;
            Code = code;
            Line = line;
            Column = col;
            Position = pos;
            Length = length;
        }
    }

    /// <summary>
    /// A node of the parse tree: a rule with its sub-nodes, or a token the rule took.
    /// </summary>
    [Serializable]
    public class ParseNode {
        public List<ParseNode> Nodes = new List<ParseNode>();
        public ParseNode Parent;
        public Token Token;
        public string Text;

        public ParseNode(Token token, string text) {
            Token = token;
            Text = text;
        }

        public ParseNode CreateNode(Token token, string text) {
            ParseNode node = new ParseNode(token, text);
            node.Parent = this;
            return node;
        }

        /// <summary>
        /// The grammar holds no evaluation code, so a node evaluates to what it holds: a token to
        /// its text, a rule to its sub-nodes' values joined by blanks (EOF adds nothing).
        /// </summary>
        public object Eval(ParseTree tree, params object[] paramlist) {
            if (Nodes.Count == 0)
                return Token.Text;
            List<string> parts = new List<string>();
            foreach (ParseNode node in Nodes) {
                string part = Convert.ToString(node.Eval(tree, paramlist));
                if (part.Length > 0)
                    parts.Add(part);
            }
            return string.Join(" ", parts);
        }
    }
}
