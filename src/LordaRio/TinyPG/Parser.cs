/*
 * Turns a query string into a ParseTree by recursive descent: each private Parse method handles
 * one rule, adds a node for that rule under the node it is given, and consumes tokens from the
 * shared scanner in order. The public Parse resets the scanner, then calls ParseStart, which
 * descends through AndExpr, OrExpr and Expr into the keyword sub-rules and finally SimpleExpr.
 * Errors are not thrown; each mismatch appends a ParseError to the tree field and returns from the
 * current rule, and the caller keeps parsing from wherever the scanner now stands. Because every
 * method writes to the same scanner and tree fields, one Parse call must finish before the next
 * starts on the same instance.
 */
using System;
using System.Windows.Forms;

namespace TinyPG {
    /// <summary>
    /// Recursive-descent parser over the query grammar, with one method per grammar rule. It keeps
    /// no state between calls except the scanner it was built with and the tree of the most recent
    /// Parse.
    /// </summary>
    public class Parser {
        /// <summary>
        /// Shared token source for every rule method. Its position only moves forward through Scan,
        /// and all rule methods depend on its current position.
        /// </summary>
        private Scanner scanner;
        /// <summary>
        /// Tree of the parse in progress. The error-reporting lines of every rule method append to
        /// its Errors list, so it must be set before ParseStart runs.
        /// </summary>
        private ParseTree tree;

        /// <summary>
        /// The scanner is stored as given and reused across Parse calls. Each call re-initialises
        /// it with new input, so one Parser can parse many strings in sequence.
        /// </summary>
        public Parser(Scanner scanner) {    
            this.scanner = scanner;
        }

        /// <summary>
        /// Starts each call with an empty tree, so errors and nodes from an earlier parse never
        /// carry over into the result.
        /// </summary>
        public ParseTree Parse(string input) {
            tree = new ParseTree();
            return Parse(input, tree);
        }

        /// <summary>
        /// Fills the caller's tree instead of a new one and returns that same instance. Nodes and
        /// errors are appended, so a tree that is not empty keeps its earlier content as well.
        /// </summary>
        public ParseTree Parse(string input, ParseTree tree) {
            // Init must come first, because the first rule method immediately asks the scanner for
            // look-ahead tokens from this input.
            scanner.Init(input);
            // The field is assigned before parsing because the error paths write to this.tree
            // rather than to the parameter.
            this.tree = tree;
            ParseStart(tree);
            // Copied only after the whole input has been consumed, so that Skipped reflects every
            // token the scanner passed over during this parse.
            tree.Skipped = scanner.Skipped;
            return tree;
        }

        /// <summary>
        /// Top rule: an optional AndExpr followed by a mandatory end-of-input token. For example,
        /// an empty input skips the AndExpr entirely and yields a Start node whose only child is
        /// the EOF token.
        /// </summary>
        private void ParseStart(ParseNode parent) {
            //LOOK AHEAD
            Token t;
            
            // Every rule method opens with this same pattern: it gets a token of the rule's own
            // type from the scanner, wraps it in a node named after the rule, and attaches that
            // node to the parent before any child is parsed. The tree therefore holds the rule
            // node even if parsing stops early.
            ParseNode stNode = parent.CreateNode(scanner.GetToken(TokenType.Start), "Start");
            parent.Nodes.Add(stNode);	//SUBRULE

            // This look-ahead list is the full set of tokens that can begin an Expr, and it must
            // stay identical to the list in ParseExpr. If a starter appears in only one of the two
            // lists, input beginning with that token is either skipped here or rejected there.
            t = scanner.LookAhead(TokenType.KW_FROM, TokenType.KW_TO, TokenType.KW_SUBJECT, TokenType.KW_BODY, TokenType.KW_IN, TokenType.KW_ATTNAME, TokenType.BROPEN, TokenType.KW_AFTER, TokenType.KW_BEFORE, TokenType.KW_NEWER, TokenType.KW_OLDER, TokenType.KW_CREATETIME, TokenType.KW_ATTACH, TokenType.KW_SIZE, TokenType.KW_LARGER, TokenType.KW_SMALLER, TokenType.KW_EXCLUDE, TokenType.WORD, TokenType.KW_UNKNOWN);
            if (t.Type == TokenType.KW_FROM || t.Type == TokenType.KW_TO || t.Type == TokenType.KW_SUBJECT || t.Type == TokenType.KW_BODY || t.Type == TokenType.KW_IN || t.Type == TokenType.KW_ATTNAME || t.Type == TokenType.BROPEN || t.Type == TokenType.KW_AFTER || t.Type == TokenType.KW_BEFORE || t.Type == TokenType.KW_NEWER || t.Type == TokenType.KW_OLDER || t.Type == TokenType.KW_CREATETIME || t.Type == TokenType.KW_ATTACH || t.Type == TokenType.KW_SIZE || t.Type == TokenType.KW_LARGER || t.Type == TokenType.KW_SMALLER || t.Type == TokenType.KW_EXCLUDE || t.Type == TokenType.WORD || t.Type == TokenType.KW_UNKNOWN) {
                // When the next token is not a starter, the query body is simply absent, and the
                // following EOF scan reports whatever token is actually there.
                ParseAndExpr(stNode);
            }
            // Anything left over after the AndExpr ends up here. For example, an unmatched ")"
            // after a complete expression is the token scanned in place of EOF.
            t = scanner.Scan(TokenType.EOF);
            
            // The scanned token becomes a child node before its type is checked, so a wrong token
            // still appears in the tree next to the error that reports it. The same scan, add,
            // then check order is repeated for every terminal below.
            ParseNode tgt_t_0001 = stNode.CreateNode(t, t.ToString());
            stNode.Token.UpdateRange(t);
            stNode.Nodes.Add(tgt_t_0001);
            if (t.Type != TokenType.EOF) { 
                 // The message strips newlines from the offending text. The error code 0x1001
                 // marks the case where a single specific token was expected, and both position
                 // arguments are the token's start.
                 tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.EOF.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                // Returning here leaves the Start node in the tree but does not widen the parent's
                // range. Every later error branch has the same effect on its own parent.
                return;
            }
            //CODE
            parent.Token.UpdateRange(stNode.Token);
        }

