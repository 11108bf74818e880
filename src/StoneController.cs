/*
 * Binds a placed summoning stone to the current scene's saved stone list and drives its
 * activation. On Awake the stone is matched by name against the scene record and the saved entry
 * is reused, so its activated state carries over; otherwise it is added as new. Position and scene
 * name are written either way. Clicking an unactivated stone hands off to the SceneController. Key
 * stones stay invisible until ActivateKeyStone reveals them and runs a timed shake, sound and rune
 * reveal that records the key in the game variables.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoneController : MonoBehaviour
{
    public GameObject runes;

    public SceneBase thisScene;
    public StoneBase thisStone;
    public string stoneName;
    public Vector2 teleportLoc;
    public bool activateOnLoad;
    public bool canTouch = true;
    public int keyIndex = 999;

    public List<SpriteRenderer> spriteRenderers;

    private void Awake()
    {
        // The name must be set before the search, since the match is by stone name.
        thisStone.stoneName = stoneName;
        thisScene = SceneController.sceneController.thisScene;
        bool sceneContainsStone = false;
        for (int i = 0; i < thisScene.summoningStones.Count; i++)
        {
            if (thisScene.summoningStones[i].stoneName == thisStone.stoneName)
            {
                // Swapping to the scene's own instance means later changes to activated land in
                // the saved list rather than in a separate object.
                thisStone = thisScene.summoningStones[i];
                thisScene.summoningStones[i].sceneName = thisScene.sceneName;
                sceneContainsStone = true;
                thisStone.stoneX = teleportLoc[0];
                thisStone.stoneY = teleportLoc[1];
            }
        }

        thisStone.sceneName = thisScene.sceneName;
        thisStone.stoneX = teleportLoc[0];
        thisStone.stoneY = teleportLoc[1];
        if (!sceneContainsStone)
        {
            thisScene.summoningStones.Add(thisStone);
        }

        if (thisStone.activated)
        {
            runes.SetActive(true);
        }

        if (thisStone.keyStone)
        {
            if (!thisStone.activated)
            {

                for (int i = 0; i < spriteRenderers.Count; i++)
                {
                    spriteRenderers[i].enabled = false;
                }
            }
        }
    }

    public void OnMouseDown()
    {
        if (!canTouch)
        {
            return;
        }
        print("DOING");
        if (!thisStone.activated)
        {
            SceneController.sceneController.ActivateStone(thisStone.stoneName);
        }
    }

    public void ActivateKeyStone()
    {
        for (int i = 0; i < spriteRenderers.Count; i++)
        {
            spriteRenderers[i].enabled = true;
        }
        StartCoroutine(ActivateKeyStoneIE());
    }

    public IEnumerator ActivateKeyStoneIE()
    {
        thisStone.activated = true;
        // Waits until clicking is re-enabled, so the sequence does not start while the scene
        // controller has input locked.
        while (SceneController.sceneController.clickingDeactivated)
        {
            yield return new WaitForEndOfFrame();
        }
        // A save with no key stone flags gets a fresh list of nine false entries before the index
        // is written.
        if (Tracker.ST.gameVariables.myVariables.keyStones == null)
        {
            Tracker.ST.gameVariables.myVariables.keyStones = new List<bool>();
            for (int i = 0; i < 9; i++)
            {
                Tracker.ST.gameVariables.myVariables.keyStones.Add(false);
            }
        }
        yield return new WaitForSeconds(1.5f);
        CameraShake.Shake(2f, .1f);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[6], 1f * Tracker.ST.settingsController.masterSoundVolume);
        yield return new WaitForSeconds(1f);
        runes.SetActive(true);
        Tracker.ST.gameVariables.myVariables.keyStones[keyIndex] = true;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[Parser.GetSoundNum("Stone_Activation_1")], 1f * Tracker.ST.settingsController.masterSoundVolume);
    }
}
