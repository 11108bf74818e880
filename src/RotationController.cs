/*
 * Each frame, compares a sun or moon marker's position with its rotation centre and turns that
 * into direction flags and rise/set events. The north, south, east and west flags use a margin
 * that shrinks as the saved moonstone count grows, while rising and setting use the bare centre
 * line. Rise and set fire once per crossing: each swaps the sprite, shows or hides the matching
 * moon gem, recalculates moon-linked equipment bonuses and sends moonRiseFall to party traits.
 * SetVisibility applies the gem rule on demand when the simpler UI setting is on.
 * MoonCycleController reads the flags to test rune conditions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RotationController : MonoBehaviour
{
    private void Update()
    {
        // The margin is (fixer - clamp(moonstones × 0.05 × moonstoneScaler, 0, 3)) ×
        // percentToDist. With the defaults 1, 0.9 and 0.9, 0 moonstones gives 0.9 and 10 give (1 -
        // 0.45) × 0.9 = 0.495, so more moonstones narrow the neutral band.
        if (this.rotaterImagePos.anchoredPosition.y > this.rotaterRotationAxis[1] + (this.fixer - Mathf.Clamp((float)Tracker.ST.gameVariables.myVariables.moonstoneCount * (0.05f * this.moonstoneScaler), 0f, 3f)) * this.percentToDist)
        {
            // directionSprites runs north, south, east, west, neutral, and each sprite is used
            // only if the list reaches that index. A sprite is set only on entering a state; if
            // several states are entered in one frame, the later check's sprite wins, such as east
            // over north.
            if (this.directionSprites.Count > 0 && !this.north)
            {
                this.rotaterImage.sprite = this.directionSprites[0];
            }
            this.north = true;
        }
        else
        {
            this.north = false;
        }
        if (this.rotaterImagePos.anchoredPosition.y < this.rotaterRotationAxis[1] - (this.fixer - Mathf.Clamp((float)Tracker.ST.gameVariables.myVariables.moonstoneCount * (0.05f * this.moonstoneScaler), 0f, 3f)) * this.percentToDist)
        {
            if (this.directionSprites.Count > 1 && !this.south)
            {
                this.rotaterImage.sprite = this.directionSprites[1];
            }
            this.south = true;
        }
        else
        {
            this.south = false;
        }
        if (this.rotaterImagePos.anchoredPosition.x > this.rotaterRotationAxis[0] + (this.fixer - Mathf.Clamp((float)Tracker.ST.gameVariables.myVariables.moonstoneCount * (0.05f * this.moonstoneScaler), 0f, 3f)) * this.percentToDist)
        {
            if (this.directionSprites.Count > 2 && !this.east)
            {
                this.rotaterImage.sprite = this.directionSprites[2];
            }
            this.east = true;
        }
        else
        {
            this.east = false;
        }
        if (this.rotaterImagePos.anchoredPosition.x < this.rotaterRotationAxis[0] - (this.fixer - Mathf.Clamp((float)Tracker.ST.gameVariables.myVariables.moonstoneCount * (0.05f * this.moonstoneScaler), 0f, 3f)) * this.percentToDist)
        {
            if (this.directionSprites.Count > 3 && !this.west)
            {
                this.rotaterImage.sprite = this.directionSprites[3];
            }
            this.west = true;
        }
        else
        {
            this.west = false;
        }
        // Neutral means the marker is inside the margin on both axes.
        if (!this.north && !this.south && !this.east && !this.west)
        {
            if (!this.neutral && this.directionSprites.Count > 4)
            {
                this.rotaterImage.sprite = this.directionSprites[4];
            }
            this.neutral = true;
        }
        else
        {
            this.neutral = false;
        }
        // risen starts true, so a marker that begins below its centre fires the set path on its
        // first Update, while one that begins above fires nothing.
        if (this.rotaterImagePos.anchoredPosition.y > this.rotaterRotationAxis[1])
        {
            if (!this.risen)
            {
                // A gem shows when the simpler UI setting is off or any listed menu is open. The
                // name suffix picks gem 0 for Miala, 1 for Gammon and 2 for Tethrys, and any other
                // name touches no gem.
                bool anyMenuOpen = Tracker.ST.uiController.inventoryToggle || Tracker.ST.uiController.creditsToggle || Tracker.ST.uiController.settingsToggle || Tracker.ST.uiController.monsterStatisticsToggle || Tracker.ST.uiController.recipesToggle || Tracker.ST.uiController.questsToggle;
                this.risen = true;
                this.set = false;
                if (!Tracker.ST.settingsController.simplerUI || anyMenuOpen)
                {
                    if (base.name.EndsWith("Miala", StringComparison.Ordinal))
                    {
                        Tracker.ST.dayNightController.moonGems[0].gameObject.SetActive(true);
                    }
                    else if (base.name.EndsWith("Gammon", StringComparison.Ordinal))
                    {
                        Tracker.ST.dayNightController.moonGems[1].gameObject.SetActive(true);
                    }
                    else if (base.name.EndsWith("Tethrys", StringComparison.Ordinal))
                    {
                        Tracker.ST.dayNightController.moonGems[2].gameObject.SetActive(true);
                    }
                }
                if (this.riseFallSprites.Count > 0)
                {
                    this.rotaterImage.sprite = this.riseFallSprites[0];
                }
                this.DetermineMoonEffects();
                // Counts partyMembers but indexes allCharacterCC, so allCharacterCC needs at least
                // as many entries.
                for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
                {
                    Tracker.ST.partyController.allCharacterCC[i].featController.RunTraits("moonRiseFall", "SendMessage");
                }
                return;
            }
        }
        else if (this.risen)
        {
            bool anyMenuOpen = Tracker.ST.uiController.inventoryToggle || Tracker.ST.uiController.creditsToggle || Tracker.ST.uiController.settingsToggle || Tracker.ST.uiController.monsterStatisticsToggle || Tracker.ST.uiController.recipesToggle || Tracker.ST.uiController.questsToggle;
            this.risen = false;
            this.set = true;
            if (!Tracker.ST.settingsController.simplerUI || anyMenuOpen)
            {
                if (base.name.EndsWith("Miala", StringComparison.Ordinal))
                {
                    Tracker.ST.dayNightController.moonGems[0].gameObject.SetActive(false);
                }
                else if (base.name.EndsWith("Gammon", StringComparison.Ordinal))
                {
                    Tracker.ST.dayNightController.moonGems[1].gameObject.SetActive(false);
                }
                else if (base.name.EndsWith("Tethrys", StringComparison.Ordinal))
                {
                    Tracker.ST.dayNightController.moonGems[2].gameObject.SetActive(false);
                }
            }
            if (this.riseFallSprites.Count > 1)
            {
                this.rotaterImage.sprite = this.riseFallSprites[1];
            }
            this.DetermineMoonEffects();
            for (int j = 0; j < Tracker.ST.partyController.partyMembers.Count; j++)
            {
                Tracker.ST.partyController.allCharacterCC[j].featController.RunTraits("moonRiseFall", "SendMessage");
            }
        }
    }

    /// <summary>
    /// Returns unless the simpler UI setting is on, so the !simplerUI tests below are always false
    /// and the gem follows anyMenuOpen. It shows above the centre with a menu open, is hidden
    /// below, and is hidden whenever no menu is open.
    /// </summary>
    public void SetVisibility()
    {
        if (!Tracker.ST.settingsController.simplerUI)
        {
            return;
        }
        bool anyMenuOpen = Tracker.ST.uiController.inventoryToggle || Tracker.ST.uiController.creditsToggle || Tracker.ST.uiController.settingsToggle || Tracker.ST.uiController.monsterStatisticsToggle || Tracker.ST.uiController.recipesToggle || Tracker.ST.uiController.questsToggle;
        if (this.rotaterImagePos.anchoredPosition.y > this.rotaterRotationAxis[1])
        {
            if (!Tracker.ST.settingsController.simplerUI || anyMenuOpen)
            {
                if (base.name.EndsWith("Miala", StringComparison.Ordinal))
                {
                    Tracker.ST.dayNightController.moonGems[0].gameObject.SetActive(true);
                }
                else if (base.name.EndsWith("Gammon", StringComparison.Ordinal))
                {
                    Tracker.ST.dayNightController.moonGems[1].gameObject.SetActive(true);
                }
                else if (base.name.EndsWith("Tethrys", StringComparison.Ordinal))
                {
                    Tracker.ST.dayNightController.moonGems[2].gameObject.SetActive(true);
                }
            }
        }
        else if (!Tracker.ST.settingsController.simplerUI || anyMenuOpen)
        {
            if (base.name.EndsWith("Miala", StringComparison.Ordinal))
            {
                Tracker.ST.dayNightController.moonGems[0].gameObject.SetActive(false);
            }
            else if (base.name.EndsWith("Gammon", StringComparison.Ordinal))
            {
                Tracker.ST.dayNightController.moonGems[1].gameObject.SetActive(false);
            }
            else if (base.name.EndsWith("Tethrys", StringComparison.Ordinal))
            {
                Tracker.ST.dayNightController.moonGems[2].gameObject.SetActive(false);
            }
        }
        // This is the step that hides the gem when no menu is open, whatever the marker's height.
        if (Tracker.ST.settingsController.simplerUI && !anyMenuOpen)
        {
            if (base.name.EndsWith("Miala", StringComparison.Ordinal))
            {
                Tracker.ST.dayNightController.moonGems[0].gameObject.SetActive(false);
                return;
            }
            if (base.name.EndsWith("Gammon", StringComparison.Ordinal))
            {
                Tracker.ST.dayNightController.moonGems[1].gameObject.SetActive(false);
                return;
            }
            if (base.name.EndsWith("Tethrys", StringComparison.Ordinal))
            {
                Tracker.ST.dayNightController.moonGems[2].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Recalculates bonuses for characters whose worn items carry a modifier flagged miala, gammon
    /// or tethrys. The call runs once per matching modifier, so an item with two such modifiers
    /// recalculates twice.
    /// </summary>
    public void DetermineMoonEffects()
    {
        for (int i = 0; i < Tracker.ST.partyController.allCharacterStats.Count; i++)
        {
            for (int j = 0; j < Tracker.ST.partyController.allCharacterStats[i].myWornEquipmentIB.Count; j++)
            {
                for (int k = 0; k < Tracker.ST.partyController.allCharacterStats[i].myWornEquipmentIB[j].itemAttributeModifiers.Count; k++)
                {
                    if (Tracker.ST.partyController.allCharacterStats[i].myWornEquipmentIB[j].itemAttributeModifiers[k].miala || Tracker.ST.partyController.allCharacterStats[i].myWornEquipmentIB[j].itemAttributeModifiers[k].gammon || Tracker.ST.partyController.allCharacterStats[i].myWornEquipmentIB[j].itemAttributeModifiers[k].tethrys)
                    {
                        Tracker.ST.partyController.allCharacterStats[i].CalculateEquipmentBonuses();
                    }
                }
            }
        }
    }

    public Image rotaterImage;

    public GameObject rotaterObject;

    /// <summary>
    /// Only x and y are read, as the centre the marker is compared with.
    /// </summary>
    public Vector3 rotaterRotationAxis;

    public float rotaterRotateAngle;

    public RectTransform rotaterImagePos;

    public bool tiedToDayCycle;

    public bool tiedToGlobalTime;

    public float rotateSpeed;

    public bool north = false;

    public bool east;

    public bool south;

    public bool west;

    public bool neutral;

    public bool risen = true;

    public bool set;

    public List<Sprite> directionSprites;

    /// <summary>
    /// Index 0 is shown on rising and index 1 on setting.
    /// </summary>
    public List<Sprite> riseFallSprites;

    /// <summary>
    /// fixer, moonstoneScaler and percentToDist feed the margin formula in Update.
    /// </summary>
    public float fixer = 1f;

    public float moonstoneScaler = 0.9f;

    public float percentToDist = 0.9f;
}
