/*
 * Holds one notification's display fields and its optional targeting rule, which decides whether
 * the notification applies to an evaluation context.
 */
namespace WelmeVio.BA.WebServices.InProductNotifications
{
    public sealed class InProductNotification
    {
        public string Id
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public string Link
        {
            get;
            set;
        }

        public bool Dismissible
        {
            get;
            set;
        }

        public RuleNode Rule
        {
            get;
            set;
        }

        /// <summary>
        /// With no rule set, every context matches. Exceptions from Evaluate are not caught here.
        /// </summary>
        public bool Matches(NotificationEvalContext context)
        {
            return Rule == null || Rule.Evaluate(context);
        }
    }
}
