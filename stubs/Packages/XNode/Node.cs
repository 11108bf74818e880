// Stand-in for the xNode package: the node base class. A port exists for each field marked
// [Input] or [Output], named after the field; a field marked dynamicPortList gets one port per
// element instead, named "<field> <index>". Ports are made on first use and kept with the node.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace XNode
{
    public abstract partial class Node : ScriptableObject
    {
        public NodeGraph graph;

        private readonly Dictionary<string, NodePort> ports = new Dictionary<string, NodePort>();

        public NodePort GetPort(string fieldName)
        {
            UpdatePorts();
            NodePort port;
            return ports.TryGetValue(fieldName, out port) ? port : null;
        }

        public NodePort GetInputPort(string fieldName)
        {
            NodePort port = GetPort(fieldName);
            return port != null && port.IsInput ? port : null;
        }

        public NodePort GetOutputPort(string fieldName)
        {
            NodePort port = GetPort(fieldName);
            return port != null && port.IsOutput ? port : null;
        }

        /// <summary>
        /// The value an output port of this node hands to the inputs connected to it.
        /// </summary>
        public virtual object GetValue(NodePort port)
        {
            return null;
        }

        /// <summary>
        /// Called on both nodes after a connection is made; from is the output side.
        /// </summary>
        public virtual void OnCreateConnection(NodePort from, NodePort to)
        {
        }

        /// <summary>
        /// Adds a port for each marked field that has none yet, and keeps the ports of a
        /// dynamic port list in step with the list's length.
        /// </summary>
        private void UpdatePorts()
        {
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                InputAttribute input = field.GetCustomAttribute<InputAttribute>(true);
                OutputAttribute output = field.GetCustomAttribute<OutputAttribute>(true);
                if (input == null && output == null)
                    continue;
                bool isInput = input != null;
                bool dynamicPortList = isInput ? input.dynamicPortList : output.dynamicPortList;
                if (!dynamicPortList)
                {
                    if (!ports.ContainsKey(field.Name))
                        ports.Add(field.Name, new NodePort(field.Name, this, isInput));
                    continue;
                }
                IList list = field.GetValue(this) as IList;
                int count = list == null ? 0 : list.Count;
                for (int i = 0; ; i++)
                {
                    string name = field.Name + " " + i;
                    NodePort port;
                    bool exists = ports.TryGetValue(name, out port);
                    if (i < count && !exists)
                        ports.Add(name, new NodePort(name, this, isInput));
                    else if (i >= count && exists)
                    {
                        port.ClearConnections();
                        ports.Remove(name);
                    }
                    else if (i >= count)
                        break;
                }
            }
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class InputAttribute : Attribute
        {
            public bool dynamicPortList;
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class OutputAttribute : Attribute
        {
            public bool dynamicPortList;
        }

        /// <summary>
        /// Width of the node in the graph editor; held only.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class NodeWidthAttribute : Attribute
        {
            public int width;

            public NodeWidthAttribute(int width)
            {
                this.width = width;
            }
        }

        /// <summary>
        /// Colour of the node in the graph editor (0-255 channels); held only.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class NodeTintAttribute : Attribute
        {
            public Color color;

            public NodeTintAttribute(byte r, byte g, byte b)
            {
                color = new Color(r / 255f, g / 255f, b / 255f);
            }
        }
    }
}
