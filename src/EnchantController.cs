/*
 * Drives the enchanting service panel, which prices and applies enchantments on the item selected
 * in uiController and pays with Manatite from the group inventory. StripEnchant moves an item's
 * enchantment modifiers into the shared strippedEnchants pool. PopulateEnchants then builds one
 * row per pooled enchant under enchantHolder, and FillManatiteCost writes each row's price.
 * SetButtonIndex selects a row, and AddEnchantment moves that modifier back onto the item.
 * AssessCost prices amplifying the enchantments already on the item, and AmplifyEnchantment spends
 * that price. The methods share enchantIndex, manatiteNeeded, amplifyCost and toAmplifyMod, so a
 * price must be assessed before the matching spend runs.
 */
using UnityEngine;


using System.Collections.Generic;

using System.Linq;

using UnityEngine.UI;



public class EnchantController : MonoBehaviour

{
  public Text manatiteCost;

  public Text manatiteCost2;

  public Image manatiteImage;

  public Text infoText;

  public Text infoText2;

  public Text amplifyCostText;

  public Button amplifyButton;

  public Image amplifyImage;

  public GameObject displayGroup;

  /// <summary>
  /// Manatite price of the pending enchant. AssessCost and AssessManatiteCost set it to the item's
  /// base cost, SetButtonIndex and ResetButtonIndex overwrite it with the selected row's price, and
  /// AddEnchantment spends it.
  /// </summary>
  public int manatiteNeeded;

  /// <summary>
  /// Sum of the rounded identification difficulties of the enchantments on the current item.
  /// AssessCost and AssessManatiteCost set it, and AmplifyEnchantment spends it.
  /// </summary>
  public int amplifyCost;

  /// <summary>
  /// Enchantment modifiers of the current item collected by the last assessment; AmplifyEnchantment
  /// amplifies exactly these.
  /// </summary>
  public List<ItemAttributeModifier> toAmplifyMod;

  public Text manatiteCountText;

  public Text enchantTemplate;

  public Button enchantButton;

  public Button stripEnchantButton;

  public Transform enchantHolder;

  /// <summary>
  /// Position in strippedEnchants of the selected row, where 999999 means nothing is selected. Row
  /// i sits at enchantHolder child i + 1.
  /// </summary>
  public int enchantIndex = 999999;

  public Vector3 enchantStartPos;

  /// <summary>
  /// Row buttons made by PopulateEnchants. Entries stay in the list when their rows are destroyed,
  /// and Update prunes them once Unity reports them destroyed.
  /// </summary>
  public List<ButtonTile> enchantButtons = new List<ButtonTile>();



  public void Awake()

  {
    enchantStartPos = enchantHolder.position;
  }



  /// <summary>
  /// Runs only while the enchant service button is shown, and walks backwards so RemoveAt does not
  /// shift entries still to be visited.
  /// </summary>
  public void Update()

  {
    if(!Tracker.ST.uiController.serviceButtons[3].gameObject.activeSelf)

      return;

    for(int i = (enchantButtons.Count - 1); i > -1;i--) {

    if(enchantButtons[i]) {

        // Rows past the joystick height limit get a "Fake" name prefix and lose it when back in
        // range. While a row is prefixed, SetButtonIndex cannot parse its name as an index and
        // ignores it. Replace strips every occurrence of "Fake" in the name.
        if(Tracker.ST.uiJoystickController.CheckButtonHeightLimit(enchantButtons[i])) {

          if(!enchantButtons[i].name.StartsWith("Fake"))

            enchantButtons[i].name = "Fake" + enchantButtons[i].name;

        }

        else if(enchantButtons[i].name.StartsWith("Fake"))

          enchantButtons[i].name = enchantButtons[i].name.Replace("Fake", "");

        continue;

      }

    // Reached only for entries that compare false, which Unity does for destroyed objects such as
    // rows cleared by PopulateEnchants.
    enchantButtons.RemoveAt(i);

  }

  }



  /// <summary>
  /// Prices amplifying the current item's enchantments and refreshes the panel. The shown cost,
  /// costReduction, counts one per non-empty bonus line without "Enchant" across all modifiers.
  /// Each enchantment modifier then adds its first positive stat and one more. Example: two plain
  /// bonus lines and one enchantment with modSTR 3 give 2 + 3 + 1 = 6.
  /// </summary>
  public void AssessCost()

