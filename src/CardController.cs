/*
 * Drives a card menu: picking a card hides every card in allCards, shows the chosen one plus the
 * first list entry, and plays a menu sound. Sub-cards work the same way within subCards.
 * CheckMarkAndRuneKnowledge mirrors the saved mark and rune flags from Tracker.ST's game variables
 * onto the scene objects. Child 0 of each object shows the unknown state and child 1 the known
 * state.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardController : MonoBehaviour
{
    public List<GameObject> allCards;
    public List<GameObject> subCards;
    public List<GameObject> markKnowledge;
    public List<GameObject> runeKnowledge;
    /// <summary>
    /// Disable all cards, then enable the one selected
    ///  plus play the picture flip sound
    /// </summary>
    /// <param name="thisCard"></param>
    public void EnableCard(GameObject thisCard)
    {
        DisableAllCards();

        thisCard.SetActive(true);
        // Switched back on after the blanket disable, so the first entry of allCards stays visible
        // whichever card is chosen; the list must hold at least one entry.
        allCards[0].SetActive(true);
        // Volume scales with the master setting; for example, a master volume of 0.8 plays the
        // clip at 0.25 × 0.8 = 0.2.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[38], 0.25f * Tracker.ST.settingsController.masterSoundVolume);
    }
    /// <summary>
    /// Loop through and disable all cards
    /// </summary>
    public void DisableAllCards()
    {
        for (int i = 0; i < allCards.Count; i++)
        { 
            allCards[i].SetActive(false);
        }
    }

    /// <summary>
    /// Disable all sub cards then enable the selected one
    /// </summary>
    /// <param name="thisSubCard"></param>
    public void EnableSubCard(GameObject thisSubCard)
    {
        DisableAllSubCards();
        thisSubCard.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[30], 0.25f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Loop through and disable all sub cards
    /// </summary>
    public void DisableAllSubCards()
    {
        for (int i = 0; i < subCards.Count; i++)
        {
            subCards[i].SetActive(false);
        }
    }

    public void CheckMarkAndRuneKnowledge()
    {
        if(Tracker.ST.gameVariables.myVariables.markKnowledge != null)
        {
            // The loop counts the saved flags, not the scene list, so markKnowledge must hold at
            // least as many objects as there are saved flags.
            for (int i = 0; i < Tracker.ST.gameVariables.myVariables.markKnowledge.Count; i++)
            {
                markKnowledge[i].transform.GetChild(0).gameObject.SetActive(Tracker.ST.gameVariables.myVariables.markKnowledge[i] == false);
                markKnowledge[i].transform.GetChild(1).gameObject.SetActive(Tracker.ST.gameVariables.myVariables.markKnowledge[i]);
            }
        }
        if(Tracker.ST.gameVariables.myVariables.runeKnowledge != null)
        {
            if(runeKnowledge != null)
            {
                for (int i = 0; i < Tracker.ST.gameVariables.myVariables.runeKnowledge.Count; i++)
                {
                    // Unlike the mark loop, this skips saved rune flags beyond the end of the
                    // scene list, so a longer saved list is tolerated.
                    if(i <= runeKnowledge.Count -1)
                    {
                        if (Tracker.ST.gameVariables.myVariables.runeKnowledge[i] == false)
                        {
                            runeKnowledge[i].transform.GetChild(0).gameObject.SetActive(false);
                            runeKnowledge[i].transform.GetChild(1).gameObject.SetActive(false);
                        }

                        runeKnowledge[i].transform.GetChild(0).gameObject.SetActive(Tracker.ST.gameVariables.myVariables.runeKnowledge[i] == false);
                        runeKnowledge[i].transform.GetChild(1).gameObject.SetActive(Tracker.ST.gameVariables.myVariables.runeKnowledge[i]);
                    }
                }
            }
        }
    }
}
