/*
 * Attaches one ItemBase to a scene object, together with a dialogue-graph book, a follow effect
 * and stat changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XNode.Examples.DialogueGraph;

public class ItemHolder : MonoBehaviour
{
    public ItemBase itemBase;
    public DialogueGraph thisBook;
    public FollowBobController effect;
    public List<StatChange> statChange=new List<StatChange>();
}
