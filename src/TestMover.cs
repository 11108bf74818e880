/*
 * Keyboard test controller for a character sprite. A and D move it sideways and flip it. W and S
 * move it vertically while shrinking or growing it. The keypad keys rescale it, and Space gives it
 * a random color and plays a random clip. Each frame the Walking flag and sorting order are
 * refreshed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TestMover : MonoBehaviour
{
    public GameObject myCharacter;
    public SpriteRenderer mySR;
    public Animator myAnim;
    public AudioSource myAudioSource;
    public List<AudioClip> sounds;
    public float speed;
    public float currentSpeed;

    private void Awake()
    {
    }

    void Start()
    {
    }

    private void Update()
    {
        // Reset each frame so walking stops when no key is held; a later key overrides an earlier
        // key's value.
        currentSpeed = 0;
        if (Input.GetKey(KeyCode.A))
        {
            // The sideways step is scaled by localScale.x, so a smaller character covers less
            // ground: at speed 4, scale 0.5 and 60 fps it moves about 0.033 units per frame.
            myCharacter.transform.position += new Vector3(-speed * myCharacter.transform.localScale.x * Time.deltaTime, 0, 0);
            FlipCharacter(-speed);
            currentSpeed = -speed;
        }
        if (Input.GetKey(KeyCode.D))
        {
            myCharacter.transform.position += new Vector3(speed * myCharacter.transform.localScale.x * Time.deltaTime, 0, 0);
            FlipCharacter(speed);
            currentSpeed = speed;
        }
        if (Input.GetKey(KeyCode.W))
        {

            // W moves up at half speed and shrinks by 0.5 per second to fake depth; S does the
            // reverse. W never shrinks the scale to zero or below.
            myCharacter.transform.position += new Vector3(0, speed / 2 * Time.deltaTime, 0);
            Vector3 currentScale = myCharacter.transform.localScale;
            if (Mathf.Min(currentScale.x, currentScale.y, currentScale.z) > Time.deltaTime / 2)
                myCharacter.transform.localScale -= (Vector3.one * Time.deltaTime / 2);
            currentSpeed = speed;
        }
        if (Input.GetKey(KeyCode.S))
        {
            myCharacter.transform.position += new Vector3(0, -speed / 2 * Time.deltaTime, 0);
            myCharacter.transform.localScale += (Vector3.one * Time.deltaTime / 2);
            currentSpeed = -speed;
        }

        if (Input.GetKey(KeyCode.KeypadPlus))
        {
            myCharacter.transform.localScale *= 1.01f;
        }
        if (Input.GetKey(KeyCode.KeypadMinus))
        {
            myCharacter.transform.localScale /= 1.01f;
        }

        if(Input.GetKeyDown(KeyCode.Space))
        {
            Color newColor = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), 1);
            mySR.color = newColor;
            myAudioSource.PlayOneShot(sounds[Random.Range(0, sounds.Count)], 1f);
        }
        myAnim.SetBool("Walking", currentSpeed != 0);
        // Lower characters draw on top: a y of -1.25 gives order 125, and a y of 2 gives -200.
        mySR.sortingOrder = Mathf.RoundToInt(-myCharacter.transform.position.y * 100);

    }

    void FlipCharacter(float mySpeed)
    {
        mySR.flipX = (mySpeed < 0);
    }

}
