/*
 * Creates, moves and fires wards, which are tilemaps of blocking tiles tied to a host object.
 * allWards, wardCarrier, wardControllers and combatOnly are parallel lists. CreateWard appends to
 * all of them together and RemoveCombatWards removes from all of them together, so index i
 * describes one ward in every list. The position updates keep each ward on its carrier, either
 * snapped to whole cells or following it exactly. AttemptToHit runs the stacked ward spells and
 * abilities against one defender through the scene's combat calculator, plays their sounds and
 * restores the cycler's attempt counter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class WardMasterController : MonoBehaviour
{
    public Transform wardHolder;

    public List<Tilemap> allWards = new List<Tilemap>();
    public List<GameObject> wardCarrier = new List<GameObject>();
    public List<WardController> wardControllers = new List<WardController>();

    public List<GameObject> abilityAttackers = new List<GameObject>();
    public List<GameObject> spellAttackers = new List<GameObject>();
    public List<bool> combatOnly = new List<bool>();

    public Tilemap wardTempalte;
    public TileBase blockingTile;


    private Vector3 positionMod = Vector3.zero;

    public List<SpellBase> stackedWardSpells = new List<SpellBase>();
    public List<AbilityBase> stackedWardAbilities = new List<AbilityBase>();

    public List<Tilemap> startingWards = new List<Tilemap>();

    public bool usingWard;
    public bool usingWardHits;

    public void UpdateWardPositions()
    {
        for (int i = 0; i < allWards.Count; i++)
        {
            if(wardCarrier[i] != null)
            {

                // The carrier is rounded to a whole cell and then shifted back half a cell, so x
                // 3.6 rounds to 4 and gives 3.5.
                positionMod[0] = Mathf.RoundToInt(wardCarrier[i].transform.position.x) - 0.5f;
                positionMod[1] = Mathf.RoundToInt(wardCarrier[i].transform.position.y) - 0.5f;

                allWards[i].transform.position = positionMod;
                // With followsObject set, the ward's visual object snaps to the same rounded cell
                // but keeps its own z.
                if (wardControllers[i].followsObject)
                {
                    wardControllers[i].wardObject.transform.position = new Vector3(Mathf.RoundToInt(wardCarrier[i].transform.position.x), Mathf.RoundToInt(wardCarrier[i].transform.position.y), wardControllers[i].wardObject.transform.position.z);
                }
            }
            


        }


    }


    /// <summary>
    /// Unlike UpdateWardPositions, this uses unrounded carrier coordinates and moves only the ward
    /// objects of followsObject wards, leaving the tilemaps where they are.
    /// </summary>
    public void UpdateWardPositionsInbetween()
    {
        for (int i = 0; i < allWards.Count; i++)
        {
            if (wardCarrier[i] != null)
            {

                positionMod[0] = wardCarrier[i].transform.position.x - 0.5f;
                positionMod[1] = wardCarrier[i].transform.position.y - 0.5f;

                if (wardControllers[i].followsObject)
                {
                    wardControllers[i].wardObject.transform.position = new Vector3(wardCarrier[i].transform.position.x, wardCarrier[i].transform.position.y, wardControllers[i].wardObject.transform.position.z);
                }
            }



        }


    }

    /// <summary>
    /// Clones wardTempalte at location, fills the chosen cells with blockingTile, links the
    /// optional spell or ability, appends the ward to all four parallel lists and returns its
    /// controller.
    /// </summary>
    public WardController CreateWard(GameObject wardHost, string typeOfWard, int stepsOutwards, float dimensions, Vector3 location, bool combatWard, SpellBase spellBase = null, AbilityBase abilityBase = null)
    {
        string whichWard = "Ward location: ";

        print(whichWard + location);
        GameObject chosenWardHolder = null;
        for (int i = 0; i < wardHolder.childCount; i++)
        {
            if(wardHolder.GetChild(i).name == typeOfWard + "Wards")
            {
                chosenWardHolder = wardHolder.GetChild(i).gameObject;
            }
        }

        List<Vector2> allTilesPlaced = new List<Vector2>();

        // A stepsOutwards value from 1 to 98 fills a spiral around location through
        // GF.GetSpiralNum. Values of 0, 99 or below zero place only the centre tile.
        if(stepsOutwards > 0 && stepsOutwards < 99)
        {
            allTilesPlaced = GF.GetSpiralNum(stepsOutwards, location[0], location[1], 0, true, false);
           
        }
        else if(stepsOutwards > 99)
        {
            
            // Values above 99 encode a vertical line, and the digits after the first '0' give the
            // number of steps. For example 103 splits into "1" and "3", which places 3 tiles above
            // the location and 3 below it.
            string numberContained = stepsOutwards.ToString();
            int howManyVerticalSteps = int.Parse(numberContained.Split('0')[1]);
           

            for(int i = 0; i < howManyVerticalSteps; i++)
            {
                allTilesPlaced.Add(Vector2Int.RoundToInt(location) + new Vector2(0, i + 1));
                allTilesPlaced.Add(Vector2Int.RoundToInt(location) + new Vector2(0,-(i + 1)));
                

            }

            

        }
        // The centre cell is added in every case, so even zero steps yields one tile.
        allTilesPlaced.Add(location);

        print("Ward Count: " + allTilesPlaced.Count);

        for(int i = 0; i < allTilesPlaced.Count; i++)
        {
            print(allTilesPlaced[i]);
        }
        GameObject wardGO = Instantiate(wardTempalte.gameObject, location, Quaternion.identity);

        WardController wardC = wardGO.GetComponent<WardController>();
        wardC.wardSize = dimensions;
        
        wardC.SetWardType(typeOfWard);
        if(spellBase != null)
        {
            wardC.spellLink = spellBase;
        }
        if(abilityBase != null)
        {
            wardC.abilityLink = abilityBase;
        }

        Tilemap wardTile = wardGO.GetComponent<Tilemap>();
        wardC.wardTiles = wardTile;

        for (int i = 0; i < allTilesPlaced.Count; i++)
        {
            
            wardTile.SetTile(new Vector3Int((int)allTilesPlaced[i].x, (int)allTilesPlaced[i].y, 0), blockingTile);
        }

        wardGO.name = typeOfWard + "Wards_" + dimensions.ToString();
        // The four parallel lists are appended together so that their indices stay aligned.
        allWards.Add(wardTile);
        wardGO.SetActive(true);
        wardCarrier.Add(wardHost);
        wardControllers.Add(wardC);
        wardGO.transform.SetParent(wardHolder);

        combatOnly.Add(combatWard);

        return wardC;
    }

    public void RemoveCombatWards()
    {
        // Walks backwards so that RemoveAt does not shift entries still to be visited. The same
        // index is removed from all four lists, and the ward's GameObject is destroyed.
        for (int i = allWards.Count - 1; i > -1; i--)
        {
            if (combatOnly[i])
            {
                Destroy(allWards[i].gameObject);
                allWards.RemoveAt(i);
                wardCarrier.RemoveAt(i);
                combatOnly.RemoveAt(i);
                wardControllers.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Sets usingWard and usingWardHits, makes myCombatController the only defender and flags
    /// wardDamage before handing the stacked skills to the combat calculator. usingWardHits is
    /// cleared at the end, while usingWard stays true.
    /// </summary>
    public void AttemptToHit(CombatController myCombatController)
    {

        usingWardHits = true;
        usingWard = true;

        CombatCalculator combatCalculator = SceneController.sceneController.combatCalculator;
        CombatCycler combatCycler = SceneController.sceneController.combatCycler;

        // The counter is saved here and written back at the end, which undoes anything the combat
        // calls do to attemptNum.
        int myOriginalAttemptNum = combatCycler.attemptNum;

        combatCalculator.defenders.Clear();
        combatCalculator.defenders.Add(myCombatController.gameObject);

        combatCycler.failedToCompleteAnAction = false;
        combatCalculator.wardDamage = true;
        print("Set Ward Damage: " + combatCalculator.wardDamage);
        // Drops each later entry whose skillName matches an earlier one, and removes the same
        // index from spellAttackers. For example, names A, B, A become A, B. The loop stops at i =
        // 1, so index 0 is never removed.
        for(int i = stackedWardSpells.Count - 1; i > 0; i--)
        {
            for(int j = i - 1; j >= 0; j--)
            {
                if(stackedWardSpells[i].skillName == stackedWardSpells[j].skillName)
                {
                    stackedWardSpells.RemoveAt(i);
                    spellAttackers.RemoveAt(i);
                    break;
                }
                    
            }
            
        }
        for (int i = stackedWardAbilities.Count - 1; i > 0; i--)
        {
            for (int j = i - 1; j >= 0; j--)
            {
                if (stackedWardAbilities[i].skillName == stackedWardAbilities[j].skillName)
                {
                    stackedWardAbilities.RemoveAt(i);
                    abilityAttackers.RemoveAt(i);
                    break;
                }

            }
           

        }


        stackedWardSpells = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Distinct(stackedWardSpells));
        stackedWardAbilities = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Distinct(stackedWardAbilities));

        print("Number of Ward Abilities: " + stackedWardAbilities.Count);

        combatCycler.performAbCheckInCalc = false;
        if (stackedWardSpells.Count > 0)
        {
            combatCalculator.attackers.AddRange(spellAttackers);
            combatCalculator.AttemptMagic(stackedWardSpells, false, "", false, 1f, false, false, 0f, combatCalculator.defenders.Count, false);
        }

        // Clearing the list here means the ability attempt sees only abilityAttackers and not the
        // spell attackers added above.
        combatCalculator.attackers.Clear();

        if (stackedWardAbilities.Count > 0) {

            print("Attempitg Ward Ability");
            combatCalculator.attackers.AddRange(abilityAttackers);
            combatCalculator.AttemptAbility(stackedWardAbilities, false, false, 0f);
        }

        // Flashes the defender's outline red. The coroutine runs on this component.
        StartCoroutine(combatCycler.combatAbilities.ActivateOutlineFlash(0, myCombatController, myCombatController.entityController.outlinerSpriteRenderer, new Color(1f, 0, 0, 1f), 10f, 1f, 0.001f, false, true, 4f, 1f, 0f));
        

        for (int i = 0; i < stackedWardAbilities.Count; i++)
        {
            if (stackedWardAbilities[i].soundName != null && stackedWardAbilities[i].soundName != "")
            {
                // soundName has the form field/index. The part before '/' names a List<AudioClip>
                // field on the sound controller, which is read by reflection, and the part after
                // picks the clip. For example, "hits/2" plays the third clip of hits.
                string[]_theSound = stackedWardAbilities[i].soundName.Split('/');
                List<AudioClip> _chosenSounds = (List<AudioClip>)Tracker.ST.soundController.GetType().GetField(_theSound[0]).GetValue(Tracker.ST.soundController); ;

                Tracker.ST.soundController.sfxPlayer.PlayOneShot(_chosenSounds[int.Parse(_theSound[1])], 1f * Tracker.ST.settingsController.masterSoundVolume);
            }
        }

        for (int i = 0; i < stackedWardSpells.Count; i++)
        {
            if (stackedWardSpells[i].soundName != null && stackedWardSpells[i].soundName != "")
            {
                print("Attempitg Ward Spell");
                string[] _theSound = stackedWardSpells[i].soundName.Split('/');
                List<AudioClip> _chosenSounds = (List<AudioClip>)Tracker.ST.soundController.GetType().GetField(_theSound[0]).GetValue(Tracker.ST.soundController); ;

                Tracker.ST.soundController.sfxPlayer.PlayOneShot(_chosenSounds[int.Parse(_theSound[1])], 1f * Tracker.ST.settingsController.masterSoundVolume);
            }
        }

        // The skip and auto turn buttons are shown again only when the struck entity is the hero
        // whose turn it currently is.
        if (myCombatController.gameObject == combatCycler.currentEntity && combatCycler.heroesList.Contains(combatCycler.currentEntity))
        {
            Tracker.ST.uiController.skipTurnButton.SetActive(true);
            Tracker.ST.uiController.autoTurnButton.SetActive(true);
        }
        
        print("ATTEMPTED HIT WITH WARD");
        combatCycler.attemptNum = myOriginalAttemptNum;
        usingWardHits = false;
    }
}
