/*
 * Dialogue node that holds a line's text, speaker settings and quest and item lists, plus an enter
 * port, an exit port and one output port per option. The owning graph tracks a current node.
 * OnEnter makes a node current. MoveNext on the current node picks a port from a path code and
 * enters whatever node that port connects to. If the port is unconnected, the dialogue chain ends.
 */
using System;
using System.Collections.Generic;
using static Tracker;
using UnityEngine;

namespace XNode.Examples.DialogueGraph
{
    public class DialogueNode : Node
    {
        public string nodeName;
        public string referencedCharacterName;
        public string NIPreferencedName;
        public string displaySpeaker;
        public string trueSpeaker;
        public bool subInfoWord;
        public bool pauseTime;
        public bool instantTyping;
        public bool autoClose;
        public bool skipIfCharMissing;
        public bool showCharacterIfJoined;
        public float inchTimeForward;
        [Input] public Empty enter;
        [Output] public Empty exit;
        public bool showInviteButton;
        public bool attachedInvokeNode;
        public bool playDialogueSound;
        public int soundIndexToPlay;
        public float delay;
        [TextArea(5, 25)]
        public List<string> whatIHaveToSay;
        public List<string> itemsToGive;
        public List<string> giveOnSpeak;
        public int characterInt = 99;
        public int dialogueCharInt = 99;
        public Vector3 speakerSize = new Vector3(1.1f, 1.1f, 1f);
        public List<string> highlightWords = new List<string>();
        public bool clickableProgression = true;
        public bool semiPauseTime = true;
        public bool pauseTimeline = true;
        public List<string> questsToAdd = new List<string>();
        public List<string> questsToCheck = new List<string>();
        public List<string> phasesToComplete = new List<string>();
        public List<string> boolsToCheck = new List<string>();
        public List<string> subInfoWords = new List<string>();
        /// <summary>
        /// There is one output port per entry, and MoveNext finds each one by name: path code 2
        /// selects "options 2".
        /// </summary>
        [Output(dynamicPortList = true)] public List<Options> options = new List<Options>();

        [Serializable]
        public class Options
        {
            public string text;
            public bool hidden;
            public string questPhaseCondition;
            public string itemCondition;
            public bool extendButton;
            public bool affirmative;
            public bool negative;
            public bool hasQuest;
            public bool subInfoWord;
            public bool neutral = true;
            public bool showInMainTopicArea = true;
        }

        /// <summary>
        /// Carries no data; it serves only as the type of the enter and exit ports.
        /// </summary>
        [Serializable]
        public class Empty
        {
        }

        /// <summary>
        /// Codes 99 and 9991 both take the exit port. Code 9990 takes this node's enter port, which
        /// leads back to a node linking into this one. Any other N takes "options N".
        /// </summary>
        public void MoveNext(int pathToTake)
        {
            // This runs before the guard, so even an ignored call renames the Unity object to
            // nodeName.
            base.name = nodeName;
            // Only the graph's current node can advance the dialogue.
            if ((graph as DialogueGraph).current != this)
                return;
            NodePort port = null;
            if (pathToTake == 99)
                port = GetOutputPort("exit");
            else if (pathToTake == 9990)
                port = GetInputPort("enter");
            else if (pathToTake == 9991)
                port = GetOutputPort("exit");
            else
                port = GetOutputPort("options " + pathToTake.ToString());
            // A missing port, such as an option index with no entry, leaves current unchanged.
            if (port == null)
                return;
            // Only the port's first connection is followed. Entering it makes that node current
            // without advancing past it.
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

        /// <summary>
        /// Makes this node current, so the next MoveNext call on it is accepted.
        /// </summary>
        public void OnEnter()
        {
            base.name = nodeName;
            (graph as DialogueGraph).current = this;
        }
    }
}
