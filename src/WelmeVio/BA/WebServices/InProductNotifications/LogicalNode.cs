/*
 * Combines child rules with And or Or so the parser can nest conditions; a null child list becomes
 * an empty one.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    // Boolean combinator over child nodes. And requires every child; Or requires at least one.
    public sealed class LogicalNode : RuleNode
    {
        public LogicalOperator Operator { get; private set; }
        public IReadOnlyList<RuleNode> Children { get; private set; }

        public LogicalNode(LogicalOperator op, IEnumerable<RuleNode> children)
        {
            Operator = op;
            Children = (children ?? Enumerable.Empty<RuleNode>()).ToList();
        }

        public override bool Evaluate(NotificationEvalContext context)
        {
            // Any operator other than And acts as Or; evaluation stops at the first decisive
            // child, and with no children And gives true, Or false.
            if (Operator == LogicalOperator.And)
                return Children.All(child => child.Evaluate(context));

            return Children.Any(child => child.Evaluate(context));
        }
    }
}
