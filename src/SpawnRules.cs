/*
 * Collects the cells of this object's Tilemap that hold a tile into availableTiles, then
 * deactivates the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SpawnRules : MonoBehaviour
{
    public List<string> whoCanSpawnHere;
    public Tilemap thisTileMap;
    public List<Vector3Int> availableTiles;

    private void Awake()
    {
        // Each stored cell is shifted by (1,1,0), so a tile at cell (2,-3,0) is listed as
        // (3,-2,0).
        var cell_offset = new Vector3Int(1, 1, 0);
        thisTileMap = GetComponent<Tilemap>();

        foreach (var posIndex in thisTileMap.cellBounds.allPositionsWithin)
        {
            var pos = posIndex;
            if (thisTileMap.HasTile(pos))
            {
                // Offset each occupied cell before storing it
                availableTiles.Add(pos + cell_offset);
            }
        }
        gameObject.SetActive(false);
    }
}