        /// <summary>
        /// AND-separated list of OrExpr operands. Because OrExpr sits below AndExpr, OR binds
        /// tighter. For example, "a and b or c" yields an AndExpr with children OrExpr(a), the and
        /// token, and OrExpr(b, or, c).
        /// </summary>
        private void ParseAndExpr(ParseNode parent) {
            //LOOK AHEAD
            Token t;
            
            ParseNode anExprNode = parent.CreateNode(scanner.GetToken(TokenType.AndExpr), "AndExpr");
            parent.Nodes.Add(anExprNode);	//SUBRULE

            // The first operand is always parsed. If no valid Expr follows, the error is recorded
            // inside ParseExpr and this loop still runs.
            ParseOrExpr(anExprNode);
            // The loop continues only while the next token is an AND operator. Each pass consumes
            // exactly one operator and one OrExpr, so operators and operands alternate as siblings
            // under this node.
            t = scanner.LookAhead(TokenType.ANDOPERATOR);
            while (t.Type == TokenType.ANDOPERATOR) {
                t = scanner.Scan(TokenType.ANDOPERATOR);
                
                ParseNode tgt_t_0001 = anExprNode.CreateNode(t, t.ToString());
                anExprNode.Token.UpdateRange(t);
                anExprNode.Nodes.Add(tgt_t_0001);
                // The type check repeats the one already made by the look-ahead just before; it
                // follows the same scan-then-check pattern as every other terminal in this file.
                if (t.Type != TokenType.ANDOPERATOR) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.ANDOPERATOR.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                ParseOrExpr(anExprNode);
                // Look-ahead is refreshed after each operand, because the operand may have
                // consumed tokens up to and including a closing bracket.
                t = scanner.LookAhead(TokenType.ANDOPERATOR);
            }
            //CODE
            parent.Token.UpdateRange(anExprNode.Token);
        }

        /// <summary>
        /// OR-separated list of Expr operands. It has the same shape as ParseAndExpr one level
        /// down, so an OrExpr with a single operand contains just one Expr node.
        /// </summary>
        private void ParseOrExpr(ParseNode parent) {
            //LOOK AHEAD
            Token t;
            
            ParseNode orExprNode = parent.CreateNode(scanner.GetToken(TokenType.OrExpr), "OrExpr");
            parent.Nodes.Add(orExprNode);	//SUBRULE

            // Operands are plain Expr nodes, so grouping beyond the AND-over-OR ordering needs
            // explicit brackets, which ParseExpr handles.
            ParseExpr(orExprNode);
            t = scanner.LookAhead(TokenType.OROPERATOR);
            // Operators and operands are added as flat siblings. For example, "a or b or c" gives
            // one OrExpr with five children rather than a nested pair.
            while (t.Type == TokenType.OROPERATOR) {
                t = scanner.Scan(TokenType.OROPERATOR);
                
                ParseNode tgt_t_0001 = orExprNode.CreateNode(t, t.ToString());
                orExprNode.Token.UpdateRange(t);
                orExprNode.Nodes.Add(tgt_t_0001);
                if (t.Type != TokenType.OROPERATOR) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.OROPERATOR.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                ParseExpr(orExprNode);
                t = scanner.LookAhead(TokenType.OROPERATOR);
            }
            //CODE
            parent.Token.UpdateRange(orExprNode.Token);
        }

