/*
 * Prices and performs weapon sharpening for a shop service. SetMaterialType reads the selected
 * item and works out an Elder Stone cost and a gold cost. It writes both costs to the UI and
 * disables the sharpen button and its first child whenever the item, stones, gold or material
 * buttons rule sharpening out. SharpenItem then spends the goldCost and oreCost fields that
 * SetMaterialType left, raises the damage of the item's sharpened modifier and refreshes the
 * inventory UI, so SetMaterialType must run first for the same item. DisplayElderStoneNumber shows
 * the stone count, and both methods call it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;


//Used to sharpen weapons

public class SharpenController : MonoBehaviour
{
	/// <summary>
	/// Set from the selected item's material in SetMaterialType; its integer value scales the gold
	/// cost.
	/// </summary>
	public ItemMaterialType m_ItemMaterialType;
	public string higherType;

	public Image oreImage;
	public Text materialText;

	/// <summary>
	/// Written by SetMaterialType and read by SharpenItem as the number of Elder Stones to consume;
	/// hidden in the Inspector because code sets it.
	/// </summary>
	[HideInInspector]
	public int oreCost;
	/// <summary>
	/// Written by SetMaterialType and subtracted from party gold by SharpenItem; items that can't
	/// be sharpened leave it at its previous value.
	/// </summary>
	public int goldCost;

	public Text oreCostText;
	public Text goldText;
	public Text goldCostText;

	public GameObject displayGroup;

	public List<Button> materialButtons;
	public List<Image> materialImages;
	public List<Sprite> materialSprites;
	/// <summary>
	/// Prefix for materialText on weapons; SetMaterialType appends its materialName argument after
	/// the newline.
	/// </summary>
	public string weaponString = "Sharpen Weapon\n";
	public List<string> openToClasses = new List<string>{"Sword", "Axe", "Reach"};
	public Text elderStoneCountText;

	/// <summary>
	/// The numeric values matter: gold cost is multiplied by value + 1, so Wood costs ×1 and
	/// Corundum ×5.
	/// </summary>
	public enum ItemMaterialType
	{
		Wood = 0,
		Bone = 1,
		Iron = 2,
		Silver = 3,
		Corundum = 4
	}

	public void SetMaterialType(string materialName)
	{
		DisplayElderStoneNumber();
		// With no item selected, both buttons are disabled and nothing else is updated, so the
		// cost texts keep their last values.
		if(Tracker.ST.uiController.currentItemBase == null){
			print("shar -1");
			// Index 4 is Sharpen's position in ShopBase.Services, which follows the service button
			// order.
			Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).GetComponent<Button>().interactable = false;
			Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
			return;
		}

		string parentString = "";
		string itemTypeString = Tracker.ST.uiController.currentItemBase.m_ItemType.ToString();
		string itemMaterialString = Tracker.ST.uiController.currentItemBase.m_MaterialType.ToString();
		// The item's material prices the sharpening (a material not listed prices as the first).
		System.Enum.TryParse(itemMaterialString, out m_ItemMaterialType);
		if(itemTypeString == "Weapon"){
			parentString = weaponString;
		}
		else {
			print("shar 0");
			Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).GetComponent<Button>().interactable = false;
			Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
		}
	
		materialText.text = parentString;

		if(itemTypeString == "Weapon"){
			materialText.text += materialName;
		}
	

		// Only non-blunt, non-bow weapons get a price; other items go to the else branch, which
		// blanks the cost texts.
		if(Tracker.ST.uiController.currentItemBase != null && itemTypeString == "Weapon" && Tracker.ST.uiController.currentItemBase.m_DamageType.ToString() != "Blunt" && Tracker.ST.uiController.currentItemBase.m_WeaponClass.ToString() != "Bow"){

			oreCost = 1;
			// Counts stones in both the group inventory and the chest inventory.
			int oreCount = Parser.EnoughItemsInGroupAndChestInv("Elder Stone", oreCost);
			oreCostText.text = oreCost.ToString();
		
			if(oreCount < oreCost){
				print("shar 1");
				Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).GetComponent<Button>().interactable = false;
				Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
				oreCostText.color = Color.red;
			} else {
				Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).GetComponent<Button>().interactable = true;
				Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = true;
				oreCostText.color = Color.white;
			}

			float smithingSkill = 0;
			// Skill only lowers the price when the selected character belongs to the party; the
			// level read is that of the skill named "Brew".
			if(Tracker.ST.uiController.characterStats && Tracker.ST.partyController.allCharacterStats.Contains(Tracker.ST.uiController.characterStats)){
				smithingSkill = Parser.GetSkillLvl(Tracker.ST.uiController.characterStats, Tracker.ST.uiController.characterStats.skillsHolder.mySkills, "Brew");
			}

			int finalDifficutlyRating = 1;

			// Each sharpened modifier adds its maximum damage bonus, so every earlier sharpening
			// makes the next one dearer.
			for(int i = 0; i < Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Count; i ++){
				if(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[i].sharpened){
					finalDifficutlyRating += (int)Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[i].modMaxDamage;
					print("Difficulty Rating: " + finalDifficutlyRating);
				}
			}

			// Example: modifiers add 3 for a rating of 4, and skill 6 subtracts round(6/3) = 2,
			// giving 2; the lower clamp keeps the rating at 1 or more however high the skill.
			finalDifficutlyRating -= Mathf.Clamp(Mathf.RoundToInt(smithingSkill/3f), 0, 9999);
			finalDifficutlyRating = Mathf.Clamp(finalDifficutlyRating, 1, 9999);


			// Example: Iron (2) at tier 2 gives 250 × 3 × 2 = 1500, and a rating of 2 doubles it
			// to 3000.
			goldCost = (250 * ((int)m_ItemMaterialType + 1)) * Tracker.ST.uiController.currentItemBase.itemTier;
			goldCost *= finalDifficutlyRating;
			goldText.text = Tracker.ST.partyController.goldCoins.ToString();
			goldCostText.text = "Cost: " + goldCost.ToString();
			if(Tracker.ST.partyController.goldCoins < goldCost){
				goldCostText.color = Color.red;
			} else {
				goldCostText.color = Color.white;
			}

				// When no material button is interactable, the sharpen buttons are disabled even
				// if stones and gold suffice.
				int countTotalAmountInteractedWith = materialButtons.Count;
					for(int i = 0; i < materialButtons.Count; i ++){
						if(materialButtons[i].interactable == false){
								countTotalAmountInteractedWith --;
						}
					}

					if(countTotalAmountInteractedWith <= 0){
						print("shar 2");
				Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).GetComponent<Button>().interactable = false;
						 Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
					}

			} else {
				oreCostText.text = "";
				goldCostText.text = "";
				print("shar 3");
				Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).GetComponent<Button>().interactable = false;
						 Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
			}

			// Runs for every selected item and compares against the goldCost last stored.
			if(goldCost > Tracker.ST.partyController.goldCoins){
				print("shar 4");
				Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).GetComponent<Button>().interactable = false;
						 Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
			}

	}

	public void PlayMineralSound(){
	// Plays treasure sound 15, scaled by the master volume.
	Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[15], 1f * Tracker.ST.settingsController.masterSoundVolume);
	}

	//Purchase and apply sharpening
	public void SharpenItem()
	{
		// Spends goldCost and oreCost exactly as last priced by SetMaterialType, without checking
		// them again.
		Tracker.ST.partyController.goldCoins -= goldCost;
		Tracker.ST.uiController.partyGoldBox.text = Tracker.ST.uiController.partyController.goldCoins.ToString();
		// Stones are taken only from the group inventory.
		List<GameObject> metalObjs = Parser.FindItemObjInGroupInv("Elder Stone");

		int numberOfItems = oreCost;

		for(int i = 0; i < metalObjs.Count; i ++){
			ItemBase iBase = metalObjs[i].GetComponent<ItemHolder>().itemBase;

			// Takes from each stack until oreCost stones are used, and emptied stacks become blank
			// slots; for example, oreCost 1 with stacks of 1 and 5 empties and blanks the first
			// and leaves the second at 5.
			for(; numberOfItems > 0 && iBase.numberInStack > 0; numberOfItems --){
				iBase.numberInStack --;
			}

			if(iBase.numberInStack <= 0){
				Tracker.ST.uiController.ReplaceItemWithBlank(metalObjs[i], metalObjs[i].transform.parent, metalObjs[i].transform.GetSiblingIndex(), true);
			}
		}

		// Sets amountToImpliment to all but one of the stack before SplitItems, for example 4 of a
		// stack of 5; the damage change below applies to currentItemBase.
		if(Tracker.ST.uiController.currentItemBase.numberInStack > 1){
			Tracker.ST.uiController.amountToImpliment = Tracker.ST.uiController.currentItemBase.numberInStack - 1;

			Tracker.ST.uiController.SplitItems();
		}


		if(Tracker.ST.uiController.currentItemBase.m_ItemType.ToString() == "Weapon"){
			print("Made Sharper");

			bool haveFoundOne = false;

			// Every modifier flagged sharpened gains +1 minimum and +1 maximum damage; if none
			// exists, a new flagged modifier is added and given the same +1s.
			for(int i = 0; i < Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Count; i ++){
				if(Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[i].sharpened ){
					haveFoundOne = true;

					Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[i].modMinDamage ++;
					Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[i].modMaxDamage ++;
				}
			}

			if(!haveFoundOne){
				Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Add(new ItemAttributeModifier());
								Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Count-1].sharpened = true;

								Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Count-1].modMinDamage ++;
					Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Count-1].modMaxDamage ++;
			}
		}

		// Value is recalculated after the damage change, then the inventory and stats panels are
		// refreshed and the stone count redisplayed.
		Tracker.ST.uiController.currentItemBase.CalculateValue();

			Tracker.ST.uiController.PopulateSharedInventory();
			Tracker.ST.uiController.FetchInventoryItemStats();
		Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[51], 1f * Tracker.ST.settingsController.masterSoundVolume);
			DisplayElderStoneNumber();
	}

	public void DisplayElderStoneNumber(){
		// Sums stack sizes in the group inventory only, and disables the sharpen buttons when the
		// total is zero.
		List<GameObject> metalObjs = Parser.FindItemObjInGroupInv("Elder Stone");
		int numberOfItems = 0;

		for(int i = 0; i < metalObjs.Count; i ++){
			ItemBase iBase = metalObjs[i].GetComponent<ItemHolder>().itemBase;
			numberOfItems += iBase.numberInStack;
		}

		elderStoneCountText.text = numberOfItems.ToString();
		if(numberOfItems <= 0){
			print("shar 5");
			Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).GetComponent<Button>().interactable = false;
					 Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
		}
	}
}
