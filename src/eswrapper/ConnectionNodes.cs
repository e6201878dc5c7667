/*
 * Pairs a server NodeInfo with a mailbox NodeInfo, both given at construction and settable
 * afterwards.
 */
using AsyncClient.DataTypes.Full;

namespace eswrapper
{
    public class ConnectionNodes
    {
        public NodeInfo ServerNode { get; set; }
        public NodeInfo MailboxNode { get; set; }
        public ConnectionNodes(NodeInfo server, NodeInfo mailbox)
        {
            ServerNode = server;
            MailboxNode = mailbox;
        }

    }
}
