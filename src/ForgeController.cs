/*
 * Drives a forge panel that upgrades the selected weapon, armor or shield by spending ore and
 * party gold. SetMaterialType reacts to a material choice. It sets the material buttons, works out
 * oreCost and goldCost, colors the cost texts, and toggles child 0 of serviceButtons[2] together
 * with that child's own first child. ForgeItem then spends those stored costs, so SetMaterialType
 * must run for the current selection first. After forging, ReFindItem rebuilds the inventory view
 * and FillOreNums recounts ore per material; DisplaySetup shows or hides the panel for the current
 * item and also recounts ore.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class ForgeController : MonoBehaviour
{
    /// <summary>
    /// Order matters. The numeric value indexes materialButtons, materialImages, materialSprites
    /// and materialNumDisplays, and it scales goldCost (Iron 1x, Silver 2x, Corundum 3x).
    /// CheckMaterialValidity treats the last member as not upgradable.
    /// </summary>
    public enum MaterialType
    {
        Iron,
        Silver,
        Corundum

    };

    /// <summary>
    /// The material chosen as the upgrade target; SetMaterialType sets it and ForgeItem reads it
    /// when taking ore and applying the change.
    /// </summary>
    public MaterialType m_MaterialType;
    /// <summary>
    /// The current item's own material, found in SetMaterialType by comparing enum names; it keeps
    /// its old value if no name matches.
    /// </summary>
    public MaterialType m_ItemMaterialType;

    /// <summary>
    /// When the chosen material equals the item's own, SetMaterialType switches to this name. It
    /// must be a MaterialType name or Enum.Parse throws, and an empty string turns the switch off.
    /// </summary>
    public string higherType;
    public Image oreImage;
    public Text materialText;

    /// <summary>
    /// Both costs are set by SetMaterialType and spent later by ForgeItem without being recomputed.
    /// </summary>
    public int oreCost;
    public int goldCost;

    public Text oreCostText;

    public Text goldText;
    public Text goldCostText;

    public GameObject displayGroup;

    /// <summary>
    /// Entry i of these lists belongs to MaterialType value i, so each needs one entry per enum
    /// member; disabled entries are drawn at 0.3 alpha.
    /// </summary>
    public List<Button> materialButtons;
    public List<Image> materialImages;

    public List<Sprite> materialSprites;

    public string weaponString = "Upgrade Material To:\n";
    public string armorString = "Increase Armor Rating\nBy 1";

    public List<string> invalidMaterials = new List<string>() { "Wood", "Bone", "Cloth", "Leather" };
    public List<string> invalidTypes = new List<string>() { "Bow" };

    /// <summary>
    /// Ore totals per material in enum order, written by FillOreNums.
    /// </summary>
    public List<Text> materialNumDisplays;

    public GameObject selectionMessage;


    /// <summary>
    /// ForgeItem sets this to the chosen material name before MakeMaterialAdjustments and leaves it
    /// set afterwards; applyingFromForge is true only while that call runs.
    /// </summary>
    public string onlyApplyChangesTo = "";
    public bool applyingFromForge;

    /// <summary>
    /// Recomputes the panel for a material name. With no item selected it only disables the first
    /// forge button and returns, so the costs keep their previous values.
    /// </summary>
    public void SetMaterialType(string materialName)
    {
        if (Tracker.ST.uiController.currentItemBase == null)
        {
            Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).GetComponent<Button>().interactable = false;
            print("Returning");
            return;
        }

        string valName = "";

        string itemType = Tracker.ST.uiController.currentItemBase.m_ItemType.ToString();

        // Enum.Parse throws for any name that is not a MaterialType member, e.g. "Wood".
        m_MaterialType = (MaterialType)Enum.Parse(typeof(MaterialType), materialName);

        if (itemType == "Weapon")
            materialText.text += materialName;


        for (int i = 0; i < Enum.GetValues(typeof(MaterialType)).Length; i++)
        {
            if (Tracker.ST.uiController.currentItemBase != null)
            {
                if (Tracker.ST.uiController.currentItemBase.m_MaterialType.ToString() == ((MaterialType)i).ToString())
                {
                    m_ItemMaterialType = (MaterialType)Enum.Parse(typeof(MaterialType), ((MaterialType)Mathf.Clamp(i, 0, Enum.GetValues(typeof(MaterialType)).Length)).ToString());
                }
            }
        }

        bool maxed = false;

        if (Tracker.ST.uiController.currentItemBase != null && (itemType == "Weapon" || itemType == "Armor" || itemType == "Shield"))
        {
            // Sets each material button's state and alpha from that material's ore count; the
            // oreCost assigned in this loop is recomputed below for the chosen material.
            for (int i = 0; i < Enum.GetValues(typeof(MaterialType)).Length; i++)
            {
                int oreNum = Parser.EnoughItemsInGroupAndChestInv(((MaterialType)i).ToString() + " Ore", Tracker.ST.uiController.currentItemBase.itemTier * 2);

                print("Amount of " + ((MaterialType)i).ToString() + " Ore: " + oreNum.ToString());

                int requiredOreNum = 0;

                if (itemType == "Armor" && m_MaterialType.ToString() != "Silver")
                    oreCost = (int)Mathf.Ceil(((float)Tracker.ST.uiController.currentItemBase.armorRating + (float)Tracker.ST.uiController.currentItemBase.armorBoost) / 2f);
                else
                    oreCost = (int)Mathf.Ceil(((float)Tracker.ST.uiController.currentItemBase.armorRating) / 2f);

                if (oreNum >= requiredOreNum)
                {
                    materialButtons[i].interactable = true;
                    materialImages[i].color = new Color(1, 1, 1, 1);
                }
                else
                {
                    materialButtons[i].interactable = false;
                    materialImages[i].color = new Color(1, 1, 1, 0.3f);
                }
            }

            if (maxed)
            {
                displayGroup.SetActive(false);

                Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).GetComponent<Button>().interactable = false;
                Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
            }
            else
            {
                Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).GetComponent<Button>().interactable = true;
                Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = true;
            }


            // For weapons, picking the item's own material redirects the choice to higherType. For
            // armor and shields, higherType is overwritten with the current material, so the
            // choice stays the same and higherType keeps that name for later calls.
            if (m_MaterialType.ToString() == m_ItemMaterialType.ToString() && higherType != "")
            {
                if (Tracker.ST.uiController.currentItemBase.m_ItemType.ToString() == "Weapon")
                {
                    materialText.text = weaponString + higherType;
                }
                else if (Tracker.ST.uiController.currentItemBase.m_ItemType.ToString() == "Armor" ||
                Tracker.ST.uiController.currentItemBase.m_ItemType.ToString() == "Shield")
                {
                    higherType = m_MaterialType.ToString();
                }

                m_MaterialType = (MaterialType)Enum.Parse(typeof(MaterialType), higherType);

                print("Setting Material Type to: " + higherType);
            }

            // The cast value indexes the button and sprite lists directly, so both must follow
            // enum order.
            materialButtons[(int)m_MaterialType].Select();

            oreImage.sprite = materialSprites[(int)m_MaterialType];

            print("Upgrade Material: " + materialText.text);

            // Example: a tier-3 weapon needs 6 ore. Armor with armorRating 5 and armorBoost 2
            // needs ceil(7 / 2) = 4, unless Silver is chosen; Silver ignores the boost and needs
            // ceil(5 / 2) = 3.
            if (itemType == "Weapon")
            {
                oreCost = Tracker.ST.uiController.currentItemBase.itemTier * 2;
            }
            else if (itemType == "Armor" || itemType == "Shield")
            {                
                if (m_MaterialType.ToString() != "Silver")
                {
                    oreCost = (int)Mathf.Ceil(((float)Tracker.ST.uiController.currentItemBase.armorRating + (float)Tracker.ST.uiController.currentItemBase.armorBoost) / 2f);
                }
                else
                {
                    oreCost = (int)Mathf.Ceil(((float)Tracker.ST.uiController.currentItemBase.armorRating) / 2f);
                }
                
            }

            // The count returned here is compared with oreCost twice: once to disable both forge
            // buttons and once to color the cost text red.
            int amountOfOresInInventory = Parser.EnoughItemsInGroupAndChestInv(m_MaterialType.ToString() + " Ore", oreCost);

            if (amountOfOresInInventory < oreCost)
            {
                Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).GetComponent<Button>().interactable = false;
                Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
            }

            // Keeps the displayed cost at least 1; e.g. armor with rating 0 and no boost still
            // costs one ore.
            oreCost = Mathf.Clamp(oreCost, 1, 999999);

            oreCostText.text = oreCost.ToString();

            if (amountOfOresInInventory < oreCost)
                oreCostText.color = Color.red;
            else
                oreCostText.color = Color.white;






            // Brew counts only for a character that is in the party; otherwise it stays 0 and
            // gives no discount.
            float brewLvl = 0;

            if (Tracker.ST.uiController.characterStats && Tracker.ST.partyController.allCharacterStats.Contains(Tracker.ST.uiController.characterStats))
                brewLvl = Parser.GetSkillLvl(Tracker.ST.uiController.characterStats, Tracker.ST.uiController.characterStats.skillsHolder.mySkills, "Brew");

            // Difficulty starts from 1 plus the item's strength and material bonuses and adds each
            // modifier's modMaxDamage. It then drops by one per three Brew levels and never goes
            // below 1.
            int difficultyRating = 1 + (int)(Tracker.ST.uiController.currentItemBase.strReqMod + Tracker.ST.uiController.currentItemBase.materialDmgBonus);


            for (int i = 0; i < Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Count; i++)
            {
                difficultyRating += (int)Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[i].modMaxDamage;
                print("Difficulty Rating: " + difficultyRating.ToString());
            }

            difficultyRating -= Mathf.Clamp(Mathf.RoundToInt(brewLvl / 3), 0, 9999);

            difficultyRating = Mathf.Clamp(difficultyRating, 1, 9999);

            // Example: Silver (value 1) on a tier-2 item, with strReqMod + materialDmgBonus = 2,
            // modifiers summing to 2 and Brew 6. Difficulty is 1 + 2 + 2 - 2 = 3, so gold is 30 ×
            // 2 × 2 × 3 = 360.
            goldCost = 30 * ((int)m_MaterialType + 1) * (Tracker.ST.uiController.currentItemBase.itemTier);
            goldCost *= difficultyRating;

            goldText.text = Tracker.ST.partyController.goldCoins.ToString();
            goldCostText.text = "Cost: " + goldCost.ToString();

            if (Tracker.ST.partyController.goldCoins < goldCost)
                goldCostText.color = Color.red;
            else
                goldCostText.color = Color.white;

            // Counts the enabled material buttons; when none is enabled, both forge buttons are
            // disabled.
            int materialInFullest = materialButtons.Count;
            for (int i = 0; i < materialButtons.Count; i++)
            {
                if (!materialButtons[i].interactable)
                {
                    materialInFullest--;
                }
            }

            if (materialInFullest <= 0)
            {
                Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).GetComponent<Button>().interactable = false;
                Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
            }

        }
        else
        {
            // Any other item type gets blank cost texts and every button disabled.
            oreCostText.text = "";
            goldCostText.text = "";

            Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).GetComponent<Button>().interactable = false;
            Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;

            for (int i = 0; i < materialButtons.Count; i++)
            {
                materialButtons[i].interactable = false;
                materialImages[i].color = new Color(1, 1, 1, 0.3f);
            }
        }

        // Runs after either branch and compares the party's gold with the goldCost currently
        // stored.
        if (goldCost > Tracker.ST.partyController.goldCoins)
        {
            Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).GetComponent<Button>().interactable = false;
            Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
        }



        // Sets the final label and replaces any text set above; for armor and shields it describes
        // the chosen material's effect.
        if (itemType == "Weapon")
        {
            valName = weaponString;

        }
        else if (itemType == "Armor" || itemType == "Shield")
        {
            if (m_MaterialType.ToString() == "Iron")
                valName = armorString;
            else if (m_MaterialType.ToString() == "Silver")
                valName = "Lower Armor Weight\nBy 1";
            else if (m_MaterialType.ToString() == "Corundum")
                valName = "Increase Armor Rating\nBy 2";
        }

        materialText.text = valName;
    }

    /// <summary>
    /// Plays the ore sound once at master volume.
    /// </summary>
    public void PlayMineralSound()
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[15], 1f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Spends the gold and ore priced by the last SetMaterialType call. It then changes the item's
    /// material, applies the random quality rolls and the armor boost, and refreshes the view. With
    /// no item selected it resets the panel and returns without charging.
    /// </summary>
    public void ForgeItem()
    {
        if (Tracker.ST.uiController.currentItem == null || Tracker.ST.uiController.currentItemBase == null)
        {
            DisplaySetup();

            displayGroup.SetActive(false);

            return;
        }

        // Takes goldCost as stored and updates the party gold box.
        Tracker.ST.partyController.goldCoins -= goldCost;
        Tracker.ST.uiController.partyGoldBox.text = Tracker.ST.uiController.partyController.goldCoins.ToString();

        List<GameObject> oreItems = Parser.FindItemObjInGroupInv(m_MaterialType.ToString() + " Ore");

        int oreCount = oreCost;

        oreCount = Mathf.Clamp(oreCount, 1, 999999);

        // Takes ore one unit at a time across stacks, in the order they were found, and turns
        // emptied stacks into blank slots. Example: a cost of 5 with stacks of 3 and 4 empties the
        // first stack and leaves 2 in the second.
        for (int i = 0; i < oreItems.Count; i++)
        {
            ItemBase item = oreItems[i].GetComponent<ItemHolder>().itemBase;

            while (oreCount > 0 && item.numberInStack > 0)
            {
                item.numberInStack -= 1;
                oreCount -= 1;
            }

            if (item.numberInStack <= 0)
            {
                Tracker.ST.uiController.ReplaceItemWithBlank(oreItems[i], oreItems[i].transform.parent, oreItems[i].transform.GetSiblingIndex());
            }
        }

        // For a stacked item, sets amountToImpliment to all but one of the stack (e.g. 2 of 3)
        // before SplitItems runs.
        if (Tracker.ST.uiController.currentItemBase.numberInStack > 1)
        {
            Tracker.ST.uiController.amountToImpliment = Tracker.ST.uiController.currentItemBase.numberInStack - 1;
            Tracker.ST.uiController.SplitItems();
        }

        // Iron upgrades keep the item's material; any other choice changes it.
        if (m_MaterialType.ToString() != "Iron")
        {
            Tracker.ST.uiController.currentItemBase.SetMaterialType(m_MaterialType.ToString());
        }

        // applyingFromForge is true only during MakeMaterialAdjustments, and it is cleared right
        // after the call.
        applyingFromForge = true;

        onlyApplyChangesTo = m_MaterialType.ToString();

        Tracker.ST.uiController.currentItemBase.MakeMaterialAdjustments();

        applyingFromForge = false;

        float brewLvl = 0;

        if (Tracker.ST.uiController.characterStats && Tracker.ST.partyController.allCharacterStats.Contains(Tracker.ST.uiController.characterStats))
            brewLvl = Parser.GetSkillLvl(Tracker.ST.uiController.characterStats, Tracker.ST.uiController.characterStats.skillsHolder.mySkills, "Brew");

        if (Tracker.ST.uiController.currentItemBase.m_ItemType.ToString() == "Weapon")
        {
            if (m_MaterialType.ToString() == "Iron")
                Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].modMaxDamage += 1;

            // Integer Random.Range excludes its upper bound, so the roll is 0–99 and succeeds with
            // (brewLvl + 1) percent chance; e.g. 10% at Brew 9 and 1% at Brew 0.
            if (UnityEngine.Random.Range(0, 100) <= (int)brewLvl)
            {
                // The roll is 0–10. Values 0–4 add Fine (5 in 11), 5–6 add Honed (2 in 11) and 7–9
                // add Exquisite (3 in 11). A 10 makes the item superior unless it already is, in
                // which case nothing changes.
                int chosenNumber = UnityEngine.Random.Range(0, 11);

                if (chosenNumber <= 4)
                {
                    Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].modFine += 1;
                }
                else if (chosenNumber <= 6)
                {
                    Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].modHoned += 1;
                }
                else if (chosenNumber <= 9)
                {
                    Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].modExquisite += 1;
                }
                else if (chosenNumber == 10 && !Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].superior)
                {
                    Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].MakeSuperior(2);
                }
            }
        }
        else if (Tracker.ST.uiController.currentItemBase.m_ItemType.ToString() == "Armor" ||
            Tracker.ST.uiController.currentItemBase.m_ItemType.ToString() == "Shield")
        {
            if (UnityEngine.Random.Range(0, 100) <= (int)brewLvl)
            {
                // After a successful Brew roll, armor and shields have a 1 in 6 chance to become
                // superior if they are not already.
                if (UnityEngine.Random.Range(0, 6) == 5 && !Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].superior)
                {
                    Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].MakeSuperior(2);
                }
            }

            // Non-Silver upgrades add to armorBoost, which raises the next ore cost in
            // SetMaterialType; e.g. rating 5 needs 3 ore at boost 0 and 4 at boost 2.
            if (m_MaterialType.ToString() != "Silver")
            {
                Tracker.ST.uiController.currentItemBase.armorBoost += 1;
            }
        }
        
        // Uses the same null check on characterStats as brewLvl above.
        if (Tracker.ST.uiController.characterStats)
            Tracker.ST.leveler.SkillCheck(Tracker.ST.uiController.characterStats.gameObject, 0, "Brew", 1);

        
        // The item view is rebuilt first, and the ore counts are refreshed after the ore has been
        // spent.
        ReFindItem();

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[14], 1f * Tracker.ST.settingsController.masterSoundVolume);

        FillOreNums();
    }

    /// <summary>
    /// Recomputes fetchNumMod from the item's position in inventoryItems, then rebuilds the shared
    /// inventory and the stats view.
    /// </summary>
    public void ReFindItem()
    {
        int index = 0;
        int sibInt;
        int indexInt;
        int indexInt2;

        // Keeps the last index whose entry is the current item; if none matches, index stays 0.
        for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
        {
            if (Tracker.ST.partyController.inventoryItems[i] == Tracker.ST.uiController.currentItemBase) index = i;
        }

        // Reads the number after the first '-' in the selected slot's name, e.g. "A-7" gives 7. A
        // name with no '-' or with no number there throws. indexInt and indexInt2 are only
        // printed.
        indexInt = int.Parse(Tracker.ST.uiController.currentlySelectedItem.name.Split('-')[1]);

        // inventorySlots must be nonzero, or the modulo throws.
        sibInt = index % (int)Tracker.ST.uiController.inventorySlots;

        indexInt2 = (Tracker.ST.uiController.partyController.itemStartNum % (int)Tracker.ST.uiController.inventorySlots) + indexInt;

        print("INDEX INT: " + sibInt.ToString());

        print("INDEX INT2: " + indexInt2.ToString());

        // Example: with 20 slots, index 45 and itemStartNum 20, sibInt is 5 and fetchNumMod
        // becomes 45 - 20 - 5 = 20.
        Tracker.ST.uiController.fetchNumMod = index - Tracker.ST.uiController.partyController.itemStartNum - sibInt;

        Tracker.ST.uiController.currentItemBase.CalculateValue();

        Tracker.ST.uiController.PopulateSharedInventory();
        
        // The shop icon sprite is saved before FetchInventoryItemStats and restored after it, so
        // the refresh leaves the icon as it was.
        Sprite prevIcon = Tracker.ST.uiController.shopItemIcon.sprite;

        Tracker.ST.uiController.FetchInventoryItemStats();

        Tracker.ST.uiController.shopItemIcon.sprite = prevIcon;
    }

    /// <summary>
    /// Resets every material display to "0", gathers every "&lt;Material&gt; Ore" stack from the
    /// group inventory, and sums numberInStack per material.
    /// </summary>
    public void FillOreNums()
    {
        print("Now");

        List <GameObject> foundItems = new List<GameObject>();

        for (int i = 0; i < System.Enum.GetNames(typeof(MaterialType)).Length; i++)
        {
            materialNumDisplays[i].text = "0";

            foundItems.AddRange(Parser.FindItemObjInGroupInv(System.Enum.GetNames(typeof(MaterialType))[i] + " Ore"));
        }

        List<ItemBase> foundBases = new List<ItemBase>();

        for (int i = 0; i < foundItems.Count; i++)
        {
            print("Have this: " + foundItems[i].name);

            foundBases.Add(foundItems[i].GetComponent<ItemHolder>().itemBase);
        }

        // Totals are grouped by each stack's m_MaterialType rather than by the name it was found
        // under; materials with no ore keep "0".
        for (int i = 0; i < System.Enum.GetNames(typeof(MaterialType)).Length; i++)
        {
            int totalFound = 0;

            for (int j = 0; j < foundBases.Count; j++)
            {
                if (System.Enum.GetNames(typeof(MaterialType))[i] == foundBases[j].m_MaterialType.ToString())
                {
                    totalFound += foundBases[j].numberInStack;

                    materialNumDisplays[i].text = totalFound.ToString();
                }
            }

        }
    }

    /// <summary>
    /// Only names before the last enum member count as valid, so Iron and Silver pass. Corundum or
    /// any other name sets the "Cannot Upgrade" text; a valid name leaves materialText unchanged.
    /// </summary>
    public void CheckMaterialValidity(string materialName)
    {
        bool valid = false;

        for (int i = 0; i < System.Enum.GetNames(typeof(MaterialType)).Length - 1; i++)
        {
            if (System.Enum.GetNames(typeof(MaterialType))[i] == materialName)
            {
                valid = true;
            }
        }

        if (!valid)
            materialText.text = "Cannot Upgrade This Material";
    }

    /// <summary>
    /// Disables every button when no item is selected and shows the selection message, then opens
    /// the panel only for weapons, armor and shields. It always refreshes the ore counts at the
    /// end.
    /// </summary>
    public void DisplaySetup()
    {
        if (Tracker.ST.uiController.currentItem == null || Tracker.ST.uiController.currentItemBase == null)
        {
            Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).GetComponent<Button>().interactable = false;
            Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;

            for (int i = 0; i < materialButtons.Count; i++)
            {
                materialButtons[i].interactable = false;
                materialImages[i].color = new Color(1, 1, 1, 0.3f);
            }
        }

        selectionMessage.SetActive(true);
                    
            
        // Weapons, armor and shields show the panel and get their material checked; any other type
        // hides the panel and disables all buttons.
        if (Tracker.ST.uiController.currentItem)
        {
            if (Tracker.ST.uiController.currentItemBase.m_ItemType.ToString() == "Weapon" || Tracker.ST.uiController.currentItemBase.m_ItemType.ToString() == "Armor" ||
                Tracker.ST.uiController.currentItemBase.m_ItemType.ToString() == "Shield")
            {
                displayGroup.SetActive(true);

                selectionMessage.SetActive(false);

                CheckMaterialValidity(Tracker.ST.uiController.currentItemBase.m_MaterialType.ToString());
            }
            else
            {
                displayGroup.SetActive(false);

                Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).GetComponent<Button>().interactable = false;
                Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;

                for (int i = 0; i < materialButtons.Count; i++)
                {
                    materialButtons[i].interactable = false;
                    materialImages[i].color = new Color(1, 1, 1, 0.3f);
                }
            }

        }
        
        FillOreNums();
    }
}
