/*
 * Only holds inspector-assigned references and string lists for queued messages, spawned combat
 * message objects, a log and tooltip text. It defines no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessageQueuer : MonoBehaviour
{
    public Transform messageHolder;
    public Text messageTemplate;

    public List<string> messageQueue = new List<string>();
    public List<GameObject> combatMessages = new List<GameObject>();

    public List<string> logBook = new List<string>();
    /// <summary>
    /// TextArea lets each entry be edited in a multi-line box of 5 to 25 lines.
    /// </summary>
    [TextArea(5, 25)]
    public List<string> tooltipAlerts = new List<string>();
    [TextArea(5, 25)]
    public List<string> combatTooltipAlerts = new List<string>();
    public List<string> tooltipPointers = new List<string>();
}
