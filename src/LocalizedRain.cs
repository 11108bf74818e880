/*
 * Fades a local rain effect in and out from the shared rainTime value. Rain and splash emission
 * move together by 20 per second, up toward rainIntensity while rainTime is positive and down
 * toward zero otherwise. The sound volume follows the rain emission rate.
 */
using UnityEngine;

public class LocalizedRain : MonoBehaviour
{


    public int rainIntensity = 1000;
    public GameObject rainHolder;
    public ParticleSystem rainParticles;
    public ParticleSystem splashParticles;

    public ParticleSystem.EmissionModule rainEmission;
    public ParticleSystem.EmissionModule splashEmission;

    public AudioSource rainSound;

    void Awake()
    {
        // Starts silent when rainTime is not positive, so the effect fades in from zero rather
        // than starting at full strength.
        if(Tracker.ST.gameVariables.myVariables.rainTime <= 0)
        {
            rainSound.volume = 0;
            rainParticles.emissionRate = 0;
            splashParticles.emissionRate = 0;
        }

        
    }
    void Update()
    {
        // A rainTime below -1000 cuts rain and sound off at once instead of waiting for the
        // gradual fade.
        if(Tracker.ST.gameVariables.myVariables.rainTime < -1000)
        {
            rainSound.volume = 0;
            rainParticles.emissionRate = 0;
            splashParticles.emissionRate = 0;
        }
        if (Tracker.ST.gameVariables.myVariables.rainTime <= 0 && rainParticles.emissionRate > 0)
        {
            
            rainParticles.emissionRate -= 20 * Time.deltaTime;
            splashParticles.emissionRate -= 20 * Time.deltaTime;
        }

        if (Tracker.ST.gameVariables.myVariables.rainTime > 0 && rainParticles.emissionRate < rainIntensity)
        {
            
            // With the default intensity of 1000, a full fade-in from zero takes 50 seconds.
            rainParticles.emissionRate += 20 * Time.deltaTime;
            splashParticles.emissionRate += 20 * Time.deltaTime;
            if(rainParticles.isStopped == true)
            {
                rainParticles.Play();
                splashParticles.Play();
                
            }
            
        }
        // The divisor of 1000 gives volume 1 at an emission rate of 1000, whatever rainIntensity
        // is set to.
        rainSound.volume = rainParticles.emissionRate / 1000;

    }
}
