/*
 * Moves a spell projectile sprite from startPosition toward destination, optionally bending
 * through curveTarget, and detects arrival by exact position match. After arrival and
 * explosionDelay, Explode switches the Animator to its explode state, plays sounds, sets sorting
 * order, sends abilityToInvoke to combatAbilities and starts the StartFade coroutine. StartFade
 * waits fadeDelay and raises fadeOutNow, which Update turns into a falling shader alpha and
 * finally destruction. Animator parameter and state names are built from spellSpriteSize, and the
 * impacted flag keeps the arrival steps to one run even though both Update and LateUpdate check
 * for it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProjectileController : MonoBehaviour
{
    public Vector3 startPosition;
    public Vector3 destination;
    public float speed;
    public float curveSpeed;
    /// <summary>
    /// Seconds Update counts down before the projectile is shown and starts moving; it keeps
    /// falling below zero and the projectile then moves every frame.
    /// </summary>
    public float releaseTimer;
    public bool visibleBeforeRelease;
    public bool fadeOnlyAfterAnimationEnds;
    public bool matchBehindTarget;
    public bool matchInFrontOfTarget;
    public int sortingOffset;
    public bool straitenAtImpact;
    public bool impacted;
    public bool fadeOutNow;
    public bool destroyOnAnimEnd;
    public bool destroyOnImpact;
    public bool hasStages;
    public bool playToLevelLimit;
    public bool playAllStages;
    public bool increaseSizePerLvl;
    public bool transitionAnimationOnContact;
    public bool loopStages;
    public bool advanceOneFrameUponImpact;
    /// <summary>
    /// Seconds counted down after impact before Explode runs.
    /// </summary>
    public float explosionDelay;
    /// <summary>
    /// Suffix for every animator name used here, so a value of 2 selects the "Stages 2" and
    /// "Explode 2" parameters and the "Spell_Stages_2" and "Spell_Explode_2" states.
    /// </summary>
    public int spellSpriteSize;
    public GameObject myTarget;
    /// <summary>
    /// Vector3.zero means no curve; any other value pulls the projectile toward this point before
    /// it reaches destination.
    /// </summary>
    public Vector3 curveTarget;
    public SpellBase thisSpell;
    public Animator anim;
    public Renderer myRenderer;
    public SpriteRenderer mySpriteRenderer;
    public CombatAbilities combatAbilities;
    public string abilityToInvoke;
    public ObjectTimer objectTimer;
    public List<FadeToNothing> fadeList;
    public AudioClip hitSound;
    public AudioClip impactSound;
    public SpriteRenderer outlinerSpriteRenderer;
    public GameObject outliner;
    public FollowerController followController;
    public bool nullSpell;
    public float showMyAnimSpeed;

    public void Awake()
    {
        // A null spell does nothing in Awake or Start, and Update disables the component on its
        // first frame.
        if (nullSpell == true)
        {
            return;
        }
        else
        {
            if (playAllStages == true)
            {
                print("Playing All Spell Stages");
                anim.SetBool("Stages " + spellSpriteSize.ToString(), true);
                anim.Play("Spell_Stages_" + spellSpriteSize.ToString());
            }
        }
    }


    public void Start()
    {
        if(nullSpell == true)
        {
            return;
        }



        // Only moving projectiles are snapped to startPosition; static ones stay where they were
        // spawned.
        if(moveToDestination == true)
        {
            transform.position = startPosition;
        }


        if(moveToDestination == true)
        {
            // A live target wins and its position is rounded to whole units; with no target, a
            // preset nonzero destination is kept, and otherwise destination becomes startPosition,
            // so the projectile impacts where it starts.
            if(myTarget != null)
            {
                destination = myTarget.transform.position;
                destination = Vector3Int.RoundToInt(destination);
            }
            else if(myTarget == null && destination != Vector3.zero)
            {
               destination = destination;
            }
            else
            {
                destination = startPosition;
            }
        }

        if (anim != null)
        {
            if (increaseSizePerLvl == true)
            {
                if (hasStages == true)
                {
                    if (playToLevelLimit == false)
                    {
                        anim.SetBool("Stages " + spellSpriteSize.ToString(), true);
                        // The clamped level is divided by 8 as a float, so the start time moves one
                        // eighth per level. Level 1 gives 0.125 - 0.125 = 0;
                        // level 8 gives 1 - 0.125 = 0.875; levels 9 to 15 clamp to 1.
                        anim.Play("Spell_Stages_" + spellSpriteSize.ToString(), 0, Mathf.Clamp(Mathf.Clamp(thisSpell.skill_Lvl, 1, thisSpell.cappedLevel) / 8f - (0.125f), 0, 1));
                        print(Mathf.Clamp(thisSpell.skill_Lvl, 1, thisSpell.cappedLevel) / 8 - (0.125f));
                        print("TIME: " + anim.GetCurrentAnimatorStateInfo(0).normalizedTime.ToString());
                    }
                }
            }
            // Playing to the level limit runs the stage clip from its start at normal speed;
            // otherwise, unless all stages play, the animator is frozen at speed 0 so the
            // level-chosen frame stays shown until Explode sets explosionSpeed.
            if (playToLevelLimit == true)
            {           
                anim.Play("Spell_Stages_" + spellSpriteSize.ToString());
            }
            else
            {
                if (playToLevelLimit == false)
                {
                    if (playAllStages == false)
                    {
                        anim.speed = 0f;
                    }
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(anim != null)
        {
         showMyAnimSpeed = anim.speed;
        }



        if (nullSpell == true)
        {
            this.enabled = false;
            return;
        }


        releaseTimer -= 1 * Time.deltaTime;

        // The renderer is hidden every frame while the release timer runs and shown again in the
        // same frame once it expires.
        if(visibleBeforeRelease == false)
        {
            myRenderer.enabled = false;
        }

        if (releaseTimer <= 0)
        {
            myRenderer.enabled = true;

            if (moveToDestination == true)
            {
                if (curveTarget != Vector3.zero)
                {
                    // With curveSpeed at 0 this step is skipped, but the move toward destination
                    // below still runs every frame.
                    if (curveSpeed > 0)
                    {
                        transform.position = Vector3.MoveTowards(transform.position, curveTarget, Time.deltaTime * curveSpeed);
                    }

                    // Each frame speed grows by five times itself per second, capped at 15, while
                    // curveSpeed shrinks by that amount; with speed 2 and deltaTime 0.02,
                    // curveSpeed drops by 0.2 and speed becomes 2.2, so the pull shifts from the
                    // curve point to the destination.
                    curveSpeed = Mathf.Clamp(curveSpeed - speed * 5 * Time.deltaTime , 0, 9999);
                    speed = Mathf.Clamp(speed + speed * 5 * Time.deltaTime, 0, 15);
                }

                transform.position = Vector3.MoveTowards(transform.position, destination, Time.deltaTime * speed);
            }

        }

        if(impacted == false)
        {
            if(loopStages == true)
            {
                // Once the clip passes its end it restarts from time 0; layer -1 lets the Animator
                // use the first layer holding the state.
                if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 1)
                {
                    print("PLaying");
                    anim.Play("Spell_Stages_" + spellSpriteSize.ToString(), -1, 0);
                }
            }
        }


        // MoveTowards lands exactly on destination, so this match marks arrival once; impacted
        // stops the impact sound from playing again here or in LateUpdate.
        if(impacted == false && transform.position == destination)
        {
            impacted = true;
            if (impactSound != null)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(impactSound, 1f * Tracker.ST.settingsController.masterSoundVolume);
            }
        }



        if (impacted == true)
        {
            explosionDelay -= 1 * Time.deltaTime;

            if (explosionDelay <= 0)
            {
                Explode();
                advanceOneFrameUponImpact = false;
                // The huge delay keeps Explode from running again on later frames.
                explosionDelay = 9999999f;
            }
            else
            {
                // On the first impacted frame while the delay still runs, the explode clip is
                // shown frozen at its first frame; Explode later sets a nonzero speed to play it.
                if(advanceOneFrameUponImpact == true)
                {
                    anim.SetBool("Stages " + spellSpriteSize.ToString(), false);
                    anim.SetBool("Explode " + spellSpriteSize.ToString(), true);
                    anim.Play("Spell_Explode_" + spellSpriteSize.ToString(), 0, 0);
                    anim.speed = 0;
                    advanceOneFrameUponImpact = false;
                }
            }
           
        }

        if (fadeOutNow == true)
        {
            // fadeTimer is written to the shader alpha and then lowered; with the defaults 1.0 and
            // 0.25 the fade takes four seconds.
            if (fadeOnlyAfterAnimationEnds == false || anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
            {
                myRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, fadeTimer);

                fadeTimer -= (fadeSpeed) * Time.deltaTime;

                if (fadeTimer <= 0)
                {
                    if (hitSound != null)
                    {
                        // A hit sound delays destruction by its clip length.
                        if (destroyAtAll == true)
                        {
                            Destroy(this.gameObject, hitSound.length);
                        }
         
                    }
                    else
                    {
                        if (destroyAtAll == true)
                        {
                            Destroy(this.gameObject);
                        }
                    }
                }
            }
        }



        if (anim != null)
        {
            // Reaching animFrameLimit (default 1, the clip end) disables the animator and holds
            // the current frame; Explode turns it back on.
            if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= animFrameLimit)
            {
                if(playAllStages == false)
                {
                    anim.enabled = false;
                }
            }
        }

        if (destroyOnAnimEnd == true)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 1)
            {
                if (hitSound != null)
                {
                    // When this projectile is a follower's only child, the parent object is
                    // destroyed with it.
                    if (followController != null && gameObject.transform.parent.gameObject != null && gameObject.transform.parent.transform.childCount == 1)
                    {
                        if(destroyAtAll == true)
                        {
                            Destroy(gameObject.transform.parent.gameObject, hitSound.length);
                            return;
                        }            
                    }
                    else
                    {
                        if(destroyAtAll == true)
                        {
                            Destroy(this.gameObject, hitSound.length);
                            return;
                        }          
                    }    
                }
                else
                {
                    if (followController != null && gameObject.transform.parent.gameObject != null && gameObject.transform.parent.transform.childCount == 1)
                    {
                        if(destroyAtAll == true)
                        {
                            Destroy(gameObject.transform.parent.gameObject);
                            return;
                        }
                    }
                    else
                    {
                        if (destroyAtAll == true)
                        {
                            Destroy(this.gameObject);
                            return;
                        }
                    }    
                }
            }
        }
    }

    public void LateUpdate()
    {
        // Runs the arrival check again after all Update calls of the frame.
        if (impacted == false && transform.position == destination)
        {
            impacted = true;
            if (impactSound != null)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(impactSound, 1f * Tracker.ST.settingsController.masterSoundVolume);
            }
        }
    }


    /// <summary>
    /// Shader alpha during the fade, counting down from fully visible at 1 to 0.
    /// </summary>
    public float fadeTimer = 1.0f;
    public float fadeDelay = 1;
    public float fadeSpeed = 0.25f;
    public bool fadeOut = true;
    public bool destroyAtAll = true;
    public bool moveToDestination = true;
    public bool shakeCam = true;

    /// <summary>
    /// Vector3.zero leaves the scale as it is at impact.
    /// </summary>
    public Vector3 explodeScale = Vector3.zero;
    public Vector3 explodeOffset = Vector3.zero;
    public float animFrameLimit = 1f;
    public float animSpeed = 999f;
    public float explosionSpeed = 1;
    public Vector3 explosionOffset = Vector3.zero;

    public bool invokeAbility = true;

    /// <summary>
    /// A coroutine, so the camera shake happens at once but fadeOutNow is set only after fadeDelay
    /// seconds.
    /// </summary>
    private IEnumerator StartFade()
    {
        if (fadeOut == false)
        {
            yield break;
        }
        else
        {

         if (anim != null)
         {
           anim.speed = explosionSpeed;
         }



            if (shakeCam == true)
            {
                CameraShake.Shake(0.15f, 0.04f);
            }
            yield return new WaitForSeconds(fadeDelay);
            fadeOutNow = true;
        }
    }

    public void StagesEnded()
    {
        if (anim != null)
        {
            anim.SetBool("Stages " + spellSpriteSize.ToString(), false);
        }
    }

    /// <summary>
    /// Called from Update once explosionDelay runs out.
    /// </summary>
    public void Explode()
    {
        print("Exploding: " + this.name);



        if (anim != null)
        {
            anim.speed = explosionSpeed;
        }

        // Stage playback is switched off unless all stages play, so the animator can move to the
        // explode state.
        if(playAllStages == false)
        {
            StagesEnded();
        }

        print("Impacted!");


        if (anim != null)
        {
            anim.enabled = true;
            anim.SetBool("Explode " + spellSpriteSize.ToString(), true);
        }

        impacted = true;

        if (transitionAnimationOnContact == true)
        {
            anim.Play("Spell_Explode_" + spellSpriteSize.ToString(), 0, 0);
        }

        StartCoroutine(StartFade());


        if (explodeScale != Vector3.zero)
        {
           gameObject.transform.localScale = explodeScale;
        }


        // explodeOffset places the object relative to destination in local space, and
        // explosionOffset is then added in world space on top of that.
        if (explodeOffset != Vector3.zero)
        {
            gameObject.transform.localPosition = destination + explodeOffset;
        }


        if (hitSound != null)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(hitSound, 1f * Tracker.ST.settingsController.masterSoundVolume);
        }


        transform.position += explosionOffset;



        if (matchBehindTarget == true)
        {
            if(myTarget != null)
            {
                // With a target, the order is five below the target's sorting order plus
                // sortingOffset.
                myRenderer.sortingOrder = myTarget.GetComponent<SpriteRenderer>().sortingOrder - 5 + sortingOffset;
            }
            else
            {
                // Without a target the order comes from height: destination.y = 2 gives 50 +
                // (int)(3 * 100) = 350, and a lower y gives a higher order, so it draws in front.
                myRenderer.sortingOrder = 50 + (int) ((-destination.y+5) * 100);
            }
        }

        if (matchInFrontOfTarget == true)
        {

            if (myTarget != null)
            {
                myRenderer.sortingOrder = myTarget.GetComponent<SpriteRenderer>().sortingOrder + 5 + sortingOffset;
            }
            else
            {
                // destination.y = 2 gives 50 - 200 + 10 = -140 plus sortingOffset.
                myRenderer.sortingOrder = 50 + (int)((-destination.y) * 100) + 10 + sortingOffset;
            }
        }

        if (straitenAtImpact == true)
        {
            myRenderer.transform.localRotation = Quaternion.identity;
        }

        if (moveToDestination == true)
        {
            // The destination is moved to where the offsets left the object, so Update's
            // MoveTowards holds it there and the arrival check still matches.
            destination = transform.position;
        }


        if(invokeAbility == true)
        {
            // An empty name skips the ability message.
            if (abilityToInvoke != "")
            {
                combatAbilities.MessageSender(abilityToInvoke);
            }
        }

        if(destroyOnImpact == true)
        {
            if(destroyAtAll == true)
            {
                // Immediate destruction also ends the StartFade coroutine, so no fade happens.
                Destroy(this.gameObject);
            }
        }
    }
}