  {
    // Outputs are cleared before the early return, so no earlier price remains on screen for an
    // empty or unenchantable selection.
    manatiteCost.text = "";

    toAmplifyMod = new List<ItemAttributeModifier>();

    toAmplifyMod.Clear();

    manatiteCountText.text = "0";

    DisplayManatiteNumber();



    // check to see if the currently selected item can be enchanted. if it can, we display the cost. if it can't then we tell the player

    if(Tracker.ST.uiController.currentItemBase == null || Tracker.ST.uiController.currentItemBase.canBeEnchanted == false) {
      // Dims the Manatite icon and disables two buttons: child 0 of the enchant service button and
      // that child's own child 0.
      manatiteImage.color = new Color(1f, 1f, 1f, 0.5f);

((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).GetComponent<Button>()).interactable = false;

(((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).transform.GetChild(0)).GetComponent<Button>()).interactable = false;

      infoText.text = "Select an item to Enchant";

      infoText2.text = "";

      amplifyCostText.text = "";

      // Only a real item that refuses enchantment gets the "Cannot be Enchanted" label; an empty
      // selection keeps the blank cost.
      if(Tracker.ST.uiController.currentItemBase != null && Tracker.ST.uiController.currentItemBase.canBeEnchanted == false)

        manatiteCost.text = "Cannot be\nEnchanted";



      return;

    }



    infoText2.text = "";



    int costReduction = 0;

    // finds the number of bonus attributes and enchantments to determine how many manatite the enchant will cost

    for(int i = 0; i < Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Count; i++) {

      string[] stringStripped = Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[i].CheckForBonuses().Split('\n');

      for(int strI = 0; strI < stringStripped.Length; strI++) {

        if(stringStripped[strI] != "" && stringStripped[strI].Contains("Enchant") == false) {

          costReduction++;

        }

      }

    }



    bool showAmplify = false;

    amplifyCost = 0;

    toAmplifyMod = new List<ItemAttributeModifier>();

    // look through item modifiers for enchantments and sum their costs for our amplifier

    for(int y = 0; y < Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Count; y++) {

    if(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].enchantment) {

        toAmplifyMod.Add(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y]);

        amplifyCost += Mathf.RoundToInt(toAmplifyMod[(toAmplifyMod.Count - 1)].GetIdentificationDifficulty());



        showAmplify = true;



        // Only the first positive stat counts, checked in the order STR, AGI, SPI, MND, RES, SPD,
        // so an enchant with both STR and AGI adds only its STR. The cast truncates, so 2.9 adds
        // 2.
        if(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modSTR > 0)

          costReduction += (int)Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modSTR;

        else if(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modAGI > 0)

          costReduction += (int)Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modAGI;

        else if(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modSPI > 0)

          costReduction += (int)Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modSPI;

        else if(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modMND > 0)

          costReduction += (int)Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modMND;

        else if(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modRES > 0)

          costReduction += (int)Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modRES;

        else if(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modSPD > 0)

          costReduction += (int)Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[y].modSPD;



        // Each enchantment adds one on top of its stat value.
        costReduction++;

      }

    }



    amplifyCostText.text = amplifyCost.ToString();



    // The count requested is the tier plus the cost. The result is compared only against
    // costReduction here and amplifyCost below, and the shown price leaves the tier out.
    int manatiteInventory = Parser.EnoughItemsInGroupAndChestInv("Manatite", (Tracker.ST.uiController.currentItemBase.itemTier + costReduction));
    manatiteCost.text = costReduction.ToString();
    manatiteNeeded = costReduction;
    // Too little Manatite dims the icon and disables both buttons; otherwise the icon is made
    // fully opaque and both buttons are enabled.
    if(manatiteInventory < costReduction) {

      manatiteImage.color = new Color(1f, 1f, 1f, 0.5f);

((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).GetComponent<Button>()).interactable = false;

(((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).transform.GetChild(0)).GetComponent<Button>()).interactable = false;

      Tracker.ST.enchantController.infoText.text = "Collect more Manatite";

    }

    else {

      manatiteImage.color = new Color(1f, 1f, 1f, 1f);

((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).GetComponent<Button>()).interactable = true;

(((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).transform.GetChild(0)).GetComponent<Button>()).interactable = true;

      Tracker.ST.enchantController.infoText.text = "";

    }



    // The amplify button needs at least one enchantment and enough Manatite for amplifyCost. The
    // label text is the same in both branches; only interactable changes.
    if(manatiteInventory < amplifyCost || showAmplify == false || toAmplifyMod == null)
 {

      amplifyButton.interactable = false;

      infoText2.text = "Amplify Enchantments";

    }



    else if(manatiteInventory >= amplifyCost && showAmplify && toAmplifyMod != null) {

      amplifyButton.interactable = true;

      infoText2.text = "Amplify Enchantments";

    }



  }



  /// <summary>
  /// Base price used by FillManatiteCost, read from uiController.currentItemBase. Unlike
  /// AssessCost, it counts bonus lines only for modifiers whose first line contains "Enchant", adds
  /// exactly one per enchantment with no stat value, and leaves the amplify button alone. It
  /// returns 0 when there is no enchantable item, and otherwise the price it also stores in
  /// manatiteNeeded.
  /// </summary>
  public int AssessManatiteCost(ItemBase thisItem) {

    print("Assessing Manatite Cost");

    manatiteCost.text = "";

    toAmplifyMod = new List<ItemAttributeModifier>();

    toAmplifyMod.Clear();

    manatiteCountText.text = "0";

    DisplayManatiteNumber();



    // check to see if the currently selected item can be enchanted. if it can, we display the cost. if it can't then we tell the player

    if(Tracker.ST.uiController.currentItemBase == null || Tracker.ST.uiController.currentItemBase.canBeEnchanted == false) {
      manatiteImage.color = new Color(1f, 1f, 1f, 0.5f);

((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).GetComponent<Button>()).interactable = false;

(((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).transform.GetChild(0)).GetComponent<Button>()).interactable = false;

      infoText.text = "Select an item to Enchant";

      infoText2.text = "";



      if(Tracker.ST.uiController.currentItemBase != null && Tracker.ST.uiController.currentItemBase.canBeEnchanted == false)

        manatiteCost.text = "Cannot be\nEnchanted";



      return 0;



    }



    infoText2.text = "";



    int arrayLenOffset = 0;

    // finds the number of bonus attributes and enchantments to determine how many manatite the enchant will cost

    for(int i = 0; i < Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Count; i++) {

      string[] stringStripped = Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[i].CheckForBonuses().Split('\n');

      // A modifier whose first bonus line lacks "Enchant" adds nothing here. Example: an "Enchant"
      // header, two bonus lines and a trailing empty string add 2.
      if(stringStripped[0].Contains("Enchant")) {

        // for the non-starting roll modifiers

        for(int strI = 0; strI < stringStripped.Length; strI++) {

          if(stringStripped[strI] != "" && stringStripped[strI].Contains("Enchant") == false) {

            arrayLenOffset++;

          }

        }

      }

    }



    amplifyCost = 0;

    for(int i = 0; i < Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Count; i++) {

    if(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[i].enchantment) {

        toAmplifyMod.Add(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[i]);

        amplifyCost += Mathf.RoundToInt(toAmplifyMod[(toAmplifyMod.Count - 1)].GetIdentificationDifficulty());



        // Each enchantment adds one, so one such header with two bonus lines plus two enchantment
        // modifiers gives a base price of 4.
        arrayLenOffset++;

      }

    }



    amplifyCostText.text = amplifyCost.ToString();



    int manatiteInventory = Parser.EnoughItemsInGroupAndChestInv("Manatite", (Tracker.ST.uiController.currentItemBase.itemTier + arrayLenOffset));
    manatiteCost.text = arrayLenOffset.ToString();
    manatiteNeeded = arrayLenOffset;
    if(manatiteInventory < arrayLenOffset) {

      manatiteImage.color = new Color(1f, 1f, 1f, 0.5f);

((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).GetComponent<Button>()).interactable = false;

(((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).transform.GetChild(0)).GetComponent<Button>()).interactable = false;

      Tracker.ST.enchantController.infoText.text = "Collect more Manatite";

    }

    else {

      manatiteImage.color = new Color(1f, 1f, 1f, 1f);

((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).GetComponent<Button>()).interactable = true;

(((Tracker.ST.uiController.serviceButtons[3].transform.GetChild(0)).transform.GetChild(0)).GetComponent<Button>()).interactable = true;

      Tracker.ST.enchantController.infoText.text = "";

    }
    return manatiteNeeded;
  }



  /// <summary>
  /// Spends amplifyCost and amplifies every modifier in toAmplifyMod, so AssessCost must have run
  /// for the current item first. The AssessCost call after the refresh re-prices the now stronger
  /// enchantments.
  /// </summary>
  public void AmplifyEnchantment() {
    print("Amplifying Enchant");

    RemoveManatite(amplifyCost);

    for(int i = 0; i < toAmplifyMod.Count; i++) {

      toAmplifyMod[i].AmplifyEnchantment();

    }

    Tracker.ST.uiController.currentItemBase.generateFromScratch = false;

    Tracker.ST.uiController.currentItemBase.hasBeenModified = true;



    Tracker.ST.uiController.PopulateSharedInventory();

    Tracker.ST.uiController.FetchInventoryItemStats();

    AssessCost();



    // Sound 23 at master volume confirms the amplify; AddEnchantment uses sound 24.
    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[23], (1f * Tracker.ST.settingsController.masterSoundVolume));

    // The enchant button is disabled when enchantIndex is the 999999 sentinel or the holder has
    // only child 0.
    if(enchantIndex == 999999 || (enchantHolder.childCount == 1))
 {

      // if we don't have a valid enchant then we turn the enchant button off again

      enchantButton.interactable = false;

((enchantButton.transform.GetChild(0)).GetComponent<Button>()).interactable = false;



    }

    print("Amplified Enchant");

  }



  /// <summary>
  /// Takes manatiteCost units from the group inventory stacks in list order, draining each stack
  /// before moving to the next; chest stacks are not touched. If the stacks hold fewer units, it
  /// removes what exists and returns normally.
  /// </summary>
  public void RemoveManatite(int manatiteCost) {
    print("Removing Manatite");

    List<GameObject> manatiteObj = Parser.FindItemObjInGroupInv("Manatite");

    int costTemp = manatiteCost;

    for(int j = 0; j < manatiteObj.Count; j++) {

      ItemBase manatite = manatiteObj[j].GetComponent<ItemHolder>().itemBase;

      while(costTemp > 0 && manatite.numberInStack > 0){
        manatite.numberInStack--;

        costTemp--;}



      // Every emptied stack, including one that was already empty, is swapped for a blank item at
      // the same parent and sibling index.
      if(manatite.numberInStack <= 0)
 {

        Tracker.ST.uiController.ReplaceItemWithBlank(manatiteObj[j], manatiteObj[j].transform.parent, manatiteObj[j].transform.GetSiblingIndex(), true);

      }

    }


    print("Removed Manatite");

  }



  /// <summary>
  /// Shows the total units across all group inventory Manatite stacks; GetManatiteNumbers computes
  /// the same sum and returns it instead.
  /// </summary>
  public void DisplayManatiteNumber() {
    List<GameObject> manatiteObj = Parser.FindItemObjInGroupInv("Manatite");

    int manatiteStackCount = 0;

    for(int j = 0; j < manatiteObj.Count; j++) {
      manatiteStackCount += manatiteObj[j].GetComponent<ItemHolder>().itemBase.numberInStack;}

    manatiteCountText.text = manatiteStackCount.ToString();

  }



  /// <summary>
  /// SetButtonIndex and ResetButtonIndex use this to test affordability. Like RemoveManatite, it
  /// looks only at group inventory stacks.
  /// </summary>
  public int GetManatiteNumbers() {
    List<GameObject> manatiteObj = Parser.FindItemObjInGroupInv("Manatite");

    int manatiteStackCount = 0;

    for(int j = 0; j < manatiteObj.Count; j++) {
      manatiteStackCount += manatiteObj[j].GetComponent<ItemHolder>().itemBase.numberInStack;}

    return manatiteStackCount;

  }



  /// <summary>
  /// Applies the selected pooled enchant to the selected item. It relies on enchantIndex naming a
  /// valid pool entry and on manatiteNeeded holding that row's price, both of which SetButtonIndex
  /// sets.
  /// </summary>
  public void AddEnchantment() {
    print("Adding Enchantment");



    if(Tracker.ST.uiController.currentItem == null)
 {

      enchantButton.interactable = false;

((enchantButton.transform.GetChild(0)).GetComponent<Button>()).interactable = false;

      return;
    }

    ItemBase thisItem = Tracker.ST.uiController.currentItem.GetComponent<ItemHolder>().itemBase;

    RemoveManatite(manatiteNeeded);

    // Points currentItemBase at the item being changed, so the quality roll and AssessCost below
    // act on it.
    Tracker.ST.uiController.currentItemBase = thisItem;

    thisItem.generateFromScratch = false;

    thisItem.hasBeenModified = true;



    print(enchantIndex);

    // The modifier moves from the pool onto the end of the item's list. Removing it shifts later
    // pool entries down, which is why the selection is reset and the rows are rebuilt below.
    thisItem.itemAttributeModifiers.Add(Tracker.ST.gameVariables.myVariables.strippedEnchants[enchantIndex]);

    Tracker.ST.gameVariables.myVariables.strippedEnchants.RemoveAt(enchantIndex);

    enchantIndex = 999999;



    float critOffset = 0;

    // Brew level is read only for a character in the party; otherwise critOffset stays 0.
    if(Tracker.ST.uiController.characterStats  && Tracker.ST.partyController.allCharacterStats.Contains(Tracker.ST.uiController.characterStats))
 {

      critOffset = Parser.GetSkillLvl(Tracker.ST.uiController.characterStats, Tracker.ST.uiController.characterStats.skillsHolder.mySkills, "Brew");

    }



    // a successful skill roll improves the quality of the first modifier

    if(Random.Range(0, 100) <= (int)critOffset)

    {

      // Random.Range(0, 100) yields 0..99, so Brew level L passes with chance (L + 1) in 100, and
      // even level 0 passes on a roll of 0. The quality roll is 0..10: 0–4 adds Fine (5 in 11),
      // 5–6 Honed (2 in 11), 7–9 Exquisite (3 in 11), and 10 makes the modifier superior at 2f
      // unless it already is. Index 0 is the item's first modifier, not the enchant just appended.
      int qualityRoll = Random.Range(0, 11);

      if(qualityRoll <= 4)

        Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].modFine++;

      else if(qualityRoll <= 6)

        Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].modHoned++;

      else if(qualityRoll <= 9)

        Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].modExquisite++;

      else if(qualityRoll == 10 && !Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].superior)

        Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[0].MakeSuperior(2f);

    }



    // Identifies the item, rebuilds inventory and stats, re-prices amplifying, then rebuilds the
    // rows, which also re-runs FillManatiteCost for the remaining pool.
    Tracker.ST.uiController.IdentifyItem(true);

    Tracker.ST.uiController.PopulateSharedInventory();

    Tracker.ST.uiController.FetchInventoryItemStats();

    AssessCost();

    PopulateEnchants();



    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[24], (1f * Tracker.ST.settingsController.masterSoundVolume));

    // Brew experience is granted on every enchant made while a character is selected; like the
    // crit check above, this tolerates characterStats being missing.
    if(Tracker.ST.uiController.characterStats)
      Tracker.ST.leveler.SkillCheck(Tracker.ST.uiController.characterStats.gameObject, 0f, "Brew", 1f, false, true);



    print("Added Enchantment");

  }



  /// <summary>
  /// Moves every enchantment modifier off the selected item into the shared pool, at no Manatite
  /// cost. The loop runs backwards so RemoveAt does not skip the entry that slides into the removed
  /// slot, which puts these modifiers into the pool in reverse item order.
  /// </summary>
  public void StripEnchant() {
    if(Tracker.ST.uiController.currentItem == null)

      return;



    ItemBase thisItem = Tracker.ST.uiController.currentItem.GetComponent<ItemHolder>().itemBase;

    for(int i = (thisItem.itemAttributeModifiers.Count - 1); i > -1; i--) {

      if(thisItem.itemAttributeModifiers[i].enchantment)
 {

        Tracker.ST.gameVariables.myVariables.strippedEnchants.Add(thisItem.itemAttributeModifiers[i]);

        thisItem.itemAttributeModifiers.RemoveAt(i);

      }

    }



    // An item stripped of all its modifiers gets a fresh empty one, so code that reads
    // itemAttributeModifiers[0], such as AddEnchantment's quality roll, still finds an entry.
    if(thisItem.itemAttributeModifiers.Count == 0)
 {

      thisItem.itemAttributeModifiers.Add(new ItemAttributeModifier());

    }



    // Signals on uiController.currentItemBase and the shop icon with a red tint, then refreshes
    // the inventory and rebuilds the rows so the new pool entries appear.
    StartCoroutine(Tracker.ST.invoker.InitializeSingleItemSignal2(Tracker.ST.uiController.currentItemBase, Tracker.ST.uiController.shopItemIcon.gameObject, (new Color(1f, 0f, 0f, 1f))));

    Tracker.ST.uiController.FetchInventoryItemStats();

    Tracker.ST.uiController.PopulateSharedInventory();

    PopulateEnchants();



  }



  /// <summary>
  /// Rebuilds one row per pool entry under enchantHolder and clears the selection. Row i is named i
  /// so SetButtonIndex can parse it, and it sits at child i + 1 because child 0 is kept.
  /// </summary>
  public void PopulateEnchants() {
    print("Populating Enchants");



    enchantIndex = 999999;



    // Rows are moved out from under the holder before Destroy, which only takes effect at the end
    // of the frame. Without the reparenting, childCount and the child indices used below would
    // still count the old rows.
    for(int i = (enchantHolder.childCount - 1); i > 0; i--) {

      GameObject thisChild = enchantHolder.GetChild(i).gameObject;

      thisChild.transform.SetParent(Tracker.ST.gameVariables.transform);

      thisChild.gameObject.SetActive(false);

      Destroy(thisChild);

    }



    Vector3 updateDistance = Vector3.zero;



    for(int i = 0; i < Tracker.ST.gameVariables.myVariables.strippedEnchants.Count; i++) {

      string[] stringStripped = Tracker.ST.gameVariables.myVariables.strippedEnchants[i].CheckForBonuses().Split('\n');

      int startBonus = 0; // so the start string will be processed first rather than having to rely on what order they are printed in 

      // The first non-empty line without "Enchant" is written into the template before cloning and
      // becomes the row title. If no such line exists, the template keeps the previous title and
      // startBonus stays 0.
      for(int g = 0; g < stringStripped.Length; g++) {

        if(stringStripped[g] != "" && stringStripped[g].Contains("Enchant") == false) {

          enchantTemplate.text = stringStripped[g];

          startBonus = g;

          break;

        }

      }



      // updateDistance places each new row below the ones already built.
      GameObject newEnchant = Instantiate(enchantTemplate.transform.parent.gameObject, enchantTemplate.transform.position - updateDistance, (Quaternion.identity));

      enchantButtons.Add(newEnchant.GetComponent<ButtonTile>());

      newEnchant.name = i.ToString();

      newEnchant.transform.SetParent(enchantHolder);

      newEnchant.transform.localScale = new Vector3(0.95f, 0.95f, 1f);

      // After SetParent the row is the holder's last child, so the y read from child 5 is the new
      // row's own child 5 position.
      newEnchant.transform.position = new Vector3(enchantTemplate.transform.position.x, enchantHolder.GetChild(enchantHolder.childCount - 1).GetChild(5).transform.position.y, 0f);



      newEnchant.SetActive(true);



      Vector3 updateBonusGoalPosition = Vector3.zero;

      // Each later non-empty line becomes a copy of the row's child 2 with its Button removed,
      // stacked downward.
      for(int strCut = (startBonus + 1); strCut < stringStripped.Length; strCut++) {

        if(stringStripped[strCut] == "")
          continue;



        GameObject initBonus = Instantiate(newEnchant.transform.GetChild(2).gameObject, newEnchant.transform.GetChild(2).transform.position - updateBonusGoalPosition, (Quaternion.identity));

        initBonus.SetActive(true);

        Destroy(initBonus.GetComponent<Button>());

        initBonus.transform.GetChild(0).GetComponent<Text>().text = stringStripped[strCut];

        initBonus.transform.SetParent(newEnchant.transform);

        initBonus.transform.localScale = Vector3.one;



        // Both offsets grow by 32 units per bonus line, scaled by canvas scale, DPI and window
        // adjustment. A row with two bonus lines pushes later rows down 2 × 32 + 42 = 106 units
        // before scaling.
        updateBonusGoalPosition += new Vector3(0f, (32f * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue * Tracker.ST.uiController.windowAdjustment), 0f);

        updateDistance += new Vector3(0f, (32f * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue * Tracker.ST.uiController.windowAdjustment), 0f);



      }

      updateDistance += new Vector3(0f, (42f * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue * Tracker.ST.uiController.windowAdjustment), 0f);



    }



    ResizeMenu();



    print("End Populating Enchants");



    FillManatiteCost();



    // enchantIndex was reset at the top and nothing since sets it, so after a rebuild this always
    // disables the enchant button until a row is chosen.
    if(enchantIndex == 999999 || (enchantHolder.childCount == 1))
 {

      // if we don't have a valid enchant then we turn the enchant button off again

      enchantButton.interactable = false;

((enchantButton.transform.GetChild(0)).GetComponent<Button>()).interactable = false;



    }



    Tracker.ST.uiController.SetServicesButtons();



    // Both the fixed enchant buttons and the generated rows are appended to the joystick
    // navigation list after SetServicesButtons runs.
    Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.enchantButtons);



    Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.GetListFromGeneratedList(Tracker.ST.enchantController.enchantHolder.transform));



  }



  /// <summary>
  /// Sets the holder's height to span its active children plus a buffer of three times the gap
  /// between child 0 and child 1, and needs at least one child. Child positions are captured before
  /// the resize and written back afterwards, so the children stay where they were on screen when
  /// the holder's size changes.
  /// </summary>
  public void ResizeMenu() {
    RectTransform rDim = enchantHolder.GetComponent<RectTransform>();



    GameObject startButton = null;

    GameObject endButton = null;

    for(int i = 0; i < enchantHolder.transform.childCount; i++) {

      if(enchantHolder.transform.GetChild(i).gameObject.activeInHierarchy)
 {

        if(!startButton)

          startButton = enchantHolder.transform.GetChild(i).gameObject;



        endButton = enchantHolder.transform.GetChild(i).gameObject;

      }

    }



    List<Vector3> buttonPositions = new List<Vector3>();

    for(int i = 0; i < enchantHolder.transform.childCount; i++) {

      buttonPositions.Add(enchantHolder.transform.GetChild(i).transform.position);

    }

    // With a single child, Clamp picks index 0 and the buffer is 0. Example: anchored y values of
    // 0 and -40 give a buffer of 120.
    float buffer = ((enchantHolder.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition.y - enchantHolder.transform.GetChild(Mathf.Clamp(1, 0, (enchantHolder.transform.childCount - 1))).GetComponent<RectTransform>().anchoredPosition.y) * 3f);



    // With no active child, the height is 100 plus the buffer.
    if(startButton == null)

      rDim.sizeDelta = new Vector2(rDim.sizeDelta.x, (100f + buffer));

    else

      rDim.sizeDelta = new Vector2(rDim.sizeDelta.x, (startButton.GetComponent<RectTransform>().anchoredPosition.y - endButton.GetComponent<RectTransform>().anchoredPosition.y) + buffer);



    for(int i = 0; i < buttonPositions.Count; i++) {

      enchantHolder.transform.GetChild(i).transform.position = buttonPositions[i];

    }



  }





  /// <summary>
  /// Selects the clicked row. A name that is not an integer, such as one Update prefixed with
  /// "Fake", is logged and ignored. The index is clamped to 0..childCount - 2, the pool range when
  /// each pool entry has a row.
  /// </summary>
  public void SetButtonIndex(GameObject thisButton) {
    int parsedInt; if(!int.TryParse(thisButton.name, out parsedInt)){print("Tried to parse enchant item but failed");print("strCut[1]: " + thisButton.name);return;}

    enchantIndex = int.Parse(thisButton.name);

    enchantIndex = Mathf.Clamp(enchantIndex, 0, (enchantHolder.transform.childCount - 2));



    // The price comes from the text FillManatiteCost wrote into the row's child 1, child 0.
    manatiteNeeded = int.Parse(enchantHolder.transform.GetChild(enchantIndex + 1).transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text);



    // All row titles from child 1 on are reset to white, skipping child 0, and the chosen row is
    // tinted cyan.
    for(int i = 1; i < enchantHolder.childCount; i++) {

      enchantHolder.GetChild(i).transform.GetChild(0).GetComponent<Text>().color = new Color(1f, 1f, 1f, 1f);

    }

    thisButton.transform.GetChild(0).GetComponent<Text>().color = new Color(0f, 1f, 1f, 1f);



    // The enchant button needs a real item, enough group Manatite for the price, a nonzero price,
    // an enchantable item and a stack of exactly one. The child button mirrors the result.
    if(Tracker.ST.uiController.currentItemBase == null || Tracker.ST.uiController.currentItemBase.prefabName == "blank_item")
 {

      enchantButton.interactable = false;

    }



    else {

      enchantButton.interactable = ((GetManatiteNumbers() - manatiteNeeded >= 0) && manatiteNeeded != 0 && Tracker.ST.uiController.currentItemBase.canBeEnchanted == true && !(Tracker.ST.uiController.currentItemBase.numberInStack > 1));

    }

    enchantButton.transform.GetChild(0).GetComponent<Button>().interactable = enchantButton.interactable;



  }



  /// <summary>
  /// Re-checks the selected row after prices change, and does nothing when there is no selection or
  /// no rows.
  /// </summary>
  public void ResetButtonIndex() {
    if(enchantIndex == 999999 || (enchantHolder.childCount == 1))
 {
      return;
    }



    // A price text that does not parse sets manatiteNeeded to 0, which keeps the button disabled
    // through the nonzero test.
    int parsedInt; if(!int.TryParse(enchantHolder.transform.GetChild(enchantIndex + 1).transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text, out parsedInt)){print("Tried to parse reset enchant button but failed");print("strCut[1]: " + enchantHolder.transform.GetChild(enchantIndex + 1).transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text);manatiteNeeded = 0;}
    else{manatiteNeeded = int.Parse(enchantHolder.transform.GetChild(enchantIndex + 1).transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text);}



    enchantButton.interactable = ((GetManatiteNumbers() - manatiteNeeded >= 0) && manatiteNeeded != 0 && Tracker.ST.uiController.currentItemBase.canBeEnchanted == true && !(Tracker.ST.uiController.currentItemBase.numberInStack > 1));

    enchantButton.transform.GetChild(0).GetComponent<Button>().interactable = enchantButton.interactable;



  }



  /// <summary>
  /// Writes each row's price as the item's base price from AssessManatiteCost plus the pooled
  /// enchant's identification difficulty less a third of the Brew level. That difference is clamped
  /// to 1..99 and truncated. Example: base 3, difficulty 10 and Brew 6 give 3 + 8 = 11.
  /// </summary>
  public void FillManatiteCost() {
    float critOffset = 0;

    if(Tracker.ST.uiController.characterStats && Tracker.ST.partyController.allCharacterStats.Contains(Tracker.ST.uiController.characterStats))
 {

      critOffset = Parser.GetSkillLvl(Tracker.ST.uiController.characterStats, Tracker.ST.uiController.characterStats.skillsHolder.mySkills, "Brew");

    }



    print("Filling Manatite Costs");

    if(Tracker.ST.uiController.currentItem == null)

    {

      return;

    }



    ItemBase manaCostBase = Tracker.ST.uiController.currentItem.GetComponent<ItemHolder>().itemBase;



    int manatiteCost = AssessManatiteCost(manaCostBase);



    print(enchantHolder.childCount);



    for(int i = 0; i < enchantHolder.childCount; i++) {

    print(enchantHolder.GetChild(i).name);

    }



    print(Tracker.ST.gameVariables.myVariables.strippedEnchants.Count);

    print("Initial Clost for " + manaCostBase.prefabName + ": " + manatiteCost.ToString());

    // Child 0 alone means no rows exist.
    if(enchantHolder.childCount <= 1)
 {

      return;

    }



    // Pool entry i is priced on child i + 1, which relies on PopulateEnchants having built the
    // rows from the same pool in the same order.
    for(int i = 0; i < Tracker.ST.gameVariables.myVariables.strippedEnchants.Count; i++) {

        print("Index: " + (i + 1).ToString());

    GameObject thisButton = enchantHolder.transform.GetChild(i + 1).gameObject;



        int difficultyTemp = 0;



        // Clamping happens before the cast, so 7.5 becomes 7, and any difference below 1 still
        // costs 1.
        difficultyTemp = (int)Mathf.Clamp(Tracker.ST.gameVariables.myVariables.strippedEnchants[i].GetIdentificationDifficulty() - (critOffset / 3f), 1f, 99f);

        print(difficultyTemp);

        thisButton.transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text = (manatiteCost + difficultyTemp).ToString();

      }

    if(enchantIndex == 999999 || (enchantHolder.childCount == 1))
 {

      // if we don't have a valid enchant then we turn the enchant button off again

      enchantButton.interactable = false;

((enchantButton.transform.GetChild(0)).GetComponent<Button>()).interactable = false;



    }



  }



}
