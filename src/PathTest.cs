/*
 * Checks which of a tile's eight neighbours can be reached without crossing a collider. FindPath
 * has an empty body, so only GetFreeSurroundingTiles does any work.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class PathTest : MonoBehaviour
{
    private List<Vector2Int> surroundingTiles = new List<Vector2Int>();
    private List<Vector2Int> directionTest1 = new List<Vector2Int>()
    {
        Vector2Int.up,
        Vector2Int.right,
        Vector2Int.down,
        Vector2Int.left,
        Vector2Int.up + Vector2Int.right,
        Vector2Int.right + Vector2Int.down,
        Vector2Int.down + Vector2Int.left,
        Vector2Int.left + Vector2Int.up
    };
    public void FindPath (EntityStats entityStats, Vector3 characterPos, Vector2 mouseClickPos, bool isFlying, bool pixel64, List<string> avoidanceTiles, List<Tilemap> avoidanceTilemaps, int capAttempts = 0, Vector2Int exceptionPos = default(Vector2Int))
    {

    }

    /// <summary>
    /// Linecasts from the tile to each neighbour on the useMask layers and keeps the neighbours
    /// whose line hits nothing. Tile coordinates are used directly as world points. For (2,3), the
    /// neighbour (3,4) is kept if the segment between them is clear.
    /// </summary>
    private List<Vector2Int> GetFreeSurroundingTiles (Vector2Int startingTile, int useMask)
    {
        List<Vector2Int> allowableTiles = new List<Vector2Int>();

        for (int i=0; i< 8; i++)
        {
            if (Physics2D.Linecast((Vector2)startingTile, (Vector2)(startingTile + directionTest1[i]), useMask).collider == null)
                allowableTiles.Add(startingTile + directionTest1[i]);
        }

        return allowableTiles;
    }
}
