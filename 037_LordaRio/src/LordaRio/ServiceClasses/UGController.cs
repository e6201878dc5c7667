using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using eswrapper;
using LordaRio.UI.UserControls;

namespace LordaRio.ServiceClasses
{
    public delegate void NodeGotHandler(NodeInfo node, string toElement);

    public delegate void NodesGotHandler(List<NodeInfo> nodes, string toElement);

    /// <summary>
    /// Passes commands between the program's screens: a screen registers as a container, Notify
    /// hands a command to every container and Request asks them until one answers. The Exchange
    /// connections go through EsWrapper; the trees take the nodes a connection got through the
    /// NodeGot handlers they set.
    /// </summary>
    public class UGController
    {
        private readonly List<IContainer> _containers = new List<IContainer>();

        public ESWrapper EsWrapper;
        public bool UseImpersonationAlways;
        public string StandartInjectionHost;

        public NodeGotHandler ServerNodeGot;
        public NodeGotHandler MailboxNodeGot;
        public NodesGotHandler NodesGot;

        public UGController(ESWrapper esWrapper)
        {
            EsWrapper = esWrapper;
        }

        public void Register(IContainer container)
        {
            lock (_containers)
            {
                _containers.Add(container);
            }
        }

        private IContainer[] Containers
        {
            get
            {
                lock (_containers)
                {
                    return _containers.ToArray();
                }
            }
        }

        public void Notify(UGCommand command, object obj, string toElement = "")
        {
            foreach (IContainer container in Containers)
            {
                container.Notification(command, obj, toElement);
            }
        }

        /// <summary>
        /// The first answer other than null; null when no container answers.
        /// </summary>
        public object Request(UGCommand command, object obj, string toElement = "")
        {
            foreach (IContainer container in Containers)
            {
                object answer = container.Request(command, obj, toElement);
                if (answer != null)
                {
                    return answer;
                }
            }
            return null;
        }
    }
}
