/*
 * A clickable scene object that flips between on and off, swapping a group of GameObjects, playing
 * sounds, paying coins or gems and firing triggers. Its on/off, used and seen state lives in a
 * ToggleBase record kept in the current scene's toggleBases list and matched by GameObject name.
 * Awake adopts or registers that record and re-applies a saved on state. OnMouseDown runs a chain
 * of click checks, flips the state, plays feedback and starts PerformSwap, which applies the
 * effects after swapDelay. Objects in exchange mode instead hand their first item entries to the
 * exchange controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ToggleController : MonoBehaviour
{
    public void Awake()
    {
        // Gem payout follows the coin flag, because any inspector value of hasGems is replaced
        // here.
        this.hasGems = this.hasCoins;
        // Zero counts as unset, so the value passed to GF.CheckForGemChange defaults to -20.
        if (this.gemBoost == 0)
        {
            this.gemBoost = -20;
        }
        // Mask for the raycast in OnMouseDown that rejects clicks while the player is over the
        // Gates or Holding layers.
        this.checkMask = LayerMask.GetMask(new string[]
        {
            "Gates",
            "Holding"
        });
        // The record is keyed by object name, so two toggles with the same name in one scene end
        // up with the same stored record.
        this.toggleBase.toggleName = base.gameObject.name;
        bool foundInScene = false;
        if (SceneController.sceneController.thisScene.toggleBases == null)
        {
            SceneController.sceneController.thisScene.toggleBases = new List<ToggleBase>();
        }
        // Linear search where the first name match wins; a match replaces the inspector's
        // toggleBase, so stored state takes precedence over serialized defaults.
        for (int i = 0; i < SceneController.sceneController.thisScene.toggleBases.Count; i++)
        {
            if (SceneController.sceneController.thisScene.toggleBases[i].toggleName == this.toggleBase.toggleName)
            {
                this.toggleBase = SceneController.sceneController.thisScene.toggleBases[i];
                foundInScene = true;
                break;
            }
        }
        if (!foundInScene)
        {
            SceneController.sceneController.thisScene.toggleBases.Add(this.toggleBase);
        }
        // Restores an on state by flipping each group member once from its scene default, as a
        // click would, but with no sound, coins or triggers.
        if (this.toggleBase.toggleState)
        {
            int j = 0;
            while (j < this.toggleGroup.Count)
            {
                this.toggleGroup[j].SetActive(!this.toggleGroup[j].activeSelf);
                j++;
            }
            this.mySpriteRenderer.sprite = this.onSprite;
        }
        // Coins are rolled once per record; the int overload of Random.Range excludes the max, so
        // coinMin 5 and coinMax 10 gives 5 to 9. A stored 0 counts as not rolled and is rolled
        // again on the next Awake.
        if (this.hasCoins && this.toggleBase.coins == 0)
        {
            this.toggleBase.coins = UnityEngine.Random.Range(this.coinMin, this.coinMax);
        }
        if (!this.toggleBase.used && this.toggleBase.seen && this.highlighter)
        {
            this.highlighter.SetActive(true);
        }
        // A spent one-time toggle loses its collider on load. The addedToCallorPottery flag, which
        // PerformSwap also sets, keeps the achievement tally from being counted twice for one
        // record.
        if (this.toggleBase.oneTime && this.toggleBase.used)
        {
            if (this.mainCollider)
            {
                this.mainCollider.enabled = false;
            }
            if (this.addToCallorPottery && !this.toggleBase.addedToCallorPottery)
            {
                this.toggleBase.addedToCallorPottery = true;
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_BREAK_CALLORS_POTTERY").tallyRecieved++;
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_BREAK_CALLORS_POTTERY").CheckTally();
            }
        }
    }

    public void OnMouseDown()
    {
        // Set before any check, so even a rejected click records this object.
        Tracker.ST.gameVariables.tutorialObject = base.gameObject;
        // Exchange mode checks only the menu and clicking flags, not distance. It reads index 0 of
        // acceptedItems, harvestItem and takeSprites, so each list needs at least one entry.
        if (this.activatesExchange)
        {
            if (Tracker.ST.uiController.screenIsCoveredByMenu && !this.cannotBeClicked)
            {
                return;
            }
            if ((SceneController.sceneController.disableAllClicking || SceneController.sceneController.clickingDeactivated) && !this.cannotBeClicked)
            {
                return;
            }
            print("ACTIVATING EXCHANGE");
            Tracker.ST.uiController.exchangeController.SetButtonStates(null, "Interact", true, false, false);
            Tracker.ST.uiController.exchangeController.lastToggle = this;
            Tracker.ST.uiController.exchangeController.SetToggleTakes(this.acceptedItems[0], this.harvestItem[0], this.takeSprites[0]);
            return;
        }
        else
        {
            // GetMouseButtonDown(0) is true only in the frame of a real left press, so a
            // cannotBeClicked object ignores the player. Setting codeInput lets one call through,
            // and it is cleared right after.
            if (this.cannotBeClicked && Input.GetMouseButtonDown(0) && !this.codeInput)
            {
                return;
            }
            this.codeInput = false;
            if (this.toggleBase.used)
            {
                return;
            }
            if (this.needsPickAxe && !Tracker.ST.gameVariables.CheckForPickAxe())
            {
                return;
            }
            // anyDistance skips the menu, clicking, reach, gate and collider checks together.
            if (!this.anyDistance)
            {
                if (Tracker.ST.uiController.screenIsCoveredByMenu && !this.cannotBeClicked)
                {
                    return;
                }
                if ((SceneController.sceneController.disableAllClicking || SceneController.sceneController.clickingDeactivated) && !this.cannotBeClicked)
                {
                    return;
                }
                Vector3 position = base.gameObject.transform.position;
                // Reach is rangeToReach plus telekinesis clamped to 0..maxTelekinesis. For
                // example, range 2 with telekinesis 30 and max 20 gives 22 units, measured in 2D.
                if (Vector2.Distance(Tracker.ST.player.transform.position, position) > this.rangeToReach + Mathf.Clamp(Tracker.ST.spellDetails.telekinesisRange, 0f, this.maxTelekinesis))
                {
                    return;
                }
                // Movement is stopped here with the walk lock, before the raycast and collider
                // checks, so a click those checks reject still halts the player. OnMouseUp
                // releases the lock.
                if (this.stopMovement)
                {
                    if (this.movementStopDelay > 0f)
                    {
                        base.StartCoroutine(this.StopMovement(true));
                    }
                    else
                    {
                        Tracker.ST.playerController.actionWalkLock = true;
                        Tracker.ST.playerController.StopPlayerMovement(false, false);
                    }
                }
                RaycastHit2D raycastHit2D = Physics2D.Raycast(Tracker.ST.player.transform.position, Vector3.forward, 5f, this.checkMask);
                // Any hit on the masked layers ends the click unless allowThroughGateHolding is
                // set.
                if (raycastHit2D.collider != null && !this.allowThroughGateHolding)
                {
                    print("Hit: " + raycastHit2D.collider.name);
                    return;
                }
                print("Not Hit");
                // Inactive colliders are ignored. The player standing inside the bounds of any
                // active one blocks the click unless allowThroughColliders is set.
                for (int i = 0; i < this.colliders.Count; i++)
                {
                    print("Testing colliders");
                    if (this.colliders[i].gameObject.activeSelf)
                    {
                        print(this.colliders[i].name + " Active");
                        if (this.colliders[i].bounds.Contains(Tracker.ST.player.transform.position) && !this.allowThroughColliders)
                        {
                            print("TRUE");
                            return;
                        }
                    }
                }
            }
            // For anyDistance clicks this is the first stop. Range-checked clicks get a second
            // stop here, without the walk lock.
            if (this.stopMovement)
            {
                if (this.movementStopDelay > 0f)
                {
                    base.StartCoroutine(this.StopMovement(false));
                }
                else
                {
                    Tracker.ST.playerController.StopPlayerMovement(false, false);
                }
            }
            // The state is flipped before PerformSwap starts, so the sprite, the sound and the on
            // or off trigger all follow the new state.
            this.toggleBase.toggleState = !this.toggleBase.toggleState;
            if (!this.toggleBase.toggleState)
            {
                this.mySpriteRenderer.sprite = this.offSprite;
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(this.toggleOffSound, this.soundVolume * Tracker.ST.settingsController.masterSoundVolume);
            }
            else
            {
                this.mySpriteRenderer.sprite = this.onSprite;
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(this.toggleOnSound, this.soundVolume * Tracker.ST.settingsController.masterSoundVolume);
                // Turning the toggle on marks a linked secret that is not yet found.
                if (this.secretLink && !this.secretLink.thisSecret.found)
                {
                    this.secretLink.SecretFound();
                }
            }
            if (this.alternateSound != null)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(this.alternateSound, this.alternateSoundVolume * Tracker.ST.settingsController.masterSoundVolume);
            }
            if (this.needsPickAxe)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.hitSounds[7], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
            }
            // Sprite and sound change at once, while the swap effects wait swapDelay.
            base.StartCoroutine(this.PerformSwap());
            Tracker.ST.playerController.upClickDamper = 2;
            return;
        }
    }

    public IEnumerator PerformSwap()
    {
        // With zero delay the coroutine never yields, so StartCoroutine runs the whole swap inside
        // OnMouseDown.
        if (this.swapDelay != 0f)
        {
            yield return new WaitForSeconds(this.swapDelay);
        }
        // Null entries are skipped here, unlike in Awake and PerformSwapNoIE.
        for (int i = 0; i < this.toggleGroup.Count; i++)
        {
            if (this.toggleGroup[i] != null)
            {
                this.toggleGroup[i].SetActive(!this.toggleGroup[i].activeSelf);
            }
        }
        // Only one-time toggles become used, later in this method, so they pay once. A repeatable
        // toggle with coins pays the stored amount on every flip, whether on or off.
        if (this.hasCoins && !this.toggleBase.used && this.toggleBase.coins > 0)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(Resources.Load("Prefabs/Effects/coin_pop_1-1") as GameObject, base.transform.position, Quaternion.identity);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[7], Tracker.ST.settingsController.masterSoundVolume * 1f);
            base.StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(this.toggleBase.coins.ToString(), base.transform, new Vector3(0.5f, 0.5f, 0f), 1, 1f, Color.yellow, Color.black, true, false, 0f, true, 1, true));
            base.StartCoroutine(this.MoveCoin(gameObject));
            Tracker.ST.partyController.goldCoins += this.toggleBase.coins;
        }
        // Gems are applied on every swap, whether or not the toggle is used.
        if (this.hasGems)
        {
            GF.CheckForGemChange(this.gemBoost);
        }
        // Random.Range over floats includes both ends and the test is <=, so the default 0.25
        // passes about one swap in four and 1 always passes. The spawner is only reconfigured
        // here.
        if (this.mySpawner && this.releaseCritters && UnityEngine.Random.Range(0f, 1f) <= this.critterChance)
        {
            this.mySpawner.spawnInterval = 0f;
            this.mySpawner.asSpell = false;
            this.mySpawner.player = base.gameObject;
            this.mySpawner.effectName = "";
        }
        // A one-time toggle is marked used and loses its highlighter and main collider. Later
        // OnMouseDown calls return early because of the used flag.
        if (this.toggleBase.oneTime)
        {
            this.toggleBase.used = true;
            if (this.addToCallorPottery)
            {
                this.toggleBase.addedToCallorPottery = true;
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_BREAK_CALLORS_POTTERY").tallyRecieved++;
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_BREAK_CALLORS_POTTERY").CheckTally();
            }
            if (this.highlighter)
            {
                this.highlighter.SetActive(false);
            }
            if (this.mainCollider)
            {
                this.mainCollider.enabled = false;
            }
        }
        // With alwaysEnableTrigger the matching trigger object is activated first; otherwise an
        // inactive trigger is skipped without firing.
        if (!this.toggleBase.toggleState)
        {
            if (this.offTriggerController != null)
            {
                if (this.alwaysEnableTrigger)
                {
                    this.offTriggerController.gameObject.SetActive(true);
                }
                print("Moo!");
                if (this.offTriggerController.gameObject.activeSelf)
                {
                    this.offTriggerController.TriggerInitiate();
                }
            }
        }
        else if (this.toggleBase.toggleState && this.onTriggerController != null)
        {
            if (this.alwaysEnableTrigger)
            {
                this.onTriggerController.gameObject.SetActive(true);
            }
            print("Zoo!");
            if (this.onTriggerController.gameObject.activeSelf)
            {
                this.onTriggerController.TriggerInitiate();
            }
        }
        // Every listed trigger fires on each swap, whatever the new state or triggerIE.
        for (int j = 0; j < this.triggers.Count; j++)
        {
            if (this.triggerIE)
            {
                this.triggers[j].TriggerInitiate();
            }
            else
            {
                this.triggers[j].TriggerInitiate();
            }
        }
        yield break;
    }

    /// <summary>
    /// Runs the swap effects at once, with no swapDelay, no gem change and no null check on group
    /// entries. It does not flip toggleState or change the sprite, so a caller that wants a state
    /// change must flip it first.
    /// </summary>
    public void PerformSwapNoIE()
    {
        for (int i = 0; i < this.toggleGroup.Count; i++)
        {
            this.toggleGroup[i].SetActive(!this.toggleGroup[i].activeSelf);
        }
        if (this.hasCoins && !this.toggleBase.used && this.toggleBase.coins > 0)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(Resources.Load("Prefabs/Effects/coin_pop_1-1") as GameObject, base.transform.position, Quaternion.identity);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[7], Tracker.ST.settingsController.masterSoundVolume * 1f);
            base.StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(this.toggleBase.coins.ToString(), base.transform, new Vector3(0.5f, 0.5f, 0f), 1, 1f, Color.yellow, Color.black, true, false, 0f, true, 1, true));
            base.StartCoroutine(this.MoveCoin(gameObject));
            Tracker.ST.partyController.goldCoins += this.toggleBase.coins;
        }
        if (this.mySpawner && this.releaseCritters && UnityEngine.Random.Range(0f, 1f) <= this.critterChance)
        {
            this.mySpawner.spawnInterval = 0f;
            this.mySpawner.asSpell = false;
            this.mySpawner.player = base.gameObject;
            this.mySpawner.effectName = "";
        }
        if (this.toggleBase.oneTime)
        {
            this.toggleBase.used = true;
            if (this.addToCallorPottery)
            {
                this.toggleBase.addedToCallorPottery = true;
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_BREAK_CALLORS_POTTERY").tallyRecieved++;
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_BREAK_CALLORS_POTTERY").CheckTally();
            }
            if (this.highlighter)
            {
                this.highlighter.SetActive(false);
            }
            if (this.mainCollider)
            {
                this.mainCollider.enabled = false;
            }
        }
        if (!this.toggleBase.toggleState)
        {
            if (this.offTriggerController != null)
            {
                if (this.alwaysEnableTrigger)
                {
                    this.offTriggerController.gameObject.SetActive(true);
                }
                print("Moo!");
                if (this.offTriggerController.gameObject.activeSelf)
                {
                    this.offTriggerController.TriggerInitiate();
                }
            }
        }
        else if (this.toggleBase.toggleState && this.onTriggerController != null)
        {
            if (this.alwaysEnableTrigger)
            {
                this.onTriggerController.gameObject.SetActive(true);
            }
            print("Zoo!");
            if (this.onTriggerController.gameObject.activeSelf)
            {
                this.onTriggerController.TriggerInitiate();
            }
        }
        for (int j = 0; j < this.triggers.Count; j++)
        {
            this.triggers[j].TriggerInitiate();
        }
    }

    /// <summary>
    /// Releases the walk lock that OnMouseDown sets for range-checked clicks.
    /// </summary>
    public void OnMouseUp()
    {
        Tracker.ST.playerController.actionWalkLock = false;
        Tracker.ST.playerController.upClickDamper = 2;
    }

    /// <summary>
    /// While visible, the object is listed as a nearby toggle in the scene controller and the
    /// component stays enabled. Becoming invisible reverses both.
    /// </summary>
    private void OnBecameVisible()
    {
        SceneController.sceneController.nearbyToggles.Add(base.gameObject);
        SceneController.sceneController.nearbyToggleController.Add(this);
        base.enabled = true;
    }

    private void OnBecameInvisible()
    {
        SceneController.sceneController.nearbyToggles.Remove(base.gameObject);
        SceneController.sceneController.nearbyToggleController.Remove(this);
        base.enabled = false;
    }

    /// <summary>
    /// Each resume moves the coin 3 × deltaTime toward two units above the toggle. The loop ends
    /// when the coin is destroyed or its y equals exactly one unit above the toggle.
    /// </summary>
    public IEnumerator MoveCoin(GameObject thisCoin)
    {
        Vector3 moveTo = new Vector3(base.transform.position.x, base.transform.position.y + 2f, base.transform.position.z);
        while (thisCoin != null && thisCoin.transform.position.y != base.transform.position.y + 1f)
        {
            thisCoin.transform.position = Vector3.MoveTowards(thisCoin.transform.position, moveTo, 3f * Time.deltaTime);
            yield return new WaitForSeconds(0.01f);
        }
        yield break;
    }

    /// <summary>
    /// Waits movementStopDelay, then locks walking only when asked to, and stops the player either
    /// way.
    /// </summary>
    public IEnumerator StopMovement(bool walkLock)
    {
        yield return new WaitForSeconds(this.movementStopDelay);
        if (walkLock)
        {
            Tracker.ST.playerController.actionWalkLock = true;
        }
        Tracker.ST.playerController.StopPlayerMovement(false, false);
        yield break;
    }

    /// <summary>
    /// Marks the record seen. A spent one-time toggle has its collider disabled; any other shows
    /// its highlighter.
    /// </summary>
    public void SawThis()
    {
        this.toggleBase.seen = true;
        if (this.toggleBase.oneTime && this.toggleBase.used)
        {
            if (this.mainCollider)
            {
                this.mainCollider.enabled = false;
            }
        }
        else if (this.highlighter)
        {
            this.highlighter.SetActive(true);
        }
    }

    /// <summary>
    /// Replaced in Awake by the scene's stored record when one with the same name exists.
    /// </summary>
    public ToggleBase toggleBase;

    /// <summary>
    /// Base click reach before telekinesis is added.
    /// </summary>
    public float rangeToReach;

    public SpriteRenderer mySpriteRenderer;

    public Sprite offSprite;

    public Sprite onSprite;

    /// <summary>
    /// Objects whose active state is inverted on each swap.
    /// </summary>
    public List<GameObject> toggleGroup;

    /// <summary>
    /// Areas the player must not stand inside when clicking, unless allowThroughColliders is set.
    /// </summary>
    public List<Collider2D> colliders;

    public AudioClip toggleOffSound;

    public AudioClip toggleOnSound;

    public AudioClip alternateSound;

    /// <summary>
    /// Layer mask built in Awake from Gates and Holding.
    /// </summary>
    private int checkMask;

    public TriggerController onTriggerController;

    public TriggerController offTriggerController;

    public bool hasCoins;

    public bool hasGems;

    /// <summary>
    /// Passed to GF.CheckForGemChange on every swap; zero is replaced by -20 in Awake.
    /// </summary>
    public int gemBoost;

    /// <summary>
    /// Inclusive lower bound of the coin roll.
    /// </summary>
    public int coinMin;

    /// <summary>
    /// Exclusive upper bound of the coin roll.
    /// </summary>
    public int coinMax;

    public DirectionalSpawner mySpawner;

    public bool releaseCritters;

    public bool anyDistance;

    public bool allowThroughGateHolding;

    public bool allowThroughColliders;

    public bool canBeSpotted;

    public float swapDelay;

    public bool cannotBeClicked;

    /// <summary>
    /// One-shot pass that lets a cannotBeClicked toggle accept a single OnMouseDown call.
    /// </summary>
    public bool codeInput;

    public bool alwaysEnableTrigger;

    public SecretController secretLink;

    /// <summary>
    /// Upper clamp on the telekinesis bonus to reach.
    /// </summary>
    public float maxTelekinesis = 20f;

    public float soundVolume = 1f;

    public float alternateSoundVolume = 1f;

    /// <summary>
    /// Above zero, stopping the player is deferred through StopMovement.
    /// </summary>
    public float movementStopDelay;

    /// <summary>
    /// Probability, from 0 to 1, that a swap reconfigures mySpawner.
    /// </summary>
    public float critterChance = 0.25f;

    /// <summary>
    /// Triggers fired on every swap regardless of the on or off state.
    /// </summary>
    public List<TriggerController> triggers = new List<TriggerController>();

    public bool needsPickAxe;

    public GameObject highlighter;

    public bool stopMovement = true;

    /// <summary>
    /// Disabled once a one-time toggle is used.
    /// </summary>
    public BoxCollider2D mainCollider;

    public bool addToCallorPottery;

    public bool triggerIE = true;

    public int spotDifficulty = 25;

    public bool activatesExchange;

    /// <summary>
    /// Only the first entry is sent to the exchange controller, paired with the first harvestItem
    /// and takeSprites entries.
    /// </summary>
    public List<string> acceptedItems;

    public List<string> harvestItem;

    public List<Sprite> takeSprites;

    public AudioClip harvestSound;
}
