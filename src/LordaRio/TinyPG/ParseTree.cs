using System;
using System.Collections.Generic;

namespace TinyPG 
{
    /// <summary>
    /// TinyPG ParseTree. Extends the ParseNode which is the root element of the tree.
    /// </summary>
    [Serializable]
    public class ParseTree : ParseNode
    {
        /// <summary>
        /// Created empty in the constructor, so it is never null on a new tree.
        /// </summary>
        public ParseErrors Errors; // contains a list of parse errors.
        /// <summary>
        /// The constructor does not create this list, so it stays null until something assigns it.
        /// </summary>
        public List<Token> Skipped; // contains a list of skipped tokens. This is kind of important, because the actual tree will not contain these tokens anymore. May be used for IDE
        public ParseTree()
            : base(new Token(), "ParseTree")
        {
            // The root reuses the token passed to the base constructor and marks it as the Start
            // node.
            Token.Type = TokenType.Start;
            Token.Text = "Root";
            Errors = new ParseErrors();
        }

        /// <summary>
        /// Outputs the tree in a string
        /// </summary>
        /// <returns></returns>
        public string PrintTree()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int indent = 0;
            PrintNode(sb,this,indent);
            return sb.ToString();
        }
        /// <summary>
        /// Helps outputting the tree
        /// </summary>
        /// <param name="sb">StringBuilder</param>
        /// <param name="node">Node</param>
        /// <param name="indent">Indentation</param>
        private void PrintNode(System.Text.StringBuilder sb, ParseNode node, int indent)
        {
            string pad = "".PadLeft(indent,' ');
            sb.Append(pad);
            sb.AppendLine(node.Text);
            // Recursion depth equals tree depth.
            foreach (var subnode in node.Nodes)
            {
                // With 2 spaces per level, a node three levels below the root is printed after 6
                // spaces.
                PrintNode(sb, subnode, indent + 2); // increase the indent, every sub-level gets indented by 2 spaces
            }
        }

        /// <summary>
        /// Runs the interpreter on the tree. This Evaluates to a value based on code in the Eval nodes in the grammar
        /// </summary>
        /// <param name="paramlist">a vairable number of arguments can be passed to the eval method of the current parsenode.</param>
        /// <returns>an object based on the returnvalue of the eval block in the grammar</returns>
        public object Eval(params object[] paramlist)
        {
            // Runs eval over the first node in the tree. The first node should always be the "Start" node
            return Nodes[0].Eval(this, paramlist);
        }
    }
}
