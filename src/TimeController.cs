/*
 * Drives camp resting. Button handlers pick one rest mode by setting its flag, a Time.timeScale
 * and sometimes a stop threshold, and Update then advances the day-night clock each frame until
 * that mode's own check, or the threshold, calls StopAdvance. StopAdvance clears every mode flag,
 * restores normal speed and the camp controls, and may apply a music effect scaled by how long the
 * party rested. ToggleTimeButtons hides or shows the camping controls around a rest, while
 * SleepCharacters and SitCharacters switch party animations. AdvanceTimeXDays instead charges the
 * inn cost and runs the PassDays coroutine, which jumps the global clock by whole days behind a
 * screen fade.
 */
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TimeController : MonoBehaviour
{
    public DayNightController dnController;
    public UIController uiController;
    public PartyController partyController;
    public SceneController sceneController;
    public bool advanceTime;
    public bool advanceTime2X;
    public bool advanceTimeByHour;
    public bool advanceTimeTillNight;
    public bool advanceTimeTillMorning;
    public bool advanceTimeTillHealed;
    public bool advanceTimeTillMoonRise;
    public bool advanceTimeTillMoonSet;
    public bool advanceTimeByDays;
    public float advanceTimeIncrement;
	/// <summary>
	/// Progress of the current timed rest; only the by-hour and moon branches of Update add to it,
	/// and it is compared against stopLimit every frame.
	/// </summary>
	public float timerIncrement;
	/// <summary>
	/// The by-hour handlers lower this to their target; StopAdvance puts it back to 1000.
	/// </summary>
	public float stopLimit = 1000f;
    /// <summary>
    /// Base step per scaled second. The hour handlers set stopLimit to increment times the hour
    /// count and the 24H handler uses 1, so about 24 increments make one unit of the clock.
    /// </summary>
    float increment = 0.0417f;
    /// <summary>
    /// Divisor for the by-hour rate, set by each AdvanceTimeNH handler and read only in the by-hour
    /// branch.
    /// </summary>
    float increment2;
	public bool timeAdvancing;
    /// <summary>
    /// Clock advance summed over one rest; StopAdvance clamps it to 0..1, uses it for the music
    /// effect, then resets it to 0.
    /// </summary>
    public float timeSpentResting;
    public float timeScaleBeforeMap;
    public List<GameObject> moonButtons;
    /// <summary>
    /// Snapshot taken when a moon rest starts: entry i-1 holds the north (rise) or south (set) flag
    /// of rotationControllers[i], skipping controller 0.
    /// </summary>
    public List<bool> moonsStates = new List<bool>();

	private void Update()
	{
		// Only one mode branch runs per frame, tested in this order, so the earliest set flag
		// wins. Time.deltaTime is scaled by Time.timeScale, so the speed each handler picks
		// multiplies the advance per real second.
		if (advanceTime)
		{
            dnController.currentTimeOfDay += increment / 3 * Time.deltaTime;
            dnController.globalTime += increment / 3 * Time.deltaTime;
            timeSpentResting += increment / 3 * Time.deltaTime;

        }
        else if (advanceTime2X)
        {
            dnController.currentTimeOfDay += increment / 3 * Time.deltaTime;
            dnController.globalTime += increment / 3 * Time.deltaTime;
            timeSpentResting += increment / 3 * Time.deltaTime;
        }
		else if (advanceTimeByHour)
		{
            // With AdvanceTime1H, increment2 is 2 and timeScale 2, so each real second adds 0.0417
            // / 2 * 2 = 0.0417 and reaches stopLimit 0.0417 in about 1 s; 8H adds 0.0417 / 8 * 16
            // = 0.0834 per second against 0.3336, about 4 s; 24H adds 0.0625 per second against 1,
            // about 16 s.
            timerIncrement += increment/increment2 * Time.deltaTime;
            dnController.currentTimeOfDay += increment / increment2 * Time.deltaTime;
            dnController.globalTime += increment / increment2 * Time.deltaTime;
            timeSpentResting += increment / increment2 * Time.deltaTime;

        }
        
        else if (advanceTimeTillNight)
        {
            // The stop check runs before this frame's advance, and the advance below still applies
            // once StopAdvance has cleared the flag, now at timeScale 1.
            if (dnController.nightTime)
            {
                StopAdvance();
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.campingButtonLineUp[9]; //oddly enough continue resting when adv time begins again
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
            dnController.currentTimeOfDay += increment / 3 * Time.deltaTime;
            dnController.globalTime += increment / 3 * Time.deltaTime;
            timeSpentResting += increment / 3 * Time.deltaTime;
        }
		else if (advanceTimeTillMorning)
		{
			if (dnController.dayTime)
			{
				StopAdvance();
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.campingButtonLineUp[9];//oddly enough continue resting when adv time begins again
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
            dnController.currentTimeOfDay += increment / 3 * Time.deltaTime;
            dnController.globalTime += increment / 3 * Time.deltaTime;
            timeSpentResting += increment / 3 * Time.deltaTime;
        }
        else if (advanceTimeTillMoonRise)
        {
            // Starts at 1 to skip controller 0 and pairs with moonsStates[i-1]; the rest stops at
            // the first moon that is north now but was not at the start, so a moon already north
            // when the rest began never triggers a stop.
            for (int i = 1; i < Tracker.ST.dayNightController.rotationControllers.Count; i++)
            {
                if (Tracker.ST.dayNightController.rotationControllers[i].north && !moonsStates[i-1])
                {
                    StopAdvance();
                    Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.campingButtonLineUp[9]; //oddly enough continue resting when adv time begins again
                    Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                    
                    break;
                }
            }
            // Moon modes also count timerIncrement, so stopLimit can end them too; at increment /
            // 4 per scaled second and timeScale 8, each real second adds about 0.0834.
            timerIncrement += increment / 4 * Time.deltaTime;
            dnController.currentTimeOfDay += increment / 4 * Time.deltaTime;
            dnController.globalTime += increment / 4 * Time.deltaTime;
            timeSpentResting += increment / 4 * Time.deltaTime;
        }
        else if (advanceTimeTillMoonSet)
        {
            for (int i = 1; i < Tracker.ST.dayNightController.rotationControllers.Count; i++)
            {
                // Same scan as moon rise, against each moon's south flag and the south snapshot.
                if (Tracker.ST.dayNightController.rotationControllers[i].south && !moonsStates[i - 1])
                {
                    StopAdvance();
                    Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.campingButtonLineUp[9]; //oddly enough continue resting when adv time begins again
                    Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                   
                    break;
                }
            }

            timerIncrement += increment / 4 * Time.deltaTime;
            dnController.currentTimeOfDay += increment / 4 * Time.deltaTime;
            dnController.globalTime += increment / 4 * Time.deltaTime;
            timeSpentResting += increment / 4 * Time.deltaTime;
        }
        else if (advanceTimeTillHealed)
        {
            // Totals are refreshed before comparing. && binds tighter than ||, so the rest ends
            // when health and magic are both at their maxima, or when tiredness alone is at or
            // below 0.
            partyController.AssessMaxDrainStats();
            if (partyController.totalPartyHealth >= partyController.totalPartyMaxHealth && partyController.totalPartyMagic >= partyController.totalPartyMaxMagic || Tracker.ST.gameVariables.myVariables.tiredness <= 0) {
                StopAdvance();
                
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.campingButtonLineUp[9]; //oddly enough continue resting when adv time begins again
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }

            dnController.currentTimeOfDay += increment / 3 * Time.deltaTime;
            dnController.globalTime += increment / 3 * Time.deltaTime;
            timeSpentResting += increment / 3 * Time.deltaTime;

        }

        // Checked after every branch, even with no mode flag set; StopAdvance zeroes
        // timerIncrement and restores the 1000 limit, so this does not fire again on the next
        // frame.
        if (timerIncrement >= stopLimit)
		{
			StopAdvance();
            //continue resting
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.campingButtonLineUp[9];
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
        
	}

	public void AdvanceTime()
	{
		// AdvanceTime exempts camping button 1 from hiding and AdvanceTime2X exempts button 0.
		// Neither sets stopLimit and their branches do not add to timerIncrement, so they run
		// until StopAdvance is called.
		ToggleTimeButtons(false, 1);
		advanceTime = true;
		timerIncrement = 0;
		Time.timeScale = 2;
        // campingTimeSpeed is kept equal to Time.timeScale here and in every other rest handler
        // and in StopAdvance.
        sceneController.campingTimeSpeed = Time.timeScale;
        timeAdvancing = true;
    }

    public void AdvanceTime2X()
    {
        ToggleTimeButtons(false, 0);
        advanceTime2X = true;
        timerIncrement = 0;
        Time.timeScale = 3;
        sceneController.campingTimeSpeed = Time.timeScale;
        timeAdvancing = true;
    }

    public void AdvanceTime1H()
	{
		ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        advanceTimeByHour = true;
		timerIncrement = 0;
		// stopLimit is the clock amount for one hour; increment2 and timeScale together set how
		// fast it is reached, as traced in Update.
		stopLimit = increment * 1;
		increment2 = 2;
		advanceTimeIncrement = stopLimit;
		Time.timeScale = 2f;
        sceneController.campingTimeSpeed = Time.timeScale;
        timeAdvancing = true;
	}

	public void AdvanceTime2H()
	{
		ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        advanceTimeByHour = true;
		timerIncrement = 0;
		stopLimit = increment * 2;
		increment2 = 3;
		advanceTimeIncrement = stopLimit;
		Time.timeScale = 4f;
        sceneController.campingTimeSpeed = Time.timeScale;
        timeAdvancing = true;
    }

	public void AdvanceTime4H()
	{
		ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        advanceTimeByHour = true;
		timerIncrement = 0;
		stopLimit = increment * 4;
		increment2 = 4;
		advanceTimeIncrement = stopLimit;
		Time.timeScale = 8f;
        sceneController.campingTimeSpeed = Time.timeScale;
        // From four hours on, party members without a camp duty are put to sleep; the 1H and 2H
        // handlers leave them seated.
        SleepCharacters();
        timeAdvancing = true;
    }

	public void AdvanceTime8H()
	{
		ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        advanceTimeByHour = true;
		timerIncrement = 0;
		stopLimit = increment * 8;
		increment2 = 8;
		advanceTimeIncrement = stopLimit;
		Time.timeScale = 16f;
        sceneController.campingTimeSpeed = Time.timeScale;
        SleepCharacters();
        timeAdvancing = true;
    }

	public void AdvanceTime12H()
	{
		ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        advanceTimeByHour = true;
		timerIncrement = 0;
		stopLimit = increment * 12;
		increment2 = 12;
		advanceTimeIncrement = stopLimit;
		Time.timeScale = 24f;
        sceneController.campingTimeSpeed = Time.timeScale;
        SleepCharacters();
        timeAdvancing = true;
    }

	public void AdvanceTime24H()
	{
        ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        advanceTimeByHour = true;
		timerIncrement = 0;
		// The 24-hour rest stops at 1, slightly below increment * 24, which is 1.0008.
		stopLimit = 1;
		increment2 = 24;
        advanceTimeIncrement = stopLimit;
        Time.timeScale = 36;
        sceneController.campingTimeSpeed = Time.timeScale;
        SleepCharacters();
        timeAdvancing = true;
    }

    public void AdvanceTimeXDays()
    {
        // The day count comes from the UI amount; zero days returns before any gold is checked or
        // spent.
        Tracker.ST.toggleLight.daysToCamp = Tracker.ST.uiController.amountToImpliment;
        if (Tracker.ST.toggleLight.daysToCamp == 0) {
            return;
        }
        // Gold is compared even when innCost is 0, but the sound plays and gold is taken only when
        // the cost is positive; 30 gold against a cost of 50 shows the popup and nothing else
        // changes.
        if (Tracker.ST.partyController.goldCoins < SceneController.sceneController.innCost) {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Not enough gold!", Tracker.ST.player.transform, Vector3.zero, 2, 0.75f, Color.yellow, Color.black, true, false));
            return;
        }
        if (SceneController.sceneController.innCost > 0)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[6], 1 * Tracker.ST.settingsController.masterSoundVolume);

            Tracker.ST.partyController.goldCoins -= SceneController.sceneController.innCost;
        }

        // Hides the camp controls and campingButtonLineUp[12]; PassDays later calls StopAdvance
        // and re-shows buttonLineUp[2].
        ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        Tracker.ST.uiController.campingButtonLineUp[12].SetActive(false);
        Tracker.ST.uiController.buttonLineUp[2].SetActive(false);
        Tracker.ST.uiController.campingButtonLineUp[11].SetActive(false);
        print("Timescale to 1 after time advance 2");
        // Real-time speed is used because PassDays jumps the clock directly; no mode flag is set,
        // so Update adds nothing during the skip.
        Time.timeScale = 1;
        SleepCharacters();
        timeAdvancing = true;
        // Sets the fade target to 1 and activates the fade object; PassDays sets the target back
        // to 0 after its first wait.
        Tracker.ST.cameraController.screenFade.moveGoal = 1;
        Tracker.ST.cameraController.screenFade.moveGoal = 1;
        Tracker.ST.cameraController.screenFade.gameObject.SetActive(true);
        Tracker.ST.cameraController.screenFade.fadeSpeed = 0.6f;

        StartCoroutine(PassDays());
    }

    public void RestUntilNight()
	{
		ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        advanceTimeTillNight = true;
		timerIncrement = 0;
		advanceTimeIncrement = increment * 5;
		// Night and morning rests advance at increment / 3 per scaled second with timeScale 5,
		// about 0.0695 clock per real second, until dnController reports night or day.
		Time.timeScale = 5f;
        sceneController.campingTimeSpeed = Time.timeScale;
        SleepCharacters();
        timeAdvancing = true;
    }

	public void RestUntilMorning()
	{
		ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        advanceTimeTillMorning = true;
		timerIncrement = 0;
		advanceTimeIncrement = increment * 5;
		Time.timeScale = 5f;
        sceneController.campingTimeSpeed = Time.timeScale;
        SleepCharacters();
        timeAdvancing = true;
    }

    public void RestUntilMoonRise()
    {
        // Rebuilds the snapshot Update compares against; it needs one entry per controller after
        // the first, or moonsStates[i-1] would be out of range.
        moonsStates.Clear();
        for(int i = 1; i < Tracker.ST.dayNightController.rotationControllers.Count; i++)
        {
            moonsStates.Add(Tracker.ST.dayNightController.rotationControllers[i].north);
        }
        ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        advanceTimeTillMoonRise = true;
        timerIncrement = 0;
        advanceTimeIncrement = increment * 5;
        Time.timeScale = 8f;
        sceneController.campingTimeSpeed = Time.timeScale;
        SleepCharacters();
        timeAdvancing = true;
    }

    public void RestUntilMoonSet()
    {
        // Same snapshot, taken from the south flags.
        moonsStates.Clear();
        for (int i = 1; i < Tracker.ST.dayNightController.rotationControllers.Count; i++)
        {
            moonsStates.Add(Tracker.ST.dayNightController.rotationControllers[i].south);
        }
        ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        advanceTimeTillMoonSet = true;
        timerIncrement = 0;
        advanceTimeIncrement = increment * 5;
        Time.timeScale = 8f;
        sceneController.campingTimeSpeed = Time.timeScale;
        SleepCharacters();
        timeAdvancing = true;
    }

    public void RestUntilHealed()
	{
        // Refreshes party totals so the first Update check compares current values.
        partyController.AssessMaxDrainStats();
        ToggleTimeButtons(false, -1);
        SetTargetToStopResting();
        advanceTimeTillHealed = true;
		timerIncrement = 0;
		advanceTimeIncrement = increment * 5;
		Time.timeScale = 5f;
        sceneController.campingTimeSpeed = Time.timeScale;
        SleepCharacters();
        timeAdvancing = true;
    }

    //Campfire button panel
    public void StopAdvance()
	{
        print("stopping");
        // The highlighter moves to button [9] only when the stop came through a selected UI object
        // named StopResting or the gamepad east input; both camp-status branches pick the same
        // target.
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            if (EventSystem.current.currentSelectedGameObject.name == "StopResting" || Tracker.ST.keyMapperController.gpadEast[0])
            {

                if(SceneController.sceneController.thisScene.m_CampStatus.ToString() != "Inn")
                {
                    Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.campingButtonLineUp[9];
                }

                else if (SceneController.sceneController.thisScene.m_CampStatus.ToString() == "Inn")
                {
                    Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.campingButtonLineUp[9];
                }
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);

            }

        }
        Tracker.ST.uiController.loreDropdown.interactable = true;

        // Clearing every mode flag idles all of Update's branches; the 1000 limit and real-time
        // speed are restored below.
        advanceTime = false;
        advanceTime2X = false;
        advanceTimeByHour = false;
		advanceTimeTillNight = false;
		advanceTimeTillMorning = false;
        advanceTimeTillHealed = false;
        advanceTimeTillMoonRise = false;
        advanceTimeTillMoonSet = false;
        advanceTimeIncrement = 0;
        stopLimit = 1000;
        // ToggleTimeButtons(true) itself hides buttonLineUp[5], the action dropdown and
        // campGroups[2], so those are re-shown further down, after this call.
        ToggleTimeButtons(true, -1);
		timerIncrement = 0;
        print("Timescale to 1 after time advance");
        Time.timeScale = 1f;
        SceneController.sceneController.campingTimeSpeed = Time.timeScale;
        SitCharacters();
        timeAdvancing = false;
        // Clamped to 0..1, so a longer rest counts the same as 1. The music effect needs an
        // assigned music player and at least 0.35 of rest.
        timeSpentResting = Mathf.Clamp(timeSpentResting, 0, 1f);
        if (uiController.musicPlayer != null && timeSpentResting >= 0.35f)
        {
            List<SkillBase> currentSkills = uiController.musicPlayer.GetComponent<EntityStats>().skillsHolder.mySkills;

            List<GameObject> characters = new List<GameObject>();
            // Strength is the Music skill level divided by 3, rounded, with a floor of 1: level 7
            // gives 2.33, rounded to 2; level 1 gives 0.33, rounded to 0 and raised to 1.
            int skillAmount = Mathf.Clamp(Mathf.RoundToInt(currentSkills[Parser.GetSkillNum(currentSkills, "Music")].skill_Lvl / 3f), 1, 999);
            for (int i = 0; i < partyController.partyMembers.Count; i++)
            {
                // Only living members receive the effect.
                if (!partyController.allCharacterCC[i].isDead)
                {
                    characters.Add(partyController.partyMembers[i]);
                }
            }
            // The same party level value is passed as both level arguments of the skill check.
            int levelAssessment = Tracker.ST.partyController.AssessPartyLevel(false);
            if (Tracker.ST.leveler.SkillCheck(Tracker.ST.uiController.musicPlayer, levelAssessment, "Music", levelAssessment))
            {
                for (int i = 0; i < Tracker.ST.partyController.allCharacterStats.Count; i++)
                {
                    // Reverts every earlier CampMusicEnhancement on each member so the new one
                    // does not stack; walking backward keeps indexes valid if reverting removes
                    // the entry.
                    for (int j = Tracker.ST.partyController.allCharacterStats[i].statChange.Count - 1; j > -1; j--)
                    {
                        if (Tracker.ST.partyController.allCharacterStats[i].statChange[j].SB.statChangeTitle == "CampMusicEnhancement")
                        {
                            Tracker.ST.partyController.allCharacterStats[i].statChange[j].ReturnStatsToNormal();
                        }
                    }
                }//remove the old
                // The clamped rest time and skillAmount feed the effect, under the
                // CampMusicEnhancement title the loop above searches for.
                Tracker.ST.randomEffectController.DetermineRandomEffect(
                    uiController.musicPlayer.GetComponent<EntityStats>(),
                    currentSkills[Parser.GetSkillNum(currentSkills, "Music")],
                     characters, Tracker.ST.randomEffectController.campingEffects, timeSpentResting, "CampMusicEnhancement", skillAmount);
            }

        }
        // At an inn, campGroups[2] is re-shown after ToggleTimeButtons hid it.
        if(SceneController.sceneController.thisScene.m_CampStatus.ToString() == "Inn")
        {
            Tracker.ST.toggleLight.campGroups[2].SetActive(true);
        }
        Tracker.ST.uiController.actionDropdown.gameObject.SetActive(true);
        Tracker.ST.uiController.buttonLineUp[5].SetActive(true);
        // Reset so the next rest starts counting from 0.
        timeSpentResting = 0;
        Tracker.ST.partyController.CalculateAllEquipmentBonuses();
        Tracker.ST.uiController.UpdateStatSlider();
    }

    /// <summary>
    /// exemption is an index into campingButtonLineUp whose button keeps its state, with -1 for
    /// none; matching is by name, so any button sharing that name is skipped too.
    /// </summary>
    public void ToggleTimeButtons(bool activeValue, int exemption)
    {
        uiController.aidGroup.SetActive(activeValue);
        uiController.watchGroup.SetActive(activeValue);
        // The lore dropdown is disabled only when hiding while campingUIElements[0] is shown;
        // StopAdvance re-enables it unconditionally.
        if (!activeValue && Tracker.ST.uiController.campingUIElements[0].activeSelf)
        {
            Tracker.ST.uiController.loreDropdown.interactable = false;
        }
        foreach (GameObject buttons in uiController.campingButtonLineUp)
        {
            if (exemption > -1)
            {
                print(buttons.name);
                print(uiController.campingButtonLineUp[exemption].name);
                if (buttons.name != uiController.campingButtonLineUp[exemption].name)
                {
                    print("Did this");
                    buttons.SetActive(activeValue);
                }
            }
            else
            {
                buttons.SetActive(activeValue);
            }
        }
        foreach (GameObject buttons in moonButtons)
        {
            // Moon buttons show only when controls are shown and the topic word zenith is known,
            // so every rest hides them.
            buttons.SetActive(activeValue && Tracker.ST.database._knownTopicWords.Contains("zenith"));
        }
        // The last camping button always takes the opposite state, so it is visible exactly while
        // the rest controls are hidden.
        uiController.campingButtonLineUp[uiController.campingButtonLineUp.Count-1].SetActive(!activeValue);
        // By day button [10] and by night button [8] are hidden whatever activeValue is,
        // overriding the loop above.
        if (dnController.dayTime)
        {
            uiController.campingButtonLineUp[10].SetActive(false);
        }
        if (dnController.nightTime)
        {
            uiController.campingButtonLineUp[8].SetActive(false);
        }
        for (int i = 0; i < Tracker.ST.toggleLight.fireToggles.Count; i++)
        {
            
            // Fire toggles follow activeValue only when alumandrisFire is set; otherwise they stay
            // hidden.
            if (Tracker.ST.gameVariables.myVariables.alumandrisFire)
            {
                Tracker.ST.toggleLight.fireToggles[i].gameObject.SetActive(activeValue);
            }
            else
            {
                Tracker.ST.toggleLight.fireToggles[i].gameObject.SetActive(false);
            }
        }

        // These three are hidden on both show and hide; callers re-show them when needed.
        Tracker.ST.toggleLight.campGroups[2].SetActive(false);
        Tracker.ST.uiController.buttonLineUp[5].SetActive(false);
        Tracker.ST.uiController.actionDropdown.gameObject.SetActive(false);
        
    }

    /// <summary>
    /// The party lists are read in parallel by index, so partyMembers, allCharacterControllers,
    /// allCharacterCC and allCharacterStats must line up and be at least as long as partyMembers.
    /// </summary>
    public void SitCharacters()
    {
        print("SITTING CHASRCATERS");
        for (int i = 0; i < partyController.partyMembers.Count; i++)
        {
            EntityController characters = partyController.allCharacterControllers[i];
            if (!partyController.allCharacterCC[i].isDead)
            {
                // A member already playing music keeps playing through PlayMusicCharacter instead
                // of sitting.
                if (!characters.entityState.playingMusic)
                {
                    characters.anim.SetBool("Sitting", true);
                }

                else
                {
                    PlayMusicCharacter(partyController.partyMembers[i], true);
                   
                }
                characters.anim.SetBool("Sleeping", false);
                characters.entityState.sleeping = false;
                // At 16 or more consecutiveTimeSlept with full hit points only a message is
                // printed; the counter is then reset for every living member.
                if (partyController.allCharacterControllers[i].consecutiveTimeSlept >= 16 && partyController.allCharacterStats[i].hitPoints == partyController.allCharacterStats[i].totalMaxHP) {
                    print("Give stat bonus here, with pop ups");
                }
                partyController.allCharacterControllers[i].consecutiveTimeSlept = 0f;
            }
            else
            {
                // Dead members keep the sleeping animation, but their sleeping state is cleared.
                characters.anim.SetBool("Sleeping", true);
                characters.entityState.sleeping = false;
            }
            characters.CheckFlip(Tracker.ST.playerController.transform.position.x, Tracker.ST.partyController.partyMembers[i].transform.position.x);
        }
    }

    public void SleepCharacters()
    {
        for (int i = 0; i < partyController.partyMembers.Count; i++)
        {
            // The first aider, the watcher and the music player stay awake; dead members are not
            // put to sleep but are still turned to face the player.
            if (partyController.partyMembers[i] != uiController.firstAider && partyController.partyMembers[i] != uiController.keepWatcher && partyController.partyMembers[i] != uiController.musicPlayer)
            {
                EntityController characters = partyController.allCharacterControllers[i];
                if (!partyController.allCharacterCC[i].isDead)
                {
                    print("I Slept this for: " + partyController.allCharacterCC[i].name);
                    characters.anim.SetBool("Sitting", false);
                    characters.anim.SetBool("Sleeping", true);
                    characters.anim.SetBool("PlayingMusic", false);
                    characters.entityState.sleeping = true;
                }
                characters.CheckFlip(Tracker.ST.playerController.transform.position.x, Tracker.ST.partyController.partyMembers[i].transform.position.x);
                // At an inn the facing chosen by CheckFlip is inverted.
                if(SceneController.sceneController.thisScene.m_CampStatus.ToString() == "Inn") {
                    characters.mySpriteRenderer.flipX = !characters.mySpriteRenderer.flipX;                }
            }
        }
    }

    public void PlayMusicCharacter(GameObject characterToPlay, bool musicPlayerState)
    {
        if (characterToPlay == null && uiController.musicPlayer == null)
        {
            return;
        }
        print("MUSIC: " + characterToPlay.name + " " + musicPlayerState.ToString());

        // Needs an EntityController on the character; the animator flags make Sitting and
        // PlayingMusic opposites.
        EntityController characters = characterToPlay.GetComponent<EntityController>();

        characters.anim.SetBool("Sitting", !musicPlayerState);
        characters.anim.SetBool("Sleeping", false);
        characters.anim.SetBool("PlayingMusic", musicPlayerState);
        print(musicPlayerState);
        print(characters.name);
        print(characters.anim.GetBool("PlayingMusic"));
        print(musicPlayerState);
        
        characters.entityState.playingMusic = musicPlayerState;
        Vector3 particlePos = characterToPlay.transform.position;
        particlePos[1] += 0.25f;

        // The shared particle system is switched off first and restarted only when playing is
        // requested and the animator reports PlayingMusic, so stopping music hides the notes.
        uiController.musicParticles.gameObject.SetActive(false);
        if (musicPlayerState && characters.anim.GetBool("PlayingMusic"))
        {
            print("Showing Music Notes");
            uiController.musicParticles.gameObject.SetActive(musicPlayerState);
            uiController.musicParticles.Clear();
            uiController.musicParticles.Play();
        }

        // Placed 0.25 units above the character and scaled to a third of its scale, even while
        // hidden.
        uiController.musicParticles.transform.position = particlePos;


        uiController.musicParticles.transform.localScale = characterToPlay.transform.localScale / 3;

    }

    public void SpeedUpTime(float xSpeed)
    {
        Time.timeScale = xSpeed;
    }

    /// <summary>
    /// Waits 2 scaled seconds at timeScale 1 for the fade, then adds the day count straight to
    /// globalTime, so one day is one unit of that clock.
    /// </summary>
    public IEnumerator PassDays()
    {
        yield return new WaitForSeconds(2f);
        Tracker.ST.dayNightController.globalTime += Tracker.ST.uiController.amountToImpliment;
        // Pending generation lists are cleared before each shopkeeper drops old stock and
        // regenerates missing items; a shop is skipped while generation is running or when its
        // townsfolk entry or shopController is null.
        SceneController.sceneController.shopCToGenerateFrom.Clear();
        SceneController.sceneController.itemsToGenerate.Clear();
        SceneController.sceneController.statsToGenerateFrom.Clear();
        SceneController.sceneController.shopsToGenerateFrom.Clear();
        for (int i = SceneController.sceneController.allTownsfolk.Count - 1; i > -1; i--) {
            if (!SceneController.sceneController.generatingItems && SceneController.sceneController.allTownsfolk[i] && SceneController.sceneController.allTownsfolk[i].shopController) {
                SceneController.sceneController.allTownsfolk[i].shopController.CheckToRemoveOldItems();
                SceneController.sceneController.allTownsfolk[i].shopController.GenerateMissing(true);
            }
        }
        // Starts the queued batch, then restores full party health and recomputes each member's
        // equipment bonuses.
        SceneController.sceneController.StartBatchShopGeneration();
        partyController.SetPartyHealth(1f, true);
        for (int i = 0; i < partyController.partyMembers.Count; i++) {
            partyController.allCharacterStats[i].CalculateEquipmentBonuses();

        }
        uiController.UpdateStatSlider();
        // Target 0 reverses the fade; the 1.1 second wait runs before StopAdvance restores the
        // camp controls.
        Tracker.ST.cameraController.screenFade.moveGoal = 0;
        yield return new WaitForSeconds(1.1f);
        StopAdvance();
        // Weather is stepped 39 times per day skipped, taking 23 from rainTime after each SetRain:
        // 2 days means 78 steps.
        for (int i = 0; i < Tracker.ST.uiController.amountToImpliment * 39; i++)
        {
            Tracker.ST.dayNightController.SetRain();
            Tracker.ST.gameVariables.myVariables.rainTime -= 23f;
        }
            Tracker.ST.uiController.buttonLineUp[2].SetActive(true);
        // The inn's skill and its level drive an InnEnhancement for every party member, dead or
        // alive, with 1 where StopAdvance passes the clamped rest time.
        Tracker.ST.randomEffectController.DetermineRandomEffect(null,
          SceneController.sceneController.innSkill,
            partyController.partyMembers,
            Tracker.ST.randomEffectController.campingEffects,
            1f,
            "InnEnhancement",
            (int)SceneController.sceneController.innSkill.skill_Lvl,
            true
            );
        // Bonuses and the stat slider are recomputed once more after a short wait.
        yield return new WaitForSeconds(0.01f);
        Tracker.ST.partyController.CalculateAllEquipmentBonuses();
        uiController.UpdateStatSlider();
    }

    public void SetTargetToStopResting()
    {
        // Moves the highlight to button [12] only when it is active; otherwise the current target
        // is kept.
        if (Tracker.ST.uiController.campingButtonLineUp[12].activeSelf)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.campingButtonLineUp[12];
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);

        }
    }

}
