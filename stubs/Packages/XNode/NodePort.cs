// Stand-in for the xNode package: a named input or output of a node and its connections.
using System.Collections.Generic;

namespace XNode
{
    public partial class NodePort
    {
        private readonly string _fieldName;
        private readonly Node _node;
        private readonly bool isInput;
        private readonly List<NodePort> connections = new List<NodePort>();

        internal NodePort(string fieldName, Node node, bool isInput)
        {
            _fieldName = fieldName;
            _node = node;
            this.isInput = isInput;
        }

        public string fieldName { get { return _fieldName; } }
        public Node node { get { return _node; } }
        public bool IsInput { get { return isInput; } }
        public bool IsOutput { get { return !isInput; } }
        public bool IsConnected { get { return connections.Count > 0; } }
        public int ConnectionCount { get { return connections.Count; } }

        /// <summary>
        /// The first port connected to this one, or null.
        /// </summary>
        public NodePort Connection { get { return connections.Count > 0 ? connections[0] : null; } }

        public NodePort GetConnection(int i)
        {
            return connections[i];
        }

        /// <summary>
        /// Connects this port and the other both ways, then tells both nodes (output side first
        /// in the arguments).
        /// </summary>
        public void Connect(NodePort port)
        {
            if (connections.Contains(port))
                return;
            connections.Add(port);
            port.connections.Add(this);
            NodePort from = IsOutput ? this : port;
            NodePort to = IsOutput ? port : this;
            node.OnCreateConnection(from, to);
            port.node.OnCreateConnection(from, to);
        }

        /// <summary>
        /// The value of this output port, from its node.
        /// </summary>
        public object GetOutputValue()
        {
            return node.GetValue(this);
        }

        /// <summary>
        /// The values of the output ports connected to this input, each cast to T.
        /// </summary>
        public T[] GetInputValues<T>()
        {
            T[] values = new T[connections.Count];
            for (int i = 0; i < connections.Count; i++)
            {
                object value = connections[i].GetOutputValue();
                values[i] = value is T ? (T)value : default(T);
            }
            return values;
        }

        internal void ClearConnections()
        {
            foreach (NodePort other in connections)
                other.connections.Remove(this);
            connections.Clear();
        }
    }
}
