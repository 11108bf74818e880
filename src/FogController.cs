/*
 * Moves a fog bank along fogDirection at fogSpeed and wraps it around a 30 by 14 unit window
 * centred on the camera, so a fixed set of banks keeps covering the view as the camera moves.
 */
using UnityEngine;

public class FogController : MonoBehaviour
{
    public float fogSpeed;
    public Vector3 fogDirection;
    public Transform cameraLoc;

    // Update is called once per frame
    void Update()
    {
        transform.position = Vector3.MoveTowards(transform.position, transform.position + fogDirection, Time.deltaTime * fogSpeed);

        if (transform.position.x > cameraLoc.position.x + 15f)
        {
            // Shifting by the full 30-unit width puts a bank that leaves one side back in at the
            // opposite side.
            transform.position = new Vector3(transform.position.x - 30f, transform.position.y, 0f);
        }
        if (transform.position.x < cameraLoc.position.x - 15f)
        {
            transform.position = new Vector3(transform.position.x + 30f, transform.position.y, 0f);
        }

        if (transform.position.y > cameraLoc.position.y + 7f)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y - 14f, 0f);
        }
        if (transform.position.y < cameraLoc.position.y - 7f)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y + 14f, 0f);
        }
    }
}
