/*
 * Flip-flop node whose output inverts on each rising edge of its input. The input counts as true
 * when any connected value is true.
 */
using System.Linq;
using UnityEngine;

namespace XNode.Examples.LogicToy {

    [NodeWidth(140), NodeTint(70, 70, 100)]
    public class ToggleNode : LogicNode {
        [HideInInspector]
        public bool input = false;
        [HideInInspector]
        public bool output = false;

        public override bool led { get { return output; } }

        protected override void OnInputChanged() {
            bool inputChange = GetPort("input").GetInputValues<bool>().Any(x => x);
            // A change from false to true flips output and signals. A change from true to false
            // only records the input and sends no signal. An unchanged input does nothing.
            if (!input && inputChange) {
                input = inputChange;
                output = !output;
                SendSignal(GetPort("output"));
            } else if (input && !inputChange) {
                input = inputChange;
            }
        }

        public override object GetValue(NodePort port) {
            return output;
        }
    }
}
