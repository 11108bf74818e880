/*
 * Timer-driven node that ignores its inputs. Each time more than interval of ticked time
 * accumulates, it emits a true pulse that lasts one tick.
 */
using UnityEngine;

namespace XNode.Examples.LogicToy {
    [NodeWidth(140), NodeTint(70, 100, 70)]
    public class PulseNode : LogicNode, ITimerTick {
        [Space(-18)]
        public float interval = 1;
        [HideInInspector]
        public bool output = false;

        private float timer = 0;

        public override bool led { get { return output; } }

        /// <summary>
        /// Example with interval 1 and ticks of 0.4: the timer reads 0.4, then 0.8, then 1.2. At
        /// 1.2 output goes true and the timer keeps the remainder 0.2. The next tick turns output
        /// false with the timer at 0.6. Each change is signalled.
        /// </summary>
        public void Tick(float deltaTime) {
            timer += deltaTime;
            if(!output && timer > interval) {
                timer -= interval;
                output = true;
                SendSignal(GetPort("output"));
            }else if(output) {
                output = false;
                SendSignal(GetPort("output"));
            }
        }

        protected override void OnInputChanged() {}

        public override object GetValue(NodePort port) {
            return output;
        }
    }
}
