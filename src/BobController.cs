/*
 * Moves its GameObject up and down between two heights that are fixed at Start, and reverses
 * direction whenever it comes within 0.02 units of either end.
 */
using UnityEngine;

public class BobController : MonoBehaviour
{

    public bool bobUp;
    public bool bobDown = true;
    public float bobUpSpeed = 0.65f;
    public float bobDownSpeed = 1f;
    public Vector3 startVec;

    public Vector3 upVec;
    public Vector3 downVec;
    // Start is called before the first frame update
    public void Start()
    {
        // upVec and downVec only need a y offset. Their x and z are replaced by the start position
        // and the start y is added, so an upVec of (0, 0.2, 0) at start y 5 becomes a target y of
        // 5.2.
        startVec = gameObject.transform.position;
        upVec[0] = startVec[0];
        upVec[1] += startVec[1];
        upVec[2] = startVec[2];
        downVec[0] = startVec[0];
        downVec[1] += startVec[1];
        downVec[2] = startVec[2];
    }

    // Update is called once per frame
    void Update()
    {
        if (bobUp)
        {
            gameObject.transform.position = Vector3.MoveTowards(transform.position, upVec, Time.deltaTime * bobUpSpeed * Mathf.Clamp((upVec[1] - transform.position.y), 0.1f, bobUpSpeed));
        }
        else if (bobDown)
        {
            gameObject.transform.position = Vector3.MoveTowards(transform.position, downVec, Time.deltaTime * bobDownSpeed * Mathf.Clamp((transform.position.y - upVec[1]), 0.1f, bobDownSpeed));
        }

        if (gameObject.transform.position.y >= upVec[1] - 0.02f)
        {
            bobDown = true;
            bobUp = false;
        }

        if (gameObject.transform.position.y <= downVec[1] + 0.02f)
        {
            bobUp = true;
            bobDown = false;
        }
    }
}
