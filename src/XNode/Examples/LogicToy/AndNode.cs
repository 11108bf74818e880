/*
 * Logic gate whose output is true only when every value on its input port is true. When the
 * computed value differs from the stored input, OnInputChanged updates input and output and calls
 * SendSignal so that connected nodes re-evaluate.
 */
using System.Linq;
using UnityEngine;

namespace XNode.Examples.LogicToy {

    [NodeWidth(140), NodeTint(100, 70, 70)]
    public class AndNode : LogicNode {
        [HideInInspector]
        public bool input = false;
        [HideInInspector]
        public bool output = false;

        public override bool led { get { return output; } }

        protected override void OnInputChanged() {
            // If the port yields no values, All returns true.
            bool value = GetPort("input").GetInputValues<bool>().All(x => x);
            if (input != value) {
                input = value;
                output = value;
                SendSignal(GetPort("output"));
            }
        }

        // Return the correct value of an output port when requested
        public override object GetValue(NodePort port) {
            return output;
        }
    }
}