        /// <summary>
        /// A single query term, chosen by one token of look-ahead. It is either a keyword rule with
        /// an argument, a bracketed AndExpr, a bare keyword, a bare word, or an EXCLUDE or UNKNOWN
        /// rule.
        /// </summary>
        private void ParseExpr(ParseNode parent) {
            //LOOK AHEAD
            Token t;
            //VARIABLE DECLARATION
            ParseNode tgt_node_0001;

            ParseNode exprNode = parent.CreateNode(scanner.GetToken(TokenType.Expr), "Expr");
            parent.Nodes.Add(exprNode);	//SUBRULE

            // This must match the starter list in ParseStart. A token outside it falls to the
            // default branch below.
            t = scanner.LookAhead(TokenType.KW_FROM, TokenType.KW_TO, TokenType.KW_SUBJECT, TokenType.KW_BODY, TokenType.KW_IN, TokenType.KW_ATTNAME, TokenType.BROPEN, TokenType.KW_AFTER, TokenType.KW_BEFORE, TokenType.KW_NEWER, TokenType.KW_OLDER, TokenType.KW_CREATETIME, TokenType.KW_ATTACH, TokenType.KW_SIZE, TokenType.KW_LARGER, TokenType.KW_SMALLER, TokenType.KW_EXCLUDE, TokenType.WORD, TokenType.KW_UNKNOWN);
            switch (t.Type) {
            case TokenType.KW_FROM:
                // FROM, TO, SUBJECT, BODY, IN and ATTNAME each delegate to their own rule, which
                // consumes the keyword followed by a SimpleExpr argument.
                ParseFromExpr(exprNode);
                break;
            case TokenType.KW_TO:
                ParseToExpr(exprNode);
                break;
            case TokenType.KW_SUBJECT:
                ParseSubjExpr(exprNode);
                break;
            case TokenType.KW_BODY:
                ParseBodyExpr(exprNode);
                break;
            case TokenType.KW_IN:
                ParseInExpr(exprNode);
                break;
            case TokenType.KW_ATTNAME:
                ParseAttNameExpr(exprNode);
                break;
            // A bracket here opens a full nested AndExpr, which gives the recursion back to the
            // top of the grammar. For example, "(a or b) and c" groups the OR inside one Expr.
            case TokenType.BROPEN:
                t = scanner.Scan(TokenType.BROPEN);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.BROPEN) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.BROPEN.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                // The nested expression has no look-ahead guard, so "()" reaches ParseExpr's
                // default branch for the ")" before the closing-bracket scan below consumes it.
                ParseAndExpr(exprNode);
                // The closing bracket is required; a missing one is reported at whatever token
                // stands in its place.
                t = scanner.Scan(TokenType.BRCLOSE);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.BRCLOSE) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.BRCLOSE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            // AFTER, BEFORE, NEWER, OLDER, CREATETIME, ATTACH, SIZE, LARGER and SMALLER are each
            // consumed as a single bare token with no argument. Anything that follows them is
            // parsed by the enclosing OrExpr or AndExpr loop, or by the EOF check.
            case TokenType.KW_AFTER:
                t = scanner.Scan(TokenType.KW_AFTER);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.KW_AFTER) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_AFTER.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            case TokenType.KW_BEFORE:
                t = scanner.Scan(TokenType.KW_BEFORE);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.KW_BEFORE) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_BEFORE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            case TokenType.KW_NEWER:
                t = scanner.Scan(TokenType.KW_NEWER);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.KW_NEWER) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_NEWER.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            case TokenType.KW_OLDER:
                t = scanner.Scan(TokenType.KW_OLDER);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.KW_OLDER) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_OLDER.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            case TokenType.KW_CREATETIME:
                t = scanner.Scan(TokenType.KW_CREATETIME);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.KW_CREATETIME) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_CREATETIME.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            case TokenType.KW_ATTACH:
                t = scanner.Scan(TokenType.KW_ATTACH);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.KW_ATTACH) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_ATTACH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            case TokenType.KW_SIZE:
                t = scanner.Scan(TokenType.KW_SIZE);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.KW_SIZE) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_SIZE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            case TokenType.KW_LARGER:
                t = scanner.Scan(TokenType.KW_LARGER);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.KW_LARGER) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_LARGER.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            case TokenType.KW_SMALLER:
                t = scanner.Scan(TokenType.KW_SMALLER);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.KW_SMALLER) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_SMALLER.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            // EXCLUDE has its own rule, which allows a narrower set of following terms than Expr
            // does.
            case TokenType.KW_EXCLUDE:
                ParseExcludeExpr(exprNode);
                break;
            // A bare word is a complete term on its own, so "foo bar" is not joined into one term:
            // the second word is left for the enclosing rules and ends up at the EOF check.
            case TokenType.WORD:
                t = scanner.Scan(TokenType.WORD);
                
                tgt_node_0001 = exprNode.CreateNode(t, t.ToString());
                exprNode.Token.UpdateRange(t);
                exprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.WORD) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.WORD.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            case TokenType.KW_UNKNOWN:
                ParseUnknownExpr(exprNode);
                break;
            // The error code 0x0002 marks that no alternative matched. Unlike the other error
            // branches, this one does not return, so the parent's range is still updated and no
            // token is consumed.
            default:
                tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
                break;
            }
            //CODE
            parent.Token.UpdateRange(exprNode.Token);
        }

        /// <summary>
        /// Consumes the keyword, then exactly one SimpleExpr as its argument. This node is placed
        /// under whichever parent is passed in, which may be an Expr node or an ExcludeExpr node.
        /// </summary>
        private void ParseFromExpr(ParseNode parent) {
            Token t;
            
            ParseNode fromExprNode = parent.CreateNode(scanner.GetToken(TokenType.FromExpr), "FromExpr");
            parent.Nodes.Add(fromExprNode);	//SUBRULE

            t = scanner.Scan(TokenType.KW_FROM);
            
            ParseNode tgt_t_0001 = fromExprNode.CreateNode(t, t.ToString());
            fromExprNode.Token.UpdateRange(t);
            fromExprNode.Nodes.Add(tgt_t_0001);
            if (t.Type != TokenType.KW_FROM) { 
                 tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_FROM.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                return;
            }
            // Reached only when the keyword matched. For example, "from (a or b)" sends the
            // bracket to SimpleExpr's word list, not to a nested AndExpr.
            ParseSimpleExpr(fromExprNode);
            //CODE
            parent.Token.UpdateRange(fromExprNode.Token);
        }

        /// <summary>
        /// Same shape as ParseFromExpr: the keyword followed by one SimpleExpr argument, under an
        /// ExprNode or ExcludeExpr parent.
        /// </summary>
        private void ParseToExpr(ParseNode parent) {
            Token t;
            
            ParseNode toExprNode = parent.CreateNode(scanner.GetToken(TokenType.ToExpr), "ToExpr");
            parent.Nodes.Add(toExprNode);	//SUBRULE

            t = scanner.Scan(TokenType.KW_TO);
            
            ParseNode tgt_t_0001 = toExprNode.CreateNode(t, t.ToString());
            toExprNode.Token.UpdateRange(t);
            toExprNode.Nodes.Add(tgt_t_0001);
            if (t.Type != TokenType.KW_TO) { 
                 tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_TO.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                return;
            }
            ParseSimpleExpr(toExprNode);
            //CODE
            parent.Token.UpdateRange(toExprNode.Token);
        }

        /// <summary>
        /// Same shape as ParseFromExpr for the subject keyword; the argument is a single word or a
        /// bracketed word list.
        /// </summary>
        private void ParseSubjExpr(ParseNode parent) {
            Token t;
            
            ParseNode subjExprNode = parent.CreateNode(scanner.GetToken(TokenType.SubjExpr), "SubjExpr");
            parent.Nodes.Add(subjExprNode);	//SUBRULE

            t = scanner.Scan(TokenType.KW_SUBJECT);
            
            ParseNode tgt_t_0001 = subjExprNode.CreateNode(t, t.ToString());
            subjExprNode.Token.UpdateRange(t);
            subjExprNode.Nodes.Add(tgt_t_0001);
            if (t.Type != TokenType.KW_SUBJECT) { 
                 tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_SUBJECT.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                return;
            }
            ParseSimpleExpr(subjExprNode);
            //CODE
            parent.Token.UpdateRange(subjExprNode.Token);
        }

        /// <summary>
        /// Same shape as ParseFromExpr for the body keyword; it is called from both ParseExpr and
        /// ParseExcludeExpr.
        /// </summary>
        private void ParseBodyExpr(ParseNode parent) {
            Token t;
            
            ParseNode bodyExprNode = parent.CreateNode(scanner.GetToken(TokenType.BodyExpr), "BodyExpr");
            parent.Nodes.Add(bodyExprNode);	//SUBRULE

            t = scanner.Scan(TokenType.KW_BODY);
            
            ParseNode tgt_t_0001 = bodyExprNode.CreateNode(t, t.ToString());
            bodyExprNode.Token.UpdateRange(t);
            bodyExprNode.Nodes.Add(tgt_t_0001);
            if (t.Type != TokenType.KW_BODY) { 
                 tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_BODY.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                return;
            }
            ParseSimpleExpr(bodyExprNode);
            //CODE
            parent.Token.UpdateRange(bodyExprNode.Token);
        }

        /// <summary>
        /// Same shape as ParseFromExpr for the IN keyword; it is called only from ParseExpr,
        /// because IN is absent from the EXCLUDE look-ahead lists.
        /// </summary>
        private void ParseInExpr(ParseNode parent) {
            Token t;
            
            ParseNode inExprNode = parent.CreateNode(scanner.GetToken(TokenType.InExpr), "InExpr");
            parent.Nodes.Add(inExprNode);	//SUBRULE

            t = scanner.Scan(TokenType.KW_IN);
            
            ParseNode tgt_t_0001 = inExprNode.CreateNode(t, t.ToString());
            inExprNode.Token.UpdateRange(t);
            inExprNode.Nodes.Add(tgt_t_0001);
            if (t.Type != TokenType.KW_IN) { 
                 tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_IN.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                return;
            }
            ParseSimpleExpr(inExprNode);
            //CODE
            parent.Token.UpdateRange(inExprNode.Token);
        }

        /// <summary>
        /// Same shape as ParseFromExpr for the ATTNAME keyword, with one SimpleExpr argument.
        /// </summary>
        private void ParseAttNameExpr(ParseNode parent) {
            Token t;
            
            ParseNode attNameExprNode = parent.CreateNode(scanner.GetToken(TokenType.AttNameExpr), "AttNameExpr");
            parent.Nodes.Add(attNameExprNode);	//SUBRULE

            t = scanner.Scan(TokenType.KW_ATTNAME);
            
            ParseNode tgt_t_0001 = attNameExprNode.CreateNode(t, t.ToString());
            attNameExprNode.Token.UpdateRange(t);
            attNameExprNode.Nodes.Add(tgt_t_0001);
            if (t.Type != TokenType.KW_ATTNAME) { 
                 tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_ATTNAME.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                return;
            }
            ParseSimpleExpr(attNameExprNode);
            //CODE
            parent.Token.UpdateRange(attNameExprNode.Token);
        }

        /// <summary>
        /// Same shape as ParseFromExpr for the UNKNOWN keyword. It is reachable both as a top-level
        /// term and after EXCLUDE.
        /// </summary>
        private void ParseUnknownExpr(ParseNode parent) {
            Token t;
            
            ParseNode unknownExprNode = parent.CreateNode(scanner.GetToken(TokenType.UnknownExpr), "UnknownExpr");
            parent.Nodes.Add(unknownExprNode);	//SUBRULE

            t = scanner.Scan(TokenType.KW_UNKNOWN);
            
            ParseNode tgt_t_0001 = unknownExprNode.CreateNode(t, t.ToString());
            unknownExprNode.Token.UpdateRange(t);
            unknownExprNode.Nodes.Add(tgt_t_0001);
            if (t.Type != TokenType.KW_UNKNOWN) { 
                 tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_UNKNOWN.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                return;
            }
            ParseSimpleExpr(unknownExprNode);
            //CODE
            parent.Token.UpdateRange(unknownExprNode.Token);
        }

        /// <summary>
        /// Parses EXCLUDE followed by one term, either bare or wrapped in brackets. Sub-rules and
        /// tokens are attached directly to this node, with no Expr wrapper, and word lists inside
        /// the brackets stay flat.
        /// </summary>
        private void ParseExcludeExpr(ParseNode parent) {
            //LOOK AHEAD
            Token t;
            //VARIABLE DECLARATION
            ParseNode excludeExprNode;

            excludeExprNode = parent.CreateNode(scanner.GetToken(TokenType.ExcludeExpr), "ExcludeExpr");
            parent.Nodes.Add(excludeExprNode);	//SUBRULE

            // The keyword is scanned first, and a mismatch stops the rule before any term is
            // looked at.
            t = scanner.Scan(TokenType.KW_EXCLUDE);
            
            ParseNode tgt_t_0001 = excludeExprNode.CreateNode(t, t.ToString());
            excludeExprNode.Token.UpdateRange(t);
            excludeExprNode.Nodes.Add(tgt_t_0001);
            if (t.Type != TokenType.KW_EXCLUDE) { 
                 tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_EXCLUDE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                return;
            }
            // Only nine tokens may follow EXCLUDE. Tokens such as IN, AFTER, SIZE or a second
            // EXCLUDE fall to the default error at the end of this switch.
            t = scanner.LookAhead(TokenType.KW_FROM, TokenType.KW_TO, TokenType.KW_SUBJECT, TokenType.KW_BODY, TokenType.KW_ATTNAME, TokenType.KW_ATTACH, TokenType.WORD, TokenType.KW_UNKNOWN, TokenType.BROPEN);
            switch (t.Type) {
            // Bracketed form: one term, then a required closing bracket. This bracket does not
            // open a nested AndExpr the way it does in ParseExpr.
            case TokenType.BROPEN:
                t = scanner.Scan(TokenType.BROPEN);
                
                ParseNode tgt_node_0002 = excludeExprNode.CreateNode(t, t.ToString());
                excludeExprNode.Token.UpdateRange(t);
                excludeExprNode.Nodes.Add(tgt_node_0002);
                if (t.Type != TokenType.BROPEN) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.BROPEN.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                // The bracket must be followed by one of eight term starters. A second opening
                // bracket is not among them, so "exclude ((a))" is reported as an error.
                t = scanner.LookAhead(TokenType.KW_FROM, TokenType.KW_TO, TokenType.KW_SUBJECT, TokenType.KW_BODY, TokenType.KW_ATTNAME, TokenType.KW_ATTACH, TokenType.KW_UNKNOWN, TokenType.WORD);
                switch (t.Type) {
                case TokenType.KW_FROM:
                    // Keyword terms inside the bracket take their own SimpleExpr argument. For
                    // example, "exclude (from x)" yields the children EXCLUDE, BROPEN, FromExpr
                    // and BRCLOSE.
                    ParseFromExpr(excludeExprNode);
                    break;
                case TokenType.KW_TO:
                    ParseToExpr(excludeExprNode);
                    break;
                case TokenType.KW_SUBJECT:
                    ParseSubjExpr(excludeExprNode);
                    break;
                case TokenType.KW_BODY:
                    ParseBodyExpr(excludeExprNode);
                    break;
                case TokenType.KW_ATTNAME:
                    ParseAttNameExpr(excludeExprNode);
                    break;
                case TokenType.KW_ATTACH:
                    // ATTACH is taken as a bare token here as well, matching its treatment in
                    // ParseExpr.
                    t = scanner.Scan(TokenType.KW_ATTACH);
                    
                    ParseNode tgt_node_0003 = excludeExprNode.CreateNode(t, t.ToString());
                    excludeExprNode.Token.UpdateRange(t);
                    excludeExprNode.Nodes.Add(tgt_node_0003);
                    if (t.Type != TokenType.KW_ATTACH) { 
                         tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_ATTACH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                        return;
                    }
                    break;
                case TokenType.KW_UNKNOWN:
                    ParseUnknownExpr(excludeExprNode);
                    break;
                case TokenType.WORD:
                    // Only a leading bare word may continue into an operator chain; keyword terms
                    // inside the bracket end after their argument.
                    t = scanner.Scan(TokenType.WORD);
                    
                    ParseNode tgt_node_0004 = excludeExprNode.CreateNode(t, t.ToString());
                    excludeExprNode.Token.UpdateRange(t);
                    excludeExprNode.Nodes.Add(tgt_node_0004);
                    if (t.Type != TokenType.WORD) { 
                         tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.WORD.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                        return;
                    }
                    // Each pass consumes one operator and then requires a word. For example,
                    // "exclude (a or b and c)" adds the children a, or, b, and, c flat, with no
                    // AND-over-OR grouping.
                    t = scanner.LookAhead(TokenType.OROPERATOR, TokenType.ANDOPERATOR);
                    while (t.Type == TokenType.OROPERATOR || t.Type == TokenType.ANDOPERATOR) {
                        t = scanner.LookAhead(TokenType.OROPERATOR, TokenType.ANDOPERATOR);
                        switch (t.Type) {
                        case TokenType.OROPERATOR:
                            t = scanner.Scan(TokenType.OROPERATOR);
                            
                            ParseNode tgt_node_0005 = excludeExprNode.CreateNode(t, t.ToString());
                            excludeExprNode.Token.UpdateRange(t);
                            excludeExprNode.Nodes.Add(tgt_node_0005);
                            if (t.Type != TokenType.OROPERATOR) { 
                                 tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.OROPERATOR.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                                return;
                            }
                            break;
                        case TokenType.ANDOPERATOR:
                            t = scanner.Scan(TokenType.ANDOPERATOR);
                            
                            ParseNode tgt_node_0006 = excludeExprNode.CreateNode(t, t.ToString());
                            excludeExprNode.Token.UpdateRange(t);
                            excludeExprNode.Nodes.Add(tgt_node_0006);
                            if (t.Type != TokenType.ANDOPERATOR) { 
                                 tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.ANDOPERATOR.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                                return;
                            }
                            break;
                        default:
                            tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
                            break;
                        }
                        // A trailing operator such as "(a or)" is reported here, at the token that
                        // stands where the word should be.
                        t = scanner.Scan(TokenType.WORD);
                        
                        ParseNode tgt_node_0007 = excludeExprNode.CreateNode(t, t.ToString());
                        excludeExprNode.Token.UpdateRange(t);
                        excludeExprNode.Nodes.Add(tgt_node_0007);
                        if (t.Type != TokenType.WORD) { 
                             tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.WORD.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                            return;
                        }
                        t = scanner.LookAhead(TokenType.OROPERATOR, TokenType.ANDOPERATOR);
                    }
                    break;
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
                    break;
                }
                // Closes the bracketed form. After a keyword term, any extra token before the
                // bracket, such as "(from x y)", is reported at this scan.
                t = scanner.Scan(TokenType.BRCLOSE);
                
                ParseNode tgt_node_0008 = excludeExprNode.CreateNode(t, t.ToString());
                excludeExprNode.Token.UpdateRange(t);
                excludeExprNode.Nodes.Add(tgt_node_0008);
                if (t.Type != TokenType.BRCLOSE) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.BRCLOSE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            // Bare form: exactly one term and no operator chain. For example, in "exclude a or b"
            // the "or b" is handled by the enclosing OrExpr.
            case TokenType.KW_FROM:
            case TokenType.KW_TO:
            case TokenType.KW_SUBJECT:
            case TokenType.KW_ATTNAME:
            case TokenType.KW_BODY:
            case TokenType.KW_ATTACH:
            case TokenType.KW_UNKNOWN:
            case TokenType.WORD:
                // The same starters as the bracket branch, minus the bracket itself, so this
                // second look-ahead picks among the eight term kinds.
                t = scanner.LookAhead(TokenType.KW_FROM, TokenType.KW_TO, TokenType.KW_SUBJECT, TokenType.KW_BODY, TokenType.KW_ATTNAME, TokenType.KW_ATTACH, TokenType.WORD, TokenType.KW_UNKNOWN);
                switch (t.Type) {
                case TokenType.KW_FROM:
                    ParseFromExpr(excludeExprNode);
                    break;
                case TokenType.KW_TO:
                    ParseToExpr(excludeExprNode);
                    break;
                case TokenType.KW_SUBJECT:
                    ParseSubjExpr(excludeExprNode);
                    break;
                case TokenType.KW_BODY:
                    ParseBodyExpr(excludeExprNode);
                    break;
                case TokenType.KW_ATTNAME:
                    ParseAttNameExpr(excludeExprNode);
                    break;
                case TokenType.KW_ATTACH:
                    t = scanner.Scan(TokenType.KW_ATTACH);
                    
                    ParseNode tgt_node_0009 = excludeExprNode.CreateNode(t, t.ToString());
                    excludeExprNode.Token.UpdateRange(t);
                    excludeExprNode.Nodes.Add(tgt_node_0009);
                    if (t.Type != TokenType.KW_ATTACH) { 
                         tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.KW_ATTACH.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                        return;
                    }
                    break;
                case TokenType.KW_IN:
                    tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
                    break;
                case TokenType.WORD:
                    // A bare word after EXCLUDE is a single token; unlike the bracketed form, no
                    // operators are gathered here.
                    t = scanner.Scan(TokenType.WORD);
                    
                    ParseNode tgt_node_0010 = excludeExprNode.CreateNode(t, t.ToString());
                    excludeExprNode.Token.UpdateRange(t);
                    excludeExprNode.Nodes.Add(tgt_node_0010);
                    if (t.Type != TokenType.WORD) { 
                         tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.WORD.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                        return;
                    }
                    break;
                case TokenType.KW_UNKNOWN:
                    ParseUnknownExpr(excludeExprNode);
                    break;
                default:
                    // Code 0x0002 again: no alternative matched. The rule does not return, so the
                    // exclude node's range is still applied to its parent.
                    tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
                    break;
                }
                break;
            default:
                // Reached when the token after EXCLUDE is outside the nine-token list; nothing is
                // consumed, and the node keeps only the keyword child.
                tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
                break;
            }
            //CODE
            parent.Token.UpdateRange(excludeExprNode.Token);
        }

        /// <summary>
        /// Argument of the keyword rules: either one word, or a bracketed list of words joined by
        /// OR or AND operators. All parts are flat children of a single SimpleExpr node, so the
        /// operators carry no precedence at this level.
        /// </summary>
        private void ParseSimpleExpr(ParseNode parent) {
            //LOOK AHEAD
            Token t;
            
            ParseNode simpleExprNode = parent.CreateNode(scanner.GetToken(TokenType.SimpleExpr), "SimpleExpr");
            parent.Nodes.Add(simpleExprNode);	//SUBRULE

            // Only a bracket or a word may start an argument. Another keyword, an operator or the
            // end of input lands in the default branch.
            t = scanner.LookAhead(TokenType.BROPEN, TokenType.WORD);
            switch (t.Type) {
            // For example, "(a or b)" produces the children BROPEN, WORD a, OROPERATOR, WORD b and
            // BRCLOSE, in that order.
            case TokenType.BROPEN:
                t = scanner.Scan(TokenType.BROPEN);
                
                ParseNode tgt_node_0001 = simpleExprNode.CreateNode(t, t.ToString());
                simpleExprNode.Token.UpdateRange(t);
                simpleExprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.BROPEN) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.BROPEN.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                // The first item inside the bracket must be a word. Nested brackets or keywords
                // are not accepted in an argument list.
                t = scanner.Scan(TokenType.WORD);
                
                tgt_node_0001 = simpleExprNode.CreateNode(t, t.ToString());
                simpleExprNode.Token.UpdateRange(t);
                simpleExprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.WORD) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.WORD.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                t = scanner.LookAhead(TokenType.OROPERATOR, TokenType.ANDOPERATOR);
                // The loop runs as long as another operator follows. It has no limit, so any
                // number of word pairs is collected before the closing bracket.
                while (t.Type == TokenType.OROPERATOR || t.Type == TokenType.ANDOPERATOR) {
                    t = scanner.LookAhead(TokenType.OROPERATOR, TokenType.ANDOPERATOR);
                    switch (t.Type) {
                    case TokenType.OROPERATOR:
                        t = scanner.Scan(TokenType.OROPERATOR);
                        
                        tgt_node_0001 = simpleExprNode.CreateNode(t, t.ToString());
                        simpleExprNode.Token.UpdateRange(t);
                        simpleExprNode.Nodes.Add(tgt_node_0001);
                        if (t.Type != TokenType.OROPERATOR) { 
                             tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.OROPERATOR.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                            return;
                        }
                        break;
                    case TokenType.ANDOPERATOR:
                        t = scanner.Scan(TokenType.ANDOPERATOR);
                        
                        ParseNode tgt_node_0002 = simpleExprNode.CreateNode(t, t.ToString());
                        simpleExprNode.Token.UpdateRange(t);
                        simpleExprNode.Nodes.Add(tgt_node_0002);
                        if (t.Type != TokenType.ANDOPERATOR) { 
                             tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.ANDOPERATOR.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                            return;
                        }
                        break;
                    default:
                        tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
                        break;
                    }
                    // Each operator must be followed by a word. For example, "(a and)" reports the
                    // closing bracket as an unexpected token here and returns before the bracket
                    // is consumed.
                    t = scanner.Scan(TokenType.WORD);
                    
                    ParseNode tgt_node_0003 = simpleExprNode.CreateNode(t, t.ToString());
                    simpleExprNode.Token.UpdateRange(t);
                    simpleExprNode.Nodes.Add(tgt_node_0003);
                    if (t.Type != TokenType.WORD) { 
                         tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.WORD.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                        return;
                    }
                    t = scanner.LookAhead(TokenType.OROPERATOR, TokenType.ANDOPERATOR);
                }
                // The closing bracket is required. A token other than an operator or ")", such as
                // a second word in "(a b)", is reported here.
                t = scanner.Scan(TokenType.BRCLOSE);
                
                tgt_node_0001 = simpleExprNode.CreateNode(t, t.ToString());
                simpleExprNode.Token.UpdateRange(t);
                simpleExprNode.Nodes.Add(tgt_node_0001);
                if (t.Type != TokenType.BRCLOSE) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.BRCLOSE.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            case TokenType.WORD:
                // The unbracketed form takes exactly one word. Following words or operators are
                // left to the enclosing rules; for example, in "from a or b" the "or b" is joined
                // by ParseOrExpr.
                t = scanner.Scan(TokenType.WORD);
                
                ParseNode tgt_node_0004 = simpleExprNode.CreateNode(t, t.ToString());
                simpleExprNode.Token.UpdateRange(t);
                simpleExprNode.Nodes.Add(tgt_node_0004);
                if (t.Type != TokenType.WORD) { 
                     tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found. Expected " + TokenType.WORD.ToString(), 0x1001, 0, t.StartPos, t.StartPos, t.Length));
                    return;
                }
                break;
            default:
                // No alternative matched, so nothing is consumed. The SimpleExpr node stays in the
                // tree with no children, and its range is still passed to the parent below.
                tree.Errors.Add(new ParseError("Unexpected token '" + t.Text.Replace("\n", "") + "' found.", 0x0002, 0, t.StartPos, t.StartPos, t.Length));
                break;
            }
            //CODE
            parent.Token.UpdateRange(simpleExprNode.Token);
        }
    }
}
