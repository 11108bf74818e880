/*
 * Runs a stat-respec menu that opens when a nearby world object is clicked. OnMouseUp activates
 * the shared menu on Tracker.ST.respecMenu, pauses time and calls SetupRespeccer. That method
 * snapshots the focused character's six stats into startStatValues and into the uiController temp
 * fields. Other UI edits the temp fields, and UpdateInfo redraws the menu and prices the change.
 * AcceptStats writes the temp values back, recalculates max HP/MP, charges gold and then calls
 * CloseRespec, which undoes the pause and click lock.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RespecController : MonoBehaviour
{
    public Image charImage;
    public bool openMainSpeccer;

    /// <summary>
    /// Snapshot taken when the menu opens, in the order STR, AGI, SPI, MND, RES, SPD; UpdateInfo
    /// and AcceptStats compare the temp values against these indices.
    /// </summary>
    public List<float> startStatValues;
    public List<float> adjustedStatValues;
    /// <summary>
    /// Indexed in the same order as startStatValues: 0 STR, 1 AGI, 2 SPI, 3 MND, 4 RES, 5 SPD.
    /// </summary>
    public List<Text> statDisplays;
    public List<Text> enhancedStatDisplays;
    public Text pointsDisplay;
    public float freePoints = 0; // # of "free" points that entities can use before paying gold
    public EntityStats thisES; // the currently focused character stat script

    public Button acceptButton;
    public Text statName;
    public Text infoText;
    public Text goldCostText;
    /// <summary>
    /// 500 gold for each point of absolute difference from the snapshot, summed over all six stats.
    /// </summary>
    public float goldCost;
    public Vector3 thisLoc;

    /// <summary>
    /// Reach in world units; the player's telekinesis range is added to it in both mouse handlers.
    /// </summary>
    public float clickdistance = 2;

    public void OnMouseDown(){ 
        // Clicks are ignored while another menu or a respec is already open.
        if (Tracker.ST.uiController.aMenuIsOpen == true) {return;}
        if (Tracker.ST.uiController.respeccing == true) {return;}
        
        adjustedStatValues.Clear();
        for (int i=0; i<6; i++) {
            adjustedStatValues.Add(9999);
        }
        startStatValues.Clear();
        
        // Stops the player from walking toward the object when it is already within reach.
        if (Vector2.Distance(Tracker.ST.player.transform.position, gameObject.transform.position) <= clickdistance + Tracker.ST.spellDetails.telekinesisRange){
            Tracker.ST.playerController.StopPlayerMovement();
        }
    }

    public void OnMouseUp() {
        if (Tracker.ST.uiController.aMenuIsOpen == true) {return;}
        if (Tracker.ST.uiController.respeccing == true) {return;}
        
        // Out-of-reach clicks return here, so neither the menu nor the highlight buttons react.
        if (Vector2.Distance(Tracker.ST.player.transform.position, gameObject.transform.position) <= clickdistance + Tracker.ST.spellDetails.telekinesisRange){       
            Tracker.ST.playerController.StopPlayerMovement();
            Tracker.ST.playerController.upClickDamper = 2;
        } else {return;}
        
        // Only an object with this flag opens the menu. It stores its own position so AcceptStats
        // can spawn the level-up effect there.
        if (openMainSpeccer == true) {
            Tracker.ST.respecMenu.gameObject.SetActive(true);
            RespecController robot = Tracker.ST.respecMenu;
            robot.thisLoc = this.transform.position;
            SceneController.sceneController.disableAllClicking = true;
            // Pauses the game while the menu is open; CloseRespec sets the time scale back to 1.
            Time.timeScale = 0;
            robot.SetupRespeccer();
        }
        
        Tracker.ST.database.SetRespecHighLightButtons();
    }

    public void SetupRespeccer() {
        goldCostText.text = "0";
        goldCost = 0;
        Tracker.ST.uiController.DisableButtons();
        Tracker.ST.uiController.DisableLineupButtons();
        Tracker.ST.uiController.respeccing = true;
        Tracker.ST.uiController.statPoints = 0;
        // Always focuses the first character in the party list, unlike ResetRespeccer, which keeps
        // whichever character uiController already holds.
        Tracker.ST.uiController.characterStats = Tracker.ST.partyController.allCharacterStats[0];
        thisES = Tracker.ST.uiController.characterStats;
        charImage.sprite = thisES.entityController.mySprites[0];
        Tracker.ST.uiController.tempSTR = thisES.STR;
        Tracker.ST.uiController.tempAGI = thisES.AGI;
        Tracker.ST.uiController.tempMND = thisES.MND;
        Tracker.ST.uiController.tempSPI = thisES.SPI;
        Tracker.ST.uiController.tempRES = thisES.RES;
        Tracker.ST.uiController.tempSPD = thisES.SPD;
        // Clearing before adding keeps exactly six entries, so the fixed indices 0 to 5 in
        // UpdateInfo and AcceptStats stay valid.
        startStatValues.Clear();
        startStatValues.Add(thisES.STR);
        startStatValues.Add(thisES.AGI);
        startStatValues.Add(thisES.SPI);
        startStatValues.Add(thisES.MND);
        startStatValues.Add(thisES.RES);
        startStatValues.Add(thisES.SPD);
        freePoints = 0;
        UpdateInfo();
    }

    /// <summary>
    /// Re-snapshots the currently selected character, for example after switching characters inside
    /// the open menu. It also hides every statsLineUp entry.
    /// </summary>
    public void ResetRespeccer() {
        startStatValues.Clear();
        goldCostText.text = "0";
        goldCost = 0;
        Tracker.ST.uiController.DisableButtons();
        Tracker.ST.uiController.DisableLineupButtons();
        for (int i=0; i< Tracker.ST.uiController.statsLineUp.Count; i++) {
            Tracker.ST.uiController.statsLineUp[i].SetActive(false);
        }
        Tracker.ST.uiController.respeccing = true;
        Tracker.ST.uiController.statPoints = 0;
        thisES = Tracker.ST.uiController.characterStats;
        charImage.sprite = thisES.entityController.mySprites[0];
        Tracker.ST.uiController.tempSTR = thisES.STR;
        Tracker.ST.uiController.tempAGI = thisES.AGI;
        Tracker.ST.uiController.tempMND = thisES.MND;
        Tracker.ST.uiController.tempSPI = thisES.SPI;
        Tracker.ST.uiController.tempRES = thisES.RES;
        Tracker.ST.uiController.tempSPD = thisES.SPD;
        startStatValues.Add(thisES.STR);
        startStatValues.Add(thisES.AGI);
        startStatValues.Add(thisES.SPI);
        startStatValues.Add(thisES.MND);
        startStatValues.Add(thisES.RES);
        startStatValues.Add(thisES.SPD);
        freePoints = 0;
        UpdateInfo();
    }

    public void UpdateInfo() {
        pointsDisplay.text = Tracker.ST.uiController.statPoints.ToString();
        statDisplays[0].text = Tracker.ST.uiController.tempSTR.ToString();
        statDisplays[1].text = Tracker.ST.uiController.tempAGI.ToString();
        statDisplays[2].text = Tracker.ST.uiController.tempSPI.ToString();
        statDisplays[3].text = Tracker.ST.uiController.tempMND.ToString();
        statDisplays[4].text = Tracker.ST.uiController.tempRES.ToString();
        statDisplays[5].text = Tracker.ST.uiController.tempSPD.ToString();
        // Accept is enabled only when no stat points are left unspent; the gold check below can
        // disable it again.
        acceptButton.interactable = Tracker.ST.uiController.statPoints == 0;
        for (int i=0; i<statDisplays.Count; i++) {
            // CheckStat parses each display's text, so the texts above must be set first.
            CheckStat(statDisplays[i]);
        }

        enhancedStatDisplays[0].text = thisES.enhancedSTR.ToString();
        for (int i=0; i<enhancedStatDisplays.Count; i++) {
            enhancedStatDisplays[i].text = "";
        }
        // Only non-zero bonuses are shown; zero leaves the slot blank after the clear above.
        if (thisES.enhancedSTR != 0) {enhancedStatDisplays[0].text = thisES.enhancedSTR.ToString();}
        if (thisES.enhancedAGI != 0) {enhancedStatDisplays[1].text = thisES.enhancedAGI.ToString();}
        if (thisES.enhancedSPI != 0) {enhancedStatDisplays[2].text = thisES.enhancedSPI.ToString();}
        if (thisES.enhancedMND != 0) {enhancedStatDisplays[3].text = thisES.enhancedMND.ToString();}
        if (thisES.enhancedRES != 0) {enhancedStatDisplays[4].text = thisES.enhancedRES.ToString();}
        if (thisES.enhancedSPD != 0) {enhancedStatDisplays[5].text = thisES.enhancedSPD.ToString();}

        float goldBase = 0;
        // Each stat's move from its snapshot counts once in either direction. For example, STR 12
        // to 10 and AGI 10 to 12 gives 2 + 2 = 4 points, so the cost is 2000 gold.
        goldBase = Mathf.Abs(Tracker.ST.uiController.tempSTR - startStatValues[0]);
        goldBase += Mathf.Abs(Tracker.ST.uiController.tempAGI - startStatValues[1]);
        goldBase += Mathf.Abs(Tracker.ST.uiController.tempSPI - startStatValues[2]);
        goldBase += Mathf.Abs(Tracker.ST.uiController.tempMND - startStatValues[3]);
        goldBase += Mathf.Abs(Tracker.ST.uiController.tempRES - startStatValues[4]);
        goldBase += Mathf.Abs(Tracker.ST.uiController.tempSPD - startStatValues[5]);

        goldCost = goldBase * 500;
        goldCostText.text = goldCost.ToString();
        // The button stays disabled when the party cannot afford the cost.
        if (Tracker.ST.partyController.goldCoins < goldCost) {acceptButton.interactable = false;}
    }

    public void CloseRespec() {
        this.gameObject.SetActive(false);
        Tracker.ST.uiController.respeccing = false;
        SceneController.sceneController.disableAllClicking = false;
        Time.timeScale = 1;
        // Restores the UI that SetupRespeccer disabled: the button lineup, the upper-left buttons
        // and the highlight buttons.
        Tracker.ST.uiController.ToggleButtonLineup();
        for (int i=0; i<Tracker.ST.uiController.upperLeftButtons.Count; i++) {
            Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
        }
        Tracker.ST.database.ResetHighlightButtons();
    }

    public void AcceptStats() {
        // Commits the edited values to the character that uiController holds, which is the same
        // one thisES references after setup or reset.
        Tracker.ST.uiController.characterStats.STR = Tracker.ST.uiController.tempSTR;
        Tracker.ST.uiController.characterStats.AGI = Tracker.ST.uiController.tempAGI;
        Tracker.ST.uiController.characterStats.SPI = Tracker.ST.uiController.tempSPI;
        Tracker.ST.uiController.characterStats.MND = Tracker.ST.uiController.tempMND;
        Tracker.ST.uiController.characterStats.RES = Tracker.ST.uiController.tempRES;
        Tracker.ST.uiController.characterStats.SPD = Tracker.ST.uiController.tempSPD;
        
        //Recalculate the max HP / MP:
        float RES2 = thisES.RES + thisES.enhancedRES;
        float STR2 = thisES.STR + thisES.enhancedSTR;
        float SPI2 = thisES.SPI + thisES.enhancedSPI;
        float MND2 = thisES.MND + thisES.enhancedMND; 
        for (int i=0; i<thisES.statChange.Count; i++) {
            if (thisES.statChange[i].SB.permanent) {
                RES2 += thisES.statChange[i].SB.modRES;
                STR2 += thisES.statChange[i].SB.modSTR;
                SPI2 += thisES.statChange[i].SB.modSPI;
                MND2 += thisES.statChange[i].SB.modMND;
            }
        }
        // Each point of RES above 10 adds one HP, and each point of STR above 10 adds half an HP
        // before rounding. For example, with base 5, RES 14 and STR 12 the result is 5 + round(4 +
        // 1) = 10. The clamp to 3..9999 happens before the multiply by LVL, so the final max can
        // pass 9999.
        float newMaxHP = Mathf.Clamp(thisES.hitPointBase + Mathf.RoundToInt(thisES.totalRES-10 + (thisES.totalSTR-10)*0.5f), 3,9999);
        float newMaxMP = Mathf.Clamp(thisES.magicPointBase + Mathf.RoundToInt(thisES.totalMND-10 + (thisES.totalSPI-10)*0.5f), 3,9999);
        thisES.maxHP = newMaxHP * thisES.LVL;
        thisES.maxMP = newMaxMP * thisES.LVL;

        Tracker.ST.uiController.characterStats.CalculateEquipmentBonuses();

        CombatController thisCC = Tracker.ST.uiController.characterStats.entityController.combatController;
        EntityStats entityBuffs = thisCC.entityStats;
        thisCC.checkedIn = false; // to readjust the move indicator down in the game scene
        thisCC.iveBeenActivatedAlready = true;
        thisCC.moveLimit = 100;
        // Restores the character's full actions and movement for its turn.
        thisCC.numberOfActionsLeft = entityBuffs.numberOfActions;

        thisCC.transform.SetParent(thisCC.transform, true);
        GameObject boomPow = Instantiate(Resources.Load("Prefabs/Effects/lvl_up_1-1") as GameObject, thisLoc, Quaternion.identity);
        // Moves the effect to z = 10 at the stored click position.
        boomPow.transform.localPosition = new Vector3(thisLoc.x, thisLoc.y, 10);
        boomPow.GetComponent<LevelUpEffect>().endScale = 2;
        boomPow.GetComponent<LevelUpEffect>().scaleSpeed = 5;
        Tracker.ST.gameVariables.StartOutlineFlash(0, thisCC, thisCC.entityController.outlinerSpriteRenderer, new Color(1,1,1,1), 1, 1f, 2, true, true, 3);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[18], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
        CameraShake.Shake(2, .075f);
        Tracker.ST.soundController.StartCoroutine(Tracker.ST.soundController.PlayDelayedOneShot(Tracker.ST.soundController.menuSounds[11], 1.0f * Tracker.ST.settingsController.masterSoundVolume, 2));

        // goldCost is a multiple of 500, and the int cast drops any fraction.
        Tracker.ST.partyController.goldCoins -= (int)goldCost;

        // CloseRespec does not touch startStatValues, so the snapshot comparison below still sees
        // the values from before the change.
        CloseRespec();
        bool statChanged = false;
        if (startStatValues[0] != Tracker.ST.uiController.tempSTR) {statChanged = true;}
        if (startStatValues[1] != Tracker.ST.uiController.tempAGI) {statChanged = true;}
        if (startStatValues[2] != Tracker.ST.uiController.tempSPI) {statChanged = true;}
        if (startStatValues[3] != Tracker.ST.uiController.tempMND) {statChanged = true;}
        if (startStatValues[4] != Tracker.ST.uiController.tempRES) {statChanged = true;}
        if (startStatValues[5] != Tracker.ST.uiController.tempSPD) {statChanged = true;}
        if (statChanged == true) {
            // The usedRespecc flag is set only when at least one stat actually differs from its
            // snapshot.
            Tracker.ST.gameVariables.myVariables.usedRespecc = true;
        }
    }

    public void CheckStat(Text myText) {
        // The text must hold an integer, so UpdateInfo writes the values before calling this.
        int myValue = int.Parse(myText.text);

        if (myValue > 10) {
            // Above 10 turns the text cyan, exactly 10 white, and below 10 red.
            myText.color = new Color(0,1,1,1);
        } else if (myValue == 10) {
            myText.color = new Color(1,1,1,1);
        } else if (myValue < 10) {
            myText.color = new Color(1,0,0,1);
        }
    }
}
