/*
 * Removes a room's hiding blocker at startup if the player already stands in that room. The
 * tilemap is drawn first. Then a short ray from the player on the "Holding" layer is checked
 * against this room's collider.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class HideArea : MonoBehaviour {
    public GameObject thePlayer;
    public TilemapCollider2D thisRoomCollider;
    public int useMask;
    public TilemapRenderer thisTilemapRenderer;
    void Start() {
        thisTilemapRenderer.enabled = true;
        useMask = LayerMask.GetMask("Holding");
        thePlayer = Tracker.ST.player;
        var playerLocation = new Vector2(thePlayer.transform.position.x, thePlayer.transform.position.y);
        var playerFeet = new Vector3(0f,0f,-1f);
        var hit = Physics2D.Raycast(thePlayer.transform.position, playerFeet, 1f, useMask);
        // On a match, the blocker is removed from roomBlockers before being destroyed, so the list
        // holds no destroyed object.
        if (hit.collider == thisRoomCollider) {
            SceneController.sceneController.roomBlockers.Remove(gameObject);
            Destroy(gameObject);
        }
    }
}
