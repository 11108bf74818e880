/*
 * Picks which party members speak a line of chatter and what they say, then hands each speaker's
 * party index, message and start delay to StartChatter. A call is ignored if one was already
 * handled at nearly the same global time, and the accepted time is copied to every linked chooser
 * so they all skip that moment too. When a speaking order is given, those names speak in turn.
 * Otherwise one or two party members are picked at random. Each message is the first feelings
 * entry whose character enum name matches the speaker.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CharacterChatChooser : MonoBehaviour
{
    public CharacterList characterList = new CharacterList();
    public List<CharacterChatChooser> linkedChatters = new List<CharacterChatChooser>();
    public float recheckTimer;
    public bool randomChar;

    public void ChooseChatters(List<string> orderToSpeak, int numOfChatters)
    {
        // Rejects the call when the stored time equals the current global time or is less than
        // 0.01 behind it. For example, with a stored 100.0 and a global time of 100.005, 100.0 >
        // 99.995, so the call returns early.
        if (recheckTimer == Tracker.ST.dayNightController.globalTime || recheckTimer > Tracker.ST.dayNightController.globalTime - 0.01f)
        {
            return;
        }
        recheckTimer = (float)Tracker.ST.dayNightController.globalTime;

        for (int i = 0; i < linkedChatters.Count; i++)
        {
            if (linkedChatters[i] != null)
            {
                // Linked choosers share the stamp, so a call they receive at the same moment
                // returns early instead of starting a second chatter.
                linkedChatters[i].recheckTimer = recheckTimer;
            }
        }

        if (orderToSpeak != null && orderToSpeak.Count > 0)
        {
            for (int i = 0; i < orderToSpeak.Count; i++)
            {
                string myMessage = "";
                // The speaker's index is the position in partyMembers of the object that Parser
                // returns for this name.
                int myCharIndex = Tracker.ST.partyController.partyMembers.IndexOf(Parser.GetHeroGameObject(Tracker.ST.partyController.partyMembers, orderToSpeak[i]));
                for (int j = 0; j < characterList.characterList.Count; j++)
                {
                    // The enum member's name text must exactly equal the requested name. The loop
                    // does not break, so the last matching entry wins.
                    if (characterList.characterList[j].m_CharacterChoice.ToString() == orderToSpeak[i])
                    {
                        // Only the first feelings string is used, so each matching entry needs at
                        // least one.
                        myMessage = characterList.characterList[j].myFeelings[0];
                    }
                }
                // Speakers are staggered 1.5 seconds apart: 0.5, 2.0, 3.5 seconds for the first
                // three.
                Tracker.ST.gameVariables.StartChatter(myCharIndex, myMessage, 0.5f + i * 1.5f);
            }

            return;
        }

        GameObject secondChar = null;
        int charOneIndex = 0;
        // With one chatter and randomChar false, the first party member is always the speaker.
        if (numOfChatters > 1)
        {
            charOneIndex = UnityEngine.Random.Range(0, Tracker.ST.partyController.partyMembers.Count);
        }
        if (randomChar == true)
        {
            charOneIndex = UnityEngine.Random.Range(0, Tracker.ST.partyController.partyMembers.Count);
        }

        // Needs a non-empty party, or this index is out of range.
        GameObject charOneObj = Tracker.ST.partyController.partyMembers[charOneIndex];

        int charTwoIndex = charOneIndex;
        // Rerolls until the second index differs from the first. The count check keeps a
        // one-member party out of this loop, where it could never finish.
        if (Tracker.ST.partyController.partyMembers.Count > 1)
        {
            while (charTwoIndex == charOneIndex)
            {
                charTwoIndex = UnityEngine.Random.Range(0, Tracker.ST.partyController.partyMembers.Count);
            }
            secondChar = Tracker.ST.partyController.partyMembers[charTwoIndex];
        }

        string firstCharacterMessage = "";
        for (int i = 0; i < characterList.characterList.Count; i++)
        {
            // Here the match is against the party member's GameObject name rather than a requested
            // string.
            if (characterList.characterList[i].m_CharacterChoice.ToString() == Tracker.ST.partyController.partyMembers[charOneIndex].name)
            {
                firstCharacterMessage = characterList.characterList[i].myFeelings[0];
            }
        }
        string secondCharacterMessage = "";
        if (secondChar != null)
        {
            for (int i = 0; i < characterList.characterList.Count; i++)
            {
                if (characterList.characterList[i].m_CharacterChoice.ToString() == Tracker.ST.partyController.partyMembers[charTwoIndex].name)
                {
                    secondCharacterMessage = characterList.characterList[i].myFeelings[0];
                }
            }
        }

        Tracker.ST.gameVariables.StartChatter(charOneIndex, firstCharacterMessage, 0.5f);
        // A second speaker may be chosen even for a single chatter, but only speaks when more than
        // one was asked for, 1.5 seconds after the first.
        if (secondChar != null && numOfChatters > 1)
        {
            Tracker.ST.gameVariables.StartChatter(charTwoIndex, secondCharacterMessage, 2f);
        }
    }
}

[System.Serializable]
public class CharacaterText
{
    public enum CharacterChoice
    {
        Lannon,
        Arbo,
        Merewen,
        Rycard,
        Airendal,
        Gallitzin,
        Shione,
        Bhulown,
        Dimas,
        Laszra
    };
    /// <summary>
    /// Matched through ToString(), so member names must equal the party GameObject names or the
    /// order strings used by CharacterChatChooser.
    /// </summary>
    public CharacterChoice m_CharacterChoice;
    [TextArea(5, 25)]
    public List<string> myFeelings = new List<string>();


}
[System.Serializable]
public class CharacterList
{
    public List<CharacaterText> characterList = new List<CharacaterText>();
}
