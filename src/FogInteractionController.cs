/*
 * Removes fog tiles at each point where the player's collider touches this tilemap, and steps 2D
 * physics by hand every frame.
 */
using UnityEngine.Tilemaps;
using UnityEngine;

public class FogInteractionController : MonoBehaviour
{
    public GameObject playerCollider;
    private Tilemap fogTilemap;
    private Color mistAlpha;
    private Color exitMistAlpha;
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<TilemapRenderer>().enabled = true;
        fogTilemap = GetComponent<Tilemap>();
        mistAlpha = new Color(1f, 1f, 1f, 0.5f);
        exitMistAlpha = new Color(1f, 1f, 1f, 1f);

    }


    private void OnCollisionStay2D(Collision2D collision)
    {
        Vector3 hitPoint = Vector3.zero;

        if (fogTilemap != null && playerCollider == collision.gameObject)
        {
            foreach (ContactPoint2D point in collision.contacts)
            {
                // Each contact point is shifted slightly along its normal so that a point lying on
                // a cell boundary resolves to a single cell.
                hitPoint = point.point - 0.01f * point.normal;
                fogTilemap.SetTile(fogTilemap.WorldToCell(hitPoint), null);
            }
        }
    }

    void Update()
    {
        // Steps the 2D physics scene by the frame's elapsed time, so collision callbacks such as
        // the one above run once per rendered frame.
        Physics2D.Simulate(Time.deltaTime);
    }
}
