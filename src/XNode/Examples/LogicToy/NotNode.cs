/*
 * Inverting logic node: output is false while any input value is true, true otherwise, and starts
 * as true. Connected nodes are signalled only when the computed input differs from the stored
 * input.
 */
using System.Linq;
using UnityEngine;

namespace XNode.Examples.LogicToy {

    [NodeWidth(140), NodeTint(100, 100, 50)]
    public class NotNode : LogicNode {
        [HideInInspector]
        public bool input = false;
        [HideInInspector]
        public bool output = true;

        public override bool led { get { return output; } }

        protected override void OnInputChanged() {
            // With no input values, Any is false, so output stays true.
            bool value = GetPort("input").GetInputValues<bool>().Any(x => x);
            if (input != value) {
                input = value;
                output = !value;
                SendSignal(GetPort("output"));
            }
        }

        // Return the correct value of an output port when requested
        public override object GetValue(NodePort port) {
            return output;
        }
    }
}
