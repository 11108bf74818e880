using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A skill-training station. A hero left here trains skillToAdvance (at a spell kiosk, the spell
/// picked on assignment) while the game clock runs. kioskBase holds the assignment and the carried
/// time in the scene's record, so training goes on while the party is elsewhere.
/// </summary>
public class KioskController : MonoBehaviour
{
    public KioskBase kioskBase = new KioskBase();
    public string skillToAdvance;
    public string mySkillDisplayName;
    public string trainingTitle;
    public string trainingText;
    public bool setSpell;
    public bool usingProxy;
    public float rangeToReach = 1.65f;

    public Slider mySlider;
    public Image charImage;
    public Image trainingImage;

    void Awake()
    {
        SceneBase thisScene = SceneController.sceneController.thisScene;
        SceneController.sceneController.allKiosks.Add(this);

        kioskBase.myKioskName = gameObject.name;
        // A skill kiosk always trains its own skill. A spell kiosk's spell is chosen per hero and
        // comes back from the saved record below.
        if (!setSpell)
        {
            kioskBase.mySkillName = skillToAdvance;
            kioskBase.mySkillDisplayName = mySkillDisplayName;
        }

        // Matched by object name; a saved record replaces the inspector one, keeping the hero and
        // the time already trained.
        bool foundKiosk = false;
        for (int i = 0; i < thisScene.kioskBases.Count; i++)
        {
            if (thisScene.kioskBases[i].myKioskName == kioskBase.myKioskName)
            {
                kioskBase = thisScene.kioskBases[i];
                foundKiosk = true;
            }
        }
        if (!foundKiosk)
        {
            thisScene.kioskBases.Add(kioskBase);
        }
        if (!Tracker.ST.gameVariables.myVariables.allKiosks.Contains(kioskBase))
        {
            Tracker.ST.gameVariables.myVariables.allKiosks.Add(kioskBase);
        }

        if (setSpell && !string.IsNullOrEmpty(kioskBase.mySkillName))
        {
            skillToAdvance = kioskBase.mySkillName;
            mySkillDisplayName = kioskBase.mySkillDisplayName;
        }
    }

    void Start()
    {
        if (string.IsNullOrEmpty(kioskBase.characterAssigned))
        {
            return;
        }

        // SpawnEntites leaves heroes stationed at a kiosk out, so the kiosk brings its hero back
        // unless the scene already placed it.
        bool heroPresent = false;
        Transform heroContainer = SceneController.sceneController.containerDataHandler.heroContainerTransform;
        for (int i = 0; i < heroContainer.childCount; i++)
        {
            if (heroContainer.GetChild(i).name == kioskBase.characterAssigned)
            {
                heroPresent = true;
            }
        }
        if (!heroPresent)
        {
            SceneController.sceneController.spawnEntities.SpawnCharacter(kioskBase.characterAssigned, transform.position);
        }
        SceneController.sceneController.AssignToKiosk(this);

        charImage.sprite = Resources.LoadAll<Sprite>("Characters/" + kioskBase.characterAssigned + "_atlas_1")[0];
        trainingImage.gameObject.transform.localPosition = new Vector3(0, -1, 0);

        CheckForSkillAdvancement();
    }

    public void OnMouseDown()
    {
        if (Tracker.ST.uiJoystickController.dropDownOpen)
        {
            return;
        }

        if (Tracker.ST.mapController.inMap)
        {
            return;
        }

        if (SceneController.sceneController.withinFirstHalfSecond)
        {
            return;
        }

        if (SceneController.sceneController.clickingDeactivated || SceneController.sceneController.disableAllClicking)
        {
            return;
        }

        // Clicks over UI are ignored unless the click came through the proxy.
        if (!usingProxy && Tracker.ST.uiController.IsPointerOverUIObject())
        {
            return;
        }

        Tracker.ST.playerController.upClickDamper = 2;

        // Out of reach, the player walks over; arriving clicks the kiosk again through the proxy.
        if (Vector2.Distance(Tracker.ST.player.transform.position, transform.position) > rangeToReach)
        {
            if (GF.GetSurroundingValidity(transform.position))
            {
                Tracker.ST.playerController.clickPointFloat = transform.position;
                Tracker.ST.playerController.moveToKiosk = true;
                Tracker.ST.playerController.moveToThisKiosk = this;
                Tracker.ST.playerController.movementList.Clear();
                Tracker.ST.playerController.GoToLocation(true);
            }
            usingProxy = false;
            return;
        }

        // Progress is settled first, so the picker shows the stationed hero's current level.
        CheckForSkillAdvancement();
        Tracker.ST.partyController.currentKiosk = this;
        Tracker.ST.partyController.PopulateCharacterChocies(kioskBase.characterAssigned);

        // The proxy flag is used for one click only.
        usingProxy = false;
    }

    /// <summary>
    /// Settles the training of the stationed hero. Every game hour since the last record is one
    /// session worth MND/10 progress (at least 1 per settlement), added through the leveler, which
    /// also raises the level. Part hours are carried in growthTimerRealtime. Accelerated time does
    /// not count, as for the other scene records.
    /// </summary>
    public void CheckForSkillAdvancement()
    {
        if (string.IsNullOrEmpty(kioskBase.characterAssigned))
        {
            return;
        }

        HeroBase hero = Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, kioskBase.characterAssigned);
        float now = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
        // Example: 0.5 days since the last record gives 12 sessions.
        kioskBase.growthTimerRealtime += Mathf.Clamp(now - kioskBase.lastRecordedGlobalTime, 0, 99999) * 24f;
        kioskBase.lastRecordedGlobalTime = now;
        int sessions = Mathf.FloorToInt(kioskBase.growthTimerRealtime);
        kioskBase.growthTimerRealtime -= sessions;

        if (sessions > 0)
        {
            // The leveler scales skill progress by monsterLvl / 5 and spell progress by monsterLvl.
            if (setSpell)
            {
                Tracker.ST.leveler.UpdateAbilityLVL_HB(hero, skillToAdvance, true, sessions, Parser.GetSpellNum(hero.mySpells, skillToAdvance), true);
            }
            else
            {
                Tracker.ST.leveler.UpdateSkillLVL_HB(hero, skillToAdvance, true, sessions * 5, Parser.GetSkillNum(hero.mySkills, skillToAdvance), false);
            }
            Tracker.ST.partyController.AdvanceNeededForSkill(hero, kioskBase, !setSpell);
        }

        if (mySlider)
        {
            mySlider.value = Tracker.ST.leveler.AmountToNexAbilitytLVL_HB(hero, skillToAdvance)[3];
        }
    }

    /// <summary>
    /// Keeps the progress slider over the kiosk on screen, shown only while a hero trains here. The
    /// camera calls this after it moves.
    /// </summary>
    public void UpdatePos()
    {
        if (mySlider)
        {
            mySlider.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint((Vector2)transform.position - (Vector2)Tracker.ST.cameraController.projectedFromPos);
            mySlider.gameObject.SetActive(!string.IsNullOrEmpty(kioskBase.characterAssigned));
        }
    }
}
