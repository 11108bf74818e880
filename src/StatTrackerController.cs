/*
 * Shows a statistics board over a paused game. OpenMessageBoard fills the text fields, shows the
 * board, blocks clicking, sets Time.timeScale to 0 and hides the HUD buttons and joystick.
 * CloseMessageBoard undoes this, bringing buttons back according to the enabled-feature flags.
 * While the object is active, Update keeps the game paused and refreshes every field each frame.
 * UpdateStats reads counters from the stat tracker and the database, counts known words and found
 * secrets, and formats real play time and in-game time as days, hours, minutes and seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class StatTrackerController : MonoBehaviour
{
    public Text battlesFought;
    public Text totalMonstersDefeated;
    public Text tilesTraversed;
    public Text creaturesSummoned;
    public Text damageTaken;
    public Text damageDealt;
    public Text resuscitations;
    public Text peopleTalkedTo;
    public Text wordsknown;
    public Text uniqueConversations;
    public Text oreMined;
    public Text gemsMined;
    public Text ingredientsPicked;
    public Text secretsFound;
    public Text timePlayed;
    public Text gameTimePlayed;

    public GameObject theBoard;

    public void OpenMessageBoard()
    {
        // Filled before activation, so the first visible frame already shows current values.
        UpdateStats();
        gameObject.SetActive(true);
        theBoard.SetActive(true);
        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.disableUIClicking = true;
        // Freezes scaled time only; timers using unscaled time, such as AmbientSoundMixer's, keep
        // running.
        Time.timeScale = 0;
        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
        }
        for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
        {
            Tracker.ST.uiController.buttonLineUp[i].SetActive(false);
        }
        Tracker.ST.uiController.ToggleJoystick(false);
    }
    public void CloseMessageBoard()
    {
        SceneController.sceneController.disableAllClicking = false;
        SceneController.sceneController.disableUIClicking = false;
        Time.timeScale = 1;
        Tracker.ST.playerController.upClickDamper = 2;
        gameObject.SetActive(false);
        theBoard.SetActive(false);
        // Button index maps to a flag: 0 is always shown, then 1 search, 2 camp, 3 hand, 4 talent,
        // 5 map, 6 stealth; indices past 6 stay hidden.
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
        // Index 1 is shown only when lore is enabled; every other upper-left button is always
        // restored.
        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            if (i == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled)
            {
                Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
            }
            else if (i == 1)
            {
            }
            else
            {
                Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
            }
        }
        // The joystick follows the saved joystickUse setting rather than whatever state it had
        // before opening.
        Tracker.ST.uiController.ToggleJoystick(Tracker.ST.database._myVariables.joystickUse);
    }

    public void Update()
    {
        // Runs only while this GameObject is active, and pauses again every frame even if other
        // code changes timeScale.
        Time.timeScale = 0;
        UpdateStats();
    }

    public void UpdateStats()
    {
        battlesFought.text = Tracker.ST.gameVariables.myVariables.statTracker.battlesFought.ToString();
        totalMonstersDefeated.text = Tracker.ST.gameVariables.myVariables.statTracker.totalMonstersDefeated.ToString();
        // Floored because the tile count is fractional.
        tilesTraversed.text = Mathf.Floor(Tracker.ST.gameVariables.myVariables.statTracker.tilesTraversed).ToString();
        creaturesSummoned.text = Tracker.ST.gameVariables.myVariables.statTracker.creaturesSummoned.ToString();
        damageTaken.text = Tracker.ST.gameVariables.myVariables.statTracker.damageTaken.ToString();
        damageDealt.text = Tracker.ST.gameVariables.myVariables.statTracker.damageDealt.ToString();
        resuscitations.text = Tracker.ST.gameVariables.myVariables.statTracker.resuscitations.ToString();
        peopleTalkedTo.text = Tracker.ST.gameVariables.myVariables.statTracker.peopleTalkedTo.Count.ToString();
        int totalWords = 0;
        // Only non-empty entries count as known words.
        for (int i = 0; i < Tracker.ST.database._knownTopicWords.Count; i++)
        {
            if (Tracker.ST.database._knownTopicWords[i] != "")
            {
                totalWords++;
            }
        }
        wordsknown.text = totalWords.ToString();
        uniqueConversations.text = Tracker.ST.gameVariables.myVariables.statTracker.uniqueConversations.ToString();
        oreMined.text = Tracker.ST.gameVariables.myVariables.statTracker.oreMined.ToString();
        gemsMined.text = Tracker.ST.gameVariables.myVariables.statTracker.gemsMined.ToString();
        ingredientsPicked.text = Tracker.ST.gameVariables.myVariables.statTracker.ingredientsPicked.ToString();
        int totalSecrets = 0;
        int secretsFoundTotal = 0;
        for (int i = 0; i < Tracker.ST.database._lookupScene.Count; i++)
        {
            for (int q = 0; q < Tracker.ST.database._lookupScene[i].sceneSecrets.Count; q++)
            {
                // Hazard and Trap secrets count toward neither total.
                if (Tracker.ST.database._lookupScene[i].sceneSecrets[q].secretType != "Hazard" && Tracker.ST.database._lookupScene[i].sceneSecrets[q].secretType != "Trap")
                {
                    totalSecrets++;
                    if (Tracker.ST.database._lookupScene[i].sceneSecrets[q].found)
                    {
                        secretsFoundTotal++;
                    }
                }
            }
        }
        secretsFound.text = secretsFoundTotal.ToString();
        // Example: 90061 seconds gives 1501 minutes, leaving 1 second, then 25 hours with 1
        // minute, then 1 day with 1 hour.
        float seconds = (float)Tracker.ST.dayNightController.playTime;
        float minutes = Mathf.Floor(seconds / 60);
        seconds -= minutes * 60;
        float hours = Mathf.Floor(minutes / 60);
        minutes -= hours * 60;
        float days = Mathf.Floor(hours / 24);
        hours -= days * 24;
        // Seconds keep their fraction through the divisions and are floored only at the end.
        seconds = Mathf.Floor(seconds);
        timePlayed.text = "Days: " + days.ToString() + "\nHours: " + hours.ToString() + "\nMinutes: " + minutes.ToString() + "\nSeconds: " + seconds.ToString();

        // The integer part counts days: 1.51 gives 1 day, 12 hours, 14 minutes and about 24
        // seconds once the accelerated time is subtracted.
        float currentTimeNow = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
        days = Mathf.Floor(currentTimeNow);
        float dayHours = currentTimeNow - days;
        hours = Mathf.Floor(dayHours * 24);
        float remainder = dayHours - hours / 24;
        minutes = Mathf.Floor(remainder * 24 * 60);
        seconds = Mathf.Floor((remainder - minutes / 24 / 60) * 24 * 60 * 60);
        gameTimePlayed.text = "Days: " + days.ToString() + "\nHours: " + hours.ToString() + "\nMinutes: " + minutes.ToString() + "\nSeconds: " + seconds.ToString();
    }
}
