/*
 * Hides a mark's sprite when it loads and shows it again only when the mark's scene record says it
 * is revealed. One ArcaneBase is shared per mark name through the scene's mark list, so saved
 * state survives scene reloads. Awake registers the controller with the scene controller, takes
 * over a stored record if one already exists, and then replays the revealed and triggered state.
 * The visibility callbacks keep the scene controller's nearby lists current, TriggerThis switches
 * the linked objects and records the trigger, and FadeAway removes the mark over time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArcaneController : MonoBehaviour
{
    public SpriteRenderer mySpriteRenderer;
    public List<GameObject> disableGroup = new List<GameObject>();
    public List<GameObject> enableGroup = new List<GameObject>();
    public List<GameObject> activeWhenVisible = new List<GameObject>();
    public List<GameObject> disableWhenVisible = new List<GameObject>();
    public List<ArcaneController> secondaryActivations;
    public ArcaneBase arcaneBase;
    public SceneController sceneController;
    public Sprite revealedSprite;
    public BoxCollider2D thisCollider;
    public bool hasTrigger;
    public bool triggerOnVisible;
    public AudioClip triggerSound;
    public float soundVolume = 1;
    public bool enableSprites;
    public List<SpriteRenderer> spritesToEnable;

   

    public void Awake()
    {
        // The sprite set in the editor is kept as the revealed image and then cleared, so each
        // mark starts invisible until its record says otherwise.
        revealedSprite = mySpriteRenderer.sprite;
        mySpriteRenderer.sprite = null;
        sceneController = SceneController.sceneController;
        sceneController.allArcaneMarksControllers.Add(this);
        arcaneBase.arcaneName = gameObject.name;

        bool alreadyThere = false;

        if (sceneController.thisScene.sceneArcaneMarks == null)
            sceneController.thisScene.sceneArcaneMarks = new List<ArcaneBase>();
        // Records are matched by name, which was just copied from the GameObject name. If several
        // records share a name, the last match wins, and arcaneBase is replaced so that later
        // changes are written into the shared scene record.
        for (int i = 0; i < sceneController.thisScene.sceneArcaneMarks.Count; i++)
            if (sceneController.thisScene.sceneArcaneMarks[i].arcaneName == arcaneBase.arcaneName)
            {
                alreadyThere = true;
                arcaneBase = sceneController.thisScene.sceneArcaneMarks[i];
            }
                
        if (!alreadyThere)
            sceneController.thisScene.sceneArcaneMarks.Add(arcaneBase);


        if (!arcaneBase.hidden)
        {
            if (thisCollider != null)
                thisCollider.enabled = true;
            mySpriteRenderer.sprite = revealedSprite;
            EnableActives();
            DisableActives();
        }
        // Replays the trigger without sound, so a reloaded scene gets back its enabled and
        // disabled groups silently.
        if (arcaneBase.triggered)
            TriggerThis(false);
    }

    public void TriggerThis(bool playSound)
    {
        for (int i = 0; i < enableGroup.Count; i++)
            enableGroup[i].SetActive(true);
        for (int i = 0; i < disableGroup.Count; i++)
            disableGroup[i].SetActive(false);
        for (int i = 0; i < spritesToEnable.Count; i++)
            spritesToEnable[i].enabled = true;
        arcaneBase.triggered = true;

        if (playSound)
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(triggerSound, soundVolume * Tracker.ST.settingsController.masterSoundVolume);

        // Records this mark as the tutorial object on every trigger, including the silent replay
        // from Awake.
        Tracker.ST.gameVariables.tutorialObject = gameObject;
    }

    public void OnBecameVisible()
    {
        sceneController.nearbyArcaneMarks.Add(gameObject);
        sceneController.nearbyArcaneMarksController.Add(this);

        // Comparing with revealedSprite serves as the revealed check, because the sprite is set to
        // it only for revealed marks, here or in RevealSecondary.
        if (mySpriteRenderer.sprite == revealedSprite)
        {
            arcaneBase.found = true;
            EnableActives();
            DisableActives();
        }
            
        // Enabled only while on screen; OnBecameInvisible turns the component off again.
        this.enabled = true;
    }

    public void OnBecameInvisible()
    {
        sceneController.nearbyArcaneMarks.Remove(this.gameObject);
        sceneController.nearbyArcaneMarksController.Remove(this);
        this.enabled = false;
    }

    public void EnableActives()
    {
        for (int i = 0; i < activeWhenVisible.Count; i++)
        {
            activeWhenVisible[i].SetActive(true);
        }
    }

    public void DisableActives()
    {
        for (int i = 0; i < disableWhenVisible.Count; i++)
        {
            disableWhenVisible[i].SetActive(false);
        }
    }

    public IEnumerator FadeAway(float fadeTimer)
    {
        float originalTimer = fadeTimer;
        // Alpha is scaled from its starting value. For example, with fadeTimer 2 and alpha 0.8,
        // after one second the alpha is 0.5 × 0.8 = 0.4.
        float originalAlpha = mySpriteRenderer.color.a;
        Color newColor = mySpriteRenderer.color;
        while (fadeTimer > 0)
        {
            fadeTimer -= 1 * Time.deltaTime;

            newColor.a = (fadeTimer / originalTimer) * originalAlpha;
            mySpriteRenderer.color = newColor;

            yield return new WaitForEndOfFrame();
        }
        // Clears the nearby entries before the destroy, so the scene controller's lists keep no
        // reference to a destroyed mark.
        sceneController.nearbyArcaneMarks.Remove(this.gameObject);
        sceneController.nearbyArcaneMarksController.Remove(this);
        Destroy(this.gameObject);
    }

    public void RevealSecondary()
    {
        // This list has no initializer, unlike the other lists, so it can be null; null entries
        // are skipped too.
        if (secondaryActivations == null)
            return;

        for (int i = 0; i < secondaryActivations.Count; i++)
        {
            if (secondaryActivations[i] == null)
                continue;
            // Reveals each linked mark the way Awake restores a revealed one, but it sets found
            // instead of enabling the collider.
            secondaryActivations[i].mySpriteRenderer.sprite = secondaryActivations[i].revealedSprite;
            secondaryActivations[i].arcaneBase.found = true;
            secondaryActivations[i].EnableActives();
            secondaryActivations[i].DisableActives();
        }
    }
}
