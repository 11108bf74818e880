/*
 * Plays a random clip through the shared SFX player, after an optional soundDelay, whenever the
 * attached particle system's live particle count rises between frames. One clip plays per rising
 * frame, however many particles were added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleSoundEmitter : MonoBehaviour
{
    public ParticleSystem myParticleSystem;
    public int currentNumberOfParticles = 0;
    public AudioSource myAudioSource;
    public List<AudioClip> myAudioClips;
    public float soundDelay = 0;


    void Update()
    {
        int diff = Mathf.Abs(currentNumberOfParticles - myParticleSystem.particleCount);
        if (myParticleSystem.particleCount > currentNumberOfParticles)
        {
            StartCoroutine(PlaySound(myAudioClips, diff));
        }
        currentNumberOfParticles = myParticleSystem.particleCount;
    }

    public IEnumerator PlaySound(List<AudioClip> clips, int amount)
    {
        yield return new WaitForSeconds(soundDelay);
        // myAudioClips must hold at least one clip. The index is drawn from the field, not from
        // the clips argument.
        int rand = Random.Range(0, myAudioClips.Count);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(myAudioClips[rand], 1 * Tracker.ST.settingsController.masterSoundVolume);
    }
}
