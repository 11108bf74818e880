/*
 * Links a secret object to a persistent SecretBase in the scene's secret list, keyed by the object
 * name plus the scene abbreviation. Awake adopts any existing record and replays its found,
 * destroyed or disabled state. It then clears initializing, so later discoveries show a popup and
 * play a sound. SecretFound applies the reveal effect chosen by m_SecretType, grants Awareness and
 * counts the find only the first time, and unhides linked doors and stashes. Update counts down
 * the retry delay after an attempt and runs the fade-out, deactivating the object once alpha
 * reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class SecretController : MonoBehaviour
{
    public Color fadeColor = new Color(1, 1, 1, 1);
    public SceneController sceneController;
    /// <summary>
    /// Stays true until Awake finishes, so a SecretFound call made during Awake restores state with
    /// no popup or sound.
    /// </summary>
    public bool initializing = true;
    public SecretBase thisSecret = new SecretBase();
    public float difficulty;
    public float recheckTime;
    public bool destroyOnFade;
    public bool fadeMeIn;
    public bool fadeMeOut;
    public List<GameObject> blockingTiles = new List<GameObject>();
    public enum SecretType { FadeIn, FadeOut, Destructible, Trap, Hazard, HiddenPassage, Stash }
    public SecretController.SecretType m_SecretType;

    public enum MaterialType { Cloth, Paper, Flesh, Wood, Iron, Silver, Coins, Stone, Bone }
    public GameObject highlighter;
    public GameObject gateLink;
    public StashController stashLink;
    public List<SpriteRenderer> mySecretSpriteRs;
    public SecretController.MaterialType m_MaterialType;
    public List<GameObject> setActives = new List<GameObject>();

    public List<GameObject> setInactives = new List<GameObject>();

    public GameObject imageSetOpen;
    public GameObject imageSetClosed;

    public TriggerController triggerController;

    /// <summary>
    /// Awake is public, so this flag keeps its setup from running more than once.
    /// </summary>
    public bool hasRun;

    public void Awake()
    {
        if (hasRun)
            return;

        sceneController = SceneController.sceneController;
        // For example, an object "Crack" in a scene with abbreviation "D1" gets the key
        // "Crack/D1"; same-named objects in one scene share one record.
        thisSecret.secretName = gameObject.name + "/" + sceneController.sceneAbbrev;
        bool alreadyThere = false;
        
        for (int i = 0; i < sceneController.thisScene.sceneSecrets.Count; i++)
            if (sceneController.thisScene.sceneSecrets[i].secretName == thisSecret.secretName)
            {
                alreadyThere = true;
                thisSecret = sceneController.thisScene.sceneSecrets[i];
            }

        if (!alreadyThere)
            sceneController.thisScene.sceneSecrets.Add(thisSecret);
        if (thisSecret.found)
        {
            if(triggerController != null && triggerController.neverDisable)
                highlighter.SetActive(true);
            SecretFound();
        }
        // Destroyed and disabled records take the same path: the linked trap is disabled, this
        // object is turned off, and the two groups are applied as they are on discovery.
        if (thisSecret.destroyed)
        {
            if (triggerController != null && triggerController.trapLink != null)
                triggerController.trapLink.disabled = true;
            gameObject.SetActive(false);
            for (int i = 0; i < setActives.Count; i++)
                setActives[i].SetActive(true);
            for (int i = 0; i < setInactives.Count; i++)
                setInactives[i].SetActive(false);
        }

        if (thisSecret.disabled)
        {
            if (triggerController != null && triggerController.trapLink != null)
                triggerController.trapLink.disabled = true;
            gameObject.SetActive(false);
            for (int i = 0; i < setActives.Count; i++)
                setActives[i].SetActive(true);
            for (int i = 0; i < setInactives.Count; i++)
                setInactives[i].SetActive(false);
        }

        initializing = false;
        // Stores the enum name, such as "Trap", and rewrites it from the inspector value on every
        // load, even for an adopted record.
        thisSecret.secretType = m_SecretType.ToString();
        hasRun = true;
    }

    void Start()
    {
        // The collider is turned off at start unless the secret is disabled or has no active
        // linked trap.
        if(!thisSecret.disabled && triggerController != null && triggerController.trapLink != null && !triggerController.trapLink.disabled)
            GetComponent<BoxCollider2D>().enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        // After an attempt, recheckTime counts down; at zero, attempted clears and the timer
        // resets to difficulty, so difficulty 5 means five seconds before a retry. A starting
        // value of zero is reset on the first frame.
        if (thisSecret.attempted)
            recheckTime -= 1 * Time.deltaTime;
        if(recheckTime <= 0)
        {
            thisSecret.attempted = false;
            recheckTime = difficulty;
        }

        if (fadeMeOut)
        {
            // Alpha drops by 0.65 per second, so from 1 the object turns off after about 1.54 s.
            // The single fadeColor replaces each renderer's own color.
            fadeColor.a -= 0.65f * Time.deltaTime;
            for (int i = 0; i < mySecretSpriteRs.Count; i++)
                if (mySecretSpriteRs[i] != null)
                    mySecretSpriteRs[i].color = fadeColor;
        }

        // Checked even when fadeMeOut is off, so an inspector alpha of 0 deactivates the object on
        // its first frame.
        if (fadeColor.a <= 0)
            gameObject.SetActive(false);
    }

    public void SecretFound()
    {
        // FadeIn and FadeOut only set a flag: they give no reward, no popup, and they never mark
        // the record found.
        if(m_SecretType.ToString() == "FadeIn")
        {
            fadeMeIn = true;

        }
        else if(m_SecretType.ToString() == "FadeOut")
        {
            fadeMeOut = true;
        }
        else if(m_SecretType.ToString() == "Destructible" || m_SecretType.ToString() == "HiddenPassage" || m_SecretType.ToString() == "Stash")
        {
            // Reward, log entry and tally run only while the record is not yet found, so a found
            // secret replayed from Awake skips them.
            if (!thisSecret.found)
            {
                Tracker.ST.leveler.IncreasePartySkill(Tracker.ST.partyController.partyMembers, 0, "Awareness", difficulty);
                Tracker.ST.messageQueuer.logBook.Add("<color=#fff4c2>" + Tracker.ST.partyController.allCharacterStats[0].displayName + "</color> spotted a secret");
                Tracker.ST.gameVariables.myVariables.statTracker.secretsFound += 1;
                Tracker.ST.achievementController.TestAchivement("ACH_FIND_ALL_SECRETS");
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_FIND_ALL_SECRETS").CheckTally();
            }
            if (!initializing)
            {
                Tracker.ST.gameVariables.TriggerPopUp("Secret", SceneController.sceneController.thePlayer.transform, Vector3.zero, 2, 1, Color.yellow, Color.black, true, false, 0, 
                    true, PopTextLocs.OABOVE);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[17], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
            }

            if (highlighter)
                highlighter.SetActive(true);
            thisSecret.found = true;
            if(gateLink != null)
            {
                gateLink.GetComponent<DoorController>().doorBase.hidden = false;
                // Only this branch also unhides the secret record when a gate is linked.
                thisSecret.hidden = false;
            }
            if (stashLink != null)
            {
                stashLink.stashBase.found = true;
                stashLink.stashBase.hidden = false;
                stashLink.SetVisiblity();
            }
        }
        else if (m_SecretType.ToString() == "Trap" || m_SecretType.ToString() == "Hazard")
        {
            if (!thisSecret.found)
            {
                Tracker.ST.leveler.IncreasePartySkill(Tracker.ST.partyController.partyMembers, 0, "Awareness", difficulty);
                Tracker.ST.messageQueuer.logBook.Add("<color=#fff4c2>" + Tracker.ST.partyController.allCharacterStats[0].displayName + "</color> spotted a secret");
                Tracker.ST.gameVariables.myVariables.statTracker.secretsFound += 1;
                Tracker.ST.achievementController.TestAchivement("ACH_FIND_ALL_SECRETS");
                Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_FIND_ALL_SECRETS").CheckTally();
            }
                
            // The popup needs triggerController and its trapLink set. An already active
            // highlighter stops it from repeating, as does a disabled trap or a destroyed secret.
            if (!initializing && !highlighter.activeSelf && !triggerController.trapLink.disabled && !thisSecret.destroyed)
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(m_SecretType.ToString() + "!", sceneController.thePlayer.transform,
                    Vector3.zero, 2, 1, Color.red, Color.black, true, false, 0.375f, false, PopTextLocs.OABOVE, true));
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[10], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
            }

            // A disabled trap stays unhighlighted, though it is still marked found.
            if(!thisSecret.disabled)
                highlighter.SetActive(true);
            thisSecret.found = true;
            if (gateLink != null)
            {
                gateLink.GetComponent<DoorController>().doorBase.hidden = false;
            }
            if (stashLink != null)
            {
                stashLink.stashBase.found = true;
                stashLink.stashBase.hidden = false;
                stashLink.SetVisiblity();
            }
        }

        // Runs for every secret type, FadeIn and FadeOut included; null entries are skipped.
        for (int i = 0; i < setActives.Count; i++)
            if (setActives[i])
                setActives[i].SetActive(true);

        for (int i = 0; i < setInactives.Count; i++)
            if (setInactives[i])
                setInactives[i].SetActive(false);

    }


    void OnBecameVisible()
    {
        // Because the component is enabled only while visible, Update, and with it the retry timer
        // and the fade, advances only while the secret is on screen.
        SceneController.sceneController.nearbySecrets.Add(this.gameObject);
        SceneController.sceneController.nearbySecretController.Add(this);
        this.enabled = true;
    }

    void OnBecameInvisible()
    {
        SceneController.sceneController.nearbySecrets.Remove(this.gameObject);
        SceneController.sceneController.nearbySecretController.Remove(this);
        this.enabled = false;
    }
}
