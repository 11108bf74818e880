using System;
using UnityEngine;

namespace XNode.Examples.LogicToy {

    public abstract class LogicNode : Node {

        /// <summary> Delegate may be used to hook gameobjects to their logic nodes </summary>
        public Action onStateChange;

        public abstract bool led { get; }

        /// <summary> Stores last known value and notifies bound nodes (through port connections) if value changes </summary>
        protected abstract void OnInputChanged();

        /// <summary>
        /// Notifies each connected logic node in turn, skipping non-logic nodes, then raises
        /// onStateChange once after all of them.
        /// </summary>
        public void SendSignal(NodePort output) {
            int connections = output.ConnectionCount;
            for (int k = 0; k < connections; k++) {
                LogicNode node = output.GetConnection(k).node as LogicNode;
                if (node != null) node.OnInputChanged();
            }
            if (onStateChange != null) onStateChange.Invoke();
        }

        /// <summary>
        /// Re-evaluates inputs as soon as a wire is attached, so the new source's value takes
        /// effect at once.
        /// </summary>
        public override void OnCreateConnection(NodePort from, NodePort to) {
            OnInputChanged();
        }

    }
}
