using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// What the database reader reports about an open database: a code and its text.
    /// </summary>
    public class Notify
    {
        public NotifyCode Code;
        public string Text;

        public Notify(NotifyCode code, string text)
        {
            Code = code;
            Text = text;
        }
    }
}
