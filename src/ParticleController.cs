/*
 * Switches a particle system on and off, and scales its emission, from the shared day/night
 * controller. The same checks run once in Start and again every frame in Update. The fade options
 * set emission to (sunRotation - 0.8) × maxRate for night or (1 - sunRotation) × maxRate for day,
 * clamped to 0 to 100, and force it to 0 when the result is at or below clampNum.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour
{
    public bool nightOnly;
    public bool fadeNightLevels;
    public bool dayOnly;
    public bool fadeDayLevels;
    public bool prewarm = true;
    public float maxRate;
    public float clampNum;
    public ParticleSystem thisParticle;
    void Start()
    {
        if(fadeNightLevels)
        {
           
            // For example, sunRotation 1.0 with maxRate 200 gives 0.2 × 200 = 40; with clampNum 50
            // that becomes 0.
            thisParticle.emissionRate = Mathf.Clamp((Tracker.ST.dayNightController.sunRotation - .8f) * maxRate, 0, 100);
            if(thisParticle.emissionRate <= clampNum)
            {
                thisParticle.emissionRate = 0;
            }
        }
        // If both fade flags are set, this day fade runs second and overwrites the night value.
        if (fadeDayLevels)
        {
            thisParticle.emissionRate = Mathf.Clamp((1 - Tracker.ST.dayNightController.sunRotation) * maxRate, 0, 100);
            if(thisParticle.emissionRate <= clampNum)
            {
                thisParticle.emissionRate = 0;
            }
        }
        var main = thisParticle.main;
        // Prewarm is set only here in Start.
        main.prewarm = prewarm;

        if (nightOnly && Tracker.ST.dayNightController.nightTime)
        {
            thisParticle.Play();
        }
        else if (nightOnly && !Tracker.ST.dayNightController.nightTime)
        {
            thisParticle.Stop();
        }

        // If nightOnly and dayOnly are both set, this check runs last, so its Play or Stop wins.
        if (dayOnly && Tracker.ST.dayNightController.dayTime)
        {
            thisParticle.Play();
        }
        else if (dayOnly && !Tracker.ST.dayNightController.dayTime)
        {
            thisParticle.Stop();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (nightOnly && Tracker.ST.dayNightController.nightTime)
        {
            thisParticle.Play();
        }
        else if (nightOnly && !Tracker.ST.dayNightController.nightTime)
        {
            thisParticle.Stop();
        }

        if (dayOnly && Tracker.ST.dayNightController.dayTime)
        {
            thisParticle.Play();
        }
        else if (dayOnly && !Tracker.ST.dayNightController.dayTime)
        {
            thisParticle.Stop();
        }
        // Unlike Start, Update applies Play and Stop before the emission fades.
        if (fadeNightLevels)
        {
            thisParticle.emissionRate = Mathf.Clamp((Tracker.ST.dayNightController.sunRotation - .8f) * maxRate, 0, 100);
            if (thisParticle.emissionRate <= clampNum)
            {
                thisParticle.emissionRate = 0;
            }
        }
        if (fadeDayLevels)
        {
            thisParticle.emissionRate = Mathf.Clamp((1 - Tracker.ST.dayNightController.sunRotation) * maxRate, 0, 100);
            if (thisParticle.emissionRate <= clampNum)
            {
                thisParticle.emissionRate = 0;
            }
        }
    }
}
