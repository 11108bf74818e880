/*
 * Handles end-of-combat bookkeeping and several combat helpers for CombatCycler. When an enemy
 * dies, GenerateLootDrop adds gold, switches off the enemy's scripts, and moves its weapon,
 * shield, some equipment and rolled drop items under combatItems. It then rebuilds
 * combatStash.myItems from the UI combat items holder and locks the continue button while a unique
 * item is present. GenerateItemFill pads the loot with inactive blank items. AddNewEnemiesToLore
 * and TallyMonsterKills compare deadEnemiesList against database._knownMonsters, using
 * AssessLoreLearning to raise knowledge and MonsterLore skill. The other members manage ward
 * avoidance, target filtering, quick bar icons, combat lighting and random spawn placement,
 * sharing fields such as allSpots, takenSpaces and placementLocation.
 */
using System.Collections.Generic;
using System;
using UnityEngine.Tilemaps;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class CombatCycler : MonoBehaviour
{
	/// <summary>
	/// trainingValue is used twice: first unclamped for the extra-equipment chance, then clamped to
	/// 1..99 for the named drop lists, so the same argument gives different odds in the two stages.
	/// </summary>
	private void GenerateLootDrop(GameObject deadEnemy, int trainingValue)
	{
		EntityStats entityStats = deadEnemy.GetComponent<EntityStats>();

		// Gold is a random float in [0, LVL] plus 1.25 times extraGoldCarried, rounded. For
		// example, LVL 4 with 2 extra gold and a roll of 1.3 gives 1.3 + 2.5 = 3.8, which rounds
		// to 4 coins.
		combatStash.goldCoins += Mathf.RoundToInt(UnityEngine.Random.Range(0f, entityStats.LVL) + entityStats.extraGoldCarried * 1.25f);

		// The stats, entity controller and combat controller are switched off together so the dead
		// enemy's scripts stop running while its items are taken.
		entityStats.enabled = false;
		entityStats.entityController.enabled = false;
		entityStats.entityController.combatController.enabled = false;

		if (entityStats._ItemWeapon != null)
		{
			// The weapon is hidden in every case, even when it is excluded or temporary and stays
			// on the enemy.
			entityStats._ItemWeapon.SetActive(false);
			
			if (!entityStats.excludeFromDrops.Contains(entityStats._ItemWeapon.name)) // Exclusion system is based on item "prefab name"
			{
				WeaponController theWeapon = entityStats._ItemWeapon.GetComponent<WeaponController>();

				// Temporary weapons are hidden but not reparented, so they never reach the loot.
				if (entityStats._ItemWeapon.GetComponent<ItemHolder>().itemBase.tempWeapon == false)
				{
					theWeapon.enabled = false;
					theWeapon.iveBeenActivatedBefore = true;
					
					// Reparenting under combatItems is what turns the weapon into loot; the object
					// is moved, not copied.
					entityStats._ItemWeapon.transform.SetParent(combatItems.transform);

					// Revert Icon to Its Default Value

					theWeapon.mySpriteRenderer.sprite = theWeapon.myDefaultIcon;
					// The shadow copies the main sprite only after the main sprite is reset, so
					// both show the default icon.
					theWeapon.myShadowSpriteRenderer.sprite = theWeapon.mySpriteRenderer.sprite;

				}

			}
		}

		if ((entityStats._ItemShield != null) && entityStats._ItemShield.GetComponent<ItemHolder>().itemBase.m_ItemType.ToString() != "Arrow") // arrows cause massive dupe problems when in player inventory and need to be submerged automatically no matter what.
		{
			entityStats._ItemShield.SetActive(false);

			// Besides the exclusion list, the placeholder item with this prefab name is never
			// moved into the loot.
			if (!entityStats.excludeFromDrops.Contains(entityStats._ItemShield.name) && entityStats._ItemShield.name != "blank_item_1-1" && entityStats._ItemShield.name != null) // Exclusion system is based on item "prefab name"
			{
				ShieldController theShield = entityStats._ItemShield.GetComponent<ShieldController>();

				// The shield is handled like a dropped weapon, except that no temporary-item check
				// is made and no shadow sprite is reset.
				theShield.enabled = false;
				theShield.iveBeenActivatedBefore = true;

				entityStats._ItemShield.transform.SetParent(combatItems.transform);

				// Revert Icon to Its Default Value

				theShield.mySpriteRenderer.sprite = theShield.myDefaultIcon;

			}
		}

		// The loop runs backwards because SetParent removes the child from equipmentHolder, which
		// shifts the indexes of later children. Counting down keeps the indexes that have not been
		// visited yet valid.
		for (int i = entityStats.equipmentHolder.transform.childCount-1; i > -1; i--)
		{
			// The integer Random.Range(0, 5) gives 0–4, so each item drops with chance (5 -
			// trainingValue)/5. A value of 0 always drops, 2 drops 3 in 5, 5 or more never drops,
			// and a negative value always drops.
			if (UnityEngine.Random.Range(0, 5) < 5 - trainingValue)
			{
				// Set Extra Equipment To Combat Items

				entityStats.equipmentHolder.transform.GetChild(i).transform.SetParent(combatItems.transform);
			}

		}

        // droppedItems collects prefab names from all five lists; they become objects only later,
        // in a single call.
        List<string> droppedItems = new List<string>();
        List<GameObject> itemsToDestroy = new List<GameObject>();

        // Item drops are dictated by makeup of item, but also trainingValue for final chance

        trainingValue = Mathf.Clamp(trainingValue - 1, 1, 99);

		// By now trainingValue is clamped to 1..99, so raw values 0, 1 and 2 all become 1, and 3
		// becomes 2. Both bounds of the roll are ints, so Random.Range returns an int in [5 -
		// trainingValue, 4]. A roll of 4 therefore has chance 1/trainingValue: 1 always drops, 2
		// drops half the time, 3 a third.
		foreach (string itemAlways in entityStats.alwaysItemDrops)
		{
			float roll = UnityEngine.Random.Range(5 - trainingValue, 5);

			print("ROLL FOR DROP!: " + roll);

			if (roll == 4)
			{
				droppedItems.Add(itemAlways);
			}
		}
		foreach (string itemCommon in entityStats.commonItemDrops)
		{
			// baseRoll is an integer 0–999. It is rolled before the gate and is printed only when
			// the gate passes.
			float baseRoll = Mathf.RoundToInt(UnityEngine.Random.Range(0, 1000));

			// This gate passes only on a roll of exactly 4, so the chance is 1/trainingValue. A
			// common item then needs baseRoll 500–999, a 50% chance, so with trainingValue 2 the
			// total chance is 25%.
			if (UnityEngine.Random.Range(5 - trainingValue, 5) > 3)
			{
				print("ROLL FOR DROP!: " + baseRoll);
				if (baseRoll > 499)
				{
					droppedItems.Add(itemCommon);
				}
			}
		}
		foreach (string itemUncommon in entityStats.uncommonItemDrops)
		{
			// Uncommon items need baseRoll 900–999, a 10% chance once the gate passes.
			float baseRoll = Mathf.RoundToInt(UnityEngine.Random.Range(0, 1000));

			if (UnityEngine.Random.Range(5 - trainingValue, 5) > 3)
			{
				print("ROLL FOR DROP!: " + baseRoll);
				if (baseRoll > 899)
				{
					droppedItems.Add(itemUncommon);
				}
			}
		}
		foreach (string itemRare in entityStats.rareItemDrops)
		{
			// Rare items need baseRoll 990–999, a 1% chance once the gate passes.
			float baseRoll = Mathf.RoundToInt(UnityEngine.Random.Range(0, 1000));

			if (UnityEngine.Random.Range(5 - trainingValue, 5) > 3)
			{
				print("ROLL FOR DROP!: " + baseRoll);
				if (baseRoll > 989)
				{
					droppedItems.Add(itemRare);
				}
			}
		}
		foreach (string itemUnique in entityStats.uniqueItemDrops)
		{
			// Unique items need baseRoll of exactly 999, a 0.1% chance once the gate passes.
			float baseRoll = Mathf.RoundToInt(UnityEngine.Random.Range(0, 1000));

			if (UnityEngine.Random.Range(5 - trainingValue, 5) > 3)
			{
				print("ROLL FOR DROP!: " + baseRoll);
				if (baseRoll > 998)
				{
					droppedItems.Add(itemUnique);
				}
			}
		}

		// Item Processing

		foreach(GameObject item in GF.GenerateStringItems(droppedItems))
		{
            // Each object created from the rolled names is checked against excludeFromDrops by its
            // name. Excluded objects are only collected here and destroyed in a separate pass
            // afterwards.
            if (entityStats.excludeFromDrops.Contains(item.name))
            {
                itemsToDestroy.Add(item);
            }
            else
            {
                // Kept drops are stored inactive under combatItems, like the enemy's weapon and
                // shield.
                item.transform.SetParent(combatItems.transform);
                item.SetActive(false);
                // This running count is overwritten by GenerateItemFill with the real child count.
                itemsAccumulated++;
            }
		}

		foreach(GameObject gameObject in itemsToDestroy)
		{
			Destroy(gameObject);
		}


		// Adding to Combat Stash

		combatStash.myItems.Clear();

		// myItems is cleared and rebuilt from every child of the UI combat items holder. It
		// therefore reflects all loot gathered so far, not just this enemy's. Every child must
		// carry an ItemHolder.
		for (int i = 0; i < Tracker.ST.uiController.combatItemsHolder.transform.childCount; i++)
		{
			combatStash.myItems.Add(Tracker.ST.uiController.combatItemsHolder.transform.GetChild(i).GetComponent<ItemHolder>().itemBase);
		}

		bool uniqueItemPresent = false;

		// The loop does not stop at the first match; any unique item sets the flag.
		for (int i = 0; i < combatStash.myItems.Count; i++)
		{
			if (combatStash.myItems[i].unique == true)
			{
				print("Unique Item Present: Cannot Continue Yet");
				uniqueItemPresent = true;
			}
		}
		
		// The continue button stays disabled for as long as any unique item is in the stash, and
		// becomes usable again on the first rebuild that finds none.
		Tracker.ST.uiController.combatContinue.interactable = !uniqueItemPresent;
	}
	
	private void GenerateItemFill() // up to 12 total blank items to unify the look of the Victory screen
	{
		// itemsAccumulated is set from the actual child count before any blanks are added, so it
		// counts only real loot.
		itemsAccumulated = combatItems.transform.childCount;

		// The % operator binds before the subtraction, so this is 12 - (count % 4). For example, 5
		// items give 12 - 1 = 11 blanks, for 16 children in total, and 8 items give 12 blanks.
		uiController.combatSlotFillNum = 12 - combatItems.transform.childCount % 4;

		int i = 0;

		print("Generating Combat Fill");
		while (i < uiController.combatSlotFillNum)
		{
			// Create Blank Items and add them here

			var equipmentStart = Resources.Load("Prefabs/Items/Blank/blank_item") as GameObject; // load the blank item prefab

			// The blank prefab is loaded again on each pass. The clone is renamed to the prefab
			// name because Instantiate appends "(Clone)".
			GameObject newEquip = Instantiate(equipmentStart, Vector3.zero, Quaternion.identity);
			newEquip.name = equipmentStart.name;
			newEquip.transform.SetParent(combatItems.transform);
			// Blanks are inactive like the real loot, so only the victory screen decides what is
			// displayed.
			newEquip.SetActive(false);

			i++;
		}

	}

	/// <summary>
	/// The first dead enemy of each prefab name in this call drives the learning for its kind;
	/// loredEnemies stops later enemies of the same kind from adding more.
	/// </summary>
	private void AddNewEnemiesToLore()
	{
		List<string> loredEnemies = new List<string>();

		// Get current party

		List<GameObject> currentParty = new List<GameObject>(); // evaluate @ combat end if passes lore barrier
		// partyMembers and allCharacterCC are read with the same index, so the two lists must stay
		// in the same order. Only members who are not dead are passed on for skill gains.
		for (int i = 0; i < partyController.partyMembers.Count; i++)
		{
			if (partyController.allCharacterCC[i].isDead == false)
			{
				currentParty.Add(partyController.partyMembers[i]);
			}
		}
		// Add each dead enemies to the monster base

		foreach (GameObject deadEnemy in deadEnemiesList)
		{
			// check to see if this encyclopedia case has already been established

			bool alreadyEstablished = false;

			// Each dead enemy is compared with every known entry by prefab name. A match marks the
			// kind as established, and learning happens only for the first enemy of that name.
			foreach (MonsterBase knownMonster in database._knownMonsters)
			{
				// A known monster with no trait list takes the traits of a dead enemy of the same
				// kind.
				if (knownMonster.monsterTraits == null && knownMonster.monsterName == deadEnemy.GetComponent<FeatController>().myPrefabName)
				{
					// This must happen before the trait loop below, which reads
					// monsterTraits.Count.
					knownMonster.monsterTraits = deadEnemy.GetComponent<FeatController>().allTraits;
				}

				if (knownMonster.monsterName == deadEnemy.GetComponent<FeatController>().myPrefabName)
				{
					alreadyEstablished = true;

					if (!loredEnemies.Contains(deadEnemy.GetComponent<FeatController>().myPrefabName))
					{
						print("CHECKING " + deadEnemy.name + "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
						loredEnemies.Add(deadEnemy.GetComponent<FeatController>().myPrefabName);

						EntityStats loredEnemyStats = deadEnemy.GetComponent<EntityStats>();
                        
                        for (int j = 0; j < knownMonster.monsterTraits.Count; j++)
						{
							// Each trait gets its own AssessLoreLearning call, so each one
							// receives an independent random roll and possibly a different amount.
							float assessedValue = AssessLoreLearning(loredEnemyStats);

                            knownMonster.monsterTraits[j].amountKnown += assessedValue;

                            // Monsters of level 5 or lower add the same amount a second time, so
                            // they are learned twice as fast.
                            if (knownMonster.monsterLvl <= 5)
							{
                                knownMonster.monsterTraits[j].amountKnown += assessedValue;
                            }

                            // Reaching 1 grants one MonsterLore skill gain and sets the trait to
                            // 999. The < 999 test then keeps that trait from granting again. For
                            // example, gains of 0.3 per fight reach 1.2 after four fights.
                            if (knownMonster.monsterTraits[j].amountKnown >= 1 && knownMonster.monsterTraits[j].amountKnown < 999)
							{ // each feature learned is a new skill point
								leveler.IncreasePartySkill(currentParty, 0f, "MonsterLore", loredEnemyStats.LVL);
                                knownMonster.monsterTraits[j].amountKnown = 999;
							}
						}

                        for (int j = 0; j < Tracker.ST.database._knownMonsterTypes.Count; j++)
                        {
							if (Tracker.ST.database._knownMonsterTypes[j].assignmentIdentifier == loredEnemyStats.entityController.combatController.featController.m_CreatureType.ToString() || Tracker.ST.database._knownMonsterTypes[j].assignmentIdentifier == loredEnemyStats.entityController.combatController.featController.m_CreatureTypeSecondary.ToString())
							{

								// A creature type matches on either the primary or the secondary
								// type, and gains an eighth of a fresh assessment. It unlocks at 1
								// in the same way as a trait.
								Tracker.ST.database._knownMonsterTypes[j].amountKnown += AssessLoreLearning(loredEnemyStats) / 8;

								if (Tracker.ST.database._knownMonsterTypes[j].amountKnown >= 1 && Tracker.ST.database._knownMonsterTypes[j].amountKnown < 999)
								{ // each feature learned is a new skill point
									leveler.IncreasePartySkill(currentParty, 0f, "MonsterLore", loredEnemyStats.LVL);
									Tracker.ST.database._knownMonsterTypes[j].amountKnown = 999;
								}
							}
                        }
                        for (int j = 0; j < Tracker.ST.database._knownMonsterBodies.Count; j++)
                        {
							if (Tracker.ST.database._knownMonsterBodies[j].assignmentIdentifier == loredEnemyStats.entityController.combatController.featController.m_BodyType.ToString())
							{
								// Body types gain an eighth of an assessment and unlock at 1 in
								// the same way as creature types.
								Tracker.ST.database._knownMonsterBodies[j].amountKnown += AssessLoreLearning(loredEnemyStats) / 8;

								if (Tracker.ST.database._knownMonsterBodies[j].amountKnown >= 1 && Tracker.ST.database._knownMonsterBodies[j].amountKnown < 999)
								{ // each feature learned is a new skill point
									leveler.IncreasePartySkill(currentParty, 0f, "MonsterLore", loredEnemyStats.LVL);
									Tracker.ST.database._knownMonsterBodies[j].amountKnown = 999;
								}
							}

						}

                        // Each flag uses its own assessment. Both branches of AssessLoreLearning
                        // return the shared skill divided by level, so whether the value is above
                        // zero depends on that ratio, not on the roll.
                        if (!knownMonster.knowHP && AssessLoreLearning(loredEnemyStats) > 0) { knownMonster.knowHP = true; }

                        if (!knownMonster.knowMP && AssessLoreLearning(loredEnemyStats) > 0) { knownMonster.knowMP = true; }

                        if (!knownMonster.knowInitiative && AssessLoreLearning(loredEnemyStats) > 0) { knownMonster.knowInitiative = true; }

                        if (!knownMonster.knowWeaponInfo && AssessLoreLearning(loredEnemyStats) > 0) { knownMonster.knowWeaponInfo = true; }

                        if (!knownMonster.knowRange && AssessLoreLearning(loredEnemyStats) > 0) { knownMonster.knowRange = true; }
                       
                        if (!knownMonster.knowDefense && AssessLoreLearning(loredEnemyStats) > 0) { knownMonster.knowDefense = true; }
                       
                        if (!knownMonster.knowCompanions && AssessLoreLearning(loredEnemyStats) > 0) { knownMonster.knowCompanions = true; }

                    }
				}

			}
			// A new kind is recorded only when the enemy is flagged as a monster; other new kinds
			// are skipped without any entry.
			if (!alreadyEstablished)
			{
				EntityStats stats = deadEnemy.GetComponent<EntityStats>();

				if (stats.isMonster)
				{
					// The new entry is appended and then always addressed as the last element of
					// _knownMonsters.
					database._knownMonsters.Add(new MonsterBase());

					// initialize monsterType, if not already done

					if (database._knownMonsters[database._knownMonsters.Count - 1].monsterType == null) 
					{ 
						database._knownMonsters[database._knownMonsters.Count - 1].monsterType = new List<string>(); 
					}

					database._knownMonsters[database._knownMonsters.Count - 1].monsterName = stats.entityController.combatController.featController.myPrefabName;
					// The primary creature type goes in first. The secondary type is added only
					// when its name is not "None".
					database._knownMonsters[database._knownMonsters.Count - 1].monsterType.Add(stats.entityController.combatController.featController.m_CreatureType.ToString()); // add them up in various order (from most to least important)

					if (stats.entityController.combatController.featController.m_CreatureTypeSecondary.ToString() != "None")
					{
						database._knownMonsters[database._knownMonsters.Count - 1].monsterType.Add(stats.entityController.combatController.featController.m_CreatureTypeSecondary.ToString());
					}

					database._knownMonsters[database._knownMonsters.Count - 1].monsterLvl = stats.startingLVL;
					database._knownMonsters[database._knownMonsters.Count - 1].iconSize = stats.iconSize;

					database._knownMonsters[database._knownMonsters.Count - 1].isBoss = stats.isBoss;

					database._knownMonsters[database._knownMonsters.Count - 1].needsWater = stats.entityController.needsWater;

					deadEnemy.GetComponent<FeatController>().UpdateKnownInfo(); // get fresh info
					// Discovering a new kind grants one MonsterLore gain, scaled by the enemy's
					// current level.
					leveler.IncreasePartySkill(currentParty, 0f, "MonsterLore", deadEnemy.GetComponent<EntityStats>().LVL);

				}
			}

            // Update this monster

            else if (alreadyEstablished)
            {
                // Every entry with this prefab name has its level, icon size, boss flag and water
                // need refreshed. monsterType is filled only while it is empty, so an existing
                // order is kept.
                EntityStats EStats = deadEnemy.GetComponent<EntityStats>();

                for (int i = 0; i < database._knownMonsters.Count; i++)
                {
                    if (database._knownMonsters[i].monsterName == EStats.entityController.combatController.featController.myPrefabName)
                    {
						// initialize

						if (database._knownMonsters[i].monsterType == null) { database._knownMonsters[i].monsterType = new List<string>(); }

						if (database._knownMonsters[i].monsterType.Count == 0)
						{
							database._knownMonsters[i].monsterType.Add(EStats.entityController.combatController.featController.m_CreatureType.ToString());

							if (EStats.entityController.combatController.featController.m_CreatureTypeSecondary.ToString() != "None")
							{
								database._knownMonsters[i].monsterType.Add(EStats.entityController.combatController.featController.m_CreatureTypeSecondary.ToString());
							}
						}

						database._knownMonsters[i].monsterLvl = EStats.startingLVL;
						database._knownMonsters[i].iconSize = EStats.iconSize;

						database._knownMonsters[i].isBoss = EStats.isBoss;

						database._knownMonsters[i].needsWater = EStats.entityController.needsWater;

					}
                }
            }
        }
    }
	/// <summary>
	/// Every dead enemy adds one kill to each known entry with its prefab name. A kind is counted
	/// only if it is already in _knownMonsters when this runs.
	/// </summary>
	private void TallyMonsterKills()
	{
		foreach (MonsterBase enemyType in database._knownMonsters)
		{
			foreach (GameObject deadEnemy in deadEnemiesList)
			{
				if (enemyType.monsterName == deadEnemy.GetComponent<FeatController>().myPrefabName)
				{
					enemyType.kills += 1;
				}
			}
		}
	}
	/// <summary>
	/// The roll total adds party level, a random 0–10, analyze bonuses, loreAtStart and the shared
	/// skill. It only chooses the divisor of the result. For example, with shared skill 6 and LVL
	/// 3, a total of at least 6 returns 0.2; otherwise it returns 0.1.
	/// </summary>
	private float AssessLoreLearning(EntityStats entityStats)
	{
		float loreToBeat = partyController.AssessPartyLevel(false) + UnityEngine.Random.Range(0f, 10f);

		GameObject bestLoreCharacter = null;
		// Starting at -1 lets any member with a skill of zero or more be chosen. On a tie the
		// earlier member is kept, because the test uses a strict comparison.
		float highestLoreSkillLevel = -1;

		for (int i = 0; i < partyController.allCharacterStats.Count; i++)
		{
			if (Parser.GetSkillNum(partyController.allCharacterStats[i].skillsHolder.mySkills, "MonsterLore") > highestLoreSkillLevel)
			{
                highestLoreSkillLevel = Parser.GetSkillNum(partyController.allCharacterStats[i].skillsHolder.mySkills, "MonsterLore");
                // allCharacterStats and partyMembers are read with the same index, so the two
                // lists must stay in step.
                bestLoreCharacter = partyController.partyMembers[i];
			}
		}

		float sharedSkillLevel = partyController.GetSharedSkill(bestLoreCharacter, "MonsterLore", false);

		print("Shared Skill: " + sharedSkillLevel);

		for (int i = 0; i < analyzedMonsters.Count; i++)
		{
			// Entries have the form "name/number". Every entry that matches this prefab adds its
			// number, and int.Parse throws if the number part is not an integer.
			string[] split = analyzedMonsters[i].Split('/', StringSplitOptions.None);

			if (split[0] == entityStats.entityController.combatController.featController.myPrefabName)
			{
				print("USED ANALYZE");
				loreToBeat += int.Parse(split[1]);
			}
		}

		loreToBeat += loreAtStart + sharedSkillLevel;

		// The threshold is twice the enemy's current level; reaching it halves the divisor from 20
		// to 10.
		if (loreToBeat >= entityStats.LVL * 2)
		{
			
			print("Lore Learning" + loreToBeat);
			print("Entity Stats LVL" + entityStats.LVL);
			print("SUCCEEDED At Lore");
			// The shared skill is fetched again here instead of reusing sharedSkillLevel.
			float finalValue = (float)((partyController.GetSharedSkill(bestLoreCharacter, "MonsterLore", false) / entityStats.LVL)) / 10;
			print(finalValue);

			return finalValue;
		}
		else
		{
			print("FAILED At Lore");
			print("Entity Stats LVL" + entityStats.LVL);

			print("SUCCEEDED At Lore");

			float finalValue = (float)((partyController.GetSharedSkill(bestLoreCharacter, "MonsterLore", false) / entityStats.LVL)) / 20;
			print(finalValue);

			return finalValue;
		}
	}
	/// <summary>
	/// wardControllers and allWards are read with the same index, and the loop is bounded by
	/// allWards.Count. A tilemap is added when its ward type name is already listed in
	/// avoidanceTypes, and only once.
	/// </summary>
	public void AddWardTypeToMyAvoidanceTilemaps(EntityController myEC)
	{
		print("Checking for missing wards in my avoidance list");

		// Wards

		for (int i = 0; i < Tracker.ST.wardMasterController.allWards.Count; i++)
		{
			if (myEC.avoidanceTypes.Contains(Tracker.ST.wardMasterController.wardControllers[i].m_WardType.ToString()))
			{
				if (!myEC.avoidanceTilemaps.Contains(Tracker.ST.wardMasterController.allWards[i]))
				{
					myEC.avoidanceTilemaps.Add(Tracker.ST.wardMasterController.allWards[i]);
				}
			}
		}
	}
	/// <summary>
	/// Types are only recorded here. Matching tilemaps are picked up later by
	/// AddWardTypeToMyAvoidanceTilemaps, which matches against the types listed at that point.
	/// </summary>
	public void AddAvoidTypeToMyAvoidanceTypes(EntityController myEC, string typeOfWard)
	{
		print("Checking for missing types in my avoidance list");

		// Types

		if(!myEC.avoidanceTypes.Contains(typeOfWard)){
		myEC.avoidanceTypes.Add(typeOfWard);
		}
	}
	public void DisableWards()
	{
		// Every ward tilemap object is deactivated; the list itself and the entities' avoidance
		// lists are left unchanged.
		foreach (Tilemap ward in Tracker.ST.wardMasterController.allWards)
		{
			ward.gameObject.SetActive(false);
		}
	}
	public void IsTargetInWard()
	{
		if (currentTarget == null)
		{
			return;
		}

		print("I checked if my target is in a ward");
		// The ray starts at z = -2 under the target's x,y and runs 5 units along +z against
		// blockMask. A hit is only printed; nothing is returned or changed.
		Vector3 endVect = new Vector3(currentTarget.transform.position.x, currentTarget.transform.position.y, -2);
		RaycastHit2D hit = Physics2D.Raycast(endVect, Vector3.forward, 5f, blockMask);
		if(hit.collider != null) // check valid placement on next spot quickly
		{
			print("My target's tile is inaccessible");
		}
	}
	/// <summary>
	/// The shared potentialTargets list is cleared and refilled, so every call returns the same
	/// list object and replaces earlier results. Any targetType other than "Heroes" or "Monsters"
	/// gives an empty list.
	/// </summary>
	public System.Collections.Generic.List<GameObject> FillPotentialTargets(string targetType)
	{
		// One of the target sources!!!

		potentialTargets.Clear();

		for (int i = 0; i < allEntitiesList.Count; i++)
		{
			// allCombatController is read with the same index as allEntitiesList, so the two lists
			// must stay in the same order.
			CombatController combatController = allCombatController[i]; // store it as a variable to access the next few lines better.

			if (targetType == "Heroes")
			{
				
				// Heroes are found by exclusion: anything not in enemiesList that passes the
				// liveness, fled, hidden and failed-target checks.
				if ((enemiesList.Contains(allEntitiesList[i]) == false) && //  is not enemy
					(deadEnemiesList.Contains(allEntitiesList[i]) == false) && // alive
					(deadHeroesList.Contains(allEntitiesList[i]) == false) && // alive
					(incapacitatedHeroesList.Contains(allEntitiesList[i]) == false) && // is not unconscious
					(failedTargets.Contains(allEntitiesList[i]) == false) && // haven't already tried this target
					(combatController.fled == false) && // not fled
					(combatController.hidden == false)) // not hidden
				{
					// Logical Targeting

					potentialTargets.Add(allEntitiesList[i]);
					print("Add Hero: " + allEntitiesList[i]);
				}
			}
			else if (targetType == "Monsters")
			{

				// Monsters are likewise anything not in heroesList that passes the same checks.
				if ((heroesList.Contains(allEntitiesList[i]) == false) && // isn't a party member
					(deadEnemiesList.Contains(allEntitiesList[i]) == false) && // alive
					(deadHeroesList.Contains(allEntitiesList[i]) == false) && // alive
					(incapacitatedHeroesList.Contains(allEntitiesList[i]) == false) && // is not unconscious
					(failedTargets.Contains(allEntitiesList[i]) == false) && // haven't already tried this target
					(combatController.fled == false) && // not fled
					(combatController.hidden == false)) // not hidden
				{
		
					// Logical Targeting
					potentialTargets.Add(allEntitiesList[i]);
					print("Add Monster: " + allEntitiesList[i]);
				}
			}
		}

		return potentialTargets;
	}
	public void PopulateQuickBarIcons()
	{
		// Called at end turn, end combat

		print("Populating Quick Bar Icons");

		// Without a current entity controller nothing is updated, not even button availability.
		if (currentEntityController == null)
		{
			return;
		}


		// Handle Quick Slots

		if (enemiesList.Contains(currentEntity) == false && currentEntityController.fullAuto == false)
		{
			if(currentEntityStats.myQuickChoices.Count > 0)
			{
				// The last quick slot is left untouched. myQuickChoices must hold at least
				// childCount - 1 names, or indexing it throws. A name with no matching sprite
				// under Resources/Abilities leaves that slot with a null sprite.
				for (int i = 0; i < quickSlots.transform.childCount - 1; i++)
				{
					Sprite abilitySprite = Resources.Load<Sprite>("Abilities/" + currentEntityStats.myQuickChoices[i]);
					quickSlots.transform.GetChild(i).GetComponent<Image>().sprite = abilitySprite;
				}
			}
		}

		// Activate each based on these results


		if (enemiesList.Contains(currentEntity) == false) // No button interaction on the enemy's turn
		{
			// Button availability is refreshed only on a non-enemy turn.
			CheckButtonAvailability();
		}

	}

	public void DetermineLightType()
	{
		// Only living members count. This method only ever sets torchIsBeingHeld to true and
		// otherwise keeps its earlier value.
		for (int i = 0; i < partyController.allCharacterStats.Count; i++)
		{
			if (partyController.allCharacterStats[i].entityController.combatController.isDead == false)
			{
				// Each living member needs a non-null _ItemWeapon, because its name is read
				// directly.
				if (partyController.allCharacterStats[i]._ItemWeapon.name.Contains("torch"))
				{
					torchIsBeingHeld = true;
				}
			}
		}

		print("Camping: " + toggleLight.camping);
		print("TorchStatus: " + toggleLight.torchStatus);
		print("TorchHeld: " + torchIsBeingHeld);
		if (toggleLight.camping == false)
		{
			print("------------------ LIGHT TYPE 1 -------------------------");

			// ToggleTorch is called only when the torch is off, and the status is then forced on,
			// so this branch always ends with the torch lit.
			if (Tracker.ST.toggleLight.torchStatus == false)
			{
				Tracker.ST.toggleLight.ToggleTorch();
			}
			Tracker.ST.toggleLight.torchStatus = true;

			// Add Night and Day Color

			if (Tracker.ST.dayNightController.m_locationState.ToString() == "Outdoor")
			{
				// Outdoors the torch color is scaled by 0.5 + sunRotation; for example, a
				// sunRotation of 0.25 gives 75% of the torch color.
				combatLight.color = SceneController.sceneController.torchColor * (0.5f + Tracker.ST.dayNightController.sunRotation);
			}
			else
			{
				combatLight.color = SceneController.sceneController.torchColor;
			}

			// When no one holds a torch, the torch image is placed at x = -3, or at x = 0 when the
			// party was ambushed.
			if (torchIsBeingHeld == false)
			{
				if (Tracker.ST.gameVariables.ambushed == false)
				{
					combatTorchImage.transform.position = new Vector3(-3, 0f, -0.01f);
				}
				else
				{
					combatTorchImage.transform.position = new Vector3(0, 0f, -0.01f);
				}

			}

			print("COMBAT LIGHT POSITION!!!!!!!!!!!!!!!!!!!!! " + combatTorchImage.transform.position);

			// The light ward is built from the torch image and then moved to the rounded torch
			// position.
			var lightObject = Tracker.ST.wardMasterController.CreateWard(combatTorchImage, "Light", 1, 3, Vector3.zero, true, null, null).gameObject;
			// Make it 3x by 3x

			lightObject.transform.localPosition = new Vector3(Mathf.RoundToInt(combatTorchImage.transform.position.x), Mathf.RoundToInt(combatTorchImage.transform.position.y), 0.0f);
			lightObject.name = "TorchFireLightWard_3x3";
			mainLightWard = lightObject;

			// The player object is moved onto the light source.
			thePlayer.transform.position = combatTorchImage.transform.position;

			listOfLights.Add(combatLight);

		}
		else if (toggleLight.camping == true)
		{
			print("------------------ LIGHT TYPE 2 -------------------------");

			// Create Campfire

			print("CREATING CAMPFIRE!!!!!!!!!!!!!");

			// The campfire is created at the origin, and a disabled copy of the torch image is
			// kept in combatTorchDup.
			var equipmentCampfire = new Vector3(0, 0, 0);

			var fireLoad = Resources.Load("Prefabs/Effects/campfire_1-1") as GameObject; // load the campfire prefab

			combatTorchDup = Instantiate(combatTorchImage, equipmentCampfire, Quaternion.identity);
			combatTorchDup.SetActive(false);
			campFire = Instantiate(fireLoad, equipmentCampfire, Quaternion.identity);
			// Children 3 and 0 are used by index, so this relies on the child order of the
			// campfire prefab.
			campFire.transform.GetChild(3).GetComponent<SpriteRenderer>().enabled = true;
			campFire.transform.GetChild(3).GetComponent<SpriteRenderer>().sortingLayerName = "Fences";
			campFire.transform.GetChild(3).GetComponent<SpriteRenderer>().sortingOrder = 21;
			campFire.transform.GetChild(3).GetComponent<SpriteRenderer>().gameObject.transform.position = new Vector3(0, 0.2f, 1);
			campFire.transform.GetChild(0).GetComponent<Light>().enabled = true;
			// Parenting the campfire under the torch image means that moving the torch image below
			// also moves the campfire.
			campFire.transform.SetParent(combatTorchImage.transform);

			toggleLight.campFire = campFire;

			combatLight.color = SceneController.sceneController.torchColor;

			if (Tracker.ST.gameVariables.ambushed == false)
			{
				for (int i = 0; i < Tracker.ST.gameVariables.formationPositions.Count; i++)
				{
					// The torch is placed at the first formation slot with an empty name.
					// Subtracting -0.1 raises y, so a slot at y = 2 gives 2.1. When ambushed, the
					// torch image keeps its current position.
					if (Tracker.ST.gameVariables.myVariables.formationNames[i] == "")
					{
						combatTorchImage.transform.position = new Vector3(Tracker.ST.gameVariables.formationPositions[i].x, Tracker.ST.gameVariables.formationPositions[i].y - - 0.1f, -0.01f);
						break;
					}
				}
			}

			// Child 1 of the torch image is hidden while camping.
			combatTorchImage.transform.GetChild(1).GetComponent<SpriteRenderer>().enabled = false;

			var lightObject = Tracker.ST.wardMasterController.CreateWard(combatTorchImage, "Light", 1, 3, Vector3.zero, true, null, null).gameObject;

			// Camping adds a second, fire-type ward built from the same torch image, alongside the
			// light ward.
			var wardObject = Tracker.ST.wardMasterController.CreateWard(combatTorchImage, "Fire", 0, 1, Vector3.zero, true, null, null).gameObject;
			// Make it 3x by 3x

			lightObject.transform.localPosition = new Vector3(Mathf.RoundToInt(campFire.transform.position.x), Mathf.RoundToInt(campFire.transform.position.y), 0);
			lightObject.name = "CampFireLightWard_3x3";

			wardObject.name = "CampFireWard_1x1";

			mainLightWard = lightObject;

			// END CAMPFIRE LIGHT

			thePlayer.transform.position = campFire.transform.position;

			listOfLights.Add(combatLight);

			// applyOffset is set before Start is called directly, so Start sees the new value.
			campFire.GetComponent<CombatPropController>().applyOffset = 100;
			CombatPropController cpc = campFire.GetComponent<CombatPropController>();
			cpc.Start();
		}
		// The scale is multiplied, not set, so each call enlarges the shadow fader by another 1.6.
		Tracker.ST.shadowFader.transform.position = new Vector3(0, 0, 30);
		Tracker.ST.shadowFader.transform.localScale *= 1.6f;
	}

	/// <summary>
	/// Usable cells are those with a tile in areaToPlace and none in noStaticSpawns. Cell (x,y)
	/// maps to point (x+1, y+1, -1), so cell (2,-3) becomes (3,-2,-1).
	/// </summary>
	public Vector3 SetRandomLocation(GameObject entityToPlace, Tilemap areaToPlace)
	{
		// Location

		BoundsInt bounds = areaToPlace.cellBounds;

		allSpots.Clear();
		foreach (var position in bounds.allPositionsWithin)
		{
			Vector3Int localPlace = (new Vector3Int(position.x, position.y, position.z));
			if (!areaToPlace.HasTile(localPlace)) continue;
			if (noStaticSpawns.HasTile(localPlace)) continue;

			var point = new Vector3(localPlace.x + 1, localPlace.y + 1, -1f); // IMPORTANT TO ADJUST BETWEEN MIDDLE AND ACTUAL
			allSpots.Add(point);
		}

		// At least one usable cell is needed; with an empty list, Random.Range(0, 0) returns 0 and
		// allSpots[0] throws.
		int index = UnityEngine.Random.Range(0, allSpots.Count);
		placementLocation = allSpots[index];
		placementLocation[2] = -1;

		print("Where to Spawn: " + placementLocation);

		// Wall Cast Check

		RaycastHit2D wallCast = Physics2D.Raycast(allSpots[index], Vector3.forward, 5f, placementMask);

		// Wall Cast Check

		var isItSpawnable = false;

		// A true result from CheckForProhibitedTerrain rejects the spot, as the loop and its
		// message treat it.
		isItSpawnable = CheckForProhibitedTerrain(entityToPlace, placementLocation);

		// Tiles Check

		int breakOut = 100;

		// A spot is retried while it is taken, hit by the placementMask ray, or prohibited, for up
		// to 100 retries.
		while ((takenSpaces.Contains(placementLocation) || wallCast.collider != null || isItSpawnable == true) && breakOut > 0)
		{
			if (takenSpaces.Contains(placementLocation)) { print("This spot is taken"); }
			if (wallCast.collider != null) { print("This spot is blocked"); }
			if (isItSpawnable == true) { print("This spot is prohibited"); }

			// Each rejected spot is removed by value. This works because the spots and
			// placementLocation share z = -1.
			allSpots.Remove(placementLocation);

			// Remove result from available locations
			// Then Redefine

			if (allSpots.Count == 0) { return new Vector3(9999, 9999, 9999); } // If all spots are occupied and the main characters have incapacitated some monsters

			index = UnityEngine.Random.Range(0, allSpots.Count);
			placementLocation = allSpots[index];

			print("Where to Spawn Tried Again: " + placementLocation);

			wallCast = Physics2D.Raycast(placementLocation, Vector3.forward, 5f, placementMask);
			isItSpawnable = CheckForProhibitedTerrain(entityToPlace, placementLocation);

			breakOut -= 1;
			print("Iteration: " + breakOut);

			// Ensure No Infinite Loop

			if (breakOut == 0)
			{
				print("#1 HAD TO BREAK FOR " + entityToPlace.name);
				Debug.Log("<color=red>Error: </color>Breakout 1");

				return new Vector3(9999, 9999, 9999);
			}
		}

		// After Loop is Done, you have a valid location, add these coordinates to a "taken" list.

		takenSpaces.Add(placementLocation);

		CombatController CC = entityToPlace.GetComponent<CombatController>();
		// The chosen cell is recorded in takenSpaces and in combatStartPosition, which is the only
		// place the cell is kept.
		CC.combatStartPosition = placementLocation;
		CC.combatStartPosition[2] = -1;

		print("PEntity Name: " + CC.gameObject.name);

		// The return value is not the chosen cell. An entity whose non-empty prefab name is in
		// allyRoster gets x = -10, and any other entity gets x = 9, both at placementLocationY.
		if (generateMonsterRoster.allyRoster.Contains(CC.featController.myPrefabName) && CC.featController.myPrefabName != "")
		{
			placementLocation = new Vector3(-10f, placementLocationY, -1f);
			return placementLocation;
		}
		else
		{
			placementLocation = new Vector3(9, placementLocationY, -1f);
			return placementLocation;
		}
	}
}
