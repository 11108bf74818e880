/*
 * Runs spell casting outside combat and the buffs, heals and timed world effects those spells
 * produce. SpellOutOfCombat freezes time and reads the caster index and spell name from the
 * selected button. It then calls "<SpellName>Conditions" by SendMessage, which fills
 * confirmedCharacters or places target highlighters. InitateSpellOCharacter or
 * InitateSpellOnObject then sends "<SpellName>"; that method sets spellConditionsMet when it acts,
 * and only then does CalculateMPLoss charge mana and add learning progress. Timed effects run as
 * coroutines listed in environmentConditionSpells so CleanEnvironmentalSpells can stop them, and
 * CancelSpellsCasting restores the interface and time scale when targeting is abandoned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Spell handlers are private and are reached only through SendMessage with names built from
/// thisSpell.skillName, so each spell needs a method "&lt;skillName&gt;" and a method
/// "&lt;skillName&gt;Conditions" with exactly those names. By Unity's default SendMessage options,
/// a name with no matching method makes Unity log an error.
/// </summary>
public class SpellDetails : MonoBehaviour
{
    /// <summary>
    /// Holds coroutine enumerators started by this component for timed spell effects.
    /// CleanEnvironmentalSpells stops each one and clears the list. Gravitanos and Dehumidify
    /// remove null entries from the end backwards before adding their own.
    /// </summary>
    public List<IEnumerator> environmentConditionSpells = new List<IEnumerator>();
    /// <summary>
    /// Spawned spell objects such as range rings and the light object. Light uses the object name
    /// "LightSpell" to find and destroy an earlier light before adding the new one.
    /// </summary>
    public List<GameObject> objectSpells = new List<GameObject>();
    /// <summary>
    /// Set to null on every casting path in this class, so CalculateMPLoss skips its ability branch
    /// and charges only the spell.
    /// </summary>
    public AbilityBase thisAbility;
    /// <summary>
    /// Highlighter instances created by the rune and Decalcify Conditions methods;
    /// DestroyDestroyables destroys every entry in this list.
    /// </summary>
    public List<GameObject> thingsToDestroy = new List<GameObject>();
    public SpellBase thisSpell;
    /// <summary>
    /// Learning multiplier for Dehumidify. DehumidifyIE drops it to 0, and ProgressSpellLearnTimer
    /// raises it back to 1 over the effect's hold time. Recasting at the halfway point finds 0.5
    /// here, which halves that cast's learning gain. ProgressSpellLearnTimer finds this field by
    /// its name string through reflection, so renaming it breaks the timer.
    /// </summary>
    public float humidityTimer = 1;
    public float gravitanosTimer = 1;
    /// <summary>
    /// Learning multiplier for Light. It follows the same 0-to-1 cycle as humidityTimer, driven by
    /// LightIE and ProgressSpellLearnTimer, and is also looked up by its name string.
    /// </summary>
    public float lightTimer = 1;
    /// <summary>
    /// Runes the current cast may act on. BindRuneConditions fills it with bindable, visible runes
    /// in range. GetInteractableRunes fills it with every bindable rune. InitateSpellOnObject
    /// refuses any clicked object that is not one of these runes' GameObjects.
    /// </summary>
    public List<MoonCycleController> interactableRunes = new List<MoonCycleController>();
    /// <summary>
    /// Petrified nearby entities gathered by DecalcifyConditions; ResetInteractables empties it.
    /// </summary>
    public List<EntityController> interactableEntities = new List<EntityController>();
    /// <summary>
    /// Caster of the current spell. It is set from the button name only when SpellOutOfCombat is
    /// called with repeat false, so a repeat cast reuses the previous caster.
    /// </summary>
    public EntityStats casterStats;
    /// <summary>
    /// Reset to false before each "&lt;SpellName&gt;" dispatch and set true by the spell method
    /// when it acts on at least one target. It gates the MP charge in both Initate methods.
    /// </summary>
    public bool spellConditionsMet;
    /// <summary>
    /// SpellOutOfCombat assigns the party's allCharacterStats list here as the same list object,
    /// not a copy. Conditions methods only read from it.
    /// </summary>
    public List<EntityStats> charactersToAffect;
    /// <summary>
    /// Targets that passed the Conditions filter. InitateSpellOCharacter replaces it with the list
    /// the caller passes in.
    /// </summary>
    public List<EntityStats> confirmedCharacters;
    /// <summary>
    /// Cached in Start from Tracker.ST.uiController. Several methods still read the global
    /// reference directly, so both must point at the same controller.
    /// </summary>
    private UIController uiController;
    /// <summary>
    /// Its first two children are hidden while a spell is targeting and shown again by
    /// CancelSpellsCasting.
    /// </summary>
    public GameObject cancelCastingButton;
    /// <summary>
    /// Each IEnumerator field keeps the running coroutine for one spell, so a recast can call
    /// StopCoroutine on the earlier run before starting a new one.
    /// </summary>
    public IEnumerator humidityIE;
    public IEnumerator gravitanosIE;
    /// <summary>
    /// True while DehumidifyIE is fading or holding the fog; cleared when it finishes or by
    /// CleanEnvironmentalSpells.
    /// </summary>
    public bool humidityRunning;
    public IEnumerator lightIE;
    public IEnumerator seekingLightsIE;
    public IEnumerator telekinesisIE;
    public IEnumerator arcanSightIE;
    /// <summary>
    /// Non-zero only while TelekinesisIE is between its start and the end of its five-second hold.
    /// It is 2 plus 0.25 per effective level above 1, and is reset to 0 when the ring starts fading
    /// out.
    /// </summary>
    public float telekinesisRange = 0;
    /// <summary>
    /// True from SpellOutOfCombat until an Initate method or CancelSpellsCasting ends the cast.
    /// </summary>
    public bool castingSpell;
    /// <summary>
    /// The one range ring tracked here. CreateRing destroys the previous ring before making a new
    /// one, and CancelSpellsCasting, Decalcify and BindRune destroy it.
    /// </summary>
    public GameObject newRing;
    public bool createRing;
    /// <summary>
    /// Ring colour and radius chosen by a Conditions method. SpellOutOfCombat zeroes the radius
    /// before dispatch and draws a ring only if the Conditions method left a positive radius.
    /// </summary>
    public Color newRingColor;
    public float newRingRadius = 0;

    //Spell limiters
    public bool usingArcaneSight = false;
    /// <summary>
    /// Layer mask built in Start from the obstruction, ceiling and gate layers. SeekingLightsIE
    /// uses it to drop entities that stand on a collider in those layers.
    /// </summary>
    public int useMask;

    //Spell level setup
    public GameObject spellLevelSetup;
    public Text spellLevelDisplayText;
    public List<Button> plusMinusSpellLevelButtons;
    public AbilityBase lastSelectedAbility;
    public SpellBase lastSelectedSpell;

    // Start is called before the first frame update
    public void Start()
    {
        // Start must run before any casting method, because they dereference this cached
        // controller.
        uiController = Tracker.ST.uiController;
        // Names here must match project layer names. A name with no matching layer contributes no
        // bit to the mask.
        useMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates");
    }

    /// <summary>
    /// Attaches a new StatChange component to the receiver and writes one value, by reflection,
    /// into the field named by debuffType on that component's SB. debuffName becomes the displayed
    /// title, and debuff_name selects the icon prefab. The timer comes from a leveling curve on
    /// abilityLvl, which callers often overwrite right after the call. The effect is registered in
    /// the global list, then Awake and Initiate run after every field is set. The caller receives
    /// the component so it can adjust timer, icons and outliner. debuffType must name a public
    /// instance field, or GetField returns null and SetValue throws.
    /// </summary>
    public StatChange CalculateStatChanges(int abilityLvl, string debuffName, string debuff_name, string debuffType, GameObject reciever, float modAmount, float lowClamp, float highClamp, float overrideValue, string statModType, bool ongoingEffect, bool combatOnly, bool cycleOnCaster, bool clearAfterEachScene)
    {
        CombatController rCombat = reciever.GetComponent<CombatController>();
        EntityStats rEntityStats = reciever.GetComponent<EntityStats>();
        StatChange newStatChange = reciever.AddComponent<StatChange>();
        // Weapon receivers have a WeaponController but no CombatController; for them the
        // ItemHolder is linked so the change applies to the item rather than an entity.
        if (rCombat == null && reciever.GetComponent<WeaponController>() != null)
        {
            newStatChange.itemHolderStats = reciever.GetComponent<ItemHolder>();
        }
        // Copied from the argument before anything else is set on SB.
        newStatChange.SB.clearAfterEachScene = clearAfterEachScene;
        newStatChange.entityStats = rEntityStats;
        SpriteRenderer newIcon = null;
        // Only receivers with a CombatController get a buff icon. For weapon receivers newIcon
        // stays null, and a null entry is still appended to icons below, which is why callers that
        // index the last icon are working on a combat entity.
        if (rCombat != null)
        {
            newIcon = GF.GenerateBuffDebuff(debuff_name, rCombat).GetComponent<SpriteRenderer>();
        }

        newStatChange.attachedTo = reciever;
        // A zero overrideValue means "use modAmount, clamped". Resist spells pass a range of 1 to
        // 9999, so 150 stays 150. Weapon spells pass -100 to 100, so 150 is stored as 100. An
        // override of exactly 0 therefore cannot be forced through this path.
        if (overrideValue == 0)
        {
            newStatChange.SB.GetType().GetField(debuffType).SetValue(newStatChange.SB, Mathf.Clamp(modAmount, lowClamp, highClamp));
        }
        else
        {
            print(debuffType);
            print(newStatChange);
            print(overrideValue);
            print(newStatChange.SB);
            // A non-zero override is written as is, with no clamping.
            newStatChange.SB.GetType().GetField(debuffType).SetValue(newStatChange.SB, overrideValue);
        }
        // For ongoing effects the stat field name is stored as the effect name.
        if (ongoingEffect)
        {
            newStatChange.SB.ongoingEffect = true;
            newStatChange.SB.ongoingEffectName = debuffType;
        }
        // Combat receivers take the caster's object when casterStats is set and null otherwise.
        // Non-combat receivers, such as weapons, read casterStats.gameObject directly, so
        // casterStats must be set before buffing a weapon.
        if (rCombat != null)
        {
            if (casterStats != null)
            {
                newStatChange.caster = casterStats.gameObject;
            }
            else
            {
                newStatChange.caster = null;
            }
        }
        else
        {
            newStatChange.caster = casterStats.gameObject;
        }
        newStatChange.cycleOnCaster = cycleOnCaster;
        // Default duration from the leveling curve at the given ability level; spell methods
        // replace or extend it after this returns.
        newStatChange.SB.statTimer = GF.GetLevelingCurve(1.25f, abilityLvl, 1, 9999);
        newStatChange.buffController = Tracker.ST.buffController;
        // The icon, null for non-combat receivers, is always appended, so icons[icons.Count - 1]
        // refers to the icon created by this call.
        newStatChange.icons.Add(newIcon);
        newStatChange.SB.statChangeTitle = debuffName;
        newStatChange.SB.statModType = statModType;
        newStatChange.clearAtEndOfCombat = combatOnly;
        // Registration comes before Awake and Initiate so the component is already listed globally
        // when its own setup runs.
        Tracker.ST.gameVariables.globalStatChangesList.Add(newStatChange);
        // Both calls come after every field above is assigned, so the setup code they run sees the
        // caster, SB values and icon.
        newStatChange.Awake();
        newStatChange.Initiate();
        return newStatChange;
    }

    /// <summary>
    /// Places a buff icon prefab in one of the target's buff slots and returns its SpriteRenderer.
    /// The slot starts as the current buff count, reduced by 8 once when that count is 8 or more.
    /// Any existing buff that is out of its expected position then overrides the choice, and the
    /// last such index wins. Example: 3 buffs all in place gives slot 3; 9 buffs gives slot 1.
    /// buffLocations must have at least as many entries as the buffs list.
    /// </summary>
    public SpriteRenderer GenerateBuffDebuff(string buffName, CombatController target)
    {
        //This function sets up the particle effect for a buff/debuff and parents it to a CombatController target for future reference and parenting
        int selectLocation;
        selectLocation = target.buffs.Count;
        if (selectLocation >= 8)
        {
            selectLocation -= 8;
        }

        // An icon whose local position no longer matches its slot marks that slot as free for the
        // new icon.
        for (int b = 0; b < target.buffs.Count; b++)
        {
            if (target.buffs[b].transform.localPosition != target.buffLocations[b])
            {
                selectLocation = b;
            }
        }

        // The prefab path is the buff name plus the "_1-1" suffix under the buff effects folder; a
        // missing prefab makes the cast to GameObject yield null.
        GameObject buffDebuff = Resources.Load("Prefabs/Effects/Buffs/" + buffName + "_1-1") as GameObject;
        // The icon is spawned at the slot vector in world space first, then re-parented.
        SpriteRenderer newBD = Instantiate(buffDebuff, target.buffLocations[selectLocation], Quaternion.identity).GetComponent<SpriteRenderer>();
        target.buffs.Add(newBD);
        newBD.name = buffDebuff.gameObject.name;
        // Passing true keeps the world position when re-parenting; the local position is then
        // overwritten to the slot value.
        newBD.transform.SetParent(target.buffHolder, true);
        newBD.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
        // The slot vector is applied again as a local offset, so slots are defined relative to
        // buffHolder.
        newBD.transform.localPosition = target.buffLocations[selectLocation];
        SpriteRenderer newBDSR = newBD.GetComponent<SpriteRenderer>();
        // The icon uses the target sprite's sorting layer and draws one order above it.
        newBDSR.sortingLayerName = target.mySpriteRenderer.sortingLayerName;
        newBDSR.sortingOrder = target.mySpriteRenderer.sortingOrder + 1;
        return newBD;
    }

    /// <summary>
    /// Starts an out-of-combat cast from a clicked spell button. It closes an open parchment alert,
    /// freezes time, hides cancel-button children and sets castingSpell. It then resolves caster
    /// and spell from the button name unless repeat is true, and dispatches
    /// "&lt;SpellName&gt;Conditions". Single-target spells hide the main buttons and highlight
    /// eligible characters, waiting for a click. All-target spells are cast at once on the party
    /// and the buttons are restored. Finally it draws a ring if Conditions set a radius, and
    /// refreshes the joystick and camping buttons.
    /// </summary>
    public void SpellOutOfCombat(bool repeat)
    {

        // Only an open long parchment is cycled, so an alert on screen does not stay over the
        // targeting view.
        if (Tracker.ST.uiController.alertController.longParchment.activeSelf)
        {
            Tracker.ST.uiController.alertController.ClickCycle();
        }

        print("Resetting Buttons For Spell out of Combat");
        // Button highlights are reset before the new targeting layout is built.
        Tracker.ST.database.ResetHighlightButtons();

        // Time stays frozen while the player picks a target. InitateSpellOCharacter and
        // InitateSpellOnObject set it back to 1, and CancelSpellsCasting restores it when
        // conditions allow.
        Time.timeScale = 0;
        // Clearing the radius stops a ring from an earlier cast being drawn when this spell's
        // Conditions method sets none.
        newRingRadius = 0;

        // Both children of the cancel button are hidden during targeting and shown again in
        // CancelSpellsCasting.
        cancelCastingButton.transform.GetChild(0).gameObject.SetActive(false);
        cancelCastingButton.transform.GetChild(1).gameObject.SetActive(false);
        // castingSpell stays true until an Initate method or CancelSpellsCasting clears it.
        castingSpell = true;

        // This assigns the party list object itself, so Conditions methods see live party stats.
        charactersToAffect = Tracker.ST.partyController.allCharacterStats;
        confirmedCharacters.Clear();
        thisAbility = null;

        // The button name is the only source of caster and spell, so without a selected object the
        // method stops here.
        if (!EventSystem.current.currentSelectedGameObject)
        {
            print("No currently seleected object, SD");
            return;
        }

        //This function sets up the parameters of a spell before it is launched
        string[] clicked = EventSystem.current.currentSelectedGameObject.name.Split('/');
        // On a repeat the parsed name is ignored and the previous casterStats and thisSpell are
        // reused.
        if (!repeat)
        {
            casterStats = Tracker.ST.partyController.allCharacterStats[int.Parse(clicked[0])];
            thisSpell = Parser.GetSpellBase(Tracker.ST.partyController.allCharacterStats[int.Parse(clicked[0])].skillsHolder.mySpells, clicked[1]);
        }

        //Use the first word of the spell clicked to determine which character is casting the spell...then use the rest of the name to determine the function

        if (casterStats == null)
        {
            // Reached, for example, by a repeat cast when no caster was ever set. A pop-up is
            // shown above the player and the cast is cancelled before anything else happens.
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Character or spell not available", Tracker.ST.player.transform, Vector3.zero, 1, 1, new Color(0, 1, 0.75f), Color.black, true, false, 0, true));
            CancelSpellsCasting();
            return;
        }

        // The last-spell image is loaded from the Abilities resources folder by skill name, and
        // only for party casters.
        if (Tracker.ST.partyController.allCharacterStats.Contains(casterStats))
        {
            uiController.lastSpellImage = Resources.Load<Sprite>("Abilities/" + thisSpell.skillName);
        }

        // Single-target spells first point the joystick list and the button highlighter at the
        // first valid player button. The highlighter is only shown for controller or WASD users,
        // and it is sized to its target either way.
        if (thisSpell.singleTarget)
        {
            Tracker.ST.uiJoystickController.objectsList = GF.AddValidPlayerButtons();
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.playerButtons[0];
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                if (Tracker.ST.buttonHighlighter.myTarget)
                {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }

        // Runs before the single-target interface is torn down. The Conditions method may fill
        // confirmedCharacters, add highlighters to thingsToDestroy and set newRingRadius and
        // newRingColor, which are read further down.
        SendMessage(thisSpell.skillName + "Conditions");

        // A single-target spell waits for a character click, so character cycling is locked and
        // the bottom, upper-left and tooltip buttons are hidden. The spell buttons are destroyed
        // and only the characters that passed Conditions are highlighted.
        if (thisSpell.singleTarget)
        {
            //Disable cycling of characters so we cant switch characters while targeting
            Tracker.ST.partyController.usingOptionOnCharacter = true;

            for (int a = 0; a < uiController.buttonLineUp.Count; a++)
            {
                uiController.buttonLineUp[a].SetActive(false);
            }
            for (int b = 0; b < uiController.upperLeftButtons.Count; b++)
            {
                uiController.upperLeftButtons[b].SetActive(false);
            }
            uiController.tooltipButton.SetActive(false);

            foreach (Transform child in uiController.skillAbilitySpellButtonHolder)
            {
                Destroy(child.gameObject);
            }

            //Build highlighters over the characters that can be affected by it
            uiController.HighLightAllCharacters(confirmedCharacters);
        }
        else if (thisSpell.allTarget)
        {
            // An all-target spell needs no click: the spell buttons are removed and the spell
            // fires immediately.
            foreach (Transform child in uiController.skillAbilitySpellButtonHolder)
            {
                Destroy(child.gameObject);
            }

            // Takes the first N entries of allCharacterStats, where N is the party size. With 3
            // party members it uses indices 0 to 2, so allCharacterStats must list party members
            // first.
            List<EntityStats> partyCharacters = new List<EntityStats> { };

            for (int a = 0; a < Tracker.ST.partyController.partyMembers.Count; a++)
            {
                partyCharacters.Add(Tracker.ST.partyController.allCharacterStats[a]);
            }

            // Runs synchronously; by the time it returns, time is unfrozen and the MP cost is paid
            // if the spell acted.
            InitateSpellOCharacter(partyCharacters);

            // Button restore while not camping. Bottom button 0 is always shown. Buttons 1 to 6
            // follow the search, camp, hand, talent, map and stealth flags in that order, and any
            // button past index 6 is left as it was. In the upper-left row, button 1 follows the
            // lore flag and all others are shown. When camping, SetCampingButtons handles the
            // buttons instead.
            castingSpell = false;
            if (Tracker.ST.toggleLight.camping)
            {
                Tracker.ST.toggleLight.SetCampingButtons();
            }
            else
            {
                for (int i = 0; i < uiController.buttonLineUp.Count; i++)
                {
                    if (i == 0)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 1 && Tracker.ST.gameVariables.myVariables.searchEnabled)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 2 && Tracker.ST.gameVariables.myVariables.campEnabled)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 3 && Tracker.ST.gameVariables.myVariables.handEnabled)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 4 && Tracker.ST.gameVariables.myVariables.talentEnabled)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 5 && Tracker.ST.gameVariables.myVariables.mapEnabled)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 6 && Tracker.ST.gameVariables.myVariables.stealthEnabled)
                    {
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    }
                }
                for (int a = 0; a < uiController.upperLeftButtons.Count; a++)
                {
                    if (a == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled)
                    {
                        Tracker.ST.uiController.upperLeftButtons[a].SetActive(true);
                    }
                    else if (a != 1)
                    {
                        Tracker.ST.uiController.upperLeftButtons[a].SetActive(true);
                    }
                }
            }
        }

        // Drawn only when the Conditions method found something in range and set a radius.
        if (newRingRadius > 0)
        {
           CreateRing(newRingRadius, newRingColor);
        }

        print("Doing this again!!!!!");

        Tracker.ST.playerController.upClickDamper = 2;
        Tracker.ST.uiController.loreDropdown.interactable = true;

        // combatCycler is a Unity object, so the negation is true only when there is no combat
        // cycler. The joystick is re-enabled outside combat once no character is being targeted.
        if (!Tracker.ST.partyController.usingOptionOnCharacter && !Tracker.ST.uiController.combatCycler)
        {
                Tracker.ST.uiController.ToggleJoystick(Tracker.ST.gameVariables.myVariables.joystickUse);
        }

        // While camping with no combat cycler, the camping buttons are laid out again after the
        // cast setup.
        if (!Tracker.ST.uiController.combatCycler && Tracker.ST.toggleLight.camping)
        {

            Tracker.ST.toggleLight.SetCampingButtons();
        }
    }

    /// <summary>
    /// Fires the chosen spell on a list of characters. It stores the list as confirmedCharacters,
    /// resets spellConditionsMet and sends "&lt;SpellName&gt;". Spell methods loop over
    /// confirmedCharacters and set the flag per target, so an empty list does nothing and costs
    /// nothing. Afterwards it restores the upper-left and tooltip buttons, hides the cancel button,
    /// sets time scale to 1, reassesses skill locks and ends the cast.
    /// </summary>
    public void InitateSpellOCharacter(List<EntityStats> spellTheseCharacter)
    {
        // Clearing the ability keeps CalculateMPLoss from also charging an ability cost.
        thisAbility = null;
        Tracker.ST.database.ResetHighlightButtons();
        print("Initiated Spell on Character");
        // The flag must be false before dispatch so that only the spell method's own success can
        // trigger the MP charge.
        spellConditionsMet = false;
        // The caller's list object is stored, not copied, so a later confirmedCharacters.Clear()
        // in SpellOutOfCombat also empties the caller's list.
        confirmedCharacters = spellTheseCharacter;
        // The empty-string prefix only turns the name into a string; the receiving method must be
        // named exactly like skillName.
        SendMessage("" + thisSpell.skillName);
        // Mana is spent and learning progress added only after the spell reports success.
        if (spellConditionsMet)
        {
            CalculateMPLoss(casterStats, null, casterStats.skillsHolder.mySpells, thisSpell.skillName);
        }

        // Releases the character-cycling lock set for single-target spells.
        Tracker.ST.partyController.usingOptionOnCharacter = false;
        // Same upper-left rule as elsewhere: button 1 only when lore is enabled, and every other
        // button is shown.
        for (int a = 0; a < uiController.upperLeftButtons.Count; a++)
        {
            if (a == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled)
            {
                Tracker.ST.uiController.upperLeftButtons[a].SetActive(true);
            }
            else if (a != 1)
            {
                Tracker.ST.uiController.upperLeftButtons[a].SetActive(true);
            }
        }
        uiController.tooltipButton.SetActive(true);
        // Targeting is over, so the cancel button is removed.
        cancelCastingButton.SetActive(false);
        // Time goes back to exactly 1 here, not to a combat speed, because this path runs outside
        // combat.
        Time.timeScale = 1;

        // Re-enables the first child of the first camping UI element that targeting hid.
        Tracker.ST.uiController.campingUIElements[0].transform.GetChild(0).gameObject.SetActive(true);
        print("Reassessing locks");
        // Locks are re-evaluated after the MP charge so that availability reflects the caster's
        // new mana.
        Tracker.ST.leveler.ReassessLocks(casterStats, casterStats.skillsHolder.mySpells);
        castingSpell = false;

        // Joystick handling only applies when no combat cycler exists.
        if (!Tracker.ST.uiController.combatCycler)
        {
            Tracker.ST.uiController.ToggleJoystick(Tracker.ST.gameVariables.myVariables.joystickUse);
        }

        // Camping with no combat cycler redraws the camping button highlights rather than the
        // normal buttons.
        if (!Tracker.ST.uiController.combatCycler && Tracker.ST.toggleLight.camping)
        {

            Tracker.ST.toggleLight.SetCampingHighlightButtons();
        }
    }

    /// <summary>
    /// Fires the current spell on a clicked world object, used for rune targets. The object must be
    /// the GameObject of a rune in interactableRunes, or the method returns and the cast stays
    /// active. The rest matches InitateSpellOCharacter, but confirmedCharacters is left as the
    /// Conditions step built it.
    /// </summary>
    public void InitateSpellOnObject(GameObject thisObject)
    {
        print(thisObject.name);
        print("Initiated Spell on Object");
        bool foundObject = false;
        // The loop checks all runes without stopping early; a match anywhere sets foundObject.
        for (int i = 0; i < interactableRunes.Count; i++)
        {
            if (thisObject == interactableRunes[i].gameObject)
            {
                foundObject = true;
            }
        }
        // Leaves time frozen and castingSpell set so that another object can be clicked.
        if (!foundObject)
        {
            return;
        }

        // Reset before dispatch, as in InitateSpellOCharacter.
        spellConditionsMet = false;
        SendMessage("" + thisSpell.skillName);
        if (spellConditionsMet)
        {
            CalculateMPLoss(casterStats, null, casterStats.skillsHolder.mySpells, thisSpell.skillName);
        }

        // Cleanup from here to the end repeats InitateSpellOCharacter's steps in the same order.
        Tracker.ST.partyController.usingOptionOnCharacter = false;
        for (int a = 0; a < uiController.upperLeftButtons.Count; a++)
        {
            if (a == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled)
            {
                Tracker.ST.uiController.upperLeftButtons[a].SetActive(true);
            }
            else if (a != 1)
            {
                Tracker.ST.uiController.upperLeftButtons[a].SetActive(true);
            }
        }
        uiController.tooltipButton.SetActive(true);
        cancelCastingButton.SetActive(false);
        // Unfreezes time that SpellOutOfCombat stopped.
        Time.timeScale = 1;

        Tracker.ST.uiController.campingUIElements[0].transform.GetChild(0).gameObject.SetActive(true);
        print("Reassessing locks");
        // Reassessed after the MP charge above.
        Tracker.ST.leveler.ReassessLocks(casterStats, casterStats.skillsHolder.mySpells);
        castingSpell = false;

        if (!Tracker.ST.uiController.combatCycler)
        {
            Tracker.ST.uiController.ToggleJoystick(Tracker.ST.gameVariables.myVariables.joystickUse);
        }

        if (!Tracker.ST.uiController.combatCycler && Tracker.ST.toggleLight.camping)
        {

            Tracker.ST.toggleLight.SetCampingHighlightButtons();
        }
    }

    /// <summary>
    /// Charges mana for the current ability and/or spell and advances spell learning. The ability
    /// branch runs when thisAbility has a non-empty name, and the spell branch runs whenever
    /// thisSpell is set, so both can apply. Each spell use adds 0.1 × totalMND / 10 to
    /// percentLearned. With MND 25 that is 0.25 per cast, so the fourth cast reaches 1.0 and marks
    /// the spell memorized with a message. Achievement checks and the stat slider refresh run on
    /// every call.
    /// </summary>
    public void CalculateMPLoss(EntityStats entityStats, List<AbilityBase> abilityBase, List<SpellBase> spellBase, string skillName)
    {
        int skillNum = 0;
        print(skillName);

        // thisAbility is cleared on every casting path in this class, so this branch applies only
        // when another caller has set it.
        if (thisAbility != null && thisAbility.skillName != null && thisAbility.skillName != "")
        {
            print("Checking Cost of Ability");
            GF.CalcualteMPLoss(entityStats, (int)Parser.GetAbilityCost(entityStats, abilityBase, skillName, false));
        }
        // skillName must exist in spellBase, because the returned index is used directly below.
        if (thisSpell != null)
        {
            print("Checking Cost of Spell");
            // The index is looked up once and reused for both the learning update and the
            // memorized check.
            skillNum = Parser.GetSpellNum(spellBase, skillName);
            // The cost is cast to int, which truncates it; a cost of 7.9 charges 7.
            GF.CalcualteMPLoss(entityStats, (int)Parser.GetSpellCost(entityStats, spellBase, skillName, false));
            // The float division keeps fractional gains. MND 10 adds 0.1, so ten casts reach 1.0.
            spellBase[skillNum].percentLearned += 0.1f * (entityStats.totalMND / 10f);
            // The isLearned check makes the memorized message appear only once, even though
            // percentLearned keeps growing past 1.
            if (spellBase[skillNum].percentLearned >= 1f && !spellBase[skillNum].isLearned)
            {
                spellBase[skillNum].isLearned = true;
                // Rich-text colour tags wrap the verb and the spell name for message displays that
                // support them.
                string newMessage = entityStats.displayName + "<color=#D742FF> has memorized </color>" + "<color=#AFFBFF>" + spellBase[skillNum].skillName + "</color>";
                // In combat the message also goes to the combat message feed; the queue and log
                // book below always receive it.
                if (SceneController.sceneController.inCombat)
                {
                    GF.AddMessage(newMessage);
                }
                // Queued for display and kept in the log book in the same order.
                Tracker.ST.messageQueuer.messageQueue.Add(newMessage);
                Tracker.ST.messageQueuer.logBook.Add(newMessage);
            }
        }

        // The tally is tested on every cost calculation, not only when a spell becomes memorized.
        Tracker.ST.achievementController.TestAchivement("ACH_MEMORIZE_ALL_SPELLBOOK_SPELLS");
        Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_MEMORIZE_ALL_SPELLBOOK_SPELLS").CheckTally();

        // Updates the stat display after mana changes.
        Tracker.ST.uiController.UpdateStatSlider();
    }

    /// <summary>
    /// Abandons a cast and puts the interface and game state back. It destroys highlighters and the
    /// ring, clears interactable entities and the targeting lock, and shows the cancel button's
    /// children. Outside combat it restores buttons and tooltip and resumes time unless a menu, an
    /// intro image, a location list, the disarm panel or the camping recipe view is open. In combat
    /// it takes the unused ability off the used list, stops a pending release, resets combat
    /// buttons and moves the highlighter. Tooltips are hidden at the end in every case.
    /// </summary>
    public void CancelSpellsCasting()
    {
        //This function reverts the character from casting a spell locking it to a selection so you can cancel it if you previously clicked on it
        DestroyDestroyables();
        // Clears interactableEntities; interactableRunes is left as it is.
        ResetInteractables();
        uiController.consuming = false;

        print("enabling buttons here 1");
        // The inner range ring shared through gameVariables is hidden along with this class's own
        // ring.
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);
        // Shows again the two children that SpellOutOfCombat hid.
        cancelCastingButton.transform.GetChild(0).gameObject.SetActive(true);
        cancelCastingButton.transform.GetChild(1).gameObject.SetActive(true);

        // Every highlighter placed during targeting lives under highlightHolder, so clearing its
        // children removes them all.
        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
        // Destroys the ring made by CreateRing.
        Destroy(newRing);
        Tracker.ST.partyController.usingOptionOnCharacter = false;
        // The out-of-combat restore is skipped while the intro image or any menu is open, so those
        // screens keep their own button state.
        if (!SceneController.sceneController.inCombat)
        {
            // The whole button restore depends on neither the intro image nor a menu being up.
            if (!Tracker.ST.database.introImage.gameObject.activeSelf && !uiController.aMenuIsOpen)
            {
                // The loop changes buttons only when not camping. Button 0 always shows, and 1 to
                // 6 follow the search, camp, hand, talent, map and stealth flags.
                for (int i = 0; i < uiController.buttonLineUp.Count; i++)
                {
                    // Camping buttons are handled after the loop by SetCampingButtons.
                    if (!Tracker.ST.toggleLight.camping)
                    {
                        if (i == 0)
                        {
                            Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                        }
                        else if (i == 1 && Tracker.ST.gameVariables.myVariables.searchEnabled)
                        {
                            Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                        }
                        else if (i == 2 && Tracker.ST.gameVariables.myVariables.campEnabled)
                        {
                            Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                        }
                        else if (i == 3 && Tracker.ST.gameVariables.myVariables.handEnabled)
                        {
                            Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                        }
                        else if (i == 4 && Tracker.ST.gameVariables.myVariables.talentEnabled)
                        {
                            Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                        }
                        else if (i == 5 && Tracker.ST.gameVariables.myVariables.mapEnabled)
                        {
                            Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                        }
                        else if (i == 6 && Tracker.ST.gameVariables.myVariables.stealthEnabled)
                        {
                            Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                        }
                    }
                }
                // Upper-left button 1 follows the lore flag and every other one is shown, camping
                // or not.
                for (int i = 0; i < uiController.upperLeftButtons.Count; i++)
                {
                    if (i == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled)
                    {
                        Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
                    }
                    else if (i != 1)
                    {
                        Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
                    }
                }
                // Camping gets its own button layout instead of the bottom row.
                if (Tracker.ST.toggleLight.camping)
                {
                    Tracker.ST.toggleLight.SetCampingButtons();
                }
            }

            // The tooltip button comes back unless a menu is open or the scene name starts with
            // "menu" (ordinal, case-sensitive match).
            if (!uiController.aMenuIsOpen && !SceneController.sceneController.sceneName.StartsWith("menu", System.StringComparison.Ordinal))
            {
                uiController.tooltipButton.SetActive(true);
            }

            // Time resumes only while locationSelectMenu has at most three children and the disarm
            // panel is inactive. Camping with the recipe UI open also keeps time frozen.
            if (Tracker.ST.uiController.locationSelectMenu.transform.childCount <= 3 && !Tracker.ST.uiController.disarmController.gameObject.activeSelf)
            {
                if (Tracker.ST.toggleLight.camping && Tracker.ST.uiController.recipeUIElements[0].activeSelf)
                {
                    print("Not unlocking time");
                }
                else
                {
                    print(Tracker.ST.toggleLight.camping);
                    print("TimeScale set to 1 at Cancel Spellcasting");
                    print("Timescale to 1 in close char select");
                    if (SceneController.sceneController.inCombat)
                    {
                        Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;
                    }
                    else
                    {
                        // Outside combat the time scale returns to exactly 1.
                        Time.timeScale = 1f;
                    }
                }
            }
        }

        // Combat undo runs only while the round is still going and monsterStatisticsToggle is not
        // set.
        if (SceneController.sceneController.inCombat && !uiController.combatCycler.roundOver && !uiController.monsterStatisticsToggle)
        {
            //Remove the active ability from the list as this hasnt been used
            if (Tracker.ST.uiController.combatCycler.usedAbilities.Contains(Tracker.ST.uiController.combatCycler.activeAbilityName))
            {
                // The active ability was marked as used when selected; removing it lets the same
                // ability be chosen again this round.
                Tracker.ST.uiController.combatCycler.usedAbilities.Remove(Tracker.ST.uiController.combatCycler.activeAbilityName);
            }
            // A pending release coroutine is stopped so it cannot fire after the cancel, and both
            // phase-2 flags are cleared with it.
            if (SceneController.sceneController.combatCycler.releaseIE != null)
            {
                StopCoroutine(SceneController.sceneController.combatCycler.releaseIE);
            }
            // Both phase-2 flags are cleared together, so no half-started release state remains.
            SceneController.sceneController.combatCycler.waitingToReleasePhase2 = false;
            SceneController.sceneController.combatCycler.activatingReleasePhase2 = false;
            // Quick slots return only for a current entity that is not summoned and when no menu
            // covers the screen.
            if (SceneController.sceneController.inCombat && Tracker.ST.uiController.combatCycler.currentEntityController && !Tracker.ST.uiController.combatCycler.currentEntityController.summoned && !Tracker.ST.uiController.screenIsCoveredByMenu && !Tracker.ST.uiController.aMenuIsOpen)
            {
                SceneController.sceneController.combatCycler.quickSlots.SetActive(true);
            }

            // Ability modifiers are reset before the ability button is reset.
            SceneController.sceneController.combatCycler.combatAbilities.ResetMods();
            print("HERE");
            SceneController.sceneController.combatCycler.combatAbilities.ResetButton(true);

            // Re-checks the flee position after the ability state is reset.
            SceneController.sceneController.combatCycler.CheckFleePosition();
        }

        // Hidden in every case; the combat branch below hides it again.
        cancelCastingButton.SetActive(false);

        // Removes any spell buttons that were built for this cast.
        foreach (Transform child in uiController.skillAbilitySpellButtonHolder)
        {
            Destroy(child.gameObject);
        }

        // The camping element's first child is shown again only if no menu is open.
        if (!Tracker.ST.uiController.aMenuIsOpen)
        {
            Tracker.ST.uiController.campingUIElements[0].transform.GetChild(0).gameObject.SetActive(true);
        }
        // castingSpell is cleared here whether or not the earlier branches ran.
        castingSpell = false;

        // Combat-only cleanup after the shared steps.
        if (SceneController.sceneController.inCombat)
        {
            cancelCastingButton.SetActive(false);

            // Clicking is re-enabled unless the binary choice dialog is showing.
            if (!Tracker.ST.binaryChoiceController.gameObject.activeSelf)
            {
                SceneController.sceneController.disableAllClicking = false;
            }
            if (!uiController.combatCycler.roundOver && !uiController.monsterStatisticsToggle)
            {

                // Quick slots need a current entity that is not summoned and a screen not covered
                // by a menu; button availability is rechecked after that.
                if (SceneController.sceneController.inCombat && !Tracker.ST.uiController.combatCycler.currentEntityController.summoned && !Tracker.ST.uiController.screenIsCoveredByMenu)
                {
                    Tracker.ST.uiController.combatCycler.quickSlots.SetActive(true);
                }
                uiController.combatCycler.CheckButtonAvailability();
            }
            // In combat the open-menu flag is always cleared after a cancel.
            uiController.aMenuIsOpen = false;
        }
        // Lore dropdown interaction is re-enabled on every cancel.
        Tracker.ST.uiController.loreDropdown.interactable = true;

        // The joystick returns only with no combat cycler, no open menu and no camping.
        if (!Tracker.ST.uiController.combatCycler && !Tracker.ST.uiController.aMenuIsOpen && !Tracker.ST.toggleLight.camping)
        {
                Tracker.ST.uiController.ToggleJoystick(Tracker.ST.gameVariables.myVariables.joystickUse);
        }

        // Highlights are reset unless the quest, monster statistics or recipe panel is showing.
        if (!Tracker.ST.uiController.questUIElements[0].activeSelf && !Tracker.ST.uiController.monsterStatisticsUIElements[0].activeSelf && !Tracker.ST.uiController.recipeUIElements[0].activeSelf)
        {
            print("Clearing Buttons after Cancel Spellcasting");
            Tracker.ST.database.ResetHighlightButtons();
        }
        // In combat with none of those panels toggled, the button-list state goes back to
        // Narrative and turn outlines and bar outlines are cleared.
        if (SceneController.sceneController.inCombat && !Tracker.ST.uiController.monsterStatisticsToggle
            && !Tracker.ST.uiController.recipesToggle && !Tracker.ST.uiController.questsToggle)
        {

            Tracker.ST.buttonLists.combatState = WindowStates.Narrative;
            Tracker.ST.uiController.ResetTurnOutliners();
            Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
            Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);
            Tracker.ST.buttonHighlighter.myTarget = null;
            // The highlighter is parked at the screen projection of the combat cycler's controller
            // position and then given the combat size.
            Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(uiController.combatCycler.controllerPosXY);
            Tracker.ST.uiJoystickController.SetHighlighterCombatSize();
            // Shown only to controller or WASD users, who need a visible cursor.
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }

        // All floating tooltips are closed and the item highlighter tooltip object is destroyed.
        Tracker.ST.floatingToolTip.SetActive(false);
        Destroy(Tracker.ST.toolTipItemHighlighter);
        Tracker.ST.floatingToolTip2.SetActive(false);
        Tracker.ST.leftTooltip.SetActive(false);

        // Camping with no combat cycler redraws camping highlights last, after the tooltips are
        // gone.
        if (!Tracker.ST.uiController.combatCycler && Tracker.ST.toggleLight.camping)
        {

            Tracker.ST.toggleLight.SetCampingHighlightButtons();
        }
    }

    //HEALING SPELLS
    void HealConditions()
    {
        // Adds each character below maximum HP. A character at full HP makes the loop destroy
        // every child of highlightHolder. In SpellOutOfCombat this runs before
        // HighLightAllCharacters, so only highlighters left from earlier are affected. Example:
        // party at 50/60 and 60/60 keeps only the first character.
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            // Strictly less than max, so a character at exactly full HP is never a target.
            if (charactersToAffect[i].totalHitPoints < charactersToAffect[i].totalMaxHP)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
            else
            {
                //destroy the highlighters where that character was
                foreach (Transform child in uiController.highlightHolder)
                {
                    // Runs once for every full-HP character, each time clearing the whole holder.
                    Destroy(child.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Heals, and revives if needed, every confirmed character. The heal is 15 plus 5 per effective
    /// level above 1 plus the caster's magic modifier, rounded. Outside combat and camp a healed
    /// character is re-placed on the follow trail and made to follow. While camping a number pops
    /// up instead. Each target adds an ability check for the caster. The character highlighter is
    /// destroyed after the loop.
    /// </summary>
    void Heal()
    {
        // spellConditionsMet is set inside the loop, so an empty confirmed list leaves it false
        // and no mana is spent.
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[27], 1f * Tracker.ST.settingsController.masterSoundVolume);
            // Reads the caster field "mod<m_MagicType>Magic" by reflection; that field must exist
            // and hold a float, or the lookup or the unboxing cast throws.
            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // Effective level is skill_Lvl + bonusLevels clamped to 1..cappedLevel. Example: level
            // 3, bonus 1, cap 10 gives 4, so 15 + 3×5 = 30; with a modifier of 2.4 the heal is
            // round(32.4) = 32.
            int finalHeal = Mathf.RoundToInt(15 + (Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * 5 + modMagicStat);
            // Life is added before the dead flags are cleared, so the heal also applies to a
            // character at 0 HP.
            GF.GainLifeAndMana(confirmedCharacters[i], finalHeal);
            // Flashes the target's outline in cyan.
            Tracker.ST.gameVariables.StartOutlineFlash(0, confirmedCharacters[i].entityController.combatController, confirmedCharacters[i].entityController.outlinerSpriteRenderer, new Color(0, 1, 1, 0.85f), 15, 1, 1.75f);
            // Both the combat flag and the entity state are cleared so either check sees the
            // character as alive.
            confirmedCharacters[i].entityController.combatController.isDead = false;
            confirmedCharacters[i].entityController.entityState.dead = false;
            // Only in the field, not in combat or camp, is the character repositioned and made to
            // follow.
            if (!SceneController.sceneController.inCombat && !Tracker.ST.toggleLight.camping)
            {
                // Party slot i sits at followList entry 3 × i; party index 2 uses entry 6.
                int currentIndex = Tracker.ST.partyController.partyMembers.IndexOf(confirmedCharacters[i].gameObject);
                // When the follow trail is too short for that slot, the character is placed on the
                // player.
                if (Tracker.ST.playerController.followList.Count > currentIndex * 3)
                {
                    confirmedCharacters[i].gameObject.transform.position = new Vector3(Tracker.ST.playerController.followList[currentIndex * 3].x, Tracker.ST.playerController.followList[currentIndex * 3].y, -1);
                }
                else
                {
                    // Fallback spot is the player's own position.
                    confirmedCharacters[i].gameObject.transform.position = Tracker.ST.player.transform.position;
                }
                confirmedCharacters[i].gameObject.SetActive(true);
                confirmedCharacters[i].entityController.followingPlayer = true;
                print("FP: 4");
            }
            // In camp the heal amount appears as floating text over the character.
            if (Tracker.ST.toggleLight.camping)
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("" + finalHeal, confirmedCharacters[i].transform, Vector3.zero, 1, 1, new Color(0, 1, 0.75f), Color.black, true, false, 0, true));
            }
            // One ability check is recorded for each healed character.
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "Heal", casterStats.toHit);
            print("HEALING!");
        }

        // The single-character highlighter is removed once all targets are processed.
        Destroy(uiController.characterHighlighter);
    }

    void LeunamarsBreathConditions()
    {
        // Keeps only characters with HP at or below zero. Any living character triggers a full
        // clear of highlightHolder, as in HealConditions.
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            // Zero and negative HP both count as dead for this spell.
            if (charactersToAffect[i].totalHitPoints <= 0)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
            else
            {
                //destroy the highlighters where that character was
                foreach (Transform child in uiController.highlightHolder)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Revives confirmed characters with a heal that is a percentage of their maximum HP. The
    /// percentage is 5 plus 2 per effective level above 1 plus the caster's magic modifier, scaled
    /// by totalSPI / 10 and clamped to 1..9999. Example: max HP 80, effective level 3, modifier 1,
    /// SPI 20 gives 80 × 10% × 2 = 16. Outside combat the character rejoins the follow trail, or in
    /// camp is seated. Then HP is granted and the outline flashes.
    /// </summary>
    void LeunamarsBreath()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[40], 1f * Tracker.ST.settingsController.masterSoundVolume);
            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // The clamp guarantees a revived character gets at least 1 HP however low the stats
            // are.
            int finalHeal = Mathf.Clamp(Mathf.RoundToInt(confirmedCharacters[i].totalMaxHP * (((5 + (Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * 2) + modMagicStat) * 0.01f) * (casterStats.totalSPI / 10)), 1, 9999);
            // Dead flags are cleared before the object is re-activated and placed.
            confirmedCharacters[i].entityController.combatController.isDead = false;
            confirmedCharacters[i].entityController.entityState.dead = false;
            // Placement only happens outside combat; in combat the character is simply revived in
            // place.
            if (!SceneController.sceneController.inCombat)
            {
                // In the field the character is placed on its follow-trail slot at entry 3 × party
                // index, or on the player if the trail is too short.
                if (!Tracker.ST.toggleLight.camping)
                {
                    int currentIndex = Tracker.ST.partyController.partyMembers.IndexOf(confirmedCharacters[i].gameObject);
                    if (Tracker.ST.playerController.followList.Count > currentIndex * 3)
                    {
                        confirmedCharacters[i].gameObject.transform.position = new Vector3(Tracker.ST.playerController.followList[currentIndex * 3].x, Tracker.ST.playerController.followList[currentIndex * 3].y, -1);
                    }
                    else
                    {
                        confirmedCharacters[i].gameObject.transform.position = Tracker.ST.player.transform.position;
                    }
                    confirmedCharacters[i].gameObject.SetActive(true);
                    confirmedCharacters[i].entityController.followingPlayer = true;
                    print("FP: 5");
                }
                else
                {
                    //Full sit character, handle UI elements here
                    confirmedCharacters[i].gameObject.SetActive(true);
                    // In camp the revived character is activated and seated with the others.
                    Tracker.ST.timeController.SitCharacters();
                }
            }
            // HP is added after the character is active again.
            GF.GainLifeAndMana(confirmedCharacters[i], finalHeal);
            Tracker.ST.gameVariables.StartOutlineFlash(0, confirmedCharacters[i].entityController.combatController, confirmedCharacters[i].entityController.outlinerSpriteRenderer, new Color(1, 1, 1, 0.85f), 15, 1, 1.75f);
            if (Tracker.ST.toggleLight.camping)
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("" + finalHeal, confirmedCharacters[i].transform, Vector3.zero, 1, 1, new Color(0, 1, 0.75f), Color.black, true, false, 0, true));
            }
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "LeunamarsBreath", casterStats.toHit);
            print("REVIVING!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Gathers petrified targets. Petrified characters go to confirmedCharacters, and nearby
    /// petrified entities within 1 plus the leveling curve of the effective level get a path
    /// highlighter. Those entities are also added to interactableEntities, thingsToDestroy and the
    /// joystick list. The ring radius and colour are set only if at least one nearby entity
    /// qualifies. The button highlighter starts on the first found entity.
    /// </summary>
    void DecalcifyConditions()
    {
        // The joystick list is rebuilt from scratch, so it holds only this spell's targets.
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject> { };
        // A non-petrified character clears the whole highlightHolder, like the other Conditions
        // filters.
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (charactersToAffect[i].entityController.entityState.petrified)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
            else
            {
                //destroy the highlighters where that character was
                foreach (Transform child in uiController.highlightHolder)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        // The highlighter prefab is loaded once and reused for every match.
        GameObject highlight = Resources.Load("Prefabs/Highlighters/path_highlighter") as GameObject;
        // An entity must be within range of the player and petrified. If the curve returns 2, the
        // range is 3 units.
        for (int i = 0; i < SceneController.sceneController.nearbyEntityController.Count; i++)
        {
            if (Vector2.Distance(SceneController.sceneController.nearbyEntityController[i].transform.position, Tracker.ST.player.transform.position) <= 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 1, 9999)
                && SceneController.sceneController.nearbyEntityController[i].entityState.petrified)
            {
                // The same range value becomes the ring radius, so the ring marks the search
                // distance.
                newRingRadius = 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 1, 9999);
                newRingColor = new Color(0, 1, 0.75f, 0.25f);
                // Each highlighter is tracked in thingsToDestroy so that the cast or a cancel can
                // remove it.
                GameObject hl = Instantiate(highlight, SceneController.sceneController.nearbyEntityController[i].transform.position, Quaternion.identity);
                interactableEntities.Add(SceneController.sceneController.nearbyEntityController[i]);
                thingsToDestroy.Add(hl);
                Tracker.ST.uiJoystickController.objectsList.Add(SceneController.sceneController.nearbyEntityController[i].gameObject);
            }
        }
        // With no targets found, the button highlighter is left as it was.
        if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    /// <summary>
    /// Removes petrification from confirmed characters and heals each one. The heal is 10% of max
    /// HP plus 3% per effective level above 1 plus the magic modifier. Example: max HP 100 at
    /// effective level 4 gives 10 + 9 = 19 plus the modifier. The party portrait and animator are
    /// reset. Afterwards it tears down the ring, highlighters and interactables, restores the
    /// bottom buttons and tests an achievement in one scene only.
    /// </summary>
    void Decalcify()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[20], 1f * Tracker.ST.settingsController.masterSoundVolume);

            // The petrified state is cleared before healing and the portrait update.
            confirmedCharacters[i].entityController.entityState.petrified = false;
            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // The magic modifier is added after the percentage parts and the sum is rounded once.
            GF.GainLifeAndMana(confirmedCharacters[i], Mathf.RoundToInt(confirmedCharacters[i].totalMaxHP * 0.1f + (confirmedCharacters[i].totalMaxHP * (0.03f * (Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1))) + modMagicStat));
            // Only party members have a portrait slot; its sprite goes back to the first normal
            // sprite.
            if (Tracker.ST.partyController.partyMembers.Contains(confirmedCharacters[i].gameObject))
            {
                // The slot index is the character's position in partyMembers.
                uiController.ui_playerSlots[Tracker.ST.partyController.partyMembers.IndexOf(confirmedCharacters[i].gameObject)].GetComponent<Image>().sprite = confirmedCharacters[i].entityController.mySprites[0];
            }
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "Decalcify", casterStats.toHit);
            // The animator's "Petrified" flag is turned off so the character animates again.
            confirmedCharacters[i].entityController.anim.SetBool("Petrified", false);
            // For one specific character name, a saved petrified flag in myVariables is also
            // cleared so it persists.
            if (confirmedCharacters[i].name == "Laszra")
            {
                Tracker.ST.gameVariables.myVariables.laszraPetrified = false;
            }
            print("DECALCIFYING!");
        }

        // Cleanup happens once after the loop, even if no character was confirmed.
        Destroy(newRing);
        DestroyDestroyables();
        ResetInteractables();
        Destroy(uiController.characterHighlighter);
        // Bottom buttons are restored by the same flag rules as in SpellOutOfCombat.
        for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
        {
            if (i == 0)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 1 && Tracker.ST.gameVariables.myVariables.searchEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 2 && Tracker.ST.gameVariables.myVariables.campEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 3 && Tracker.ST.gameVariables.myVariables.handEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 4 && Tracker.ST.gameVariables.myVariables.talentEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 5 && Tracker.ST.gameVariables.myVariables.mapEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 6 && Tracker.ST.gameVariables.myVariables.stealthEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
        }
        // The decalcify achievement is tested only in the scene with this exact title.
        if (SceneController.sceneController.sceneTitle == "Bleak Halls")
        {
            Tracker.ST.achievementController.TestAchivement("ACH_DECALCIFY_ALL_BLEAK_HALLS");
            Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_DECALCIFY_ALL_BLEAK_HALLS").CheckTally();
        }
    }

    /// <summary>
    /// Finds runes the caster can bind within 1 plus the leveling curve of the effective level.
    /// Each rune-container child with no children is checked itself; a child with children has each
    /// of its own children checked. otherRunes with no children are checked as well. A candidate
    /// needs a MoonCycleController that can be bound and a sprite alpha other than 0. Each one gets
    /// its collider enabled so it can be clicked, a highlighter and a joystick entry.
    /// </summary>
    void BindRuneConditions()
    {
        //Loop through all the available runes here and see if bindings exist here and if you can bind
        interactableRunes.Clear();

        // The highlighter prefab is loaded once and reused for each rune.
        GameObject highlight = Resources.Load("Prefabs/Highlighters/path_highlighter") as GameObject;
        // The joystick target list is rebuilt to hold only bindable runes.
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject> { };
        // A container child with no children of its own is treated as a rune itself.
        for (int r = 0; r < SceneController.sceneController.containerDataHandler.runeContainerTransform.childCount; r++)
        {
            // Children with children are treated as groups, and their members are checked one by
            // one in the else branch.
            if (SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).childCount == 0)
            {
                // Distance is measured in 2D from the player.
                if (Vector2.Distance(SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).transform.position, Tracker.ST.player.transform.position) <= 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 1, 9999))
                {
                    // The radius is set for any candidate in range, even one that then fails the
                    // bindable check; the colour is set only for bindable ones.
                    newRingRadius = 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 1, 9999);
                    MoonCycleController moonController = SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).GetComponent<MoonCycleController>();
                    // A fully transparent rune is skipped, so hidden runes cannot be chosen.
                    if (moonController && moonController.canBeBound && moonController.mySpriteRenderer.color.a != 0)
                    {
                        // The collider is enabled so the rune can receive the click that
                        // InitateSpellOnObject handles.
                        moonController.myCollider.enabled = true;
                        newRingColor = new Color(0, 1, 0.75f, 0.25f);
                        GameObject hl = Instantiate(highlight, SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).transform.position, Quaternion.identity);
                        interactableRunes.Add(moonController);
                        thingsToDestroy.Add(hl);
                        Tracker.ST.uiJoystickController.objectsList.Add(SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).gameObject);
                    }
                }
            }
            else
            {
                // Each member of a group is checked against the same range and bindable rules.
                for (int m = 0; m < SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).transform.childCount; m++)
                {
                    if (Vector2.Distance(SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).transform.GetChild(m).transform.position, Tracker.ST.player.transform.position) <= 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 1, 9999))
                    {
                        newRingRadius = 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 1, 9999);
                        MoonCycleController moonController = SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).transform.GetChild(m).GetComponent<MoonCycleController>();
                        if (moonController && moonController.canBeBound && moonController.mySpriteRenderer.color.a != 0)
                        {
                            moonController.myCollider.enabled = true;
                            newRingColor = new Color(0, 1, 0.75f, 0.25f);
                            GameObject hl = Instantiate(highlight, SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).transform.GetChild(m).transform.position, Quaternion.identity);
                            interactableRunes.Add(moonController);
                            thingsToDestroy.Add(hl);
                            Tracker.ST.uiJoystickController.objectsList.Add(SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).transform.GetChild(m).gameObject);
                        }
                    }
                }
            }
        }
        // otherRunes that have child objects are not checked by this loop.
        for (int n = 0; n < SceneController.sceneController.otherRunes.Count; n++)
        {
            // Same range formula as for container runes.
            if (SceneController.sceneController.otherRunes[n].transform.childCount == 0
            && Vector2.Distance(SceneController.sceneController.otherRunes[n].transform.position, Tracker.ST.player.transform.position) <= 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 1, 9999))
            {
                newRingRadius = 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 1, 9999);
                MoonCycleController moonController = SceneController.sceneController.otherRunes[n];
                if (moonController && moonController.canBeBound && moonController.mySpriteRenderer.color.a != 0)
                {
                    moonController.myCollider.enabled = true;
                    newRingColor = new Color(0, 1, 0.75f, 0.25f);
                    GameObject hl = Instantiate(highlight, SceneController.sceneController.otherRunes[n].transform.position, Quaternion.identity);
                    interactableRunes.Add(moonController);
                    thingsToDestroy.Add(hl);
                    Tracker.ST.uiJoystickController.objectsList.Add(SceneController.sceneController.otherRunes[n].gameObject);
                }
            }
        }
        // The button highlighter starts on the first rune found.
        if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    /// <summary>
    /// Completes a bind. It marks success, removes the targeting highlighters and redraws all saved
    /// bindings through AddRuneBindings with skill credit on. It then destroys the ring, clears
    /// interactables and the character highlighter, and restores the bottom buttons.
    /// </summary>
    void BindRune()
    {
        // Set unconditionally, so the MP cost applies as soon as this runs.
        spellConditionsMet = true;

        // Highlighters go first so they do not stay under the new binding sprites.
        DestroyDestroyables();
        // AddRuneBindings rebuilds interactableRunes itself, replacing the list from the
        // Conditions step.
        AddRuneBindings(true);

        // The range ring is removed after the bindings are drawn.
        Destroy(newRing);
        ResetInteractables();
        Destroy(uiController.characterHighlighter);

        // Same bottom-button flag rules as the other restore loops.
        for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
        {
            if (i == 0)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 1 && Tracker.ST.gameVariables.myVariables.searchEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 2 && Tracker.ST.gameVariables.myVariables.campEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 3 && Tracker.ST.gameVariables.myVariables.handEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 4 && Tracker.ST.gameVariables.myVariables.talentEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 5 && Tracker.ST.gameVariables.myVariables.mapEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
            else if (i == 6 && Tracker.ST.gameVariables.myVariables.stealthEnabled)
            {
                Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Replaces any existing range ring with a new one parented to the player. The radius is in
    /// world units. The ring is drawn once with the given colour, then redrawn with alpha forced to
    /// 0.25, so the passed alpha is overridden.
    /// </summary>
    public void CreateRing(float ringRadius, Color ringColor)
    {
        // At most one ring is tracked in newRing, so the old one is destroyed first.
        Destroy(newRing);

        // The shared rangeRing in gameVariables is the template, placed at the player.
        newRing = Instantiate(Tracker.ST.gameVariables.rangeRing.gameObject, Tracker.ST.player.transform.position, Quaternion.identity);
        // Parenting makes the ring follow the player while targeting.
        newRing.transform.SetParent(Tracker.ST.player.transform);
        CircleProjector newRingRenderer = newRing.GetComponent<CircleProjector>();
        newRingRenderer.radius = ringRadius;
        newRingRenderer.thisColor = ringColor;
        // The ring is rotated 90 degrees about X before its first render.
        newRing.transform.Rotate(new Vector3(90, 0, 0));
        newRingRenderer.DoRenderer();
        newRingRenderer.gameObject.SetActive(true);
        // Also listed in objectSpells with the other spell objects.
        objectSpells.Add(newRing);
        // The second render applies the fixed 0.25 alpha.
        newRingRenderer.thisColor.a = 0.25f;
        newRingRenderer.DoRenderer();
    }

    /// <summary>
    /// Adds a character once for every stat change that is frozen, stunned or afraid, titled
    /// "Fear", "OnFire" or "Poisoned", or using the "chilled_1-1" effect. A character with two such
    /// effects is added twice. Every non-matching stat change clears the highlightHolder, and
    /// characters with no stat changes are neither added nor cause a clear.
    /// </summary>
    void CureConditions()
    {
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            for (int m = 0; m < charactersToAffect[i].statChange.Count; m++)
            {
                // Any one of these tests makes the stat change count as curable; Cure uses the
                // same set.
                if (charactersToAffect[i].statChange[m].SB.frozen > 0 || charactersToAffect[i].statChange[m].SB.stunned > 0 ||
                    charactersToAffect[i].statChange[m].SB.afraid > 0 || charactersToAffect[i].statChange[m].SB.statChangeTitle == "Fear" ||
                    charactersToAffect[i].statChange[m].SB.statChangeTitle == "OnFire" ||
                    charactersToAffect[i].statChange[m].SB.statChangeTitle == "Poisoned" ||
                    charactersToAffect[i].statChange[m].SB.effectName == "chilled_1-1")
                {
                    // No duplicate check, so the same character can appear more than once.
                    confirmedCharacters.Add(charactersToAffect[i]);
                }
                else
                {
                    //destroy the highlighters where that character was
                    foreach (Transform child in uiController.highlightHolder)
                    {
                        // A non-matching stat change clears every highlighter in the holder.
                        Destroy(child.gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For every confirmed character, returns each matching stat change to normal and grants a
    /// small heal. The heal is 2% of max HP per effective level above 1, times totalSPI / 10, plus
    /// the magic modifier, rounded. At level 1 only the modifier remains. Max HP 100, level 3 and
    /// SPI 20 give 100 × 0.04 × 2 = 8 plus the modifier. Each cured effect flashes the outline and
    /// adds an ability check.
    /// </summary>
    void Cure()
    {
        // A character listed twice by CureConditions is processed twice.
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            // The same checks as CureConditions decide which stat changes are cured.
            for (int b = 0; b < confirmedCharacters[i].statChange.Count; b++)
            {
                print(confirmedCharacters[i].statChange[b].SB.statChangeTitle);
                if(confirmedCharacters[i].statChange[b].SB.frozen > 0 || confirmedCharacters[i].statChange[b].SB.stunned > 0 || 
                    confirmedCharacters[i].statChange[b].SB.afraid > 0 || confirmedCharacters[i].statChange[b].SB.statChangeTitle == "Fear"
                    || confirmedCharacters[i].statChange[b].SB.statChangeTitle == "OnFire"
                    || confirmedCharacters[i].statChange[b].SB.statChangeTitle == "Poisoned"
                    || confirmedCharacters[i].statChange[b].SB.effectName == "chilled_1-1")
                {
                    spellConditionsMet = true;
                    print("Spell Conditions Met!");
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[20], 1f * Tracker.ST.settingsController.masterSoundVolume);
                    // The stat change's own reset is used rather than removing the component here.
                    confirmedCharacters[i].statChange[b].ReturnStatsToNormal();
                    float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
                    // Heals for each cured effect, so two effects on one character heal twice.
                    GF.GainLifeAndMana(confirmedCharacters[i], Mathf.RoundToInt(confirmedCharacters[i].totalMaxHP * (0.02f * (Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1)) * (casterStats.totalSPI / 10) + modMagicStat));
                    // Outline flashes magenta for each cured effect.
                    Tracker.ST.gameVariables.StartOutlineFlash(0, confirmedCharacters[i].entityController.combatController, confirmedCharacters[i].entityController.outlinerSpriteRenderer, new Color(1, 0, 1, 1), 15, 1, 1.75f);
                    // The ability check is counted per effect, not per character.
                    Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "Cure", casterStats.toHit);
                    print("CURING!");
                }
            }
        }
        // The highlighter is removed after all characters are done.
        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Starts a time acceleration. It stops any earlier run, creates a new enumerator, prunes null
    /// entries from the tracking list, tracks the new one and starts it. Learning progress here is
    /// 0.1 × totalMND / 10 × learnMultiplier, on top of the gain CalculateMPLoss adds after the
    /// spell reports success.
    /// </summary>
    void Gravitanos()
    {
        spellConditionsMet = true;
        
        // Only one run of this effect advances time at a time.
        if(gravitanosIE != null)
        {
            StopCoroutine(gravitanosIE);
        }
        gravitanosIE = GravitanosIE();
        // Walks backwards so RemoveAt does not shift entries that are still to be checked.
        for (int i = environmentConditionSpells.Count - 1; i > -1; i--)
        {
            if (environmentConditionSpells[i] == null)
            {
                environmentConditionSpells.RemoveAt(i);
            }
        }
        // Tracked so CleanEnvironmentalSpells can stop it.
        environmentConditionSpells.Add(gravitanosIE);
        // Uses float division by 10, so MND 15 with multiplier 1 adds 0.15.
        thisSpell.percentLearned += 0.1f * (casterStats.totalMND / 10f) * thisSpell.learnMultiplier;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[47], 1f * Tracker.ST.settingsController.masterSoundVolume);
        // The coroutine starts after the sound, in the same frame.
        StartCoroutine(gravitanosIE);
    }

    /// <summary>
    /// Has no conditions; the empty method exists so the Conditions dispatch finds a receiver.
    /// </summary>
    void GravitanosConditions()
    {
    }

    /// <summary>
    /// Moves globalTime forward to the next multiple of 40.052177. Each frame with a non-zero time
    /// scale it advances by at most 0.3336 and adds the advance to _acceleratedTime. It mirrors the
    /// result into the saved _globalTime. It ends when the target is reached or combat starts.
    /// </summary>
    IEnumerator GravitanosIE()
    {
        // Rounds up to the next multiple. Example: globalTime 100 leaves 100 mod 40.052177 =
        // 19.895646, so the target is 100 − 19.895646 + 40.052177 = 120.156531. A time already on
        // a multiple still moves a full step ahead.
        float targetTime = (float)Tracker.ST.dayNightController.globalTime - ((float)Tracker.ST.dayNightController.globalTime % 40.052177f) + 40.052177f;
        print("Target Time: " + targetTime);
        // The step is per frame, not per second, so the speed depends on frame rate. Going from
        // 100 to 120.157 takes 61 frames.
        float increment = 0.33360f;
        float totalDayPassage = 0;

        Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "Gravitanos",  0);
        // Entering combat ends the acceleration wherever time has reached.
        while (!SceneController.sceneController.inCombat && Tracker.ST.dayNightController.globalTime < targetTime)
        {
            // Time does not advance while the game is paused with a time scale of 0, for example
            // during spell targeting.
            if (Time.timeScale != 0)
            {
                float timeBefore = (float)Tracker.ST.dayNightController.globalTime;
                // MoveTowards never overshoots, so the final step lands exactly on the target.
                Tracker.ST.dayNightController.globalTime = Mathf.MoveTowards((float)Tracker.ST.dayNightController.globalTime, targetTime, increment);
                float timeDelta = (float)Tracker.ST.dayNightController.globalTime - timeBefore;
                // Mirrored into the saved variables so the new time persists.
                Tracker.ST.gameVariables.myVariables._globalTime = (float)Tracker.ST.dayNightController.globalTime;
                // Only the actual change this frame is added, which is smaller than the step on
                // the last frame.
                Tracker.ST.gameVariables.myVariables._acceleratedTime += timeDelta;
                totalDayPassage += timeDelta;
            }
            // Waits for the end of the frame, so there is one step per rendered frame.
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Clears the fog for a time. It stops its own earlier fade and the scene's humidity coroutine
    /// so they do not fight over the fog. It prunes the tracking list, tracks the new run, adds
    /// learning scaled by humidityTimer and starts the fade. The gain is computed before the
    /// coroutine starts, because the coroutine resets humidityTimer to 0 during StartCoroutine.
    /// </summary>
    void Dehumidify()
    {
        spellConditionsMet = true;
        // Stopping the earlier run leaves the fog wherever it was; the new run fades from there.
        if (humidityIE != null)
        {
            StopCoroutine(humidityIE);
        }
        // The scene's own humidity routine is stopped so only this fade drives the fog.
        if (SceneController.sceneController.humidityIE != null)
        {
            StopCoroutine(SceneController.sceneController.humidityIE);
        }
        humidityIE = DehumidifyIE();
        // Removes null entries from the end backwards before adding.
        for (int i = environmentConditionSpells.Count - 1; i > -1; i--)
        {
            if (environmentConditionSpells[i] == null)
            {
                environmentConditionSpells.RemoveAt(i);
            }
        }
        environmentConditionSpells.Add(humidityIE);
        // totalMND / 10 follows totalMND's numeric type. A recast while humidityTimer is 0.5 earns
        // half the gain.
        thisSpell.percentLearned += 0.1f * (casterStats.totalMND / 10) * thisSpell.learnMultiplier * humidityTimer;
        // The coroutine runs up to its first yield inside this call, which is when humidityTimer
        // drops to 0.
        StartCoroutine(humidityIE);
    }

    void DehumidifyConditions()
    {
    }

    /// <summary>
    /// Fades the fog mask and four child layers to an alpha of 0.001 at 1 alpha per unscaled
    /// second. It keeps them clear for the hold time, then fades back to the scene's humidity
    /// level. Each step also writes the current alpha into the scene's tempHumidity. holdTime is 10
    /// seconds plus 20 per effective level above 1, so level 3 holds 50 seconds.
    /// </summary>
    IEnumerator DehumidifyIE()
    {
        // Marked running before anything else, and cleared only after the fade back.
        humidityRunning = true;
        // Resets the learn multiplier; ProgressSpellLearnTimer raises it back to 1 over holdTime.
        humidityTimer = 0;
        Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "Dehumidify", 0);
        // Effective level 1 gives 10 seconds, and each extra level adds 20.
        float holdTime = 10f + ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * 20f);
        // The learn timer runs in parallel and recovers over the same hold time.
        StartCoroutine(ProgressSpellLearnTimer("humidityTimer", holdTime));
        // The list holds the mask renderer and its first four children, so fogMaskRenderer needs
        // at least four children.
        List<SpriteRenderer> fogRenderers = new List<SpriteRenderer> { };
        //Add the mask
        fogRenderers.Add(uiController.fogMaskRenderer.gameObject.GetComponent<SpriteRenderer>());
        //Add the layers under it
        for (int i = 0; i < 4; i++)
        {
            // Child indices 0 to 3 are taken in order, so the list ends with five renderers.
            fogRenderers.Add(uiController.fogMaskRenderer.transform.GetChild(i).gameObject.GetComponent<SpriteRenderer>());
        }

        // Builds a colour at the scene humidity alpha.
        Color humidity = fogRenderers[0].color;
        humidity.a = SceneController.sceneController.humidtyLevel;
        Color currentHumidity = fogRenderers[0].color;
        print("Starting Fade");
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[28], 1f * Tracker.ST.settingsController.masterSoundVolume);
        // MoveTowards lands exactly on 0.001, so this exact float comparison ends the loop. From
        // alpha 0.8 it takes about 0.8 seconds of unscaled time.
        while (fogRenderers[0].color.a != 0.001f)
        {
            // Unscaled delta time keeps the fade speed independent of the time scale. The
            // WaitForSeconds below is scaled, however, so at time scale 0 the loop waits.
            currentHumidity.a = Mathf.MoveTowards(currentHumidity.a, 0.001f, 1 * Time.unscaledDeltaTime);
            // The scene's temporary humidity follows the fade.
            SceneController.sceneController.thisScene.tempHumidity = currentHumidity.a;
            for (int i = 0; i < 5; i++)
            {
                print(fogRenderers[i].color.a);
                fogRenderers[i].color = currentHumidity;
            }
            print("x");
            // Steps at least 0.01 scaled seconds apart.
            yield return new WaitForSeconds(0.01f);
        }

        // The hold is in scaled seconds, so it stretches while the game is slowed or paused.
        yield return new WaitForSeconds(holdTime);

        // The target is re-read each step, so a humidity change during the fade back is followed.
        while (fogRenderers[0].color.a != SceneController.sceneController.humidtyLevel)
        {
            // Returns to the scene humidity at the same 1 alpha per unscaled second.
            currentHumidity.a = Mathf.MoveTowards(currentHumidity.a, SceneController.sceneController.humidtyLevel, 1 * Time.unscaledDeltaTime);
            SceneController.sceneController.thisScene.tempHumidity = currentHumidity.a;
            for (int i = 0; i < 5; i++)
            {
                fogRenderers[i].color = currentHumidity;
            }
            print("y");
            yield return new WaitForSeconds(0.01f);
        }

        // Cleared only after the fog is back, so humidityRunning stays true through the hold.
        humidityRunning = false;
        yield return null;
    }

    /// <summary>
    /// Creates a light object on the player and starts its fade cycle. Any earlier light coroutine
    /// is stopped. Earlier "LightSpell" objects are destroyed before the new one is added to
    /// objectSpells, so the list's name check never hits the new light. Learning is scaled by
    /// lightTimer, and LightIE resets that timer when it starts.
    /// </summary>
    void Light()
    {
        spellConditionsMet = true;

        // Stops the earlier fade, whose light object is destroyed by the loop below.
        if (lightIE != null)
        {
            StopCoroutine(lightIE);
        }

        // The ability check happens once per cast, before the light exists.
        Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "Light",  0);
        //Create light on player
        GameObject lightSpell = Instantiate(Tracker.ST.playerController.lightSpell.gameObject, Vector3.zero, Quaternion.identity);
        lightSpell.SetActive(true);
        SpriteRenderer playerLight = lightSpell.GetComponent<SpriteRenderer>();
        // Starts fully transparent, and LightIE fades it in.
        playerLight.color = new Color(playerLight.color.r, playerLight.color.g, playerLight.color.b, 0);
        // Parented to the player before the local offset is set.
        playerLight.transform.SetParent(Tracker.ST.player.transform);
        // Local Z of -2 places it in front of the player along Z.
        lightSpell.transform.localPosition = new Vector3(0, 0, -2);
        // The name is how later casts find and remove this object.
        lightSpell.name = "LightSpell";
        // Walks backwards so removals do not skip entries. Destroyed entries compare equal to null
        // and are dropped.
        for (int i = objectSpells.Count - 1; i > -1; i--)
        {
            if(objectSpells[i] == null)
            {
                objectSpells.RemoveAt(i);
            }
            else if (objectSpells[i].name == "LightSpell")
            {
                Destroy(objectSpells[i]);
                objectSpells.Remove(objectSpells[i]);
            }
        }
        // Added only after the loop, so it survives the name check.
        objectSpells.Add(lightSpell);

        // The renderer is passed in so the coroutine works on this instance even if another cast
        // follows.
        lightIE = LightIE(playerLight);
        // Computed before LightIE resets lightTimer to 0 inside StartCoroutine.
        thisSpell.percentLearned += 0.1f * (casterStats.totalMND / 10) * thisSpell.learnMultiplier * lightTimer;
        StartCoroutine(lightIE);
    }

    void LightConditions()
    {
    }

    /// <summary>
    /// Fades the light in to the day-night controller's start alpha and holds it for 10 seconds
    /// plus 30 per effective level above 1; level 2 holds 40 seconds. It then plays a short flicker
    /// and fades out, clears the alternate-light flag, and removes and destroys the light object.
    /// The alternate-light flag is true for the whole run.
    /// </summary>
    IEnumerator LightIE(SpriteRenderer thisLight)
    {
        //Sprite Renderer component of the attached object
        Color lightAlpha = thisLight.color;
        // The learn multiplier restarts from 0 and recovers over the hold time.
        lightTimer = 0;
        // Set so other lighting code knows a spell light is active.
        Tracker.ST.toggleLight.alternateLightStatus = true;
        // Effective level 1 gives 10 seconds, and each extra level adds 30.
        float holdTime = 10f + ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * 30f);
        StartCoroutine(ProgressSpellLearnTimer("lightTimer", holdTime));
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[29], 1f * Tracker.ST.settingsController.masterSoundVolume);
        // The fade-in aims 0.05 above the threshold. Lerp only approaches its target, so aiming
        // past it makes the alpha actually cross the threshold and end the loop. With time scale 0
        // the delta time is 0 and the fade waits.
        while (thisLight != null && lightAlpha.a < Tracker.ST.dayNightController.lightSpellAlphaAtStart)
        {
            // Each step moves a fraction equal to this frame's delta time toward the target.
            lightAlpha.a = Mathf.Lerp(thisLight.color.a, Tracker.ST.dayNightController.lightSpellAlphaAtStart + 0.05f, 1 * Time.deltaTime);
            thisLight.color = lightAlpha;
            yield return new WaitForSeconds(0.01f);
        }

        // The hold uses scaled seconds.
        yield return new WaitForSeconds(holdTime);
        //Dissipate miragic
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[31], 1f * Tracker.ST.settingsController.masterSoundVolume);
        // Flicker pattern: 60%, full, 30%, full, 50%, full, with short waits between.
        lightAlpha.a = Tracker.ST.dayNightController.lightSpellAlphaAtStart * 0.6f;
        thisLight.color = lightAlpha;
        yield return new WaitForSeconds(0.02f);
        lightAlpha.a = Tracker.ST.dayNightController.lightSpellAlphaAtStart; ;
        thisLight.color = lightAlpha;
        yield return new WaitForSeconds(0.4f);
        lightAlpha.a = Tracker.ST.dayNightController.lightSpellAlphaAtStart * 0.3f;
        thisLight.color = lightAlpha;
        yield return new WaitForSeconds(0.02f);
        lightAlpha.a = Tracker.ST.dayNightController.lightSpellAlphaAtStart; ;
        thisLight.color = lightAlpha;
        yield return new WaitForSeconds(0.1f);
        lightAlpha.a = Tracker.ST.dayNightController.lightSpellAlphaAtStart * 0.5f;
        thisLight.color = lightAlpha;
        yield return new WaitForSeconds(0.02f);
        lightAlpha.a = Tracker.ST.dayNightController.lightSpellAlphaAtStart; ;
        thisLight.color = lightAlpha;
        yield return new WaitForSeconds(0.3f);
        // A separate sound marks the final fade.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[30], 1f * Tracker.ST.settingsController.masterSoundVolume);
        // The target is -1, so the alpha passes below 0 in a finite number of steps and the loop
        // ends.
        while (lightAlpha.a > 0)
        {
            // Moves 5 × delta time of the remaining distance toward -1 each step.
            lightAlpha.a = Mathf.Lerp(lightAlpha.a, -1, 5 * Time.deltaTime);
            thisLight.color = lightAlpha;
            yield return new WaitForSeconds(0.01f);
        }
        // The flag is cleared before the object is removed.
        Tracker.ST.toggleLight.alternateLightStatus = false;
        objectSpells.Remove(thisLight.gameObject);
        Destroy(thisLight.gameObject);
    }

    /// <summary>
    /// Has no conditions; the empty method lets the Conditions dispatch succeed.
    /// </summary>
    void SeekingLightsConditions()
    {
    }

    /// <summary>
    /// Starts a new seeking-lights run and tracks it. Earlier runs are not stopped, so several sets
    /// of lights can be active at once.
    /// </summary>
    void SeekingLights()
    {
        spellConditionsMet = true;
        // Each cast stores its enumerator here, replacing the previous reference.
        seekingLightsIE = SeekingLightsIE();
        // Tracked so CleanEnvironmentalSpells can stop it.
        environmentConditionSpells.Add(seekingLightsIE);
        StartCoroutine(seekingLightsIE);
    }

    /// <summary>
    /// Sends orbs from the player toward the nearest reachable entities. It spawns the orbs and
    /// collects active entities within range that are not on an obstruction-layer collider.
    /// Entities whose grid path from the player is missing or too long are dropped, and the rest
    /// are sorted by path length. Each orb is assigned to the next nearest entity by an
    /// EntityMonitor coroutine, and orbs left over are hidden and timed out.
    /// </summary>
    IEnumerator SeekingLightsIE()
    {
        GameObject lightPrefab = Resources.Load("Prefabs/Spells/seeking_lights_1-1") as GameObject;

        // Orb count is 1 plus half of the levels above 1, rounded down and capped at 10. Level 5
        // gives 3 orbs, and level 1 gives 1.
        int numberOfOrbs = Mathf.Clamp(Mathf.RoundToInt(1 + Mathf.Floor((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) / 2)), 1, 10);

        // Range is 40 plus one per level above 1, so level 5 reaches 44. It is used both as a
        // straight-line limit and as a maximum path length.
        int spellRange = 40 + Mathf.RoundToInt(Mathf.Floor(Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1));

        // Learning is added here as well as in CalculateMPLoss.
        thisSpell.percentLearned += 0.1f * (casterStats.totalMND / 10) * thisSpell.learnMultiplier;

        List<GameObject> theseLights = new List<GameObject> { };

        Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "SeekingLights",  casterStats.toHit);

        // Orbs appear one at a time, 0.33 scaled seconds apart, each with a sound.
        for (int i = 0; i < numberOfOrbs; i++)
        {
            GameObject lights = Instantiate(lightPrefab, Vector3.zero, Quaternion.identity);
            Animator lightsAnim = lights.GetComponent<Animator>();

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[18], 1f * Tracker.ST.settingsController.masterSoundVolume);

            // Animation speed 0 holds each orb on its current frame.
            lightsAnim.speed = 0;
            lights.transform.position = Tracker.ST.player.transform.position;
            theseLights.Add(lights);
            // Spawning pauses while time is frozen, because this wait uses scaled time.
            yield return new WaitForSeconds(0.33f);
        }

        // The new lists will hold the entities and ranges in ascending order after the sort below.
        List<GameObject> monstersInRange = new List<GameObject> { };
        List<GameObject> newMonstersInRange = new List<GameObject> { };
        List<float> monsterRanges = new List<float> { };
        List<float> newMonsterRanges = new List<float> { };

        // Reused as a scratch distance inside the scan, then as the running minimum in the sort.
        float closestMonsterDistance = 9999;

        // Null and inactive entities are skipped.
        for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++)
        {
            if (SceneController.sceneController.allEntities[i] != null && SceneController.sceneController.allEntities[i].gameObject.activeSelf)
            {
                closestMonsterDistance = Vector2.Distance(SceneController.sceneController.allEntities[i].transform.position, Tracker.ST.player.transform.position);
                print(SceneController.sceneController.allEntities[i].name + " distance: " + closestMonsterDistance);
                // The fixed limit of 200 applies only when spellRange is larger than 200.
                if (closestMonsterDistance <= spellRange && closestMonsterDistance < 200)
                {
                    RaycastHit2D hit;
                    // A hit on useMask at the entity's position means it stands in an obstruction,
                    // ceiling or gate collider and is skipped.
                    hit = Physics2D.Raycast(SceneController.sceneController.allEntities[i].transform.position, Vector3.forward, 1f, useMask);

                    var obstructionCheck = hit.collider;
                    // Unblocked entities are added to both lists at the same index, with their
                    // straight-line distance.
                    if (obstructionCheck == null)
                    {
                        print("Not Blocked: " + SceneController.sceneController.allEntities[i].transform.position);
                        monstersInRange.Add(SceneController.sceneController.allEntities[i].gameObject);
                        monsterRanges.Add(closestMonsterDistance);
                    }
                }
            }
        }

        // Path search uses the orb prefab's own stats, so paths follow the orb's movement rules.
        EntityController ec = lightPrefab.GetComponent<EntityController>();

        // Every candidate's rounded tile goes into the blocking set passed to the path search.
        HashSet<Vector2Int> blockingObjectLocationsX = new HashSet<Vector2Int>();
        List<GameObject> entities = new List<GameObject>();
        List<Vector2Int> newPath = new List<Vector2Int> { };

        // entities, monstersInRange and monsterRanges are filled in the same order and must keep
        // the same indices; every removal below is made from all three.
        for (int i = 0; i < monstersInRange.Count; i++)
        {
            blockingObjectLocationsX.Add(Vector2Int.RoundToInt(monstersInRange[i].transform.position));
            entities.Add(monstersInRange[i].gameObject);
        }

        // One search from the player's rounded tile returns paths to every reachable tile, keyed
        // by tile.
        Dictionary<Vector2Int, FindPathing.PathInfo> allPaths = Tracker.ST.gameVariables.findPaths.FindAllPaths(ec.entityStats, Vector2Int.RoundToInt(Tracker.ST.player.transform.position), null, false, false, blockingObjectLocationsX);
        // With no path data, all candidates keep their straight-line distances.
        if (allPaths != null)
        {
            // Walks backwards so RemoveAt on the three parallel lists does not shift unchecked
            // entries.
            for (int i = entities.Count - 1; i > -1; i--)
            {
                if (entities[i] != null)
                {
                    // Yields a frame per entity to spread the work over frames.
                    yield return new WaitForEndOfFrame();
                    if (allPaths.ContainsKey(Vector2Int.RoundToInt(entities[i].transform.position)))
                    {
                        newPath = allPaths[Vector2Int.RoundToInt(entities[i].transform.position)].path;
                        // A path that is empty or longer than the range removes the entity.
                        if (newPath.Count == 0 || newPath.Count > spellRange) //Count is 0 if the path is too far distance wise
                        {
                            print("Distance to " + monstersInRange[i].name + ": " + 9999);
                            monsterRanges.RemoveAt(i);
                            monstersInRange.RemoveAt(i);
                            entities.RemoveAt(i);
                        }
                        else
                        {
                            print("Can go to " + monstersInRange[i].name + ": " + Tracker.ST.testPather.closedList.Count);
                            // The stored distance becomes the path's length, which is used for
                            // the sort below.
                            monsterRanges[i] = newPath.Count;
                        }
                        yield return new WaitForEndOfFrame();
                    }
                    else    //Removes monsters the path cannot reach (indy walls)
                    {
                        // A tile missing from the path map means the entity cannot be reached.
                        print("Unable to reach" + monstersInRange[i].name + ": " + 9999);
                        monsterRanges.RemoveAt(i);
                        monstersInRange.RemoveAt(i);
                        entities.RemoveAt(i);
                    }
                }
            }
        }



        //Target closest monster for each light
        closestMonsterDistance = 9999;
        // The index of the current minimum is carried between passes.
        int closestMonsterIndex = 9999;
        // Selection sort: each pass moves the smallest remaining range to the new lists. Ranges
        // 12, 5, 9 come out as 5, 9, 12. On ties the earlier entry wins, because the comparison is
        // strict.
        while (monsterRanges.Count > 0)
        {
            closestMonsterDistance = 9999;
            for (int i = 0; i < monsterRanges.Count; i++)
            {
                if (monsterRanges[i] < closestMonsterDistance)
                {
                    closestMonsterDistance = monsterRanges[i];
                    closestMonsterIndex = i;
                }
            }
            // Appending the minimum keeps the new lists in ascending order.
            newMonsterRanges.Add(monsterRanges[closestMonsterIndex]);
            newMonstersInRange.Add(monstersInRange[closestMonsterIndex]);
            monsterRanges.RemoveAt(closestMonsterIndex);
            monstersInRange.RemoveAt(closestMonsterIndex);
        }

        // Orb controllers are read from the spawned objects in spawn order.
        List<EntityController> seekingLights = new List<EntityController> { };

        for (int i = 0; i < theseLights.Count; i++)
        {
            seekingLights.Add(theseLights[i].GetComponent<EntityController>());
        }

        // Counts the entities already claimed, so orb i takes the i-th nearest entity.
        int startIndex = 0;
        print("Number of Seekers: " + seekingLights.Count);

        List<EntityController> failedLights = new List<EntityController> { };
        // Example: 3 orbs and 2 reachable entities. Orbs 0 and 1 follow the two nearest, and orb 2
        // is marked failed.
        for (int i = 0; i < seekingLights.Count; i++)//Cycle light GameObjects
        {
            print("Light: " + i);
            bool successfulLight = false;
            // The search resumes after the last claimed entity.
            for (int j = startIndex; j < newMonstersInRange.Count; j++)
            {
                // Entries with a range of 9999 are skipped.
                if (newMonsterRanges[j] != 9999)
                {
                    print("Checking Monster: " + newMonstersInRange[j].name);
                    yield return new WaitForEndOfFrame();

                    // A destroyed orb ends the whole coroutine, and later orbs are not assigned.
                    if (seekingLights[i] == null)
                    {
                        yield break;
                    }
                    // Sets the orb's distance variance to 0.75 before it starts moving.
                    seekingLights[i].distanceVariance = 0.75f;
                    yield return new WaitForSeconds(0.2f);

                    if (seekingLights[i] == null)
                    {
                        yield break;
                    }

                    print("Choosing to Follow: " + newMonstersInRange[j].name + "/" + j);
                    // Claims this entity so the next orb starts one further on.
                    startIndex++;
                    // The monitor waits 1 second before its first path step, and the arrival sound
                    // is scheduled 1.8 seconds out.
                    IEnumerator currentEntityMonitor = EntityMonitor(seekingLights[i], newMonstersInRange[j], 1f);
                    StartCoroutine(Tracker.ST.soundController.PlayDelayedOneShot(Tracker.ST.soundController.spellSounds[33], 1f * Tracker.ST.settingsController.masterSoundVolume, 1.8f));
                    // Tracked so CleanEnvironmentalSpells can stop each monitor.
                    environmentConditionSpells.Add(currentEntityMonitor);
                    StartCoroutine(currentEntityMonitor);
                    successfulLight = true;
                    break;
                }
            }
            // Orbs with no entity left are collected and handled after the loop.
            if (!successfulLight)
            {
                print("Marking light: " + i + " for deletion");
                failedLights.Add(seekingLights[i]);
            }
            yield return new WaitForSeconds(0.1f);
        }

        // Failed orbs are hidden at once and removed by their follower's timeout after 2 seconds.
        for (int i = 0; i < failedLights.Count; i++)
        {
            if (failedLights[i] != null)
            {
                failedLights[i].mySpriteRenderer.enabled = false;
                // Added to the tracking list of the component referenced by
                // Tracker.ST.spellDetails and started on this component.
                IEnumerator failedLightDestruction = failedLights[i].GetComponent<FollowerController>().TimeOut(2f);
                Tracker.ST.spellDetails.environmentConditionSpells.Add(failedLightDestruction);
                StartCoroutine(failedLightDestruction);
            }
        }

        yield return null;
    }


    /// <summary>
    /// Starts the arcane sight effect during the Conditions step itself. An earlier run is stopped
    /// and ended first. The new enumerator comes from ActivateCurseTemp. Only when that returns
    /// non-null is it tracked and started, with the stash check, ability check and saved cast flag
    /// applied. ArcaneSight later only reports success so the cost is paid.
    /// </summary>
    void ArcaneSightConditions()
    {
        //Here is where you start scanning for curse objects in the current scene that fit within the spell's range
        if (arcanSightIE != null)
        {
            // The earlier run is stopped and its lighting changes undone before a new one begins.
            StopCoroutine(arcanSightIE);
            Tracker.ST.spellDetails.EndArcaneSight();
        }
        // A null result means nothing starts, and none of the steps below run.
        arcanSightIE = SceneController.sceneController.ActivateCurseTemp(false, true);
        // The stash check runs only when an effect starts.
        if (arcanSightIE != null)
        {
            environmentConditionSpells.Add(arcanSightIE);

            // Stashes are checked before the coroutine begins.
            SceneController.sceneController.CheckStashesForMagicItems();
            StartCoroutine(arcanSightIE);
            if (casterStats != null)
            {
                Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "ArcaneSight", casterStats.toHit);
            }
            // Saved in myVariables as having been cast.
            Tracker.ST.gameVariables.myVariables.castArcaneSight = true;
        }
    }

    /// <summary>
    /// Undoes the arcane sight visuals. It turns off the light spell view, resets the light
    /// material's darkening and multiplier, leaves curse mode and hides the player's curse object.
    /// It then restores the scene lighting type, the torch or no-torch light colour and the fog
    /// alpha at the scene's humidity level.
    /// </summary>
    public void EndArcaneSight()
    {
        usingArcaneSight = false;
        print("Triggering Arcane Sight");
        // The spell light view is switched off first.
        SceneController.sceneController.ToggleLightSpell(false);
        // Material properties go back to no darkening and the scene's light multiplier.
        Tracker.ST.cameraController.lightRenderMaterial.SetFloat("_DarkenEntities", 0);
        Tracker.ST.cameraController.lightRenderMaterial.SetFloat("lightMult", SceneController.sceneController.lightMult);
        Tracker.ST.gameVariables.curseMode = false;
        Tracker.ST.playerController.myEntityController.curseObject.SetActive(false);
        // The day-night type is re-applied from the location state name.
        Tracker.ST.dayNightController.SetSceneType(SceneController.sceneController.m_locationState.ToString());

        // The light colour depends on whether a torch is lit.
        if (Tracker.ST.toggleLight.torchStatus)
        {
            Tracker.ST.toggleLight.lightColor = SceneController.sceneController.torchColor;
        }
        else
        {
            Tracker.ST.toggleLight.lightColor = SceneController.sceneController.noTorchColor;
        }

        // Fog alpha goes back to the scene humidity, overriding any cleared fog.
        Tracker.ST.uiController.fogMaskRenderer.color = new Color(1, 1, 1, SceneController.sceneController.humidtyLevel);
    }

    /// <summary>
    /// Only reports success; the effect itself was started in TelekinesisConditions.
    /// </summary>
    void Telekinesis()
    {
        spellConditionsMet = true;
    }

    /// <summary>
    /// Starts the telekinesis ring during the Conditions step. Each call starts a new run without
    /// stopping an earlier one.
    /// </summary>
    void TelekinesisConditions()
    {
        // The reference is replaced with each call.
        telekinesisIE = TelekinesisIE();
        StartCoroutine(telekinesisIE);
    }

    /// <summary>
    /// Shows a range ring around the player and holds telekinesisRange at its active value for five
    /// seconds. Range is 2 plus 0.25 per effective level above 1; level 5 gives 3. The ring radius
    /// is 1.75 plus the range, capped at 5.31: level 5 draws 4.75, and level 15 would draw 7.25,
    /// capped to 5.31. The ring fades in to alpha 0.25, holds, fades out and is destroyed.
    /// </summary>
    public IEnumerator TelekinesisIE()
    {
        // Range becomes active as soon as the coroutine starts.
        telekinesisRange = 2 + ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * 0.25f);
        Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "Telekinesis", casterStats.toHit);
        // Written straight into newRing, unlike CreateRing, which destroys the previous ring
        // first.
        newRing = Instantiate(Tracker.ST.gameVariables.rangeRing.gameObject, Tracker.ST.player.transform.position, Quaternion.identity);
        newRing.transform.SetParent(Tracker.ST.player.transform);
        CircleProjector newRingRenderer = newRing.GetComponent<CircleProjector>();
        // The cap keeps the drawn ring within 5.31 units.
        newRingRenderer.radius = Mathf.Clamp(1.75f + telekinesisRange, 0, 5.31f);
        // Starts fully transparent.
        newRingRenderer.thisColor = new Color(0, 1, 0.75f, 0);
        newRing.transform.Rotate(new Vector3(90, 0, 0));
        newRingRenderer.DoRenderer();
        newRingRenderer.gameObject.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[33], 1f * Tracker.ST.settingsController.masterSoundVolume);
        objectSpells.Add(newRing);
        // Fades in by 0.25 alpha per scaled second, so about one second. SpellOutOfCombat freezes
        // time before Conditions, so the fade waits until the cast ends and time runs.
        while (newRingRenderer.thisColor.a < 0.25f)
        {
            newRingRenderer.thisColor.a += 0.25f * Time.deltaTime;
            newRingRenderer.DoRenderer();
            yield return new WaitForSeconds(0.01f);
        }

        // The five-second hold is in scaled time.
        yield return new WaitForSeconds(5f);
        // Range is cleared before the fade out, so the ring is still visible after the effect
        // ends.
        telekinesisRange = 0;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[30], 1f * Tracker.ST.settingsController.masterSoundVolume);
        // Fades out at the same 0.25 alpha per second.
        while (newRingRenderer.thisColor.a > 0)
        {
            newRingRenderer.thisColor.a -= 0.25f * Time.deltaTime;
            newRingRenderer.DoRenderer();
            yield return new WaitForSeconds(0.01f);
        }
        // The ring object is destroyed once fully transparent.
        Destroy(newRing);
    }

    /// <summary>
    /// Only reports success; the effect was started in ArcaneSightConditions.
    /// </summary>
    void ArcaneSight()
    {
        spellConditionsMet = true;
    }

    /// <summary>
    /// Stops every tracked spell coroutine and empties the list. Spawned objects, fog alpha and
    /// timers are left as they are; only the humidityRunning flag is reset.
    /// </summary>
    public void CleanEnvironmentalSpells()
    {
        // Only coroutines started on this component with these enumerators are affected.
        for (int i = 0; i < environmentConditionSpells.Count; i++)
        {
            StopCoroutine(environmentConditionSpells[i]);
        }
        // Cleared after stopping, so the next cast starts with an empty list.
        environmentConditionSpells.Clear();
        humidityRunning = false;
    }

    /// <summary>
    /// Stops every coroutine on this component, tracked or not, including the learn timers and ring
    /// fades.
    /// </summary>
    public void StopAllSpellRoutines()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Sets a float field on this component, found by name through reflection, from 0 up to 1 over
    /// spellTimer scaled seconds, eased with SmoothStep. The value is SmoothStep(1, 0,
    /// remaining/total). With a 50-second timer, after 12.5 seconds it is 0.156, after 25 seconds
    /// 0.5, and at the end exactly 1.
    /// </summary>
    public IEnumerator ProgressSpellLearnTimer(string timerName, float spellTimer)
    {
        // Counts down from the full duration.
        float startTimer = spellTimer;
        // The loop runs while at least zero time remains; with time frozen the delta time is 0 and
        // the value stays put.
        while (startTimer >= 0)
        {
            // timerName must be a public instance field of this class, such as "humidityTimer" or
            // "lightTimer".
            GetType().GetField(timerName).SetValue(this, Mathf.SmoothStep(1, 0, startTimer / spellTimer));
            startTimer -= Time.deltaTime;
            yield return null;
        }
        // The final write sets exactly 1 after the loop.
        GetType().GetField(timerName).SetValue(this, 1);
    }

    //Move another object to a specified tile once and try to keep it there
    public IEnumerator EntityMonitor(EntityController thisEC, GameObject myTarget, float delayTime)
    {
        // This first enumerator is only created; it is started later inside the loop.
        IEnumerator thisRoutine = thisEC.GoToLocationSpecailzed(myTarget.transform.position, 0, true);
        // Initial delay before the orb starts moving.
        yield return new WaitForSeconds(delayTime);

        yield return new WaitForSeconds(0.3f);
        // While the orb is not at the target's current position, path movement is restarted every
        // second toward where the target now is. Unity's Vector3 inequality compares with a small
        // tolerance.
        while (thisEC != null && thisEC.transform.position != myTarget.transform.position)
        {
            if (thisRoutine != null)
            {
                StopCoroutine(thisRoutine);
            }
            // The previous move is stopped before a new one starts, so only one move runs per orb.
            thisRoutine = thisEC.GoToLocationSpecailzed(myTarget.transform.position, 0, true);
            StartCoroutine(thisRoutine);
            yield return new WaitForSeconds(1f);
        }

        // Stops quietly if either the orb or the target is gone.
        if (myTarget == null || thisEC == null)
        {
            yield break;
        }
        // On arrival a map marker is left at the target's position.
        GameObject prefab = Resources.Load("Prefabs/Highlighters/seekingLightsMapMarker") as GameObject;
        GameObject mapMarker = Instantiate(prefab, myTarget.transform.position, Quaternion.identity);
        // The marker is parented under the map-only objects.
        mapMarker.transform.SetParent(SceneController.sceneController.mapObjectsOnly.transform);
        AudioSource thisAudio = thisEC.gameObject.GetComponent<FollowerController>().thisAudio;
        thisAudio.PlayOneShot(Tracker.ST.soundController.spellSounds[32], 1f * Tracker.ST.settingsController.masterSoundVolume);
        // The orb's sprite is hidden at once, and the object is destroyed after its arrival sound
        // ends.
        thisEC.GetComponent<SpriteRenderer>().enabled = false;
        // Waits for the sound so it is not cut off by destroying its source.
        while (thisAudio != null && thisAudio.isPlaying)
        {
            yield return new WaitForSeconds(0.01f);
        }
        // The orb object is destroyed only if it still exists.
        if (thisEC != null)
        {
            Destroy(thisEC.gameObject);
        }

        // The marker stays for about 15 seconds of scaled time, then is destroyed.
        float markerTimer = 15f;
        while (markerTimer > 0)
        {
            markerTimer -= Time.deltaTime;
            yield return new WaitForSeconds(0.01f);
        }
        Destroy(mapMarker);
    }

    /// <summary>
    /// Keeps living characters. After the loop the whole highlightHolder is cleared once. The other
    /// buff and weapon Conditions methods below use the same filter.
    /// </summary>
    void ElementalShieldConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            // Characters whose combat controller is dead are not targeted.
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        // Clears all highlighters once, after the filter.
        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Gives each confirmed character four resistance buffs, for earth, fire, ice and shock, all of
    /// the same size. The amount is ceil((10 + 10 × (level − 1) × earthMult) × totalSPI / 10), plus
    /// the magic modifier, rounded and clamped to 1..9999. Example: level 3, earthMult 0.5, SPI 20
    /// gives 20 × 2 = 40. Each buff's timer is set to 3 plus the leveling curve plus the
    /// transmutation modifier. One outliner is attached to the earth buff.
    /// </summary>
    void ElementalShield()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "ElementalShield",  casterStats.toHit);
            print("HEALING!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with Elemental Shield!");

            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // earthMult scales all four resistances, not only the earth one.
            float amount = Mathf.Ceil((10 + (10 * ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * thisSpell.earthMult))) * (casterStats.totalSPI / 10));

            // Parameters after the receiver, in order: amount, clamp 1..9999, no override,
            // buff_effect_1-1 as the mod type, not ongoing, not combat-only, cycle on caster, not
            // cleared each scene.
            StatChange thisEarthRes = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "ElementalShieldE", "buff_earthRes", "modResistEarth", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amount + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            // Replaces the default timer from CalculateStatChanges with a longer one that also
            // adds the transmutation modifier.
            thisEarthRes.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic;
            // The icon just added stays visible instead of fading.
            thisEarthRes.icons[thisEarthRes.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

            // The fire, ice and shock buffs repeat the earth buff's steps with their own stat
            // field.
            StatChange thisFireRes = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "ElementalShieldF", "buff_fireRes", "modResistFire", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amount + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            thisFireRes.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic;
            thisFireRes.icons[thisFireRes.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

            StatChange thisIceRes = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "ElementalShieldI", "buff_iceRes", "modResistIce", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amount + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            thisIceRes.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic;
            thisIceRes.icons[thisIceRes.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

            StatChange thisShockRes = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "ElementalShieldS", "buff_shockRes", "modResistShock", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amount + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            thisShockRes.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic;
            thisShockRes.icons[thisShockRes.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

            // A single orange outliner is created and owned by the earth buff only; its colour is
            // also stored in that buff's SB fields.
            GameObject newOutliner = Tracker.ST.gameVariables.CreateEntityOutliner(confirmedCharacters[i].entityController.combatController, new Color(1, 0.5f, 0, 1), true);
            // Stored on the earth buff, the one that carries the outliner colour.
            thisEarthRes.outliner = newOutliner;
            SetOutlinerSBColors(thisEarthRes.SB, new Color(1, 0.5f, 0, 1));

            // The target's own object is checked for being active.
            // Start is called by hand because Unity does not run Start on an inactive object.
            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!thisEarthRes.ranStart)
                {
                    thisEarthRes.Start();
                }
                if (!thisFireRes.ranStart)
                {
                    thisFireRes.Start();
                }
                if (!thisIceRes.ranStart)
                {
                    thisIceRes.Start();
                }
                if (!thisShockRes.ranStart)
                {
                    thisShockRes.Start();
                }
            }

            // When the target is the first character in allCharacterStats, outliners are matched
            // to the player.
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING Elemental Shield!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Same living-character filter as ElementalShieldConditions.
    /// </summary>
    void ResistEarthConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Gives one earth resistance buff. The amount is ceil((30 + 30 × (level − 1) × earthMult) ×
    /// totalSPI / 10) plus the magic modifier, rounded. At level 1 with SPI 10 that is 30 plus the
    /// modifier. The timer, icon, brown outliner and manual Start follow the ElementalShield
    /// pattern.
    /// </summary>
    void ResistEarth()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "ResistEarth",  casterStats.toHit);
            print("HEALING!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with Resist Earth!");

            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // At level 1 the multiplier term drops out, leaving 30 scaled by SPI.
            float amount = Mathf.Ceil((30 + (30 * ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * thisSpell.earthMult))) * (casterStats.totalSPI / 10));
            print("RESBONUS: " + modMagicStat);
            print("MODRES: " + amount);

            // Writes into modResistEarth with the 1..9999 clamp.
            StatChange stat1 = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "ResistEarth", "buff_earthRes", "modResistEarth", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amount + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            // Timer is 3 plus the curve plus the transmutation modifier.
            stat1.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic; ;
            stat1.icons[stat1.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

            GameObject newOutliner = Tracker.ST.gameVariables.CreateEntityOutliner(confirmedCharacters[i].entityController.combatController, new Color(0.3f, 0.2f, 0f, 1), true);
            stat1.outliner = newOutliner;
            SetOutlinerSBColors(stat1.SB, new Color(0.3f, 0.2f, 0f, 1));

            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!stat1.ranStart)
                {
                    stat1.Start();
                }
            }
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING ResistEarth!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Same living-character filter as the other buff Conditions methods.
    /// </summary>
    void ResistFireConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Fire resistance version of ResistEarth, using fireMult and a red outliner. It is the only
    /// resist spell here that checks the new icon for null before disabling its fade.
    /// </summary>
    void ResistFire()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "ResistFire",  casterStats.toHit);
            print("HEALING!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with Resist Fire!");
            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // Same 30-based formula, scaled by fireMult.
            float amount = Mathf.Ceil((30 + (30 * ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * thisSpell.fireMult))) * (casterStats.totalSPI / 10));
            StatChange stat1 = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), " ResistFire", "buff_fireRes", "modResistFire", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amount + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            stat1.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic;

            // A receiver without a CombatController adds a null icon; this check skips it.
            if (stat1.icons[stat1.icons.Count - 1] != null)
            {
                stat1.icons[stat1.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;
            }           
            GameObject newOutliner = Tracker.ST.gameVariables.CreateEntityOutliner(confirmedCharacters[i].entityController.combatController, new Color(1, 0, 0, 1), true);
            stat1.outliner = newOutliner;
            SetOutlinerSBColors(stat1.SB, new Color(1, 0f, 0f, 1));
            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!stat1.ranStart)
                {
                    stat1.Start();
                }
            }
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING  ResistFire!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Same living-character filter.
    /// </summary>
    void ResistShockConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Shock resistance version of ResistEarth, using shockMult and a yellow outliner.
    /// </summary>
    void ResistShock()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "ResistShock",  casterStats.toHit);
            print("HEALING!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with Resist Shock!");

            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // Same 30-based formula, scaled by shockMult.
            float amount = Mathf.Ceil((30 + (30 * ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * thisSpell.shockMult))) * (casterStats.totalSPI / 10));

            StatChange stat1 = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), " ResistShock", "buff_shockRes", "modResistShock", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amount + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            stat1.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic;
            stat1.icons[stat1.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

            GameObject newOutliner = Tracker.ST.gameVariables.CreateEntityOutliner(confirmedCharacters[i].entityController.combatController, new Color(1, 1, 0, 1), true);
            stat1.outliner = newOutliner;
            SetOutlinerSBColors(stat1.SB, new Color(1, 1, 0, 1));
            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!stat1.ranStart)
                {
                    stat1.Start();
                }
            }
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING  ResistShock!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Same living-character filter.
    /// </summary>
    void BlessWeaponConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Adds holy damage to each confirmed character's weapon. The amount is ceil((holyDmg + holyDmg
    /// × (level − 1) × holyMult) × target totalSPI / 10) plus the modifier; it uses the target's
    /// SPI, not the caster's. Example: holyDmg 5, level 3, holyMult 0.5, SPI 20 gives 10 × 2 = 20
    /// plus the modifier. The StatChange goes on the weapon object, and the bonus itself sits in a
    /// new item attribute modifier. Its timer is the default plus 2 plus the transmutation
    /// modifier.
    /// </summary>
    void BlessWeapon()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "BlessWeapon", casterStats.toHit);
            print("Blessing Weapon!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with Bless Weapon!");

            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // The modifier is added after the ceiling, so this amount can be fractional.
            float amount = Mathf.Ceil((thisSpell.holyDmg + (thisSpell.holyDmg * ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * thisSpell.holyMult)))  * (confirmedCharacters[i].totalSPI / 10)) + modMagicStat;

            // The receiver is the weapon object, so no buff icon is made and casterStats must be
            // set. The -100..100 clamp applies to the field written by reflection.
            StatChange thisWeapon = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "BlessWeapon", "bless_weapon", "nullNum", confirmedCharacters[i]._ItemWeapon, amount, -100, 100, 0, "debuff_effect_1-1", false, false, true, false);
            // The real bonus is carried by this attribute modifier, which gets the unclamped
            // amount.
            thisWeapon.SB.itemAttributeModifiers.Add(new ItemAttributeModifier());
            thisWeapon.SB.itemAttributeModifiers[0].modHolyDamage = amount;
            // Added to the default curve timer rather than replacing it.
            thisWeapon.SB.statTimer += 2 + casterStats.modTransmutationMagic;
            // The weapon controller is looked up once and cached on the character.
            if (!confirmedCharacters[i].myWeaponController)
            {
                confirmedCharacters[i].myWeaponController = confirmedCharacters[i]._ItemWeapon.GetComponent<WeaponController>();
            }
            // Returns null when the weapon has no outliner renderer, and that null is stored on
            // the StatChange.
            GameObject newOutliner = CreateWeaponOutliner(confirmedCharacters[i].entityController.combatController, confirmedCharacters[i].myWeaponController, Tracker.ST.gameVariables.damageColor[7]);
            thisWeapon.outliner = newOutliner;
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[5], 0.75f * Tracker.ST.settingsController.masterSoundVolume);
            // The stored outliner colour is cyan whatever damage colour is used for the flash.
            SetOutlinerSBColors(thisWeapon.SB, new Color(0, 1, 1, 1));
            // Start is called by hand only when the character object is inactive.
            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!thisWeapon.ranStart)
                {
                    thisWeapon.Start();
                }
            }
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING  Bless Weapon!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Same living-character filter.
    /// </summary>
    void VenemousTouchConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Poison version of BlessWeapon: it uses poisonDmg and poisonMult, writes modPoisonDamage and
    /// flashes with the poison damage colour.
    /// </summary>
    void VenemousTouch()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "VenemousTouch", casterStats.toHit);
            print("VenemousTouch!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with VenemousTouch!");

            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // Same formula as BlessWeapon with poison values, scaled by the target's SPI.
            float amount = Mathf.Ceil((thisSpell.poisonDmg + (thisSpell.poisonDmg * ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * thisSpell.poisonMult))) * (confirmedCharacters[i].totalSPI / 10)) + modMagicStat;
            StatChange thisWeapon = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "VenemousTouch", "venemous_touch", "nullNum", confirmedCharacters[i]._ItemWeapon, amount, -100, 100, 0, "debuff_effect_1-1", false, false, true, false);
            thisWeapon.SB.itemAttributeModifiers.Add(new ItemAttributeModifier());
            // The unclamped amount becomes the weapon's added poison damage.
            thisWeapon.SB.itemAttributeModifiers[0].modPoisonDamage = amount;
            thisWeapon.SB.statTimer += 2 + casterStats.modTransmutationMagic;
            if (!confirmedCharacters[i].myWeaponController)
            {
                confirmedCharacters[i].myWeaponController = confirmedCharacters[i]._ItemWeapon.GetComponent<WeaponController>();
            }
            GameObject newOutliner = CreateWeaponOutliner(confirmedCharacters[i].entityController.combatController, confirmedCharacters[i].myWeaponController, Tracker.ST.gameVariables.damageColor[6]);
            thisWeapon.outliner = newOutliner;
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[5], 0.75f * Tracker.ST.settingsController.masterSoundVolume);
            SetOutlinerSBColors(thisWeapon.SB, new Color(0, 1, 1, 1));
            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!thisWeapon.ranStart)
                {
                    thisWeapon.Start();
                }
            }
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING  VenemousTouch!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Same living-character filter.
    /// </summary>
    void ElectrifyConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Shock version of BlessWeapon: it uses shockDmg and shockMult and writes modShockDamage.
    /// </summary>
    void Electrify()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "Electrify", casterStats.toHit);
            print("Electrify!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with Electrify!");

            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // Same formula as BlessWeapon with shock values.
            float amount = Mathf.Ceil((thisSpell.shockDmg + (thisSpell.shockDmg * ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * thisSpell.shockMult))) * (confirmedCharacters[i].totalSPI / 10)) + modMagicStat;
            StatChange thisWeapon = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "Electrify", "electrify", "nullNum", confirmedCharacters[i]._ItemWeapon, amount, -100, 100, 0, "debuff_effect_1-1", false, false, true, false);
            thisWeapon.SB.itemAttributeModifiers.Add(new ItemAttributeModifier());
            thisWeapon.SB.itemAttributeModifiers[0].modShockDamage = amount;
            thisWeapon.SB.statTimer += 2 + casterStats.modTransmutationMagic;
            if (!confirmedCharacters[i].myWeaponController)
            {
                confirmedCharacters[i].myWeaponController = confirmedCharacters[i]._ItemWeapon.GetComponent<WeaponController>();
            }
            GameObject newOutliner = CreateWeaponOutliner(confirmedCharacters[i].entityController.combatController, confirmedCharacters[i].myWeaponController, Tracker.ST.gameVariables.damageColor[5]);
            thisWeapon.outliner = newOutliner;
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[5], 0.75f * Tracker.ST.settingsController.masterSoundVolume);
            SetOutlinerSBColors(thisWeapon.SB, new Color(0, 1, 1, 1));
            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!thisWeapon.ranStart)
                {
                    thisWeapon.Start();
                }
            }
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING  Electrify!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Same living-character filter.
    /// </summary>
    void SearingBrandConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Fire version of BlessWeapon: it uses fireDmg and fireMult and writes modFireDamage.
    /// </summary>
    void SearingBrand()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "SearingBrand", casterStats.toHit);
            print("SearingBrand!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with SearingBrand!");

            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // Same formula as BlessWeapon with fire values.
            float amount = Mathf.Ceil((thisSpell.fireDmg + (thisSpell.fireDmg * ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * thisSpell.fireMult))) * (confirmedCharacters[i].totalSPI / 10)) + modMagicStat;
            StatChange thisWeapon = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "SearingBrand", "searing_brand", "nullNum", confirmedCharacters[i]._ItemWeapon, amount, -100, 100, 0, "debuff_effect_1-1", false, false, true, false);
            thisWeapon.SB.itemAttributeModifiers.Add(new ItemAttributeModifier());
            thisWeapon.SB.itemAttributeModifiers[0].modFireDamage = amount;
            thisWeapon.SB.statTimer += 2 + casterStats.modTransmutationMagic;

            if (!confirmedCharacters[i].myWeaponController)
            {
                confirmedCharacters[i].myWeaponController = confirmedCharacters[i]._ItemWeapon.GetComponent<WeaponController>();
            }
            GameObject newOutliner = CreateWeaponOutliner(confirmedCharacters[i].entityController.combatController, confirmedCharacters[i].myWeaponController, Tracker.ST.gameVariables.damageColor[3]);
            thisWeapon.outliner = newOutliner;
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[5], 0.75f * Tracker.ST.settingsController.masterSoundVolume);
            SetOutlinerSBColors(thisWeapon.SB, new Color(0, 1, 1, 1));
            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!thisWeapon.ranStart)
                {
                    thisWeapon.Start();
                }
            }
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING  SearingBrand!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Same living-character filter.
    /// </summary>
    void ResistIceConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Ice resistance version of ResistEarth, using iceMult and a cyan outliner.
    /// </summary>
    void ResistIce()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "ResistIce",  casterStats.toHit);
            print("HEALING!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with Resist Ice!");

            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // Same 30-based formula, scaled by iceMult.
            float amount = Mathf.Ceil((30 + (30 * ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * thisSpell.iceMult))) * (casterStats.totalSPI / 10));

            StatChange stat1 = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), " ResistIce", "buff_iceRes", "modResistIce", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amount + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            stat1.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic;
            stat1.icons[stat1.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

            GameObject newOutliner = Tracker.ST.gameVariables.CreateEntityOutliner(confirmedCharacters[i].entityController.combatController, new Color(0, 1, 1, 1), true);
            stat1.outliner = newOutliner;
            SetOutlinerSBColors(stat1.SB, new Color(0, 1, 1, 1));
            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!stat1.ranStart)
                {
                    stat1.Start();
                }
            }
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING  ResistIce!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Same living-character filter.
    /// </summary>
    void RepelCorrosionConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Gives poison and acid resistance buffs of equal size, both scaled by poisonMult. The green
    /// outliner and its colour belong to the poison buff, and both buffs get the manual Start when
    /// the target is inactive.
    /// </summary>
    void RepelCorrosion()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "RepelCorrosion",  casterStats.toHit);
            print("HEALING!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with Resist Corrosion!");

            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // One amount is computed and used for both resistances.
            float amount = Mathf.Ceil((30 + (30 * ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * thisSpell.poisonMult))) * (casterStats.totalSPI / 10));

            // The poison resistance buff carries the outliner.
            StatChange stat1 = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), " RepelCorrosionP", "buff_poisonRes", "modResistPoison", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amount + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            stat1.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic;
            stat1.icons[stat1.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

            // Acid resistance reuses the same amount and timer formula.
            StatChange stat2 = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "RepelCorrosionA", "buff_acidRes", "modResistAcid", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amount + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            stat2.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic;
            stat2.icons[stat2.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

            // Created once per character and attached only to the first buff.
            GameObject newOutliner = Tracker.ST.gameVariables.CreateEntityOutliner(confirmedCharacters[i].entityController.combatController, new Color(0.7f, 1, 0, 1), true);
            stat1.outliner = newOutliner;
            SetOutlinerSBColors(stat1.SB, new Color(0.7f, 1, 0, 1));
            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!stat1.ranStart)
                {
                    stat1.Start();
                }
                if (!stat2.ranStart)
                {
                    stat2.Start();
                }
            }
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING  RepelCorrosion!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Same living-character filter.
    /// </summary>
    void MaintainFormConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Gives alteration resistance and a defense bonus. Resistance is ceil((40 + 40 × (level − 1) ×
    /// 0.02) × totalSPI / 10); level 6 gives 44 × SPI / 10. Defense is ceil(0.25 + 0.25 × (level −
    /// 1)): levels 1 to 4 give 1, and 5 to 8 give 2. Each then adds the modifier, is rounded and
    /// clamped to at least 1.
    /// </summary>
    void MaintainForm()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "MaintainForm", casterStats.toHit);
            print("HEALING!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with Resist Corrosion!");

            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);

            // The level adds only 2% of the base per step.
            float amountA = Mathf.Ceil((40 + (40 * ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * 0.02f))) * (casterStats.totalSPI / 10));
            // The ceiling makes defense rise by 1 every four levels.
            float amountD = Mathf.Ceil(0.25f + ((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * 0.25f));
            StatChange stat1 = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), " MaintainFormA", "buff_alterRes", "modResistAlteration", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amountA + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            stat1.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic;
            stat1.icons[stat1.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

            // Defense uses the same timer rule as the resistance buff.
            StatChange stat2 = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "MaintainFormD", "buff_defense", "modDefense", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amountD + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            stat2.SB.statTimer =  3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), 2, 9999) + casterStats.modTransmutationMagic;
            stat2.icons[stat2.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

            GameObject newOutliner = Tracker.ST.gameVariables.CreateEntityOutliner(confirmedCharacters[i].entityController.combatController, new Color(1, 0, 1, 1), true);
            stat1.outliner = newOutliner;
            SetOutlinerSBColors(stat1.SB, new Color(1, 0, 1, 1));
            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!stat1.ranStart)
                {
                    stat1.Start();
                }
                if (!stat2.ranStart)
                {
                    stat2.Start();
                }
            }
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING  MaintainForm!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Same living-character filter.
    /// </summary>
    void StoneSkinConditions()
    {
        //Remove dead characters from the eligible characters for Tracker.ST.uiController.combatCycler
        for (int i = 0; i < charactersToAffect.Count; i++)
        {
            if (!charactersToAffect[i].entityController.combatController.isDead)
            {
                confirmedCharacters.Add(charactersToAffect[i]);
            }
        }

        foreach (Transform child in uiController.highlightHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Adds armor rating. The amount is ceil((earthDmg + (level − 1) × earthMult) × totalSPI / 10)
    /// plus the modifier; here the level term is added to earthDmg, not multiplied by it. The timer
    /// keeps the default curve value clamped to 3..6 and adds the transmutation modifier.
    /// </summary>
    void StoneSkin()
    {
        for (int i = 0; i < confirmedCharacters.Count; i++)
        {
            spellConditionsMet = true;
            print("Spell Conditions Met!");
            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "StoneSkin",  casterStats.toHit);
            print("Stoning!");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[6], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("Perparing to enchant with StoneSkin!");

            float modMagicStat = (float)casterStats.GetType().GetField("mod" + thisSpell.m_MagicType + "Magic").GetValue(casterStats);
            // Example: earthDmg 4, level 3, earthMult 1, SPI 20 gives (4 + 2) × 2 = 12 plus the
            // modifier.
            float amount2 = Mathf.Ceil((thisSpell.earthDmg + (((Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel) - 1) * thisSpell.earthMult))) * (casterStats.totalSPI / 10));
            StatChange thisArmor = CalculateStatChanges((int)Mathf.Clamp(thisSpell.skill_Lvl + thisSpell.bonusLevels, 1, thisSpell.cappedLevel), "StoneSkin", "buff_armor", "modArmorRating", confirmedCharacters[i].gameObject, Mathf.RoundToInt(amount2 + modMagicStat), 1, 9999, 0, "buff_effect_1-1", false, false, true, false);
            // Clamps the default curve timer rather than replacing it, so the duration stays
            // between 3 and 6 before the modifier.
            thisArmor.SB.statTimer = Mathf.Clamp(thisArmor.SB.statTimer, 3, 6) + casterStats.modTransmutationMagic;
            thisArmor.icons[thisArmor.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;
            GameObject newOutliner = Tracker.ST.gameVariables.CreateEntityOutliner(confirmedCharacters[i].entityController.combatController, new Color(1, 1, 1, 1), true);
            thisArmor.outliner = newOutliner;
            SetOutlinerSBColors(thisArmor.SB, new Color(1, 1, 1, 1));
            if (!confirmedCharacters[i].gameObject.activeSelf)
            {
                if (!thisArmor.ranStart)
                {
                    thisArmor.Start();
                }
            }
            if (confirmedCharacters[i] == Tracker.ST.partyController.allCharacterStats[0])
            {
                Tracker.ST.partyController.MatchOutlinersToPlayer();
            }
            print("CASTING  StoneSkin!");
        }

        Destroy(uiController.characterHighlighter);
    }

    /// <summary>
    /// Destroys every tracked highlighter, walking from the end of the list.
    /// </summary>
    public void DestroyDestroyables()
    {
        // Destroying an entry already destroyed has no further effect in Unity.
        for (int i = thingsToDestroy.Count - 1; i > -1; i--)
        {
            Destroy(thingsToDestroy[i]);
        }
    }

    /// <summary>
    /// Empties the entity list only; interactableRunes is rebuilt elsewhere.
    /// </summary>
    public void ResetInteractables()
    {
        print("Resetting Interactables");
        interactableEntities.Clear();
    }

    /// <summary>
    /// Fills interactableRunes with every bindable rune in the scene, without range or visibility
    /// checks. Container children without children count as runes, and children with children
    /// contribute their own children. Active otherRunes are handled the same way. With no rune
    /// container the list is left empty.
    /// </summary>
    public void GetInteractableRunes()
    {
        print("Getting runes");
        // Cleared first, so the list holds only this scan's results.
        interactableRunes.Clear();
        // Scenes without a rune container end the scan here, before otherRunes are checked.
        if (SceneController.sceneController.containerDataHandler.runeContainerTransform == null)
        {
            return;
        }
        // Same child-versus-group rule as BindRuneConditions.
        for (int r = 0; r < SceneController.sceneController.containerDataHandler.runeContainerTransform.childCount; r++)
        {
            // A child with no children is checked as a rune.
            if (SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).childCount == 0)
            {
                MoonCycleController moonController = SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).GetComponent<MoonCycleController>();
                if (moonController && moonController.canBeBound)
                {
                    interactableRunes.Add(moonController);
                }
            }
            else
            {
                // Group members are each checked for a bindable MoonCycleController.
                for (int m = 0; m < SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).transform.childCount; m++)
                {
                    MoonCycleController moonController = SceneController.sceneController.containerDataHandler.runeContainerTransform.GetChild(r).transform.GetChild(m).GetComponent<MoonCycleController>();
                    if (moonController && moonController.canBeBound)
                    {
                        interactableRunes.Add(moonController);
                    }
                }
            }
        }

        //Other runes for the scene
        for (int n = 0; n < SceneController.sceneController.otherRunes.Count; n++)
        {
            // Inactive otherRunes are skipped entirely.
            if (SceneController.sceneController.otherRunes[n].gameObject.activeSelf)
            {
                if (SceneController.sceneController.otherRunes[n].gameObject.transform.childCount == 0)
                {
                    MoonCycleController moonController = SceneController.sceneController.otherRunes[n];
                    if (moonController && moonController.canBeBound)
                    {
                        interactableRunes.Add(moonController);
                    }
                }
                else
                {
                    // otherRunes with children contribute their children's controllers.
                    for (int m = 0; m < SceneController.sceneController.otherRunes[n].transform.childCount; m++)
                    {
                        MoonCycleController moonController = SceneController.sceneController.otherRunes[n].transform.GetChild(m).GetComponent<MoonCycleController>();
                        if (moonController && moonController.canBeBound)
                        {
                            interactableRunes.Add(moonController);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes every binding sprite and lowers each rune's sorting order by one, undoing the raise
    /// applied when the binding was drawn.
    /// </summary>
    public void DestroyRuneBindings()
    {
        // Walks backwards and skips destroyed runes and runes with no binding.
        for (int i = interactableRunes.Count - 1; i > -1; i--)
        {
            if (interactableRunes[i] != null && interactableRunes[i].bindObject != null)
            {
                SpriteRenderer moonCycleSR = interactableRunes[i].mySpriteRenderer;
                // Undoes the +1 applied in AddRuneBindings.
                moonCycleSR.sortingOrder--;
                // DestroyImmediate makes bindObject compare as null at once, so binding sprites
                // can be redrawn in the same frame.
                DestroyImmediate(interactableRunes[i].bindObject);
            }
        }
    }

    /// <summary>
    /// Redraws rune bindings from the saved list. It rescans bindable runes and strips existing
    /// binding sprites. Each saved entry "&lt;scene&gt;/&lt;x&gt;/&lt;y&gt;/&lt;z&gt;" for the
    /// current scene is then matched to a rune at exactly that position, and a binding sprite is
    /// placed there. With addSkill true and a caster set, each drawn binding adds an ability check.
    /// </summary>
    public void AddRuneBindings(bool addSkill)
    {
        // The rune list is rebuilt before old bindings are cleared, so every bindable rune is
        // included.
        GetInteractableRunes();
        // Clears old sprites first, so each rune's sorting order is raised at most once.
        DestroyRuneBindings();

        // The binding prefab is loaded once and reused for each match.
        GameObject highlight = Resources.Load("Prefabs/Effects/bind_rune_1-1") as GameObject;
        //Replace the binding with the one in the save file, but only if you are in this scene
        if (Tracker.ST.gameVariables.myVariables.boundRunes == null)
        {
            // A missing saved list is created empty, so the loop below simply does nothing.
            Tracker.ST.gameVariables.myVariables.boundRunes = new List<string> { };
        }
        // Each saved entry is compared against every rune.
        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.boundRunes.Count; i++)
        {
            for (int j = 0; j < interactableRunes.Count; j++)
            {
                // Every entry other than "_" needs at least four '/'-separated parts.
                string[] binding = Tracker.ST.gameVariables.myVariables.boundRunes[i].Split('/');
                // "_" entries are skipped.
                if (Tracker.ST.gameVariables.myVariables.boundRunes[i] == "_")
                {
                    continue;
                }
                // Coordinates are read from parts 1 to 3.
                Vector3 bindingTransform = new Vector3(GF.FixParse(binding[1]), GF.FixParse(binding[2]), GF.FixParse(binding[3]));
                // Only bindings saved in the current scene are drawn.
                if (binding[0] == SceneController.sceneController.sceneName)
                {
                    // Positions are compared with Unity's Vector3 equality, which allows a tiny
                    // tolerance.
                    if (interactableRunes[j].transform.position == bindingTransform)
                    {
                        DestroyImmediate(interactableRunes[j].bindObject);
                        interactableRunes[j].bindObject = Instantiate(highlight, bindingTransform, Quaternion.identity);
                        SpriteRenderer moonCycleSR = interactableRunes[j].mySpriteRenderer;
                        // The rune moves up one order and the binding takes the order below. A
                        // rune at order 5 becomes 6 and its binding sits at 5.
                        moonCycleSR.sortingOrder++;
                        // The binding sprite is set one order below the rune's raised order.
                        interactableRunes[j].bindObject.GetComponent<SpriteRenderer>().sortingOrder = interactableRunes[j].mySpriteRenderer.sortingOrder - 1;
                        // Skill credit applies only when a caster is set and addSkill is true.
                        if (casterStats && addSkill)
                        {
                            Tracker.ST.leveler.AbilityCheck(casterStats.gameObject, 0, "BindRune", 0);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the colour channels into four separate float fields of the stat change.
    /// </summary>
    public void SetOutlinerSBColors(StatChangeBase thisSB, Color thisColor)
    {
        thisSB.outlinerR = thisColor.r;
        thisSB.outlinerG = thisColor.g;
        thisSB.outlinerB = thisColor.b;
        thisSB.outlinerA = thisColor.a;
    }

    /// <summary>
    /// Acts only in combat, destroying the combat cycler's area-of-effect highlighter if one
    /// exists.
    /// </summary>
    public void DestroySpellHighlighter()
    {
        // Outside combat there is nothing to remove.
        if (!SceneController.sceneController.inCombat)
        {
            return;
        }
        //Remove the tiles from the existing Highlighter
        if (Tracker.ST.uiController.combatCycler.areaOfEffectHighlighter)
        {
            // Destroys the highlighter's whole GameObject.
            Destroy(Tracker.ST.uiController.combatCycler.areaOfEffectHighlighter.gameObject);
        }
    }

    /// <summary>
    /// Clones the weapon's outliner renderer as a sibling at the same local origin and starts a
    /// lasting outline flash on it. The flash is the given colour at alpha 0.3, size 2, strength
    /// 0.75, with no duration and no turn-off or fade. Returns null without creating anything when
    /// the weapon has no outliner renderer.
    /// </summary>
    public GameObject CreateWeaponOutliner(CombatController cC, WeaponController wC, Color newColor)
    {
        // Without a template there is nothing to clone.
        if (wC.outlinerRenderer == null)
        {
            return null;
        }
        // The clone starts at the origin and is then moved under the same parent.
        GameObject newOutlinerObject = Instantiate(wC.outlinerRenderer.gameObject, Vector3.zero, Quaternion.identity);
        // The clone's parent is the template's own parent.
        newOutlinerObject.transform.SetParent(wC.outlinerRenderer.gameObject.transform.parent.gameObject.transform);
        newOutlinerObject.transform.localPosition = Vector3.zero;
        newOutlinerObject.SetActive(true);
        // The caller's colour is kept, but its alpha is forced to 0.3.
        Color flashColor = new Color(newColor.r, newColor.g, newColor.b, 0.3f);
        // Starts on this component; the flash leaves the outline on.
        StartCoroutine(ActivateOutlineFlash(0f, cC, newOutlinerObject.GetComponent<SpriteRenderer>(), flashColor, 2f, 0.75f, 0, false, false, 0, 0, 0));
        return newOutlinerObject;
    }

    /// <summary>
    /// Shows an outline overlay on a sprite renderer. It waits the delay in real time, copies the
    /// sprite underneath, sets the outline colour, size and alpha on the material, and waits the
    /// duration in real time. Then it optionally hides the overlay and optionally starts a fade.
    /// Real-time waits run even while time is frozen.
    /// </summary>
    public IEnumerator ActivateOutlineFlash(float delay, 
        CombatController cC, 
        SpriteRenderer sR, 
        Color outlineColor, 
        float outlineSize, 
        float alphaValue, 
        float duration, 
        bool turnOffAtEnd, 
        bool fadeAway, 
        float fadeSpeed, 
        float fadeStart,
        float fadeEnd)
    {
        // A hidden combat entity gets no outline.
        if (cC != null)
        {
            if (cC.hidden)
            {
                yield break;
            }
        }

        // WaitForSecondsRealtime is used so the delay passes while the time scale is 0.
        yield return new WaitForSecondsRealtime(delay);

        // The overlay may have been destroyed during the delay.
        if (sR == null)
        {
            yield break;
        }

        if (cC != null)
        {
            sR.gameObject.SetActive(true);
        }
        else
        {
            sR.gameObject.SetActive(true);
        }

        //Set the Sprite of the overlay object so it perfectly overlays the sprite of the unit we are performing the outline on top of
        if (cC != null)
        {
            // Copying the sprite keeps the overlay matched to the entity's current frame.
            sR.sprite = cC.mySpriteRenderer.sprite;
        }
        else
        {
            // Without a combat controller, the overlay's parent must have a ProjectileController
            // to supply the sprite.
            sR.sprite = sR.transform.parent.GetComponent<ProjectileController>().mySpriteRenderer.sprite;
        }

        //Set the color and flash will start 
        sR.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, outlineColor);
        // Reading material on a renderer creates its own material instance, so these settings
        // affect only this overlay.
        sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, outlineSize);
        sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, alphaValue);

        if (cC != null)
        {
            // Mirrors the entity's facing so the outline lines up.
            sR.flipX = cC.entityController.mySpriteRenderer.flipX;
        }
        //Allow the flash to operate over a specified duration
        yield return new WaitForSecondsRealtime(duration);
        // The overlay may have been destroyed during the duration.
        if (sR == null)
        {
            yield break;
        }
        //Shut off flash if the flashing should not loop
        if (turnOffAtEnd)
        {
            // Hidden only when asked; otherwise the outline stays on.
            sR.gameObject.SetActive(false);
        }
        // The fade runs as its own coroutine from fadeStart to fadeEnd.
        if (fadeAway)
        {
            StartCoroutine(FadeOutline(sR, fadeSpeed, fadeEnd, fadeStart, outlineColor));
        }
    }

    /// <summary>
    /// Moves the outline alpha from startingFade to amountToFadeIn at speed per unscaled second,
    /// updating every 0.01 real seconds. Example: speed 2 from 1 to 0 takes about 0.5 seconds.
    /// speed must be positive when the two values differ, or the loop never finishes.
    /// </summary>
    public IEnumerator FadeOutline(SpriteRenderer sR, float speed, float amountToFadeIn, float startingFade, Color inputColor)
    {
        // MoveTowards lands exactly on the target, so this exact comparison ends the loop.
        while (startingFade != amountToFadeIn)
        {
            // Unscaled time keeps the fade running while the game is paused.
            startingFade = Mathf.MoveTowards(startingFade, amountToFadeIn, speed * Time.unscaledDeltaTime);
            sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, startingFade);

            // Real-time wait between steps.
            yield return new WaitForSecondsRealtime(0.01f);
        }
        print("Finished Outline Fade");
    }

    /// <summary>
    /// Changes the cast level of the selected ability or spell by directionToChange, indexing
    /// myAbilities or mySpells with the UI's currentAbility index. The ability is used if
    /// lastSelectedAbility is set, otherwise the spell if lastSelectedSpell is set. The new level
    /// is clamped and displayed, in red when it sits below its limit. Changing MagicMissile or
    /// SeekingMissile copies the level to the other. The matching ability or spell boxes are then
    /// refreshed.
    /// </summary>
    public void ChangeCastLevel(int directionToChange)
    {
        // The ability branch takes priority.
        if(lastSelectedAbility != null)
        {
            // The same currentAbility index is used for both myAbilities and mySpells.
            int startLevel = Tracker.ST.uiController.characterStats.skillsHolder.myAbilities[Tracker.ST.uiController.currentAbility].cappedLevel;
            startLevel += directionToChange;
            // Clamped to 1..skill_Lvl, where skill_Lvl itself is capped by max_Level plus
            // modMaxAbilityLvl. Example: skill 4, max 10, level 4 and +1 gives 5, clamped back to
            // 4.
            Tracker.ST.uiController.characterStats.skillsHolder.myAbilities[Tracker.ST.uiController.currentAbility].cappedLevel = Mathf.Clamp(startLevel, 1, Mathf.Clamp((int)Tracker.ST.uiController.characterStats.skillsHolder.myAbilities[Tracker.ST.uiController.currentAbility].skill_Lvl, 1, Tracker.ST.uiController.characterStats.skillsHolder.myAbilities[Tracker.ST.uiController.currentAbility].max_Level + (int)Tracker.ST.uiController.characterStats.modMaxAbilityLvl));
            spellLevelDisplayText.text = Tracker.ST.uiController.characterStats.skillsHolder.myAbilities[Tracker.ST.uiController.currentAbility].cappedLevel.ToString();
            // Red when the capped level is below max_Level plus modMaxAbilityLvl.
            if (Tracker.ST.uiController.characterStats.skillsHolder.myAbilities[Tracker.ST.uiController.currentAbility].cappedLevel < Tracker.ST.uiController.characterStats.skillsHolder.myAbilities[Tracker.ST.uiController.currentAbility].max_Level + (int)Tracker.ST.uiController.characterStats.modMaxAbilityLvl)
            {
                spellLevelDisplayText.text = "<color=#FF0000>" + Tracker.ST.uiController.characterStats.skillsHolder.myAbilities[Tracker.ST.uiController.currentAbility].cappedLevel.ToString() + "</color>";
            }
            Tracker.ST.uiController.SetAbilityBoxes();
        }
        else if(lastSelectedSpell != null)
        {
            // Spells follow the same steps but include bonusLevels in the limit.
            int startLevel = Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].cappedLevel;
            startLevel += directionToChange;

            // Read once and used in both the upper bound and the red-text check.
            int bonusLevel = Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].bonusLevels;
            // Upper bound is skill_Lvl + bonus, itself limited to 1..max_Level plus bonuses and
            // modMaxSpellLvl. Example: skill 3, bonus 1, level 4 and -1 gives 3, within 1..4.
            Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].cappedLevel = Mathf.Clamp(startLevel, 1, Mathf.Clamp((int)Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].skill_Lvl + bonusLevel, 1, Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].max_Level + Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].bonusLevels + bonusLevel + (int)Tracker.ST.uiController.characterStats.modMaxSpellLvl));
            spellLevelDisplayText.text = Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].cappedLevel.ToString();
            
            // The two missile spells share one cast level, copied whichever of them is changed.
            if(Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].skillName == "MagicMissile")
            {
                SpellBase missile = Parser.GetSpellBase(Tracker.ST.uiController.characterStats.skillsHolder.mySpells, "SeekingMissile");
                if (missile != null)
                {
                    missile.cappedLevel = Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].cappedLevel;
                }
            }
            else if (Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].skillName == "SeekingMissile")
            {
                SpellBase missile = Parser.GetSpellBase(Tracker.ST.uiController.characterStats.skillsHolder.mySpells, "MagicMissile");
                if (missile != null)
                {
                    missile.cappedLevel = Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].cappedLevel;
                }
            }

            // Red when below skill_Lvl + bonus; in the example above, 3 < 4 shows red.
            if (Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].cappedLevel < Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].skill_Lvl + bonusLevel)
            {
                spellLevelDisplayText.text = "<color=#FF0000>" + Tracker.ST.uiController.characterStats.skillsHolder.mySpells[Tracker.ST.uiController.currentAbility].cappedLevel.ToString() + "</color>";
            }
            // Refreshes the spell boxes after the change.
            Tracker.ST.uiController.SetSpellBoxes();
        }
    }

}
