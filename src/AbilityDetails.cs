/*
 * Runs the party leader's talent, one active ability per hero, when the ability button is pressed.
 * ChooseTalent checks scene and UI state and requires abilityTicker to reach 10. It then resets
 * the ticker and calls a method named "Talent" plus the first party member's name through Unity's
 * Invoke. Each talent reads and changes shared state on Tracker.ST and
 * SceneController.sceneController directly. Effects that span frames run as coroutines on this
 * component, so they stop if this object is disabled. The helper methods below search for free
 * tiles, draw direction pointers, create and name buried stashes, and move entities along curved
 * or straight paths.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class AbilityDetails : MonoBehaviour
{
    /// <summary>
    /// Scratch raycast result shared by TalentArbo, GetFreeTiles and GenerateDirectionalPointer.
    /// Each of them overwrites it and reads it only right after its own cast, so no value carries
    /// over between calls.
    /// </summary>
    RaycastHit2D hit;

    [TextArea]
    public string firstUseMessage;
    /// <summary>
    /// Set in Awake to the "Ignore Raycast" layer alone. GenerateDirectionalPointer uses it as its
    /// line-of-sight mask.
    /// </summary>
    public int senseBlockMask;
    /// <summary>
    /// Holds 2 normally. TalentLannon raises it to 6 while the camera is zoomed in and sets it back
    /// to 2 when zooming out.
    /// </summary>
    public float zoomLightRangeBonus = 2f;

    /// <summary>
    /// Cached once in Start. If Tracker.ST.uiController is replaced later, this reference keeps
    /// pointing at the old controller.
    /// </summary>
    UIController uiController;
    /// <summary>
    /// Obstructions and Ceiling layers. TalentBhulown uses this mask to decide which enemies have a
    /// clear line to the player.
    /// </summary>
    public int blockMask;
    /// <summary>
    /// Filled in Start with MinorObstructions, Obstructions and Ceiling.
    /// </summary>
    public int minorBlockMask;
    /// <summary>
    /// Set to 10 by TalentDimas.
    /// </summary>
    public float oreBoostTimer = 0;

    void Awake()
    {
        // Awake runs before any Start, so the sense mask is ready before other components start.
        this.senseBlockMask = LayerMask.GetMask("Ignore Raycast");
    }

    public void Start()
    {
        // Start also builds the two block masks below from layer names. A layer name missing from
        // the project adds no bits to the mask.
        this.uiController = Tracker.ST.uiController;
        this.minorBlockMask = LayerMask.GetMask(new string[]
        {
            "MinorObstructions",
            "Obstructions",
            "Ceiling"
        });
        this.blockMask = LayerMask.GetMask(new string[]
        {
            "Obstructions",
            "Ceiling"
        });
    }

    /// <summary>
    /// Entry point for the ability button. The checks below return without spending the charge if
    /// any of these is true: a combat cutscene is running, the scroll panel or input panel is open,
    /// dialogue is open, all clicking is disabled, the charge is below 10, or the stash is open.
    /// </summary>
    public void ChooseTalent()
    {
        if (SceneController.sceneController.cutsceneWithCombat) {
            return;
        }
        if (Tracker.ST.uiController.scrollController.gameObject.activeSelf) {
            return;
        }
        if (SceneController.sceneController.dialogueOpen)
        {
            return;
        }
        if (SceneController.sceneController.disableAllClicking)
        {
            return;
        }
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
        {
            return;
        }
        // 10 is the full charge. TalentLannon leaves the ticker at 9.5, so after its zoom-in only
        // 0.5 more is needed before the zoom-out press passes this check.
        if ((double)Tracker.ST.playerController.abilityTicker < 10.0)
        {
            return;
        }
        if (Tracker.ST.uiController.stashIsOpen)
        {
            return;
        }
        // The charge is spent and the button shows its waiting sprite before the talent runs. Both
        // stay spent even if the talent itself returns early, as TalentMerewen and TalentLaszra
        // can.
        Tracker.ST.playerController.abilityTicker = 0f;
        this.uiController.abilityButtonImage.sprite = this.uiController.specialWaiting;
        // The method is found by name on this component. For example, a leader whose name is
        // "Arbo" calls TalentArbo. If no method matches, Unity only logs an error and no talent
        // runs.
        Invoke("Talent" + Tracker.ST.partyController.partyMembers[0].name, 0f);
        Tracker.ST.gameVariables.tutorialObject = Tracker.ST.uiController.talentCenter;
    }

    /// <summary>
    /// Works as a toggle based on cameraIsZoomed. The first press zooms in and tints the fog mask,
    /// and the next press zooms back out to the player's zoom setting.
    /// </summary>
    public void TalentLannon()
    {
        if (!Tracker.ST.cameraController.cameraIsZoomed)
        {
            // 4 × 1.5 = 6 while zoomed, compared with the default of 2.
            this.zoomLightRangeBonus = 4f * 1.5f;
            // Any zoom still in progress is stopped first, so two zoom coroutines do not drive the
            // camera at the same time.
            if (Tracker.ST.cameraController.zoomCoroutine != null)
            {
                base.StopCoroutine(Tracker.ST.cameraController.zoomCoroutine);
            }
            Tracker.ST.cameraController.zoomCoroutine = Tracker.ST.cameraController.ZoomToNewPosition(1.25f, 1.25f, false);
            base.StartCoroutine(Tracker.ST.cameraController.zoomCoroutine);
            Tracker.ST.cameraController.cameraIsZoomed = true;
            // Refunds most of the charge, leaving 0.5 before ChooseTalent will allow the zoom-out.
            Tracker.ST.playerController.abilityTicker = 9.5f;
            // When there is humidity, the fog mask's first four children are shown in white with
            // alpha equal to the humidity level. For example, a humidity of 0.4 gives Color(1, 1,
            // 1, 0.4). At zero humidity they are left as they are.
            if ((double)SceneController.sceneController.humidtyLevel > 0.0)
            {
                this.uiController.fogMaskRenderer.transform.GetChild(0).gameObject.SetActive(true);
                this.uiController.fogMaskRenderer.transform.GetChild(1).gameObject.SetActive(true);
                this.uiController.fogMaskRenderer.transform.GetChild(2).gameObject.SetActive(true);
                this.uiController.fogMaskRenderer.transform.GetChild(3).gameObject.SetActive(true);
                this.uiController.fogMaskRenderer.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, SceneController.sceneController.humidtyLevel);
                this.uiController.fogMaskRenderer.transform.GetChild(1).gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, SceneController.sceneController.humidtyLevel);
                this.uiController.fogMaskRenderer.transform.GetChild(2).gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, SceneController.sceneController.humidtyLevel);
                this.uiController.fogMaskRenderer.transform.GetChild(3).gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, SceneController.sceneController.humidtyLevel);
                return;
            }
        }
        else
        {
            // Zooming out also stops the stored zoom coroutine first, then restores the zoom to
            // settingsController.trueZoomValue.
            StopCoroutine(Tracker.ST.cameraController.zoomCoroutine);
            Tracker.ST.cameraController.zoomCoroutine = Tracker.ST.cameraController.ZoomToNewPosition(Tracker.ST.settingsController.trueZoomValue, 3f, false);
            StartCoroutine(Tracker.ST.cameraController.zoomCoroutine);
            Tracker.ST.cameraController.cameraIsZoomed = false;
            this.zoomLightRangeBonus = 2f;
        }
    }

    /// <summary>
    /// Arbo's dig talent. It refuses, with a dialogue sound, when the cast at the player's rounded
    /// tile position hits any of the listed layers. Otherwise it stops the player and starts
    /// TalentArboCycle. This mask includes "Holding", which the per-step mask in TalentArboStep
    /// does not.
    /// </summary>
    public void TalentArbo()
    {
        int checkMask = LayerMask.GetMask(new string[]
        {
            "Obstructions",
            "Ceiling",
            "MinorObstructions",
            "Gates",
            "Holding",
            "TransparentFX",
            "HeroBlocker"
        });
        // The position is rounded to the nearest whole tile before casting. The result is kept in
        // hit, and only this cast decides whether the talent goes ahead.
        this.hit = Physics2D.Raycast(Vector2Int.RoundToInt(Tracker.ST.player.transform.position), Vector3.forward, 5f, checkMask);
        // This second cast uses the unrounded position and only writes a log line. It does not
        // affect the outcome.
        if (Physics2D.Raycast((Vector2)Tracker.ST.player.transform.position, Vector3.forward, 5f, checkMask).collider != null)
        {
            print("Stuck! Arbo will help!");
        }
        if (this.hit.collider != null)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.dialogueSounds[1], 1f * Tracker.ST.settingsController.masterSoundVolume);
            return;
        }
        // Player movement stops before the scripted steps, so manual walking does not compete with
        // the wandering moves.
        Tracker.ST.playerController.StopPlayerMovement(true, false);
        StartCoroutine(TalentArboCycle());
    }

    /// <summary>
    /// Arbo's dig: two wander-and-dig steps, then a walk to the closest buried stash or toggle
    /// within 8 units and dig it up. If nothing buried is near, there is a chance a new buried
    /// stash is created. Clicking stays disabled until the very end, and the early exit on combat
    /// switches clicking and searching back on first.
    /// </summary>
    public IEnumerator TalentArboCycle()
    {
        // Both flags stay set for the whole cycle. They are cleared at the end, or just before the
        // early combat exit.
        SceneController.sceneController.clickingDeactivated = true;
        SceneController.sceneController.searching = true;
        PlayerController playerController = Tracker.ST.playerController;
        // Two rounds. Each round steps to one random free neighbouring tile, waits 0.5 s for the
        // walk, then plays the dig animation and sound for 0.9 s. The animation speed is 3.5 / 3 ≈
        // 1.17.
        for (int i = 0; i < 2; i++)
        {
            TalentArboStep();
            Tracker.ST.playerController.currentlyMoving = true;
            yield return new WaitForSeconds(0.5f);
            playerController.moveSpeed = 3.5f;
            playerController.anim.speed = playerController.moveSpeed / 3f;
            playerController.anim.SetFloat("MoveX", 0f);
            playerController.anim.SetBool("Working", true);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.diggingDirt[0], 1f * Tracker.ST.settingsController.masterSoundVolume);
            yield return new WaitForSeconds(0.9f);
            playerController.anim.SetBool("Working", false);
        }

        StashController chosenStashController = new StashController();
        GameObject chosenStash = null;
        ToggleController chosenToggleController = new ToggleController();
        GameObject chosenToggle = null;
        // A single radius of 8 is shared by the stash and toggle searches. A toggle is picked only
        // if it is closer than the nearest stash found so far. For example, with a stash at 5
        // units, a toggle at 6 is ignored but a toggle at 3 is chosen, and the stash stays chosen
        // as well.
        float closestDistance = 8f;

        List<ToggleController> returnedToggleControllers = new List<ToggleController>();
        List<StashController> stashControllers = new List<StashController>();
        List<GameObject> nearbyStash = new List<GameObject>();

        List<GameObject> nearbyToggles = new List<GameObject>();

        // nearbyStashController and nearbyStashes are read as parallel lists by index. Only buried
        // entries are copied, and they are added in pairs so stashControllers[k] still matches
        // nearbyStash[k].
        for (int j = 0; j < SceneController.sceneController.nearbyStashController.Count; j++) {
            if (SceneController.sceneController.nearbyStashController[j].stashBase.buried) {
                stashControllers.Add(SceneController.sceneController.nearbyStashController[j]);
                nearbyStash.Add(SceneController.sceneController.nearbyStashes[j]);
            }
        }

        for (int k = 0; k < stashControllers.Count; k++) {
            print("Checking buried stashesd");
            float checkdistance = Vector2.Distance(Tracker.ST.player.transform.position, nearbyStash[k].transform.position);
            if (checkdistance < closestDistance) {
                print("new shortest stash distance: " + checkdistance.ToString());
                closestDistance = checkdistance;
                chosenStashController = stashControllers[k];
                chosenStash = nearbyStash[k];
            }
        }


        // The toggle lists are filtered the same way, keeping returnedToggleControllers and
        // nearbyToggles paired by index.
        for (int l = 0; l < SceneController.sceneController.nearbyToggleController.Count; l++) {
            if (SceneController.sceneController.nearbyToggleController[l].toggleBase.buried) {
                returnedToggleControllers.Add(SceneController.sceneController.nearbyToggleController[l]);
                nearbyToggles.Add(SceneController.sceneController.nearbyToggles[l]);
            }
        }


        for (int m = 0; m < returnedToggleControllers.Count; m++) {
            print("Checking buried toggles");
            float checkDistance = Vector2.Distance(Tracker.ST.player.transform.position, nearbyToggles[m].transform.position);
            if (checkDistance < closestDistance) {
                print("new shortest toggle distance: " + checkDistance.ToString());
                closestDistance = checkDistance;
                chosenToggleController = returnedToggleControllers[m];
                chosenToggle = nearbyToggles[m];
                print("chosen toggle: " + nearbyToggles[m].name);
            }
        }

        // 100 lies well outside the 8-unit radius, so a side with nothing chosen loses the
        // comparison below. For example, a stash at 5 with no toggle gives 5 against 100, and the
        // stash wins.
        float toggleDistance = 100f;
        float stashDistance = 100f;

        if (chosenToggle != null) {
            toggleDistance = Vector2.Distance(Tracker.ST.player.transform.position, chosenToggle.transform.position);
        }
        if (chosenStash != null) {
            stashDistance = Vector2.Distance(Tracker.ST.player.transform.position, chosenStash.transform.position);
        }


        GameObject closestObject;

        // A tie goes to the stash, because the comparison uses <=.
        if (stashDistance <= toggleDistance && chosenStash != null) {
            closestObject = chosenStash;
        }
        else {
            closestObject = chosenToggle;
        }



        // Nothing buried lies within 8 units. Arbo takes one more step, then may create a new
        // buried stash where that step lands.
        if (chosenStash == null && chosenToggle == null) {
            Vector3 stepPosition = TalentArboStep();
            if (SceneController.sceneController.inCombat) {
                // This exits early, so clickingDeactivated and searching are cleared here first.
                SceneController.sceneController.clickingDeactivated = false;
                SceneController.sceneController.searching = false;
                yield break;
            }
            // Random.Range with integers excludes its upper bound, so the roll is 1 to 100. With a
            // modDigChance of 0, rolls of 91–100 succeed (10 in 100). With 5, rolls of 86–100
            // succeed (15 in 100).
            if (UnityEngine.Random.Range(1, 101) + Tracker.ST.partyController.allCharacterStats[Parser.GetHeroNum(Tracker.ST.database._heroBase, "Arbo")].modDigChance > 90f) {
                chosenStashController = this.CreateBuriedStash(stepPosition, this.GenerateBuriedStashName());
                GameObject newStash = chosenStashController.gameObject;
                chosenStash = newStash;
                closestObject = chosenStash;
            }
        }
        // Stash path. Reachability is tested in both directions, player to stash and stash to
        // player, and either passing is enough to start walking.
        if (closestObject == chosenStash && chosenStashController.stashBase.buried) {
            if (GF.TestRun(false, Tracker.ST.player.transform.position, chosenStash.transform.position, playerController.myEntityController, 99) || GF.TestRun(false, chosenStash.transform.position, Tracker.ST.player.transform.position, playerController.myEntityController, 99)) {
                print("I can go to this stash!");
                playerController.clickPointFloat = chosenStash.transform.position;
                playerController.moveToTalk = false;
                playerController.GoToLocation(true);
                Vector3 destination = chosenStash.transform.position;
                // z is set to -1 so the comparison below matches the player's position. Unity's
                // Vector3 equality is approximate, so the wait loop ends once the player lands on
                // the tile or combat starts, checking every 0.01 s.
                destination[2] = -1f;
                while (playerController.transform.position != destination && !SceneController.sceneController.inCombat) {
                    print("destination: " + destination);
                    yield return new WaitForSeconds(0.01f);
                }
                playerController.moveSpeed = 3.5f;
                playerController.anim.speed = playerController.moveSpeed / 3f;
                playerController.anim.SetFloat("MoveX", 0f);
                playerController.anim.SetBool("Working", true);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.diggingDirt[0], 1f * Tracker.ST.settingsController.masterSoundVolume);
                yield return new WaitForSeconds(1f);
                playerController.anim.SetBool("Working", false);
                // Digging up happens only if combat did not start and the stash's GameObject still
                // exists. It is unburied and opened, its inventory is checked, and it becomes the
                // tutorial object.
                if (!SceneController.sceneController.inCombat && chosenStashController.gameObject) {
                    chosenStashController.stashBase.buried = false;
                    Tracker.ST.gameVariables.tutorialObject = chosenStash;
                    chosenStashController.stashBase.open = true;
                    chosenStashController.CheckChestInventory(chosenStashController.stashBase);
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[1], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
                }
            }
        }
        // Toggle path. It mirrors the stash path, but ends by setting codeInput and calling
        // OnMouseDown then OnMouseUp to act like a click, the same way CheckForBuriedToggle does.
        if (closestObject != null && closestObject == chosenToggle && chosenToggleController.toggleBase.buried) {
            if (GF.TestRun(false, Tracker.ST.player.transform.position, chosenToggle.transform.position, playerController.myEntityController, 99) || GF.TestRun(false, chosenToggle.transform.position, Tracker.ST.player.transform.position, playerController.myEntityController, 99)) {
                print("I can go to this toggle!");
                playerController.clickPointFloat = chosenToggle.transform.position;
                playerController.moveToTalk = false;
                playerController.GoToLocation(true);
                Vector3 destination = chosenToggle.transform.position;
                destination[2] = -1f;
                while (playerController.transform.position != destination && !SceneController.sceneController.inCombat) {
                    yield return new WaitForSeconds(0.01f);
                }
                playerController.moveSpeed = 3.5f;
                playerController.anim.speed = playerController.moveSpeed / 3f;
                playerController.anim.SetFloat("MoveX", 0f);
                playerController.anim.SetBool("Working", true);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.diggingDirt[0], 1f * Tracker.ST.settingsController.masterSoundVolume);
                yield return new WaitForSeconds(1f);
                playerController.anim.SetBool("Working", false);
                if (!SceneController.sceneController.inCombat) {
                    chosenToggleController.toggleBase.buried = false;
                    chosenToggleController.codeInput = true;
                    chosenToggleController.OnMouseDown();
                    chosenToggleController.OnMouseUp();
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[1], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
                }
            }
        }
        // Clears the cycle's flags and restores move speed 3.5. Animation speed becomes 3.5 / 3.5
        // = 1, unlike the 3.5 / 3 used during digging.
        SceneController.sceneController.clickingDeactivated = false;
        SceneController.sceneController.searching = false;
        Tracker.ST.playerController.moveSpeed = 3.5f;
        Tracker.ST.playerController.anim.speed = Tracker.ST.playerController.moveSpeed / 3.5f;
        yield break;
    }

    /// <summary>
    /// Moves the player one tile to a random free neighbour and returns the position that
    /// GF.ActivateWandering reports. TalentArboCycle uses that position when it creates a new
    /// stash.
    /// </summary>
    public Vector3 TalentArboStep() {
        print("Taking Step");
        int checkMask = LayerMask.GetMask(new string[] {
            "Obstructions",
            "Ceiling",
            "MinorObstructions",
            "Gates",
            "TransparentFX",
            "HeroBlocker"
        });
        PlayerController playerController = Tracker.ST.playerController;
        // Range 1 asks for the tiles directly around the player's rounded position. A tile is kept
        // only if a linecast to it hits none of the listed layers.
        List<Vector2> freeTiles = this.GetFreeTiles(Tracker.ST.player.transform.position, 1, checkMask);
        // The loop walks backwards so RemoveAt does not shift entries that have not been visited
        // yet. Tiles whose position exactly equals a child of stashContainer are dropped, so Arbo
        // does not step onto an existing stash.
        for (int i = freeTiles.Count - 1; i > -1; i--) {
            // If combat starts during filtering, the step returns Vector3.zero without moving.
            // TalentArboCycle then checks inCombat and exits.
            if (SceneController.sceneController.inCombat) {
                return Vector3.zero;
            }
            for (int j = 0; j < SceneController.sceneController.stashContainer.transform.childCount; j++) {
                if (freeTiles[i] == (Vector2)SceneController.sceneController.stashContainer.transform.GetChild(j).transform.position) {
                    freeTiles.RemoveAt(i);
                    break;
                }
            }
        }
        // Random removals trim the list to a single tile. An empty list stays empty.
        while (freeTiles.Count > 1) {
            freeTiles.RemoveAt(UnityEngine.Random.Range(0, freeTiles.Count));
        }
        // Walking pace 2.5 with animation speed 2.5 / 3 ≈ 0.83.
        playerController.moveSpeed = 2.5f;
        playerController.anim.speed = playerController.moveSpeed / 3f;
        Vector3 result = GF.ActivateWandering(playerController.movementList, freeTiles, playerController.walkCounter, playerController.anim, playerController.pos);
        // walkCounter becomes the number of tiles handed over, 0 or 1.
        playerController.walkCounter = freeTiles.Count;

        return result;
    }

    /// <summary>
    /// Runs only when the scene lists exits and the location state's name is "Underground" or
    /// "Indoor". StartCoroutine runs the coroutine up to its first yield at once, so the path
    /// search finishes before the sound plays.
    /// </summary>
    public void TalentMerewen()
    {
        if (SceneController.sceneController.exitList.Count == 0)
        {
            return;
        }
        if (Tracker.ST.dayNightController.m_locationState.ToString() != "Underground" && Tracker.ST.dayNightController.m_locationState.ToString() != "Indoor")
        {
            return;
        }
        base.StartCoroutine(TalentMerewenIE());
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[25], 0.75f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Highlights in blue a path from the player to each active exit within 50 units whose parent
    /// is also active. All paths come from one FindAllPaths call that targets every exit tile at
    /// once.
    /// </summary>
    public IEnumerator TalentMerewenIE()
    {
        HashSet<Vector2Int> targetsToFind = new HashSet<Vector2Int>();
        List<GameObject> exits = new List<GameObject>();
        foreach (GameObject exit in SceneController.sceneController.exitList)
        {
            if (exit.activeSelf && exit.transform.parent.gameObject.activeSelf && Vector2.Distance(Tracker.ST.player.transform.position, exit.transform.position) <= 50f)
            {
                // Targets are rounded tile positions. Two exits on the same tile share one entry
                // in the set, but each still gets its own highlight below.
                targetsToFind.Add(Vector2Int.RoundToInt(exit.transform.position));
                exits.Add(exit);
            }
        }
        Dictionary<Vector2Int, FindPathing.PathInfo> allPaths = Tracker.ST.gameVariables.findPaths.FindAllPaths(Tracker.ST.playerController.myEntityController.entityStats, Vector2Int.RoundToInt(Tracker.ST.player.transform.position), null, false, false, targetsToFind);
        // The frame waits in this loop spread the highlighting over many frames instead of doing
        // it all in one.
        for (int i = 0; i < exits.Count; i++)
        {
            yield return new WaitForEndOfFrame();
            List<Vector2Int> newPath = new List<Vector2Int>();
            List<Vector2Int> newPath2 = new List<Vector2Int>();
            // If the exit tile itself is reachable, that path is highlighted directly.
            if (allPaths.ContainsKey(Vector2Int.RoundToInt(exits[i].transform.position)))
            {
                newPath = allPaths[Vector2Int.RoundToInt(exits[i].transform.position)].path;
                yield return new WaitForEndOfFrame();
                List<Vector2> highlightTiles = new List<Vector2>();
                for (int j = 0; j < newPath.Count; j++)
                {
                    highlightTiles.Add(newPath[j]);
                }
                GF.MakeHighlightPath(highlightTiles, true, Color.blue);
            }
            else
            {
                // If the exit tile has no path, the shortest non-empty path to any tile adjacent
                // to the exit is used. 9999 acts as the starting "no path yet" length. If no
                // neighbour has a path, nothing is drawn for that exit.
                List<Vector2> adjacentTiles = GF.GetAdjacentTiles(Tracker.ST.playerController, exits[i].transform.position, false);
                int shortestLength = 9999;
                for (int k = 0; k < adjacentTiles.Count; k++)
                {
                    if (allPaths.ContainsKey(Vector2Int.RoundToInt(adjacentTiles[k])))
                    {
                        newPath2 = allPaths[Vector2Int.RoundToInt(adjacentTiles[k])].path;
                        if (newPath2.Count > 0 && newPath2.Count < shortestLength)
                        {
                            shortestLength = newPath2.Count;
                            newPath = newPath2;
                        }
                    }
                    yield return new WaitForEndOfFrame();
                }
                if (newPath.Count > 0)
                {
                    List<Vector2> highlightTiles = new List<Vector2>();
                    for (int l = 0; l < newPath.Count; l++)
                    {
                        highlightTiles.Add(newPath[l]);
                    }
                    GF.MakeHighlightPath(highlightTiles, true, Color.blue);
                }
                yield return new WaitForEndOfFrame();
            }
        }
        yield break;
    }

    /// <summary>
    /// First phase of Rycard's tracking. It fills the character select menu with monster choices,
    /// and TalentRycardPhase2 runs when one of them is picked.
    /// </summary>
    public void TalentRycard()
    {
        Tracker.ST.partyController.PopulateMonsterChoicesRycard();
    }

    /// <summary>
    /// Clears earlier tracks, closes the choice menu, restores clicking and normal time scale, then
    /// starts tracking the chosen monster.
    /// </summary>
    public void TalentRycardPhase2(GameObject buttonName)
    {
        for (int i = Tracker.ST.mapController.tracks.Count - 1; i > -1; i--)
        {
            Destroy(Tracker.ST.mapController.tracks[i]);
        }
        // Walks backwards and removes every menu child after index 3. The first four children are
        // kept.
        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }
        // The monster name is the third '/'-separated part of the button's name. A name with fewer
        // than three parts makes nameParts[2] throw.
        string[] nameParts = buttonName.name.Split('/', System.StringSplitOptions.None);
        Tracker.ST.uiController.charSelectMenu.gameObject.SetActive(false);
        SceneController.sceneController.clickingDeactivated = false;
        SceneController.sceneController.disableAllClicking = false;
        Time.timeScale = 1f;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[14], 0.75f * Tracker.ST.settingsController.masterSoundVolume);
        Tracker.ST.playerController.upClickDamper = 2;
        StartCoroutine(TalentRycardIE(nameParts[2]));
        print("Resetting Buttons from Rycard Ability");
        Tracker.ST.database.ResetHighlightButtons();
    }

    /// <summary>
    /// Drops a trail of crumbs along the path to each matching monster within 50 units. Matching
    /// means active, not flying, and with the chosen name contained in the entity's name. Matching
    /// is a case-sensitive substring test, so a shorter name can match several kinds of monster.
    /// </summary>
    public IEnumerator TalentRycardIE(string monsterName)
    {
        Tracker.ST.mapController.trackingList.Clear();
        float pathSectionAngle = 0f;
        HashSet<Vector2Int> targetsToFind = new HashSet<Vector2Int>();
        List<GameObject> entities = new List<GameObject>();
        List<Vector2Int> newPath = new List<Vector2Int>();
        for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++)
        {
            // Unity's == null is used, so destroyed entities in allEntities are skipped as well as
            // null entries.
            if (!(SceneController.sceneController.allEntities[i] == null))
            {
                if (SceneController.sceneController.allEntities[i].gameObject.activeSelf && SceneController.sceneController.allEntities[i].name.Contains(monsterName) && !SceneController.sceneController.allEntities[i].entityStats.isFlying && Vector2.Distance(SceneController.sceneController.allEntities[i].transform.position, Tracker.ST.player.transform.position) <= 50f)
                {
                    targetsToFind.Add(Vector2Int.RoundToInt(SceneController.sceneController.allEntities[i].transform.position));
                    entities.Add(SceneController.sceneController.allEntities[i].gameObject);
                }
            }
        }
        // One path search covers all target tiles. A monster with no path in the result gets no
        // trail.
        Dictionary<Vector2Int, FindPathing.PathInfo> allPaths = Tracker.ST.gameVariables.findPaths.FindAllPaths(Tracker.ST.playerController.myEntityController.entityStats, Vector2Int.RoundToInt(Tracker.ST.player.transform.position), null, false, false, targetsToFind);

        for (int i = 0; i < entities.Count; i++)
        {
            yield return new WaitForEndOfFrame();
            if (!(entities[i] == null) && !(newPath == null) && allPaths.ContainsKey(Vector2Int.RoundToInt(entities[i].transform.position)))
            {
                newPath = allPaths[Vector2Int.RoundToInt(entities[i].transform.position)].path;
                if (newPath.Count > 0)
                {
                    for (int j = 0; j < newPath.Count; j++)
                    {
                        // Each crumb joins mapController.trackingList. myIndex is the 1-based
                        // number of the monster it leads to, so crumbs for different monsters can
                        // be told apart.
                        WaypointChecker waypointChecker = GF.DropTrail((Vector2)newPath[j], Color.white, 999, 1f, false);
                        waypointChecker.trail = true;
                        Tracker.ST.mapController.trackingList.Add(waypointChecker);
                        waypointChecker.myIndex = i + 1;
                        // The first crumb of a path keeps the prefab's rotation. For example, with
                        // the previous tile at (3,5) and the current tile at (4,5), atan2(0, -1)
                        // gives 180°, so the crumb is rotated by 270°.
                        if (j != 0)
                        {
                            // Points each crumb from the current tile back toward the previous
                            // one. Mathf.Rad2Deg converts radians to degrees, and the +90 lines the
                            // sprite's own forward up with the path.
                            pathSectionAngle = Mathf.Atan2(newPath[j - 1].y - newPath[j].y, (float)(newPath[j - 1].x - newPath[j].x)) * Mathf.Rad2Deg;
                            waypointChecker.transform.Rotate(0f, 0f, pathSectionAngle + 90f);
                        }
                        yield return new WaitForEndOfFrame();
                    }
                }
                yield return new WaitForEndOfFrame();
            }
        }
        yield break;
    }

    /// <summary>
    /// Frightens every non-petrified nearby entity within 4 units for TemporaryFear(3, 3) and stops
    /// its pursuit. The fear coroutines run on this component, not on the entities.
    /// </summary>
    public void TalentGallitzin()
    {
        for (int i = 0; i < SceneController.sceneController.nearbyEntityController.Count; i++)
        {
            if (!SceneController.sceneController.nearbyEntityController[i].entityState.petrified && Vector2.Distance(Tracker.ST.player.transform.position, SceneController.sceneController.nearbyEntityController[i].transform.position) <= 4f)
            {
                StartCoroutine(SceneController.sceneController.nearbyEntityController[i].TemporaryFear(3f, 3f));
                SceneController.sceneController.nearbyEntityController[i].entityState.pursuing = false;
            }
        }
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[1], 0.75f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Works as a toggle on the light material's "_AmIInCombat" value. A positive value is switched
    /// off to 0. Otherwise it is set to 5 − 4 × humidity: humidity 0 gives 5, 0.5 gives 3, and 1
    /// gives 1.
    /// </summary>
    public void TalentAirendal()
    {
        if (Tracker.ST.cameraController.lightRenderMaterial.GetFloat("_AmIInCombat") > 0f)
        {
            Tracker.ST.cameraController.lightRenderMaterial.SetFloat("_AmIInCombat", 0f);
            return;
        }
        Tracker.ST.cameraController.lightRenderMaterial.SetFloat("_AmIInCombat", 5f - 4f * SceneController.sceneController.humidtyLevel);
    }

    /// <summary>
    /// Starts the wake-up coroutine below.
    /// </summary>
    public void TalentOldGallitzin()
    {
        base.StartCoroutine(TalentOldGallitzenIE());
    }

    /// <summary>
    /// After the sound and a 0.25 s delay, every nearby monster that can be forced awake is woken,
    /// alerted for 4, unhidden, faded in, and has its shadow renderer turned on.
    /// </summary>
    public IEnumerator TalentOldGallitzenIE()
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[25], 1f * Tracker.ST.settingsController.masterSoundVolume);
        yield return new WaitForSeconds(0.25f);
        for (int i = 0; i < SceneController.sceneController.nearbyEntityController.Count; i++)
        {
            if (SceneController.sceneController.nearbyEntityController[i].isMonster && SceneController.sceneController.nearbyEntityController[i].entityState.canBeForcedAwake)
            {
                SceneController.sceneController.nearbyEntityController[i].WakeUp();
                SceneController.sceneController.nearbyEntityController[i].alertTimer = 4f;
                SceneController.sceneController.nearbyEntityController[i].entityState.hidden = false;
                if (SceneController.sceneController.nearbyEntityController[i].isMonster)
                {
                    base.StartCoroutine(SceneController.sceneController.nearbyEntityController[i].Fade(2f, 1f, SceneController.sceneController.nearbyEntityController[i].mySpriteRenderer.color.a));
                    SceneController.sceneController.nearbyEntityController[i].entityShadows.mySpriteRenderer.enabled = true;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Sets the player's dontWakeTimer to 5 and gives each party member the "ShioneTalent" buff on
    /// mana and health regeneration. partyMembers[i] is paired with allCharacterCC[i] by index, so
    /// the two lists must line up.
    /// </summary>
    public void TalentShione()
    {
        Tracker.ST.playerController.dontWakeTimer = 5f;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.musicSounds[0], 1f * Tracker.ST.settingsController.masterSoundVolume);
        List<string> boostedStats = new List<string>();
        boostedStats.Add("modManaRegen");
        boostedStats.Add("modHealthRegen");
        for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
        {
            base.StartCoroutine(Tracker.ST.randomEffectController.AttachEffect(Tracker.ST.partyController.partyMembers[i], Tracker.ST.partyController.allCharacterCC[i], 3f, boostedStats, "ShioneTalent", 0, 9999, "buff_music", 2, 1));
        }
    }

    /// <summary>
    /// Leaves stealth first if the player is hidden, then taunts nearby enemies through the
    /// coroutine below.
    /// </summary>
    public void TalentBhulown()
    {
        if (Tracker.ST.playerController.myEntityController.entityState.hidden)
        {
            Tracker.ST.playerController.ToggleStealth(false);
        }
        StartCoroutine(TalenBhulownDelay());
    }

    /// <summary>
    /// hideValue is lowered to -100 for the rest of this frame while enemies are taunted, then
    /// restored to its saved value. Pursuit coroutines started here run up to their first yield at
    /// once, so they read the lowered value.
    /// </summary>
    public IEnumerator TalenBhulownDelay()
    {
        float startHideValue = Tracker.ST.playerController.myEntityController.hideValue;
        Tracker.ST.playerController.myEntityController.hideValue = -100f;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[9], 0.75f * Tracker.ST.settingsController.masterSoundVolume);
        for (int i = 0; i < SceneController.sceneController.nearbyEntityController.Count; i++)
        {
            // Only enemies that are not townsfolk, not petrified and not asleep, with no
            // Obstructions or Ceiling collider between them and the player, are taunted.
            if (!SceneController.sceneController.nearbyEntityController[i].isTownsfolk && !SceneController.sceneController.nearbyEntityController[i].entityState.petrified && !SceneController.sceneController.nearbyEntityController[i].entityState.sleeping && Physics2D.Linecast(Tracker.ST.player.transform.position, SceneController.sceneController.nearbyEntityController[i].transform.position, blockMask).collider == null)
            {
                SceneController.sceneController.nearbyEntityController[i].alertTimer = 4f;
                SceneController.sceneController.nearbyEntityController[i].taunted = true;
                StartCoroutine(SceneController.sceneController.nearbyEntityController[i].InitiatePursuitAttention("Attention2", true));
            }
        }
        yield return new WaitForEndOfFrame();
        Tracker.ST.playerController.myEntityController.hideValue = startHideValue;
        // The alert sound plays 0.3 s after the taunt.
        yield return new WaitForSeconds(0.3f);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.alertSounds[0], 1f * Tracker.ST.settingsController.masterSoundVolume);
        yield break;
    }

    public void TalentDimas()
    {
        // Sets the ore boost timer to 10 and plays a spell sound.
        this.oreBoostTimer = 10f;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[0], 0.75f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Points toward runes. A child of the rune container with no children of its own gets a
    /// pointer to itself, and a child that has children gets one pointer per grandchild. All
    /// pointers use a 30-unit cap. Every rune symbol is then enabled and tinted cyan. Nothing
    /// happens if the container is missing.
    /// </summary>
    public void TalentLaszra()
    {
        List<Vector3> exitPositions = new List<Vector3>();
        if (SceneController.sceneController.containerDataHandler.runeContainerTransform == null) {
            return;
        }
        for (int i = 0; i < SceneController.sceneController.containerDataHandler.runeContainerTransform.childCount; i++) {
            if (SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(i).childCount == 0) {
                this.GenerateDirectionalPointer(exitPositions, SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(i).gameObject, new Vector3(1f, 1f, 1f), 30f);
            }
            for (int j = 0; j < SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(i).childCount; j++) {
                this.GenerateDirectionalPointer(exitPositions, SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(i).GetChild(j).gameObject, new Vector3(1f, 1f, 1f), 30f);
            }
        }
        for (int k = 0; k < SceneController.sceneController.runeSymbols.Count; k++) {
            SceneController.sceneController.runeSymbols[k].enabled = true;
            SceneController.sceneController.runeSymbols[k].objectAlpha = new Color(0f, 1f, 1f, 1f);
        }
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[0], 0.75f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// The start position is rounded to whole tiles first, so a fractional player position is
    /// tested from the centre of its tile. A spiral tile is free when a linecast from the start to
    /// it hits nothing in checkMask. This overwrites the shared hit field.
    /// </summary>
    public List<Vector2> GetFreeTiles(Vector2 startPos, int range, int checkMask)
    {
        startPos[0] = Mathf.RoundToInt(startPos[0]);
        startPos[1] = Mathf.RoundToInt(startPos[1]);
        List<Vector2> spiralNum = GF.GetSpiralNum(range, startPos[0], startPos[1], 0, true, false);
        List<Vector2> freeTiles = new List<Vector2>();
        for (int i = 0; i < spiralNum.Count; i++)
        {
            hit = Physics2D.Linecast(startPos, spiralNum[i], checkMask);
            if (hit.collider == null)
            {
                freeTiles.Add(spiralNum[i]);
            }
        }
        return freeTiles;
    }

    /// <summary>
    /// Appends the exit's position to exitPositions, and the checks below use that last entry. The
    /// pointer spawns at the player and is kept only when the exit is within range and not blocked.
    /// Otherwise it is destroyed at once.
    /// </summary>
    public void GenerateDirectionalPointer(List<Vector3> exitPositions, GameObject exit, Vector3 spellWidth, float senseCap)
    {
        exitPositions.Add(exit.transform.position);
        GameObject pointer = UnityEngine.Object.Instantiate<GameObject>((Resources.Load("Prefabs/Spells/scanner_1-1") as GameObject), Tracker.ST.player.transform.position, Quaternion.identity);
        SpriteRenderer spriteRenderer = pointer.GetComponent<SpriteRenderer>();
        float distTo = Vector2.Distance(pointer.transform.position, exitPositions[exitPositions.Count - 1]);

        // The range is senseLimit clamped to between 0 and senseCap. For example, a senseLimit of
        // 40 with cap 30 gives 30, and a negative senseLimit gives 0, which only an exit at
        // distance 0 passes.
        if (distTo <= Mathf.Clamp((float)SceneController.sceneController.senseLimit, 0f, senseCap))
        {
            print("In Range");
            // Exits closer than 5 units show cyan, and farther ones in range show red.
            if (distTo < 5f)
            {
                spriteRenderer.color = new Color(0f, 1f, 1f, 1f);
            }
            else
            {
                spriteRenderer.color = new Color(1f, 0f, 0f, 1f);
            }
            // Line of sight is tested against senseBlockMask, the "Ignore Raycast" layer set in
            // Awake.
            hit = Physics2D.Linecast(pointer.transform.position, exitPositions[exitPositions.Count - 1], this.senseBlockMask);
            if (hit.collider == null)
            {
                print("Not Blocked");
                // The angle is measured from the +x axis. For example, an exit straight above the
                // player gives 90°.
                float pointerAngle = Mathf.Atan2(exitPositions[exitPositions.Count - 1].y - pointer.transform.position.y, exitPositions[exitPositions.Count - 1].x - pointer.transform.position.x) * Mathf.Rad2Deg;
                pointer.transform.Rotate(0f, 0f, pointerAngle);
                // Dividing by timeScale keeps the fade in step with slowed time. For example, a
                // timeScale of 0.5 doubles fadeSpeed.
                pointer.GetComponent<FadeToNothing>().fadeSpeed /= Time.timeScale;
                pointer.transform.localScale = spellWidth;
                return;
            }
            print("LOS Blocked");
            UnityEngine.Object.Destroy(pointer.gameObject);
            return;
        }
        print("Not in Range");
        UnityEngine.Object.Destroy(pointer.gameObject);
    }

    /// <summary>
    /// Waits for the end of the frame before checking, so positions changed during this frame are
    /// already applied. The bool result is discarded.
    /// </summary>
    public IEnumerator CheckForStashDelayed()
    {
        yield return new WaitForEndOfFrame();
        this.CheckForBuriedStash();
        yield break;
    }

    /// <summary>
    /// Unburies only the first buried toggle found within 1 unit of the player and acts it out as a
    /// click, returning true. Returns false if there is none.
    /// </summary>
    public bool CheckForBuriedToggle()
    {
        print("Check for Buried Toggle");
        for (int i = 0; i < SceneController.sceneController.nearbyToggleController.Count; i++)
        {
            if (SceneController.sceneController.nearbyToggleController[i].toggleBase.buried && Vector2.Distance(Tracker.ST.player.transform.position, SceneController.sceneController.nearbyToggleController[i].transform.position) < 1f)
            {
                SceneController.sceneController.nearbyToggleController[i].toggleBase.buried = false;
                SceneController.sceneController.nearbyToggleController[i].codeInput = true;
                SceneController.sceneController.nearbyToggleController[i].OnMouseDown();
                SceneController.sceneController.nearbyToggleController[i].OnMouseUp();
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[1], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Relies on nearbyStashes[i] and nearbyStashController[i] describing the same stash. Only the
    /// first buried stash within 1 unit is opened, and its inventory is then checked.
    /// </summary>
    public bool CheckForBuriedStash()
    {
        print("Check for Buried Stash");
        for (int i = 0; i < SceneController.sceneController.nearbyStashController.Count; i++)
        {
            if (Vector2.Distance(Tracker.ST.player.transform.position, SceneController.sceneController.nearbyStashes[i].transform.position) < 1f && SceneController.sceneController.nearbyStashController[i].stashBase.buried)
            {
                SceneController.sceneController.nearbyStashController[i].stashBase.buried = false;
                SceneController.sceneController.nearbyStashController[i].stashBase.open = true;
                SceneController.sceneController.nearbyStashController[i].CheckChestInventory(SceneController.sceneController.nearbyStashController[i].stashBase);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[1], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sets "_AmIInCombat" back to 0, the off state of TalentAirendal's toggle.
    /// </summary>
    public void ResetTalents()
    {
        Tracker.ST.cameraController.lightRenderMaterial.SetFloat("_AmIInCombat", 0f);
    }

    /// <summary>
    /// The new stash is placed under stashContainer, which makes TalentArboStep skip its tile in
    /// later steps. Awake is called by hand after PrepNewStash, with noAwakeUntilReady already
    /// false, so that setup sees the prepared stash data.
    /// </summary>
    public StashController CreateBuriedStash(Vector3 createHere, string stashName)
    {
        GameObject stashObject = UnityEngine.Object.Instantiate<GameObject>(Resources.Load("Prefabs/Items/buried_stash_1") as GameObject, createHere, Quaternion.identity);
        stashObject.name = stashName;
        stashObject.transform.SetParent(SceneController.sceneController.stashContainer.transform);
        StashController stashController = stashObject.GetComponent<StashController>();
        stashController.stashBase.noAwakeUntilReady = false;
        stashController.PrepNewStash(1, SceneController.sceneController.sceneLevel, Tracker.ST.gameVariables.stashBuriedPotentials);
        stashController.Awake();
        return stashController;
    }

    /// <summary>
    /// Draws names from GF.GenerateDynamicName until one is not already used by a stash in
    /// thisScene.sceneStashes. Uniqueness is checked only against that list.
    /// </summary>
    public string GenerateBuriedStashName()
    {
        string value = "DynamicBuriedStash_";
        List<string> existingNames = new List<string>();
        for (int i = 0; i < SceneController.sceneController.thisScene.sceneStashes.Count; i++)
        {
            existingNames.Add(SceneController.sceneController.thisScene.sceneStashes[i].stashName);
        }
        value = GF.GenerateDynamicName("DynamicBuriedStash_");
        while (existingNames.Contains(value))
        {
            value = GF.GenerateDynamicName("DynamicBuriedStash_");
        }
        return value;
    }


    /// <summary>
    /// Runs Independant_Mover on this component, so the move continues even if the caller stops its
    /// own coroutines.
    /// </summary>
    public void TriggerJump(GameObject entity, string abilityName, float waitTime, float flySpeed, bool doJump, bool initiateAttack, Vector3 newPos, bool playSoundOnLand = false, AudioClip soundToPlay = null)
    {
        base.StartCoroutine(Independant_Mover(entity, abilityName, waitTime, flySpeed, doJump, initiateAttack, newPos, playSoundOnLand, soundToPlay));
    }
    /// <summary>
    /// Moves an entity to newPos, either along a curve when doJump is true or straight with a
    /// slowing speed. The landing sound plays afterwards if requested.
    /// </summary>
    public IEnumerator Independant_Mover(GameObject entity, string abilityName, float waitTime, float flySpeed, bool doJump, bool initiateAttack, Vector3 newPos, bool playSoundOnLand, AudioClip soundToPlay)
    {
        // Target z is set to -1, and the loop ends when the entity's position equals this target.
        newPos[2] = -1f;
        CombatController entityCC = entity.GetComponent<CombatController>();
        if (entityCC != null)
        {
            entityCC.trailRenderer.enabled = true;
        }
        GameObject mover = entity;
        // A plain helper object that stays at the start position. The curve is sampled from it, so
        // the start point does not change while the mover itself moves.
        GameObject moveProxy = new GameObject();
        Vector3 curveBend1 = mover.transform.position;
        Vector3 curveBend2 = newPos;
        // Both control points sit 1 unit above the start and the target, which gives the jump its
        // arc.
        curveBend1[1] = curveBend1[1] + 1f;
        curveBend2[1] = curveBend2[1] + 1f;
        moveProxy.transform.position = mover.transform.position;
        yield return new WaitForSeconds(waitTime);
        if (entityCC != null)
        {
            // The position fields are set to the target before the move begins, so anything
            // reading them sees the destination during the flight.
            entityCC.pos = newPos;
            entityCC.entityController.pos = newPos;
        }
        float tVar = 0f;
        // Sets how fast the curve parameter rises, between 2 and 4 per second. A distance of 0.5
        // gives 4, a distance of 1 gives 2, and any longer jump is held at 2, taking about 0.5 s.
        // The loop ends on position equality, not when the parameter reaches 1.
        float tRate = Mathf.Clamp(2f / Vector2.Distance(moveProxy.transform.position, newPos), 2f, 4f);
        print("mover " + mover.transform.position);
        print("curveBend1 " + curveBend1);
        print("curveBend2 " + curveBend2);
        print("following curve to " + newPos);
        print("NewPos: " + newPos);
        while (mover != null && moveProxy != null && !(mover.transform.position == newPos))
        {
            if (mover == null || moveProxy == null)
            {
                yield break;
            }
            if (doJump)
            {
                tVar += 1f * tRate * Time.deltaTime;
                mover.transform.position = GF.CubeBezier3(moveProxy.transform.position, curveBend1, curveBend2, newPos, tVar);
                print(mover.transform.position);
                // An entity without a CombatController is also pulled toward the target at 3 units
                // per second after each curve sample.
                if (entityCC == null)
                {
                    mover.transform.position = Vector3.MoveTowards(mover.transform.position, newPos, Time.deltaTime * 3f);
                }
            }
            else
            {
                // A straight move starts at flySpeed and slows by 20 per second, never below 1.
                // For example, a start of 30 drops to about 20 after 0.5 s.
                mover.transform.position = Vector3.MoveTowards(mover.transform.position, newPos, Time.deltaTime * flySpeed);
                flySpeed = Mathf.Clamp(flySpeed - 20f * Time.deltaTime, 1f, 200f);
            }
            yield return null;
        }
        // The landing sound plays whenever the loop ends, including when the mover or the proxy
        // was destroyed.
        if (playSoundOnLand)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(soundToPlay, 1f * Tracker.ST.settingsController.masterSoundVolume);
        }
        yield break;
    }
}
