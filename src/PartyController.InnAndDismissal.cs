/*
 * Handles the party's inn rest, its return to the group, leader promotion, dismissing a member and
 * the character-choice menu. The lists partyMembers, allCharacterControllers, allCharacterStats
 * and allCharacterCC are read by the same index, so DismissCharacter removes one entry from each.
 * The inn flow runs GiveInnEffects, which starts PlaceCharactersInLocations to seat everyone at
 * rest spots and light a lantern. ReturnToGroupFromInnRest later moves everyone to spots six
 * further along and fades that lantern through FadeLantern. Dismissal is two steps: DismissPopUp
 * stores currentCharacter and shows the confirmation, and DismissCharacter then uses it. The scene
 * flags disableAllClicking and clickingDeactivated gate input while these sequences run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public partial class PartyController : MonoBehaviour
{
    /// <summary>
    /// Coroutine that moves the player, camera and party into the inn rest layout. When
    /// skipToCamped is false it first waits two seconds; when true the layout is applied at once.
    /// </summary>
    public IEnumerator GiveInnEffects(bool skipToCamped)
    {
        print("GIVIGN INN EFFECTS");
        if (skipToCamped == false)
        {
            yield return new WaitForSeconds(2);
        }
        // Hides the torch icon and the torch animation object while resting.
        Tracker.ST.torchImage.enabled = false;

        Tracker.ST.toggleLight.torchAnimation.gameObject.SetActive(false);
        // The player object and playerController.pos are both set to the lantern position, so the
        // transform and the controller's tracked position agree.
        Vector3 lanternPosition = SceneController.sceneController.lanternPosition;
        Tracker.ST.player.transform.position = lanternPosition;
        Tracker.ST.playerController.pos = lanternPosition;
        Tracker.ST.cameraController.transform.position = lanternPosition + new Vector3(0.5f, -24.75f, 0);
        // StartCoroutine runs PlaceCharactersInLocations up to its first yield before returning.
        // The player sprites are therefore hidden and the camera re-placed before fog detection
        // starts below.
        StartCoroutine(PlaceCharactersInLocations(lanternPosition));
        StartCoroutine(Tracker.ST.playerController.DetectFog(3, 0, 0.05f, new Vector3Int(9999, 9999, 9999)));
        // Sets the screen fade's goal to 0, and input is enabled again through disableAllClicking.
        // PlaceCharactersInLocations separately sets clickingDeactivated.
        Tracker.ST.cameraController.screenFade.moveGoal = 0;
        SceneController.sceneController.disableAllClicking = false;
    }

    /// <summary>
    /// Coroutine that seats each party member at the inn rest spot with the same index, then spawns
    /// the lantern and starts the campfire. innRestSpots needs at least as many entries as
    /// partyMembers, and allCharacterControllers[i] must belong to partyMembers[i].
    /// </summary>
    public IEnumerator PlaceCharactersInLocations(Vector3 lanternPosition)
    {
        // The player's own sprite, shadow and mask are hidden, so the seated party members are
        // what is shown at the inn.
        Tracker.ST.playerController.mySpriteRenderer.enabled = false;
        Tracker.ST.playerController.myShadowSpriteRenderer.enabled = false;
        Tracker.ST.playerController.mySpriteMask.enabled = false;
        SceneController.sceneController.clickingDeactivated = true;
        uiController.buttonLineUp[2].SetActive(false);

        Tracker.ST.toggleLight.sceneController = SceneController.sceneController;
        // Camera sits half a unit right and a quarter unit up from the lantern, at z -25. For a
        // lantern at (10, 5, 0) that gives (10.5, 5.25, -25).
        Tracker.ST.cameraController.transform.position = lanternPosition + new Vector3(0.5f, 0.25f, -25);
        for (int i = 0; i < partyMembers.Count; i++)
        {
            partyMembers[i].transform.position = SceneController.sceneController.innRestSpots[i].position;
            EntityController heroController = allCharacterControllers[i];
            heroController.sceneController = SceneController.sceneController;
            // Clearing queued movement, disabling the combat controller and turning off following
            // keeps the hero from walking away from its rest spot.
            heroController.movementList.Clear();
            heroController.walkCounter = -2;
            heroController.combatController.enabled = false;

            heroController.entityStats._ItemWeapon.SetActive(false);
            heroController.followingPlayer = false;
            partyMembers[i].SetActive(true);
            heroController.enabled = true;
            // pos is set to the rest spot as well as the transform, so the controller's tracked
            // tile matches where the hero is drawn.
            heroController.pos = SceneController.sceneController.innRestSpots[i].position;
            // A very large waitCounter keeps the hero waiting in place for the rest period.
            heroController.waitCounter = 500000;
            heroController.animDelay = 1;
            heroController.anim.SetFloat("MoveX", 1);
            heroController.anim.SetFloat("AnimalWalkSpeed", heroController.walkAnimSpeed);
            heroController.animalMoveSpeed = heroController.walkSpeed;
            heroController.anim.SetBool("Constantly_Idling", false);
            // Faces the hero toward the player's x position, which is the lantern position set in
            // GiveInnEffects.
            heroController.CheckFlip(Tracker.ST.player.transform.position.x, heroController.pos.x);
            heroController.CheckTileType(heroController.pos);
            heroController.entityStats.myBuffer.SetActive(false);

            // One frame passes per member, so with four members the loop takes four frames. Each
            // hero's layer switch and Sitting flag apply a frame after it is placed.
            yield return new WaitForEndOfFrame();

            // "Tops" is the sorting layer used while resting; ReturnToGroupFromInnRest sets it
            // back to "Characters".
            SetEntityLayers(heroController, "Tops");

            heroController.anim.SetBool("Sitting", true);
        }

        // Loads the lantern prefab from Resources and spawns it at the lantern position as
        // toggleLight.campFire. ReturnToGroupFromInnRest later fades this object's first child
        // Light.
        GameObject spawnedLantern = Resources.Load("Prefabs/Effects/lantern_1-1") as GameObject;
        Tracker.ST.toggleLight.campFire = Instantiate(spawnedLantern, lanternPosition, Quaternion.identity);
        // Instantiate names the copy with a "(Clone)" suffix; copying the prefab's name removes it
        // so the object keeps the prefab name.
        Tracker.ST.toggleLight.campFire.name = spawnedLantern.gameObject.name;
        Tracker.ST.partyController.instantSpread = true;
        StartCoroutine(Tracker.ST.toggleLight.EngageCampfire());
    }

    /// <summary>
    /// Moves an entity's sprite, rim mask and fake-lighting renderer onto one sorting layer so all
    /// three draw together. The rim mask uses layer IDs for both its front and back range, so it
    /// covers only that one layer.
    /// </summary>
    public void SetEntityLayers(EntityController entityController, string layerToSet)
    {
        entityController.mySpriteRenderer.sortingLayerName = layerToSet;
        entityController.combatController.myRimMaskRenderer.frontSortingLayerID = SortingLayer.NameToID(layerToSet);
        entityController.combatController.myRimMaskRenderer.backSortingLayerID = SortingLayer.NameToID(layerToSet);
        entityController.combatController.myFakeLightingRenderer.sortingLayerName = layerToSet;
    }



    /// <summary>
    /// Coroutine that ends inn rest. It stops time advance, closes the camping UI, blocks input,
    /// fades the lantern and walks every member from its return spot toward the player. Input is
    /// enabled again after one second, once the campfire is disengaged.
    /// </summary>
    public IEnumerator ReturnToGroupFromInnRest()
    {

        Tracker.ST.timeController.StopAdvance();
        uiController.ToggleCampingUI();
        uiController.buttonLineUp[2].SetActive(false);
        SceneController.sceneController.disableAllClicking = true;
        // Fades the Light on the campfire's first child down to intensity 0; the coroutine runs
        // alongside the rest of this method.
        StartCoroutine(FadeLantern(Tracker.ST.toggleLight.campFire.transform.GetChild(0).GetComponent<Light>(), 0));
        // A character assigned to play music is set back to sitting and its music is turned off
        // before the party moves.
        if (uiController.musicPlayer != null)
        {
            uiController.musicPlayer.GetComponent<EntityController>().anim.SetBool("Sitting", true);
            Tracker.ST.timeController.PlayMusicCharacter(uiController.musicPlayer, false);
        }
        

        for (int i = 0; i < partyMembers.Count; i++)
        {


            allCharacterControllers[i].anim.SetBool("Sleeping", false);
            allCharacterControllers[i].anim.SetBool("Sitting", false);
            // Return spots are stored six entries after the rest spots: member 0 uses
            // innRestSpots[6], member 2 uses innRestSpots[8]. innRestSpots needs at least
            // partyMembers.Count + 6 entries.
            allCharacterControllers[i].transform.position = SceneController.sceneController.innRestSpots[i + 6].position;
            allCharacterControllers[i].pos = SceneController.sceneController.innRestSpots[i + 6].position;
            // The animation speed of 3.5 is set just before each member's TimelineMove toward the
            // player's position, and its sorting layer goes back to "Characters".
            allCharacterControllers[i].anim.speed = 3.5f;
            allCharacterControllers[i].TimelineMove((Vector2)Tracker.ST.player.transform.position);
            SetEntityLayers(allCharacterControllers[i], "Characters");
        }

        yield return new WaitForSeconds(1);
        StartCoroutine(Tracker.ST.toggleLight.DisengageCampfire());
        SceneController.sceneController.disableAllClicking = false;
    }

    /// <summary>
    /// Lowers a light's intensity by one unit per second of frame time, waiting 0.01 s between
    /// steps, until it equals target. A light at intensity 2 takes about two seconds to reach 0.
    /// Flicker is switched off first so it does not change the intensity during the fade.
    /// </summary>
    public IEnumerator FadeLantern(Light lightToFade, float target)
    {

        lightToFade.gameObject.GetComponent<LightFlicker>().enabled = false;
        while (lightToFade.intensity != target)
        {
            lightToFade.intensity -= (1 * Time.deltaTime);
            yield return new WaitForSeconds(0.01f);
        }
    }

    /// <summary>
    /// Makes sure slot 0 holds a member who is alive and not petrified. If the current leader is
    /// down, it swaps the leader with the first member who is neither dead nor petrified. If nobody
    /// qualifies, no swap happens.
    /// </summary>
    public void PromoteLeader()
    {
        if (allCharacterStats.Count > 0)
        {
            if (allCharacterStats[0].hitPoints <= 0 || allCharacterStats[0].entityController.entityState.petrified == true)
            {
                print("I am dead or Petrified!");
                // Index 0 is checked again here, but it fails the condition because of the test
                // above, so the first match is always another member.
                for (int i = 0; i < allCharacterStats.Count; i++)
                {
                    if (allCharacterStats[i].hitPoints > 0 && allCharacterStats[i].entityController.entityState.petrified == false)
                    {
                        print("Found a character that isn't dead or Petrified: " + allCharacterStats[i].name);
                        // The swap goes through the UI's two swap slots, leader slot and slot i,
                        // and PerformCharacterSwap reorders the party.
                        uiController.itemToSwap1 = uiController.ui_playerSlot_1;
                        uiController.itemToSwap2 = uiController.ui_playerSlots[i];
                        uiController.PerformCharacterSwap();
                        break;
                    }
                }
            }
            // Outside camping, a saved camp and combat, the slot-0 member's own object is
            // deactivated. This also happens when no swap took place.
            if (Tracker.ST.toggleLight.camping == false && Tracker.ST.gameVariables.myVariables.savedInCamp == false && SceneController.sceneController.inCombat == false)
            {
                partyMembers[0].gameObject.SetActive(false);
            }

        }
    }

    /// <summary>
    /// First step of dismissal. In combat it does nothing. It refuses when the party has one member
    /// or AllButOneDead is true for the talker. Otherwise it stores the talker in currentCharacter,
    /// which DismissCharacter reads, and fills in the confirmation title and buttons.
    /// </summary>
    public void DismissPopUp()
    {
        if (SceneController.sceneController.inCombat == true)
        {
            return;
        }
        if (partyMembers.Count == 1 || AllButOneDead(Tracker.ST.uiController.currentTalker) == true)
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("But I need you!", Tracker.ST.player.transform, Vector3.zero, 2, 0.5f, Color.yellow, Color.black, true, false, 0, true, PopTextLocs.OABOVE, true));

            // On refusal the dismiss dialog is hidden and only the popup text above the player
            // remains.
            uiController.dismissController.gameObject.SetActive(false);
        }
        else
        {
            currentCharacter = uiController.currentTalker;

            uiController.dismissController.titleText.text = "Dismiss " + uiController.currentTalker.GetComponent<EntityStats>().displayName + "?";
            SetDismissButtons();
        }
    }

    /// <summary>
    /// Removes the talker from the party. It clears camp roles, fixes the saved role indices,
    /// destroys followers, returns the hero's base data to the database as waiting, and shrinks
    /// every party list. It then rebuilds the six UI slots, can respawn the hero at its scene
    /// location, and selects a new current character. It relies on currentCharacter having been set
    /// to the same talker by DismissPopUp.
    /// </summary>
    public void DismissCharacter()
    {
        // Index of the dismissed member in partyMembers, taken before any list is changed. The
        // index adjustments below and the reselection at the end are based on it.
        int thisCharacter = partyMembers.IndexOf(uiController.currentTalker);
        if (uiController.firstAider != null && uiController.firstAider == partyMembers[thisCharacter])
        {
            uiController.RemoveCampActor("Tender");

        }
        if (uiController.keepWatcher != null && uiController.keepWatcher == partyMembers[thisCharacter])
        {
            uiController.RemoveCampActor("Watcher");

        }
        if (uiController.musicPlayer != null && uiController.musicPlayer == partyMembers[thisCharacter])
        {
            uiController.RemoveCampActor("MusicPlayer");

        }
        // Role indices use 9999 to mean no one is assigned. The dismissed member's own role is
        // cleared. A role held by a later member is shifted down one to follow the shrinking list:
        // if watchIndex is 3 and index 1 is dismissed, it becomes 2. Earlier members keep their
        // index.
        if (Tracker.ST.gameVariables.myVariables.firstAidIndex == thisCharacter)
        {
            Tracker.ST.gameVariables.myVariables.firstAidIndex = 9999;
        }
        else
        {
            if (Tracker.ST.gameVariables.myVariables.firstAidIndex > thisCharacter && Tracker.ST.gameVariables.myVariables.firstAidIndex != 9999)
            {
                Tracker.ST.gameVariables.myVariables.firstAidIndex--;
            }
        }

        if (Tracker.ST.gameVariables.myVariables.watchIndex == thisCharacter)
        {
            Tracker.ST.gameVariables.myVariables.watchIndex = 9999;
        }
        else
        {
            if (Tracker.ST.gameVariables.myVariables.watchIndex > thisCharacter && Tracker.ST.gameVariables.myVariables.watchIndex != 9999)
            {
                Tracker.ST.gameVariables.myVariables.watchIndex--;
            }
        }

        if (Tracker.ST.gameVariables.myVariables.musicIndex == thisCharacter)
        {
            Tracker.ST.gameVariables.myVariables.musicIndex = 9999;
        }
        else
        {
            if (Tracker.ST.gameVariables.myVariables.musicIndex > thisCharacter && Tracker.ST.gameVariables.myVariables.musicIndex != 9999)
            {
                Tracker.ST.gameVariables.myVariables.musicIndex--;
            }
        }

        EntityStats currentCharacterEntityStats = currentCharacter.GetComponent<EntityStats>();

        // Walks followers backwards so RemoveAt does not skip entries. Destroyed entries test
        // false and are only removed; live ones also have their parent object destroyed.
        for (int i = currentCharacterEntityStats.entityController.followers.Count - 1; i > -1; i--)
        {
            if (!currentCharacterEntityStats.entityController.followers[i])
            {
                currentCharacterEntityStats.entityController.followers.RemoveAt(i);
            }
            else
            {
                Destroy(currentCharacterEntityStats.entityController.followers[i].transform.parent.gameObject);
                currentCharacterEntityStats.entityController.followers.RemoveAt(i);
            }
        }

        print("Current Character: " + currentCharacter.name);
        // Position of this hero in database._heroBase, looked up by object name; it is used to
        // register the hero before its HeroBase leaves that list.
        int thisCharName = Parser.GetHeroNum(database._heroBase, currentCharacter.name);
        // When the dismissed hero is the caster of the last shown spell, the spell image is
        // cleared, along with the fifth action dropdown option's image when at least five options
        // exist.
        if (Tracker.ST.uiController.lastSpellImage && Tracker.ST.spellDetails.casterStats && currentCharacterEntityStats == Tracker.ST.spellDetails.casterStats)
        {
            Tracker.ST.uiController.lastSpellImage = null;
            if (Tracker.ST.uiController.actionDropdown.options.Count >= 5)
            {
                Tracker.ST.uiController.actionDropdown.options[4].image = null;
            }
        }

        // Marks the hero as waiting before registering it. PopulateCharacterChocies lists waiting
        // heroes, so a dismissed hero can be picked again there.
        currentCharacterEntityStats.heroBase.waiting = true;
        database.RegisterHero(database._heroBase[thisCharName], currentCharacterEntityStats);
        // The "has left the party" popup is skipped while the combat resolution screen is showing.
        if (uiController.combatResolutionUIElements[0].activeSelf == false)
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(currentCharacterEntityStats.displayName + " has left the party", Tracker.ST.player.transform, Vector3.zero, 2, 0.5f, Color.yellow, Color.black, true, false, 0, true, PopTextLocs.OABOVE, true));

        }
        database._heroBase.Remove(currentCharacterEntityStats.heroBase);
        // sittingTiles is indexed like partyMembers, so the matching tile is removed only when
        // that index exists, and before the member leaves partyMembers.
        if (Tracker.ST.toggleLight.sittingTiles.Count > partyMembers.IndexOf(currentCharacter)
            && Tracker.ST.toggleLight.sittingTiles.Count > 0)
        {
            Tracker.ST.toggleLight.sittingTiles.RemoveAt(partyMembers.IndexOf(currentCharacter));
        }
        partyMembers.Remove(currentCharacter);
        allCharacterCC.Remove(currentCharacterEntityStats.entityController.combatController);
        allCharacterControllers.Remove(currentCharacterEntityStats.entityController);

        allCharacterStats.Remove(currentCharacterEntityStats);
        partyMembers.Remove(currentCharacter);

        // Refreshes all six portrait slots. Slots holding remaining members get that member's
        // portrait: sprite 239 if petrified, otherwise sprite 0, scaled by scaleFixer times
        // iconSize. Slots past the end of the party get the blank sprite at plain scaleFixer, so a
        // party shrinking from 4 to 3 blanks slot 3.
        for (int i = 0; i < 6; i++)
        {
            if (i < partyMembers.Count)
            {
                RectTransform theseBounds = uiController.ui_playerSlots[i].GetComponent<RectTransform>();
                if (allCharacterControllers[i].entityState.petrified == true)
                {
                    uiController.ui_SlotImages[i].sprite = allCharacterControllers[i].mySprites[239];
                }
                else
                {
                    uiController.ui_SlotImages[i].sprite = partyMembers[i].GetComponent<EntityController>().mySprites[0];
                }
                uiController.ui_playerSlots[i].GetComponent<RectTransform>().localScale = uiController.scaleFixer * allCharacterStats[i].iconSize;
            }
            else
            {
                uiController.ui_SlotImages[i].sprite = uiController.blankItem.GetComponent<SpriteRenderer>().sprite;
                uiController.ui_playerSlots[i].GetComponent<RectTransform>().localScale = uiController.scaleFixer;
            }
        }
        SwapPlayerSprites();
        // The name is taken before the object is destroyed; the respawn lookup, scene registration
        // and formation removal all use it.
        string heroName = currentCharacter.name;
        if (SceneController.sceneController.characterLocations.Count == 0)
        {
            Destroy(currentCharacter);
        }
        else
        {
            Destroy(currentCharacter);
            GameObject spawnedHero = null;
            if (SceneController.sceneController.characterLocations.Count > 0)
            {
                // Searches the scene's character locations for one whose object name is a known
                // hero with an originalName equal to the dismissed hero's name, and spawns that
                // hero there. If several match, spawnedHero keeps the last.
                for (int i = 0; i < SceneController.sceneController.characterLocations.Count; i++)
                {
                    if (Parser.GetHero(Tracker.ST.database._heroBaseCollection, SceneController.sceneController.characterLocations[i].gameObject.name))
                    {
                        HeroBase hb = Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, SceneController.sceneController.characterLocations[i].gameObject.name);
                        if (hb.originalName == heroName)
                        {
                            spawnedHero = SceneController.sceneController.spawnEntities.SpawnCharacter(SceneController.sceneController.characterLocations[i].gameObject.name, SceneController.sceneController.characterLocations[i].transform.position);
                        }
                    }
                }
            }
            // A respawned hero not yet in the scene's lookup lists is added to them. Its entity
            // state gets the name and exact position, and the name and rounded coordinates go into
            // the parallel lists. A spawn at (12.6, -3.4) stores 13 and -3 there.
            if (spawnedHero != null && SceneController.sceneController.thisScene._lookup_heroNames.Contains(heroName) == false)
            {
                EntityController ec = spawnedHero.gameObject.GetComponent<EntityController>();
                SceneController.sceneController.thisScene._lookup_heroes.Add(ec.entityState);
                SceneController.sceneController.thisScene._lookup_heroes[SceneController.sceneController.thisScene._lookup_heroes.Count - 1]._lookup_entityName = heroName;
                SceneController.sceneController.thisScene._lookup_heroNames.Add(heroName);
                print("Added Chaarcter to Scene 1");
                SceneController.sceneController.thisScene._lookup_heroes[SceneController.sceneController.thisScene._lookup_heroes.Count - 1]._lookup_entityLocX = spawnedHero.transform.position.x;
                SceneController.sceneController.thisScene._lookup_heroes[SceneController.sceneController.thisScene._lookup_heroes.Count - 1]._lookup_entityLocY = spawnedHero.transform.position.y;
                SceneController.sceneController.thisScene._lookup_heroLocX.Add(Mathf.Round(spawnedHero.transform.position.x));
                SceneController.sceneController.thisScene._lookup_heroLocY.Add(Mathf.Round(spawnedHero.transform.position.y));
            }
            // The scene record keeps the spawn point; only afterwards is the hero moved onto the
            // player and sent to its waiting position.
            if (spawnedHero != null)
            {
                spawnedHero.transform.position = Tracker.ST.player.transform.position;

                SendToWaitPos(spawnedHero);
            }
        }
        // Hides the book's invite, rename and dismiss buttons, and closes the dialogue book if it
        // is open.
        uiController.bookController.inviteButton.gameObject.SetActive(false);
        uiController.bookController.renameButton.gameObject.SetActive(false);
        uiController.bookController.dismissButton.gameObject.SetActive(false);
        if (uiController.dialogueBook.activeSelf == true)
        {
            uiController.bookController.CloseBook();
        }
        uiController.currentCharacter = partyMembers[Mathf.Clamp(thisCharName, 0, partyMembers.Count - 1)];
        // Pulls the index back inside the shrunken party so a neighbour becomes current:
        // dismissing index 2 from three members leaves two, so index 1 is selected.
        while (thisCharacter >= partyMembers.Count)
        {
            thisCharacter--;
        }
        uiController.currentCharacter = partyMembers[thisCharacter];
        uiController.characterStats = allCharacterStats[thisCharacter];
        uiController.currentCharacterName = partyMembers[thisCharacter].name;
        uiController.PopulatePersonalInventory();
        uiController.PopulateSharedInventory();
        uiController.ToggleShowStats();
        uiController.FillStatBoxes();
        uiController.PlaceCharacterHighlighter();
        uiController.UpdateStatSlider();
        // After the new current character is chosen, inventories, stats, highlighter and slider
        // are redrawn, buff positions reset and the hero is removed from the formation by name.
        SetCharacterBuffPositions(true);
        Tracker.ST.gameVariables.RemoveCharacterFromFormation(heroName);
        // Menu sound 26 plays at the master sound volume.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[26], 1 * Tracker.ST.settingsController.masterSoundVolume);
        print("New active Character: " + uiController.currentCharacter.name);
        if (Tracker.ST.uiController.inventoryToggle == true)
        {
            Tracker.ST.uiController.SetUpInventoryButtons();
        }
        SetVisibleCharButtons();
    }

    /// <summary>
    /// Shows the dismiss button on the current talker's portrait slot only. It forces showThem to
    /// false when the first inventory UI element is inactive, and hides the button on every slot
    /// before deciding. In combat it stops after hiding them all.
    /// </summary>
    public void ShowDismissButtons(bool showThem)
    {
        if (uiController.inventoryUIElements[0].activeSelf == false)
        {
            showThem = false;
        }
        for (int i = 0; i < uiController.ui_playerSlots.Count; i++)
        {
            uiController.ui_playerSlots[i].transform.GetChild(0).gameObject.SetActive(false);
        }
        if (SceneController.sceneController.inCombat == true)
        {
            return;
        }
        if (showThem == true)
        {
            int newest = partyMembers.IndexOf(uiController.currentTalker);
            // The button is shown only for a hero that can be dismissed, is not petrified and has
            // totalHitPoints above 0; the scale and position below are set whether or not it is
            // shown.
            if (allCharacterStats[newest].heroBase.canBeDismissed == true && allCharacterStats[newest].entityController.entityState.petrified == false && allCharacterStats[newest].totalHitPoints > 0)
            {
                uiController.ui_playerSlots[newest].transform.GetChild(0).gameObject.SetActive(true);
            }
            // The slot is scaled by iconSize, so the button gets the inverse to keep its size:
            // iconSize 1.25 gives a button scale of 0.8.
            float scaler = 1 / allCharacterStats[newest].iconSize;
            uiController.ui_playerSlots[newest].transform.GetChild(0).gameObject.transform.localScale = new Vector3(scaler, scaler, 1);
            // Offsets the button 16 units up and right, scaled by canvas scale times DPI. With
            // canvasScale 1.5 and dpiValue 2 that is 48 units on each axis.
            float globalScale = Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue;
            uiController.ui_playerSlots[newest].transform.GetChild(0).gameObject.transform.position = uiController.ui_playerSlots[newest].transform.position + new Vector3(16 * globalScale, 16 * globalScale, 0);
        }
    }

    /// <summary>
    /// Awake runs first, then max and current HP are set from hitPointLeveler and MP from
    /// magicPointLeveler, each clamped to 5..9999. A leveler of 3 gives 5, and 12000 gives 9999.
    /// </summary>
    public void SetInitialHealthAndMana(EntityStats thisES)
    {
        thisES.Awake();
        thisES.maxHP = Mathf.Clamp(thisES.hitPointLeveler, 5, 9999);
        thisES.hitPoints = Mathf.Clamp(thisES.hitPointLeveler, 5, 9999);
        thisES.maxMP = Mathf.Clamp(thisES.magicPointLeveler, 5, 9999);
        thisES.manaPoints = Mathf.Clamp(thisES.magicPointLeveler, 5, 9999);
    }

    /// <summary>
    /// Builds the character-choice menu and pauses the game with timeScale 0, blocking input. In
    /// combat it returns early when input is already blocked. Otherwise it clones the menu's first
    /// child once per eligible hero in a wrapping grid. kioskUser's entry is highlighted and
    /// locked, and entries that cannot be chosen are disabled and dimmed. It ends by calling
    /// SetCharacterButtons.
    /// </summary>
    public void PopulateCharacterChocies(string kioskUser)
    {
        Tracker.ST.uiController.charSelectMenu.transform.GetChild(3).GetChild(0).gameObject.SetActive(false);
        if (SceneController.sceneController.inCombat == true)
        {
            if (SceneController.sceneController.clickingDeactivated == true || SceneController.sceneController.disableAllClicking == true)
            {
                return;
            }
        }
        Tracker.ST.uiController.charSelectMenu.SetActive(true);
        Time.timeScale = 0;
        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.clickingDeactivated = true;
        // Children 0 to 3 are the fixed template and panels; everything after them is an entry
        // from a previous opening and is destroyed.
        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }
        Vector3 startingPos = Vector3.zero;
        List<string> coll = new List<string>();
        // Outside combat the names of current members are collected so they are listed alongside
        // waiting heroes. In combat the list stays empty, so only waiting heroes appear, under the
        // swap instructions.
        if (SceneController.sceneController.inCombat == false)
        {
            for (int pc = 0; pc < partyMembers.Count; pc++)
            {
                coll.Add(partyMembers[pc].name);
            }
        }
        else
        {
            Tracker.ST.uiController.charSelectMenu.transform.GetChild(3).GetChild(0).gameObject.SetActive(true);
            trainingTextTitle.text = "Select a Character to Swap with";
            trainingText.text = "That Character will stay for the remainder of the battle";
        }
        GameObject baseCharChoice = Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).gameObject;
        // Vertical gap between the template's second and third children, since the comparison
        // point shares child 1's x. Entries are spaced by 1.05 times this gap.
        float dist = Vector2.Distance(baseCharChoice.transform.GetChild(1).transform.position, new Vector2(baseCharChoice.transform.GetChild(1).transform.position.x, baseCharChoice.transform.GetChild(2).transform.position.y));
        for (int i = 0; i < database._heroBaseCollection.Count; i++)
        {
            // Heroes are skipped unless they are current members (outside combat) or marked
            // waiting, and also skipped when their maxHP is 0 or below.
            if (!coll.Contains(database._heroBaseCollection[i].originalName) && database._heroBaseCollection[i].waiting == false)
            {
                continue;
            }
            if (database._heroBaseCollection[i].maxHP <= 0)
            {
                continue;
            }
            float popUpSpacer = dist * 1.05f;
            GameObject duplicatedCharChoice = Instantiate(Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).gameObject, Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + startingPos, Quaternion.identity);
            duplicatedCharChoice.transform.SetParent(Tracker.ST.uiController.charSelectMenu.transform);
            Sprite heroSprite = null;
            bool foundSpriteInParty = false;
            // The portrait comes from a party member with the same originalName, then from the
            // scene's hero container child of that name, and finally from the first sprite in the
            // hero's atlas under Resources.
            for (int p = 0; p < Tracker.ST.partyController.allCharacterStats.Count; p++)
            {
                if (Tracker.ST.partyController.allCharacterStats[p].heroBase.originalName == database._heroBaseCollection[i].originalName)
                {
                    foundSpriteInParty = true;
                    heroSprite = Tracker.ST.partyController.allCharacterStats[p].entityController.mySprites[0];
                    break;
                }
            }
            if (foundSpriteInParty == false && SceneController.sceneController.containerDataHandler != null)
            {
                for (int p = 0; p < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; p++)
                {
                    if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(p).name == database._heroBaseCollection[i].originalName)
                    {
                        foundSpriteInParty = true;
                        heroSprite = SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(p).GetComponent<EntityController>().mySprites[0];
                        break;
                    }
                }
            }
            if (foundSpriteInParty == false)
            {
                heroSprite = Resources.LoadAll<Sprite>("Characters/" + database._heroBaseCollection[i].originalName + "_atlas_1")[0];
            }
            EntityStats thisCharacterStatSet = Parser.GetHeroStats(allCharacterStats, database._heroBaseCollection[i].originalName);
            Image img = duplicatedCharChoice.transform.GetChild(0).GetComponent<Image>();
            img.gameObject.name = database._heroBaseCollection[i].originalName;
            img.sprite = heroSprite;
            duplicatedCharChoice.transform.localScale = Vector3.one;
            duplicatedCharChoice.SetActive(true);
            // A party member with totalHitPoints at or below 0, looked up by index in
            // allCharacterStats, counts as unavailable just like a hero with no hit points or one
            // that is petrified. Its entry turns half-transparent red and is not clickable.
            bool inCombatInactiveCharacter = false;
            for (int pc = 0; pc < partyMembers.Count; pc++)
            {
                if (database._heroBaseCollection[i].originalName == partyMembers[pc].name && allCharacterStats[pc].totalHitPoints <= 0)
                {
                    inCombatInactiveCharacter = true;
                }
            }
            if (database._heroBaseCollection[i].hitPoints <= 0 || database._heroBaseCollection[i].entityState.petrified == true || inCombatInactiveCharacter)
            {
                img.color = new Color(1, 0, 0, 0.5f);
                duplicatedCharChoice.GetComponent<Button>().interactable = false;
            }
            // Layout trace with a spacer of 42: entries go at x offsets 0, 42, 84 and so on. One
            // that lands right of the third button in the line-up moves to offset (0, -42), and
            // the next goes to (42, -42).
            if (duplicatedCharChoice.GetComponent<RectTransform>().transform.position.x > uiController.buttonLineUp[2].GetComponent<RectTransform>().transform.position.x)
            {
                startingPos[0] = 0;
                startingPos[1] -= popUpSpacer;
                duplicatedCharChoice.transform.position = Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + startingPos;
            }
            startingPos[0] += popUpSpacer;
            img.transform.GetComponent<RectTransform>().localScale = new Vector3(database._heroBaseCollection[i].iconSize, database._heroBaseCollection[i].iconSize, 1);
            // The kiosk's current user gets a highlighter child, a pink tint and a disabled
            // button, so it cannot be chosen again.
            if (kioskUser != null && kioskUser == database._heroBaseCollection[i].originalName)
            {
                GameObject highlighter = Instantiate(Resources.Load("Prefabs/Highlighters/character_highlighter") as GameObject, duplicatedCharChoice.transform.position, Quaternion.identity);
                highlighter.transform.SetParent(duplicatedCharChoice.transform);
                highlighter.transform.localScale = Vector3.one;
                img.color = new Color(1f, 0.5f, 0.5f, 1f);
                img.transform.parent.GetComponent<Button>().interactable = false;
            }
            if (currentKiosk != null)
            {
                // With a kiosk open, a spell kiosk disables heroes without spells, and a
                // one-member party cannot pick its only member. Both dim the entry by 0.5 alpha,
                // so a red entry at 0.5 alpha drops to 0. The kiosk's training title and text are
                // shown.
                if (currentKiosk.setSpell == true && database._heroBaseCollection[i].mySpells.Count == 0)
                {
                    duplicatedCharChoice.GetComponent<Button>().interactable = false;
                    img.color = img.color - new Color(0f, 0f, 0f, 0.5f);
                }
                else if (partyMembers.Count <= 1 && partyMembers[0].name == database._heroBaseCollection[i].originalName)
                {
                    duplicatedCharChoice.GetComponent<Button>().interactable = false;
                    img.color = img.color - new Color(0f, 0f, 0f, 0.5f);
                }
                Tracker.ST.uiController.charSelectMenu.transform.GetChild(3).GetChild(0).gameObject.SetActive(true);
                trainingTextTitle.text = currentKiosk.trainingTitle;
                trainingText.text = currentKiosk.trainingText;
            }
        }
        print("GETTING PLAYER BUTTONS");
        SetCharacterButtons();
    }
}
