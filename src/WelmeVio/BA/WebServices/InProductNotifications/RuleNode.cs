namespace WelmeVio.BA.WebServices.InProductNotifications
{
    // The single base of the rule tree. Every condition and every boolean combinator is a RuleNode,
    // so the evaluator dispatches uniformly.
    public abstract class RuleNode
    {
        // Pure predicate over the context. True = the condition holds ("met").
        public abstract bool Evaluate(NotificationEvalContext context);
    }
}
