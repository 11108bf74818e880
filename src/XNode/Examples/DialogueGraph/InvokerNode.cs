/*
 * Dialogue node that only adds data fields. It inherits all movement from DialogueNode, and
 * DialogueGraph.Continue exposes it as currentInvoker.
 */
using System.Collections.Generic;

namespace XNode.Examples.DialogueGraph
{
    public class InvokerNode : DialogueNode
    {
        public string invokeFunction;
        public string invokeString;
        public string substituteName;
        public float amount;
        public int indexNum;
        public bool invokeBool;
        public bool invokeBool2;
        public bool invokeBool3;
        public float invokeDelay;
        public float pauseDelay;
        public List<string> listOfThings;
    }
}
