/*
 * Replaces every tileA cell with tileB on this object's Tilemap at Start.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class SwapTilemap : MonoBehaviour
{
    public TileBase tileA;
    public TileBase tileB;

    private void Start()
    {        
        GetComponent<Tilemap>().SwapTile(tileA, tileB);
    }
    
}
