/*
 * Moves an object around a parent (the player when none is assigned) on an ellipse each frame, and
 * ties it to a combat controller's followers list. CycleDown counts activationTimer down by one
 * per call. Once the timer reaches zero, it invokes the method named by invokeFunction through
 * SendMessage, unless the owning entity is dead. ActivateImpact releases an attached projectile
 * toward the parent and stops the orbit. TimeOut waits, plays a destroy sound and then destroys
 * the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FollowerController : MonoBehaviour
{
    public EntityStats entityStats;
    public CombatController combatController;
    public ProjectileController projectileController;
    public SpellBase thisSpell;
    public GameObject myObject;
    public GameObject myCaster;
    public Vector3 followOffset = Vector3.zero;
    public GameObject myParent;
    public float semiMajorAxis = 1;
    public float speed = 0.1f;
    public bool orbitInEllipse;
    private float angle;
    private float orbitX;
    private float orbitY;
    /// <summary>
    /// Eccentricity of the orbit; 0.9 makes the minor axis about 0.44 times the major axis.
    /// </summary>
    private float ecc = 0.9f;
    public string invokeFunction;
    public bool neutralOrbiter;
    public int activationTimer = 999;
    public float countDown = 99f;

    public enum EffectType
    {
        Earth,
        Fire,
        Shock = 3,
        Ice = 4,
    }
    public EffectType m_EffectType;

    public AudioSource thisAudio;
    public AudioClip destroySound;
    public bool killOnEnemyDeath;

    /// <summary>
    /// Unless neutralOrbiter is set, combatController must be assigned, because the follower joins
    /// its list and takes its entityStats; neutral orbiters keep whatever entityStats they were
    /// given.
    /// </summary>
    public void Start()
    {
        if (myParent == null)
        {
            myParent = Tracker.ST.player;
        }
        if (neutralOrbiter)
        {
            return;
        }
        combatController.followers.Add(this);
        entityStats = combatController.entityStats;
        if (projectileController != null)
        {
            thisSpell = projectileController.thisSpell;
        }
    }

    void Update()
    {
        if (killOnEnemyDeath && entityStats)
        {
            if (entityStats.entityController.combatController.isDead)
            {
                StartCoroutine(TimeOut(0f));
                // Cleared at once so later frames do not start a second TimeOut coroutine.
                killOnEnemyDeath = false;
            }
        }

        // The angle grows by speed radians per second, so with the default speed of 0.1 one full
        // loop takes about 63 seconds.
        if (orbitInEllipse)
        {
            //Calculate the minor axis with inputs of major axis and eccentricity
            float semiMinorAxis = Mathf.Sqrt(Mathf.Pow(semiMajorAxis, 2) * (1-Mathf.Pow(ecc, 2)));

            //Increment angle
            angle = angle + speed * Time.deltaTime;

            //Calculate the orbitX and orbitY positions
            orbitX = Mathf.Cos(angle) * semiMajorAxis;
            orbitY = Mathf.Sin(angle) * semiMinorAxis;

            // Places the object at the parent's x and y plus the orbit point and offset, with z
            // forced to 0; for example, a major axis of 1 at angle 0 puts it 1 unit right of the
            // parent.
            myObject.transform.position = new Vector3(myParent.transform.position.x + orbitX + followOffset[0], myParent.transform.position.y + orbitY + followOffset[1], 0f);
        }
    }

    public void CycleDown()
    {
        print("++++++++++++ Cycling Down: Follow Cntroller +++++++++++++++++++");
        // The timer keeps falling past zero, so once it expires every later call fires the invoke
        // again.
        activationTimer -= 1;
        if (activationTimer <= 0)
        {
            if (entityStats &&entityStats.entityController.combatController.isDead)
            {
                return;
            }
            // Calls the method with this name on every MonoBehaviour attached to this GameObject.
            SendMessage(invokeFunction);
        }
    }

    public void ActivateImpact()
    {
        if(projectileController != null)
        {
            SceneController.sceneController.combatCycler.combatAbilities.lastProjectile = projectileController;
            // Hands the projectile back to its own motion at speed 20 toward the parent's current
            // position. It then leaves the followers list and disables this component, so Update
            // no longer overwrites the position.
            projectileController.impacted = true;
            projectileController.speed = 20;
            projectileController.destination = myParent.transform.position;
            combatController.followers.Remove(this);
            enabled = false;
        }
    }

    public IEnumerator TimeOut(float thisCount)
    {
        // With a count of 0 the wait loop is skipped, and the sound and destroy steps follow right
        // away.
        countDown = thisCount;
        while (countDown > 0)
        {
            countDown -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Unity's null check here catches this component having been destroyed during the wait.
        if(this!= null && destroySound != null)
        {
            thisAudio.PlayOneShot(destroySound, 1 * Tracker.ST.settingsController.masterSoundVolume);
        }
        // Waits for the sound to finish so that Destroy does not cut it off.
        while (thisAudio != null && thisAudio.isPlaying)
        {
            yield return new WaitForSeconds(0.01f);
        }
        if (this != null)
        {
            Destroy(gameObject);
        }
    }

}
