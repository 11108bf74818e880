/*
 * Dialogue graph asset, creatable from the asset menu, that holds the starting, keywords and
 * current nodes.
 */
using UnityEngine;

namespace XNode.Examples.DialogueGraph
{
    [CreateAssetMenu(fileName = "New Dialogue Graph", menuName = "xNode Examples/Dialogue Graph")]
    public class DialogueGraph : NodeGraph
    {
        public DialogueNode startingNode;
        public DialogueNode keywordsNode;
        public DialogueNode    current;
        public InvokerNode currentInvoker;

        /// <summary>
        /// Continue advances current through its exit port (code 99). It then stores the new
        /// current node in currentInvoker, or null if that node is not an InvokerNode.
        /// </summary>
        public void Continue()
        {
            current.MoveNext(99);
            currentInvoker = current as InvokerNode;
        }
    }
}
