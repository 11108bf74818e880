/*
 * Decides each frame whether a rune is active by checking the sky and party flags it needs against
 * the live day-night state. It then fades its sprite, switches linked objects and drives a linked
 * toggle to match. Start builds two parallel ten-slot lists, one of the flags this rune requires
 * and one of the current state, and RunConditionTest fills the current list from the rotation
 * controllers before comparing the two. A rune with child runes ignores its own flags and is met
 * only when every child reports conditionsMet. Clicking a rune that the current spell allows
 * pushes its scene and position onto the front of the saved bound-rune list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoonCycleController : MonoBehaviour
{
    /// <summary>
    /// Starts the rune fully transparent, so it fades in rather than popping on.
    /// </summary>
    private void Awake()
    {
        this.setColor.a = 0f;
        if (this.mySpriteRenderer)
        {
            this.mySpriteRenderer.color = this.setColor;
        }
    }

    private void Start()
    {
        // currentConditions needs ten entries before RunConditionTest writes to it by index. The
        // order below fixes what each slot means: 0 to 3 are sun, Tethrys, Gammon and Miala up, 4
        // to 7 are the same bodies down, 8 is Fae in the party and 9 is no Fae.
        for (int i = 0; i < 10; i++)
        {
            this.currentConditions.Add(false);
        }
        this.myConditions.Add(this.sunUp);
        this.myConditions.Add(this.tethrysUp);
        this.myConditions.Add(this.gammonUp);
        this.myConditions.Add(this.mialaUp);
        this.myConditions.Add(this.sunDown);
        this.myConditions.Add(this.tethrysDown);
        this.myConditions.Add(this.gammonDown);
        this.myConditions.Add(this.mialaDown);
        this.myConditions.Add(this.hasFaeOnTeam);
        this.myConditions.Add(this.noFaeOnTeam);
        this.dnController = Tracker.ST.dayNightController;
        // The Fae check runs only here, so party changes after Start leave slots 8 and 9 as they
        // were.
        for (int j = 0; j < Tracker.ST.partyController.allCharacterCC.Count; j++)
        {
            if (Tracker.ST.partyController.allCharacterCC[j].featController.m_CreatureType.ToString() == "Fae")
            {
                this.earlyFaeCheck = true;
            }
        }
    }

    /// <summary>
    /// Runes without children test in Update and runes with children test in LateUpdate, so a
    /// parent reads its leaf children's conditionsMet after they have refreshed it this frame.
    /// </summary>
    private void Update()
    {
        if (this.childRunes.Count == 0)
        {
            this.RunConditionTest();
        }
    }

    private void LateUpdate()
    {
        if (this.childRunes.Count > 0)
        {
            this.RunConditionTest();
        }
    }

    private void RunConditionTest()
    {
        // Slots 8 and 9 default to "no Fae" and flip only when Start found a Fae and the party is
        // non-empty.
        this.currentConditions[8] = false;
        this.currentConditions[9] = true;
        // Controller i fills slot i with its up state and slot i + 4 with its down state.
        // Controller 0 uses risen and set, so it counts as up while above its centre or while
        // lightTimer isn't exactly 1. The others use the north and south bands, which are offset
        // from the centre, so one near the horizon can be neither up nor down.
        for (int i = 0; i < this.dnController.rotationControllers.Count; i++)
        {
            if (i != 0)
            {
                this.currentConditions[i] = this.dnController.rotationControllers[i].north;
            }
            else
            {
                this.currentConditions[i] = (this.dnController.rotationControllers[i].risen || Tracker.ST.spellDetails.lightTimer != 1f);
            }
            if (i + 4 != 4)
            {
                this.currentConditions[i + 4] = this.dnController.rotationControllers[i].south;
            }
            else
            {
                this.currentConditions[i + 4] = this.dnController.rotationControllers[i].set;
            }
        }
        for (int j = 0; j < Tracker.ST.partyController.allCharacterCC.Count; j++)
        {
            if (this.earlyFaeCheck)
            {
                this.currentConditions[8] = true;
                this.currentConditions[9] = false;
            }
        }
        // Without children, only flags set true in myConditions are checked. For example,
        // tethrysUp plus noFaeOnTeam requires slots 1 and 9 to be true, and a rune with no flags
        // set is always met.
        bool allConditionsMet = true;
        if (this.childRunes.Count > 0)
        {
            for (int k = 0; k < this.childRunes.Count; k++)
            {
                if (!this.childRunes[k].conditionsMet)
                {
                    allConditionsMet = false;
                }
            }
        }
        else
        {
            for (int l = 0; l < this.myConditions.Count; l++)
            {
                if (this.myConditions[l] && !this.currentConditions[l])
                {
                    allConditionsMet = false;
                }
            }
        }
        if (Time.timeScale > 0f && this.myCollider)
        {
            this.myCollider.enabled = false;
        }
        // A live bindObject forces the result to met. After OnMouseUp destroys it, Unity's null
        // comparison treats it as null and the flags decide again.
        if (this.bindObject != null)
        {
            allConditionsMet = true;
        }
        this.conditionsMet = allConditionsMet;
        this.EnableObject(allConditionsMet);
        this.ToggleSwitch(allConditionsMet);
    }

    /// <summary>
    /// In plain mode the alpha target follows enableThis. In fadeWithMoon mode enableThis isn't
    /// read, and alpha comes from moon and sun heights and the player's lights instead.
    /// </summary>
    public void EnableObject(bool enableThis)
    {
        if (this.blockedByToggle != null && this.blockedByToggle.toggleBase.buried)
        {
            enableThis = false;
        }
        if (!this.fadeWithMoon)
        {
            this.setColor.a = (enableThis ? 1f : 0f);
            if (this.mySpriteRenderer)
            {
                // A Lerp factor of unscaledDeltaTime moves the colour a fraction of the remaining
                // gap each call, so the fade continues while time is paused; at 60 fps that is
                // about 1.7% per frame.
                this.mySpriteRenderer.color = Color.Lerp(this.mySpriteRenderer.color, this.setColor, 1f * Time.unscaledDeltaTime);
            }
            if (this.toggleObjects.Count <= 0)
            {
                return;
            }
            for (int i = 0; i < this.toggleObjects.Count; i++)
            {
                // toggleObjectSRs shares toggleObjects' index, so when it has entries it needs one
                // per toggle object. Hiding waits until a mirrored alpha is within 0.01 of the
                // target, while showing (target alpha 1) happens at once.
                if (this.toggleObjectSRs.Count > 0)
                {
                    if (this.mySpriteRenderer)
                    {
                        this.toggleObjectSRs[i].color = this.mySpriteRenderer.color;
                    }
                    if (Mathf.Abs(this.toggleObjectSRs[i].color.a - this.setColor.a) < 0.01f && !this.objectsNowPerm)
                    {
                        this.toggleObjects[i].SetActive(enableThis);
                    }
                    if (this.setColor.a == 1f && !this.objectsNowPerm)
                    {
                        this.toggleObjects[i].SetActive(enableThis);
                    }
                }
                else if (!this.objectsNowPerm)
                {
                    this.toggleObjects[i].SetActive(enableThis);
                }
                if (this.objectsNowPerm)
                {
                    this.toggleObjects[i].SetActive(true);
                }
            }
            return;
        }
        else
        {
            Color color = Color.white;
            // sunDimming runs from 0 to 1 as the sun climbs 20 units below its axis up to the axis; e.g.
            // 10 below gives 1 + clamp(-0.5) = 0.5, taken off the moon alpha so daylight dims the
            // rune.
            float sunDimming = 1f + Mathf.Clamp((Tracker.ST.dayNightController.rotationControllers[0].rotaterImagePos.anchoredPosition.y - Tracker.ST.dayNightController.rotationControllers[0].rotaterRotationAxis[1]) / 20f, -1f, 0f);
            // Each flagged moon sets alpha from its height above its centre, with 20 units up
            // giving 1, and then subtracts the sun dimming. Later checks overwrite earlier ones,
            // so Miala wins over Gammon over Tethrys. A moon 10 up with the sun 10 down gives 0.5
            // - 0.5 = 0, and with no moon flag alpha stays 1.
            if (this.tethrysUp)
            {
                color.a = Mathf.Clamp((Tracker.ST.dayNightController.rotationControllers[1].rotaterImagePos.anchoredPosition.y - Tracker.ST.dayNightController.rotationControllers[1].rotaterRotationAxis[1]) / 20f, 0f, 1f);
                color.a -= sunDimming;
            }
            if (this.gammonUp)
            {
                color.a = Mathf.Clamp((Tracker.ST.dayNightController.rotationControllers[2].rotaterImagePos.anchoredPosition.y - Tracker.ST.dayNightController.rotationControllers[2].rotaterRotationAxis[1]) / 20f, 0f, 1f);
                color.a -= sunDimming;
            }
            if (this.mialaUp)
            {
                color.a = Mathf.Clamp((Tracker.ST.dayNightController.rotationControllers[3].rotaterImagePos.anchoredPosition.y - Tracker.ST.dayNightController.rotationControllers[3].rotaterRotationAxis[1]) / 20f, 0f, 1f);
                color.a -= sunDimming;
            }
            // A lit torch subtracts more as the player gets closer; at 4 units away it takes 0.15
            // + 15/5 × 0.15 = 0.6.
            float lightDimming = 0f;
            if (Tracker.ST.toggleLight.torchStatus)
            {
                float playerDistance = Vector2.Distance(base.transform.position, Tracker.ST.player.transform.position);
                lightDimming += 0.15f + 15f / (playerDistance + 1f) * 0.15f;
            }
            if (Tracker.ST.toggleLight.alternateLightStatus)
            {
                lightDimming += 0.35f;
            }
            color.a = color.a * this.alphaMultiplier - lightDimming;
            if (this.alwaysActive)
            {
                color.a = this.alphaMultiplier;
            }
            // This branch writes mySpriteRenderer without a null check, so fadeWithMoon runes need
            // it assigned.
            this.mySpriteRenderer.color = color;
            if (this.toggleObjects.Count <= 0)
            {
                return;
            }
            for (int j = 0; j < this.toggleObjects.Count; j++)
            {
                this.toggleObjects[j].SetActive(this.mySpriteRenderer.color.a > 0f);
            }
            return;
        }
    }

    /// <summary>
    /// Unlike EnableObject, a buried blocker here leaves the toggle and colour untouched.
    /// </summary>
    public void ToggleSwitch(bool enableThis)
    {
        if (this.blockedByToggle != null && this.blockedByToggle.toggleBase.buried)
        {
            return;
        }
        this.setColor.a = (enableThis ? 1f : 0f);
        if (this.mySpriteRenderer)
        {
            this.mySpriteRenderer.color = Color.Lerp(this.mySpriteRenderer.color, this.setColor, 1f * Time.deltaTime);
        }
        // retryTimer counts down and snaps back to 0.25. A click is simulated only on the call
        // where it equals exactly 0.25, right after a reset, so a mismatched toggle is pressed
        // about every 0.25 s while time runs. The field starts at 1, so the first press comes
        // after about a second.
        float retryInterval = 0.25f;
        if (this.toggleController)
        {
            if (this.toggleController.toggleBase.toggleState != enableThis && this.retryTimer == retryInterval)
            {
                this.toggleController.codeInput = true;
                this.toggleController.OnMouseDown();
                this.toggleController.OnMouseUp();
            }
            this.retryTimer -= Time.deltaTime;
            if (this.retryTimer <= 0f)
            {
                this.retryTimer = retryInterval;
            }
        }
    }

    /// <summary>
    /// Binding only happens for runes listed in the current spell's interactableRunes.
    /// </summary>
    public void OnMouseUp()
    {
        if (Tracker.ST.spellDetails.interactableRunes.Contains(this))
        {
            Tracker.ST.playerController.StopPlayerMovement(false, false);
            Tracker.ST.playerController.upClickDamper = 2;
            if (Tracker.ST.gameVariables.myVariables.boundRunes == null)
            {
                Tracker.ST.gameVariables.myVariables.boundRunes = new List<string>();
            }
            int count = Tracker.ST.gameVariables.myVariables.boundRunes.Count;
            // The rune limit is one slot plus one per three capped skill levels, and never less
            // than the list's current length. Skill 7 with cap 10 gives 1 + floor(7/3) = 3, but a
            // list already holding 5 keeps 5, so the list never shrinks.
            int runesAllowed = Mathf.Clamp(1 + (int)Mathf.Floor(Mathf.Clamp(Tracker.ST.spellDetails.thisSpell.skill_Lvl, 1f, (float)Tracker.ST.spellDetails.thisSpell.cappedLevel) / 3f), count, 999);
            MonoBehaviour.print("numberOfRunesAllowed: " + runesAllowed.ToString());
            // Pads with "_" so every index the shift touches exists.
            while (Tracker.ST.gameVariables.myVariables.boundRunes.Count < runesAllowed)
            {
                Tracker.ST.gameVariables.myVariables.boundRunes.Add("_");
            }
            // Walking from the back shifts each entry one place toward the end; the last entry
            // drops off because its target index is clamped to runesAllowed - 1.
            for (int i = runesAllowed - 1; i > -1; i--)
            {
                MonoBehaviour.print("This Position: " + base.transform.position.x.ToString());
                Tracker.ST.gameVariables.myVariables.boundRunes[Mathf.Clamp(i + 1, 0, runesAllowed - 1)] = Tracker.ST.gameVariables.myVariables.boundRunes[i];
                if (i == 0)
                {
                    // The newest record goes to slot 0 as the scene name, x, y and z joined with
                    // '/'.
                    Tracker.ST.gameVariables.myVariables.boundRunes[0] = SceneController.sceneController.sceneName + "/" + base.transform.position.x.ToString() + "/" + base.transform.position.y.ToString() + "/" + base.transform.position.z.ToString();
                }
            }
            UnityEngine.Object.DestroyImmediate(this.bindObject);
            Tracker.ST.spellDetails.InitateSpellOnObject(base.gameObject);
            Tracker.ST.database.ResetHighlightButtons();
        }
    }

    public SpriteRenderer mySpriteRenderer;

    public ToggleController toggleController;

    public List<GameObject> toggleObjects = new List<GameObject>();

    public List<SpriteRenderer> toggleObjectSRs = new List<SpriteRenderer>();

    public GameObject bindObject;

    public ToggleController blockedByToggle;

    /// <summary>
    /// When non-empty, this rune's own flags are ignored and its test moves to LateUpdate.
    /// </summary>
    public List<MoonCycleController> childRunes = new List<MoonCycleController>();

    /// <summary>
    /// Start copies these into myConditions in slot order, not declaration order, so hasFaeOnTeam
    /// lands in slot 8.
    /// </summary>
    public bool sunUp;

    public bool tethrysUp;

    public bool gammonUp;

    public bool mialaUp;

    public bool hasFaeOnTeam;

    public bool sunDown;

    public bool tethrysDown;

    public bool gammonDown;

    public bool mialaDown;

    public bool noFaeOnTeam;

    public bool objectsNowPerm;

    public List<bool> myConditions = new List<bool>();

    public List<bool> currentConditions = new List<bool>();

    private DayNightController dnController;

    public bool isVisible = false;

    public float retryTimer = 1f;

    public BoxCollider2D myCollider;

    /// <summary>
    /// Its alpha is the target that EnableObject and ToggleSwitch fade toward.
    /// </summary>
    public Color setColor = Color.white;

    public bool canBeBound = true;

    public bool conditionsMet;

    public bool fadeWithMoon;

    /// <summary>
    /// Scales the moon-derived alpha in fadeWithMoon mode, and is the whole alpha when alwaysActive
    /// is set.
    /// </summary>
    public float alphaMultiplier = 0.5f;

    public bool alwaysActive;

    public bool earlyFaeCheck;
}
