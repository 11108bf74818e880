/*
 * Dialogue node variant whose MoveNext follows only the numbered option ports. It acts only when
 * this node is the graph's current node. It looks up the port "options N" and enters the connected
 * node. If that port is unconnected and the scroll is showing, it ends the dialogue chain and
 * closes the scroll.
 */
using XNode;
using static Tracker;
using System;

namespace XNode.Examples.DialogueGraph
{
    public class BoolNode : DialogueNode
    {
        public string invokeFunction = "";

        [Serializable]
        public new class Empty
        {
        }

        public new class Options
        {
            public string text;
        }

        /// <summary>
        /// This method hides the base method rather than overriding it. A call through a
        /// DialogueNode reference, as in DialogueGraph.Continue, therefore runs the base version.
        /// </summary>
        public new void MoveNext(int pathToTake)
        {
            base.name = nodeName;
            if ((graph as DialogueGraph).current != this)
                return;
            NodePort port = null;
            port = GetOutputPort("options " + pathToTake.ToString());
            if (port == null)
                return;
            if (!port.IsConnected)
            {
                if (ST.uiController.scrollController.gameObject.activeSelf)
                {
                    SceneController.sceneController.runningDialogueChain = false;
                    ST.uiController.dialogueScroll.GetComponent<ScrollController>().CloseScroll();
                }
            }
            else
            {
                (port.Connection.node as DialogueNode).OnEnter();
            }
        }

        public new void OnEnter()
        {
            base.name = nodeName;
            (graph as DialogueGraph).current = this;
        }
    }
}
