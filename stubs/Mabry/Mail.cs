// Stand-in for Mabry's mail clients (Mabry.Net.Clients.Mail): an SMTP client that sends a
// Mabry.Net.Mime.Message (plain or AUTH LOGIN) and a POP3 client used to log on before SMTP.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Mabry.Net.Mime;

namespace Mabry.Net.Clients.Mail
{
    /// <summary>
    /// The library's licence key; kept as given.
    /// </summary>
    public static class Licenser
    {
        public static string Key { get; set; }
    }

    /// <summary>
    /// A line-based TCP conversation shared by the SMTP and POP3 clients.
    /// </summary>
    public abstract class MailClient : IDisposable
    {
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;

        public delegate void DebugEventHandler(object sender, DebugEventArgs e);
        public event DebugEventHandler Debug;

        public DebugModes DebugMode { get; set; }

        protected void Open(string server, int port, int timeoutInSeconds)
        {
            client = new TcpClient();
            IAsyncResult connecting = client.BeginConnect(server, port, null, null);
            if (!connecting.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(timeoutInSeconds)))
            {
                client.Close();
                throw new TimeoutException("Could not connect to " + server + ":" + port);
            }
            client.EndConnect(connecting);
            client.ReceiveTimeout = client.SendTimeout = timeoutInSeconds * 1000;
            NetworkStream stream = client.GetStream();
            reader = new StreamReader(stream, Encoding.ASCII);
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
        }

        protected void Close()
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        protected void Report(string line)
        {
            if (DebugMode == DebugModes.Bidirectional && Debug != null)
            {
                Debug(this, new DebugEventArgs(line));
            }
        }

        protected void Send(string line)
        {
            Report(line);
            writer.WriteLine(line);
        }

        protected string ReadLine()
        {
            string line = reader.ReadLine();
            if (line == null)
            {
                throw new IOException("The server closed the connection");
            }
            Report(line);
            return line;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class Smtp : MailClient
    {
        public enum AuthenticationTypes
        {
            None,
            LOGIN
        }

        public AuthenticationTypes AuthenticationType { get; set; }
        public string LogonName { get; set; }
        public string LogonPassword { get; set; }

        private int timeout = 30;

        /// <summary>
        /// Connects, greets the server and logs on where AuthenticationType asks for it.
        /// </summary>
        public void Connect(string server, int port, int timeoutInSeconds)
        {
            timeout = timeoutInSeconds;
            Open(server, port, timeoutInSeconds);
            Expect("220");
            Send("EHLO " + Environment.MachineName);
            Expect("250");
            if (AuthenticationType == AuthenticationTypes.LOGIN)
            {
                Send("AUTH LOGIN");
                Expect("334");
                Send(Convert.ToBase64String(Encoding.UTF8.GetBytes(LogonName ?? string.Empty)));
                Expect("334");
                Send(Convert.ToBase64String(Encoding.UTF8.GetBytes(LogonPassword ?? string.Empty)));
                Expect("235");
            }
        }

        public void Disconnect()
        {
            try
            {
                Send("QUIT");
                ReadReply();
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Sends the message to every To, CC and BCC address.
        /// </summary>
        public void SendMessage(Message message, int timeoutInSeconds)
        {
            Send("MAIL FROM:<" + Address(message.From) + ">");
            Expect("250");
            foreach (string recipient in message.Recipients)
            {
                Send("RCPT TO:<" + recipient + ">");
                Expect("25");
            }
            Send("DATA");
            Expect("354");
            foreach (string line in message.ToString().Replace("\r\n", "\n").Split('\n'))
            {
                // A line starting with a dot gets a second one, so it cannot end the data.
                Send(line.StartsWith(".") ? "." + line : line);
            }
            Send(".");
            Expect("250");
        }

        private static string Address(string address)
        {
            string a = (address ?? string.Empty).Trim();
            int lt = a.LastIndexOf('<');
            return lt >= 0 ? a.Substring(lt + 1).TrimEnd('>') : a;
        }

        /// <summary>
        /// Reads a reply, multi-line replies ("250-...") to their last line.
        /// </summary>
        private string ReadReply()
        {
            string line = ReadLine();
            while (line.Length > 3 && line[3] == '-')
            {
                line = ReadLine();
            }
            return line;
        }

        private void Expect(string code)
        {
            string reply = ReadReply();
            if (!reply.StartsWith(code))
            {
                throw new IOException("SMTP server replied: " + reply);
            }
        }
    }

    public class Pop3 : MailClient
    {
        public void Connect(string server, string userName, string password, int timeoutInSeconds)
        {
            Open(server, 110, timeoutInSeconds);
            Expect();
            Send("USER " + userName);
            Expect();
            Send("PASS " + password);
            Expect();
        }

        public void Disconnect(int timeoutInSeconds)
        {
            try
            {
                Send("QUIT");
                ReadLine();
            }
            finally
            {
                Close();
            }
        }

        private void Expect()
        {
            string reply = ReadLine();
            if (!reply.StartsWith("+OK"))
            {
                throw new IOException("POP3 server replied: " + reply);
            }
        }
    }
}
