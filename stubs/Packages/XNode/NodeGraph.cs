// Stand-in for the xNode package: a graph asset holding its nodes.
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    public abstract partial class NodeGraph : ScriptableObject
    {
        public List<Node> nodes = new List<Node>();

        /// <summary>
        /// Creates a node of type T in this graph.
        /// </summary>
        public T AddNode<T>() where T : Node
        {
            T node = ScriptableObject.CreateInstance<T>();
            node.graph = this;
            nodes.Add(node);
            return node;
        }
    }
}
