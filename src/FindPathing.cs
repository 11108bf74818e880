/*
 * Finds tile paths for an entity on an integer grid with a Dijkstra-style search that always
 * expands the cheapest open tile. Neighbours come from GetFreeSurroundingTiles, which linecasts
 * against the layer mask chosen by GetEntityMask and filters through IsThisTilePermitted. As a
 * side effect it records tile penalties in the shared extraCost dictionary, which CostVia and the
 * expansion loops then add to path costs. FindPath routes to one clicked point and writes the
 * result into closedList, while FindAllPaths returns the cheapest path found to every reached
 * tile. Both first call GatherAllowedTiles to rebuild the per-tilemap offset lists and reset
 * extraCost, so these fields describe only the latest search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Tilemaps;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class FindPathing : MonoBehaviour
{
    public GameObject testPrefab;

    /// <summary>
    /// Tile names that make a tile costly in GatherExtraTileCost; FindPath replaces this list with
    /// its avoidanceTiles argument on every call.
    /// </summary>
    public List<string> myAvoidanceTiles = new List<string>();

    /// <summary>
    /// closedList receives FindPath's result, ordered from the character's tile to the target tile;
    /// it is cleared at the start of each FindPath call.
    /// </summary>
    public List<Vector2> closedList, openList;
    public List<int> openListG, openListH, openListF;
    public List<Vector2> oldList;
    public List<Vector2> toRemove = new List<Vector2>();
    int tempX, tempY;
    Vector2Int clickPoint2D, destinationSquare;
    Vector3 currentSquare, startingSquare;
    Vector2Int startingSquare2D;
    int useMask;
    int flyMask;
    int walkMask;
    int heroWalkMask, heroFlyMask;
    int flyNoMonstersMask, walkNoMonstersMask;
    bool retryOnce;
    int retryCount;
    int oldRetryCount;
    public bool secondaryBlocked;
    public SceneController sceneController;
    public GameObject bigEnemy;
    public TileBase isThereATile;
    public List<Tilemap> refusalTiles = new List<Tilemap>();
    List<Vector2Int> directionTest, directionTest1, directionTest2;

    public HashSet<Vector2Int> halfBlockerHashSet = new HashSet<Vector2Int>();

    public HashSet<Vector2Int> secondhalfBlockerHashSet = new HashSet<Vector2Int>();

    public List<Vector2Int> tempList = new List<Vector2Int>();

    int listParser;
    int listParserChanged;
    int lowestFScore;

    /// <summary>
    /// Penalty per tile, filled lazily by GatherExtraTileCost as each tile is first offered as a
    /// neighbour. It is assigned rather than summed, so a tile flagged by several sources still
    /// costs 5 extra. Each search replaces the dictionary.
    /// </summary>
    private Dictionary<Vector2Int, int> extraCost = new Dictionary<Vector2Int, int>();

    float testTrueDistance;
    int timeOut;
    public int timeOutLimit = 40;

    int chosenF;
    int reverseI;
    RaycastHit2D hit;
    Vector2 placeHolderVector2 = new Vector2(10000, 10000);

    Vector2Int currentSquare2D;
    Vector2Int secondarySquare2D;

    List<bool> startedInWards = new List<bool>();

    bool avoidTile = true;
    bool requirementAllowsMove = true;
    int timesRun;

    public bool failed;

    Vector2Int testedSquare = new Vector2Int(0,0);
    Vector2Int testedSquare2 = new Vector2Int(0, 0);
    Vector3Int testedSquare3 = new Vector3Int(0, 0, 0);
    Vector3Int testedOffset = new Vector3Int(0, 0, 0);

    /// <summary>
    /// Offset of each tilemap, at the same index as its tilemap. Avoidance offsets line up with the
    /// avoidanceTilemaps argument, while adherence and refusal offsets line up with
    /// SceneController.sceneController.avoidanceTilemaps.
    /// </summary>
    public List<Vector3Int> tileMapAvoidanceTransform = new List<Vector3Int>();
    public List<Vector3Int> tileMapAdherenceTransform = new List<Vector3Int>();
    public List<Vector3Int> tileMapRefusalTransform = new List<Vector3Int>();

    /// <summary>
    /// A route from a start tile plus its accumulated cost. The searches keep one per reached tile
    /// and build a neighbour's route by copying the parent's PathInfo and extending it. For
    /// example, starting at (0,0) and calling AddTile((1,1)) gives the path [(0,0),(1,1)] with cost
    /// about 1.414.
    /// </summary>
    public class PathInfo
    {

        private List<Vector2Int> _path;
        private double _cost;

        public double cost
        {
            get
            {
                return _cost;
            }
        }

        public List<Vector2Int> path
        {
            get
            {
                return _path;
            }
        }

        public PathInfo(Vector2Int startingTile)
        {
            _path = new List<Vector2Int> { startingTile };
            _cost = 0;
        }

        /// <summary>
        /// Copies the tile list so that extending the copy leaves the parent tile's stored path
        /// unchanged.
        /// </summary>
        public PathInfo(PathInfo copyFrom)
        {
            _path = new List<Vector2Int>(copyFrom.path);
            _cost = copyFrom.cost;
        }

        public void AddTile(Vector2Int tile)
        {
            // The step cost is the Euclidean distance from the last tile, which is 1 for an
            // orthogonal step and about 1.414 for a diagonal one.
            AddTile(tile, (_path.Last() - tile).magnitude);
        }

        public void AddTile(Vector2Int tile, double cost)
        {
            _path.Add(tile);
            _cost += cost;
        }

        public void AddCost(double cost)
        {
            _cost += cost;
        }

        /// <summary>
        /// Returns what the cost would be if the tile were appended with a Euclidean step, without
        /// changing this path.
        /// </summary>
        public double CostTo(Vector2Int tile)
        {
            return _cost + (_path.Last() - tile).magnitude;
        }

    }

    public void ReEnable()
    {
        // Re-reads the static scene controller reference, as Awake does.
        sceneController = SceneController.sceneController;
    }

    void Awake()
    {
        sceneController = SceneController.sceneController;
        // Each mask is built from layer names. The walking masks add MinorObstructions, the hero
        // masks add HeroBlocker, and the NoMonsters masks add TransparentFX. GetEntityMask picks
        // one for each search.
        useMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates");
        flyMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates");
        walkMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "MinorObstructions");
        heroWalkMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "MinorObstructions", "HeroBlocker");
        heroFlyMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "HeroBlocker");
        flyNoMonstersMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "TransparentFX");
        walkNoMonstersMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "MinorObstructions", "TransparentFX");
        // GetFreeSurroundingTiles reads only the first eight entries: the four orthogonal steps,
        // then the four diagonals. This order is the order in which neighbours are offered.
        directionTest1 = new List<Vector2Int>{Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left, Vector2Int.up+Vector2Int.right,
            Vector2Int.right+Vector2Int.down, Vector2Int.down+Vector2Int.left, Vector2Int.left+Vector2Int.up, Vector2Int.left+Vector2Int.up,
        Vector2Int.down+Vector2Int.left, Vector2Int.right+Vector2Int.down, Vector2Int.up+Vector2Int.right, Vector2Int.up, Vector2Int.right,
        Vector2Int.down, Vector2Int.left};

        directionTest2 = new List<Vector2Int>{ Vector2Int.left, Vector2Int.down, Vector2Int.right, Vector2Int.up, Vector2Int.left+Vector2Int.up,
            Vector2Int.down+Vector2Int.left, Vector2Int.right+Vector2Int.down, Vector2Int.up+Vector2Int.right};
    }

    /// <summary>
    /// Outside combat, for an entity that is not townsfolk and when nearMode is off, the search
    /// first runs backwards from the clicked tile to the character with a limit of 50 expansions. A
    /// null result, meaning the reverse search did not run or hit its limit, falls back to a
    /// forward search with no limit. Example: a click at (2.6,-0.4) is rounded to tile (3,0).
    /// </summary>
    public void FindPath(bool testRun, EntityStats entityStats, Vector3 characterPos, Vector2 mouseClickPos, List<string> avoidanceTiles = null, List<Tilemap> avoidanceTilemaps = null, bool nearMode = false, int maxDeviation = 0, bool combatWeights = false, bool overrideExtraCost = false)
    {
        myAvoidanceTiles = avoidanceTiles;
        Vector2Int clickPoint2D = Vector2Int.RoundToInt(mouseClickPos);
        Vector2Int myCharacterPos = Vector2Int.RoundToInt(characterPos);
        closedList.Clear();

        extraCost = new Dictionary<Vector2Int, int>();

        GatherAllowedTiles(entityStats, avoidanceTilemaps);

        List<Vector2Int> reversedPath = null;

        if (!nearMode && !SceneController.sceneController.inCombat && !entityStats.entityController.isTownsfolk)
        {
            // With a tile limit of 50, InternalFindPath returns null after 50 expansions, and null
            // is what lets the forward search run.
            reversedPath = InternalFindPath(clickPoint2D, myCharacterPos, avoidanceTilemaps, entityStats, false, 50, combatWeights, overrideExtraCost);
        }

        if (reversedPath == null || SceneController.sceneController.inCombat)
        {
            foreach (Vector2Int tile in InternalFindPath(myCharacterPos, clickPoint2D, avoidanceTilemaps, entityStats, nearMode, combatWeights : combatWeights, overrideExtraCost : overrideExtraCost))
            {
                closedList.Add(tile);
            }
        }
        else
        {
            // An empty list means the reverse search timed out or ran out of open tiles. In that
            // case closedList stays empty and no forward search is tried.
            if (reversedPath.Count > 0)
            {
                print("Used reversed mode");
                if (nearMode)
                {
                    reversedPath.RemoveAt(0);
                }
                // The reverse search's path starts at the clicked tile, so reversing it puts the
                // character's tile first, matching the order of a forward result.
                reversedPath.Reverse();
                foreach (var tile in reversedPath)
                {
                    closedList.Add(tile);
                }
            }
            else
            {
                print("Reverse Failed");
            }
        }
    }

    /// <summary>
    /// Keeps a neighbour when a linecast from the tile to it hits no collider on the given mask and
    /// IsThisTilePermitted accepts it. It also records any extra cost for each kept tile, so
    /// extraCost must be fresh before the search begins.
    /// </summary>
    public List<Vector2Int> GetFreeSurroundingTiles(Vector2Int startingTile, EntityStats entityStats, int myMask, List<Tilemap> avoidanceTilemaps = null)
    {
        List<Vector2Int> allFreeTiles = new List<Vector2Int>();
        for (int i = 0; i < 8; i++)
        {
            if (Physics2D.Linecast(startingTile, startingTile + directionTest1[i], myMask).collider == null && IsThisTilePermitted(startingTile + directionTest1[i], entityStats))
            {
                GatherExtraTileCost(entityStats, startingTile + directionTest1[i], avoidanceTilemaps);
                allFreeTiles.Add(startingTile + directionTest1[i]);
            }
        }
        return allFreeTiles;
    }

    /// <summary>
    /// Adherence takes precedence. When the entity has adherence tiles, a tile is allowed only if
    /// some tilemap holds, at that cell, a tile named in adherenceTiles, and refusal is never
    /// checked. Otherwise any refused tile name blocks it. The cell is the tile minus (1,1) minus
    /// the tilemap offset: tile (5,3) with offset (2,0,0) gives cell (2,2,0).
    /// </summary>
    private bool IsThisTilePermitted(Vector2Int tileToCheck, EntityStats entityStats)
    {
        if (tileMapAdherenceTransform.Count > 0)
        {
            bool exitFix = false;
            for (int tileMapCounter = 0; tileMapCounter < SceneController.sceneController.avoidanceTilemaps.Count; tileMapCounter++)
            {
                isThereATile = SceneController.sceneController.avoidanceTilemaps[tileMapCounter].GetTile((Vector3Int)(tileToCheck - Vector2Int.one) - tileMapAdherenceTransform[tileMapCounter]);
                if (isThereATile && entityStats.entityController.adherenceTiles.Contains(isThereATile.name))
                {
                    exitFix = true;
                }
            }

            return exitFix;
        }

        if (tileMapRefusalTransform.Count > 0)
        {
            for (int tileMapCounter = 0; tileMapCounter < SceneController.sceneController.avoidanceTilemaps.Count; tileMapCounter++)
            {
                isThereATile = SceneController.sceneController.avoidanceTilemaps[tileMapCounter].GetTile((Vector3Int)(tileToCheck - Vector2Int.one) - tileMapRefusalTransform[tileMapCounter]);
                if (isThereATile && entityStats.entityController.refusalTiles.Contains(isThereATile.name))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Picks the walking or flying mask, using the TransparentFX variant for monsters. In combat,
    /// or on the object named "Player", the choice is replaced by a hero mask that includes
    /// HeroBlocker; only the walking hero mask also includes MinorObstructions.
    /// </summary>
    private int GetEntityMask(EntityStats myStats)
    {
        int selectedMask = -1;

        if (myStats.isFlying)
        {
            if (myStats != null && myStats.isMonster)
            {
                selectedMask = flyNoMonstersMask;
            }
            else
            {
                selectedMask = flyMask;
            }
        }
        else
        {
            if (myStats.isMonster)
            {
                selectedMask = walkNoMonstersMask;
            }
            else
            {
                selectedMask = walkMask;
            }
        }

        if (SceneController.sceneController.inCombat || this.gameObject.name == "Player")
        {
            selectedMask = heroWalkMask;

            if (myStats.isFlying)
            {
                selectedMask = heroFlyMask;
            }
        }

        return selectedMask;
    }

    /// <summary>
    /// Rebuilds the three offset lists that IsThisTilePermitted and GatherExtraTileCost index by
    /// tilemap position, so it must run before any neighbours are gathered. Each offset is the
    /// floor of the tilemap's local position plus its parent's, or its grandparent's for the listed
    /// names. For example, a parent at (3.5,-1.2) and a tilemap at (0,0) give (3,-2). It returns
    /// its argument unchanged.
    /// </summary>
    private List<Tilemap> GatherAllowedTiles(EntityStats entityStats, List<Tilemap> avoidanceTilemaps)
    {
        tileMapAvoidanceTransform.Clear();
        tileMapAdherenceTransform.Clear();
        tileMapRefusalTransform.Clear();

        if (avoidanceTilemaps != null)
        {
            for (int tileMapCounter = 0; tileMapCounter < avoidanceTilemaps.Count; tileMapCounter++)
            {
                if (!avoidanceTilemaps[tileMapCounter].name.Contains("water"))
                {
                    tileMapAvoidanceTransform.Add(Vector3Int.FloorToInt(avoidanceTilemaps[tileMapCounter].transform.parent.transform.localPosition + avoidanceTilemaps[tileMapCounter].transform.localPosition));
                }
                else //For shadow movers
                {
                    tileMapAvoidanceTransform.Add(Vector3Int.FloorToInt(avoidanceTilemaps[tileMapCounter].transform.parent.transform.parent.transform.localPosition + avoidanceTilemaps[tileMapCounter].transform.localPosition));
                }
            }
        }

        if (entityStats != null && entityStats.entityController.adherenceTiles.Count > 0)
        {
            for (int tileMapCounter = 0; tileMapCounter < SceneController.sceneController.avoidanceTilemaps.Count; tileMapCounter++)
            {
                if (!SceneController.sceneController.avoidanceTilemaps[tileMapCounter].name.Contains("Water"))
                {
                    tileMapAdherenceTransform.Add(Vector3Int.FloorToInt(SceneController.sceneController.avoidanceTilemaps[tileMapCounter].transform.parent.transform.localPosition + SceneController.sceneController.avoidanceTilemaps[tileMapCounter].transform.localPosition));
                }
                else//For shadow movers
                {
                    tileMapAdherenceTransform.Add(Vector3Int.FloorToInt(SceneController.sceneController.avoidanceTilemaps[tileMapCounter].transform.parent.transform.parent.transform.localPosition + SceneController.sceneController.avoidanceTilemaps[tileMapCounter].transform.localPosition));
                }
            }
        }

        if (entityStats != null && entityStats.entityController.refusalTiles.Count > 0)
        {
            for (int tileMapCounter = 0; tileMapCounter < SceneController.sceneController.avoidanceTilemaps.Count; tileMapCounter++)
            {
                if (!SceneController.sceneController.avoidanceTilemaps[tileMapCounter].name.Contains("Water"))
                {
                    tileMapRefusalTransform.Add(Vector3Int.FloorToInt(SceneController.sceneController.avoidanceTilemaps[tileMapCounter].transform.parent.transform.localPosition + SceneController.sceneController.avoidanceTilemaps[tileMapCounter].transform.localPosition));
                }
                else//For shadow movers
                {
                    tileMapRefusalTransform.Add(Vector3Int.FloorToInt(SceneController.sceneController.avoidanceTilemaps[tileMapCounter].transform.parent.transform.parent.transform.localPosition + SceneController.sceneController.avoidanceTilemaps[tileMapCounter].transform.localPosition));
                }
            }
        }

        return avoidanceTilemaps;
    }

    private void GatherExtraTileCost(EntityStats entityStats, Vector2Int tileToCheck, List<Tilemap> avoidanceTilemaps)
    {
        // Ward tilemaps are read at the tile itself with no offset. Poison and Fire wards always
        // cost extra; other ward types cost extra only when listed in the entity's avoidanceTypes.
        for (int wardCounter = 0; wardCounter < Tracker.ST.wardMasterController.allWards.Count; wardCounter++)
        {
            if (Tracker.ST.wardMasterController.allWards[wardCounter].GetTile((Vector3Int)tileToCheck) != null)
            {
                string wardType = Tracker.ST.wardMasterController.wardControllers[wardCounter].m_WardType.ToString();
                if (entityStats.entityController.avoidanceTypes.Contains(wardType) || wardType == "Poison" || wardType == "Fire")
                {
                    extraCost[tileToCheck] = 5;
                }
            }
        }

        // Avoidance penalties are applied only while each tilemap still has a matching offset at
        // the same index.
        if (tileMapAvoidanceTransform.Count > 0 && avoidanceTilemaps.Count == tileMapAvoidanceTransform.Count)
        {
            for (int tileMapCounter = 0; tileMapCounter < avoidanceTilemaps.Count; tileMapCounter++)
            {
                if (avoidanceTilemaps[tileMapCounter] != null)
                {
                    Vector3Int offSet = tileMapAvoidanceTransform[tileMapCounter];

                    isThereATile = avoidanceTilemaps[tileMapCounter].GetTile((Vector3Int)(tileToCheck - Vector2Int.one) - tileMapAvoidanceTransform[tileMapCounter]);
                    if (isThereATile && myAvoidanceTiles.Contains(isThereATile.name))
                    {
                        extraCost[tileToCheck] = 5;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A linear scan that returns the item with the smallest key and keeps the earliest one on
    /// ties; an empty sequence yields default(T). Because the searches call it on openTiles for
    /// every expansion, each expansion costs time in proportion to the size of the open set.
    /// </summary>
    static T myMin<T>(IEnumerable<T> list, Func<T, IComparable> function)
    {
        T best = default(T);
        IComparable bestSoFar = null;
        foreach (var item in list)
        {
            IComparable value = function(item);
            if (bestSoFar == null || value.CompareTo(bestSoFar) < 0)
            {
                bestSoFar = value;
                best = item;
            }
        }
        return best;
    }

    /// <summary>
    /// Predicts the cost a neighbour would get through fromPath, mirroring what the expansion loops
    /// add when they really extend the path. With combatWeights, every step costs 1 and a diagonal
    /// step adds 0.01, so from cost 2 a diagonal step gives 3.01 and straight moves win among equal
    /// step counts. Otherwise the step costs its Euclidean length. In both cases any extraCost is
    /// added unless overrideExtraCost is set.
    /// </summary>
    private double CostVia(PathInfo fromPath, Vector2Int fromTile, Vector2Int toTile, bool combatWeights, bool overrideExtraCost)
    {
        double total = fromPath.cost;
        if (combatWeights)
        {
            total += 1.0;
            if ((toTile - fromTile).magnitude > 1)
            {
                total += 0.01;
            }
        }
        else
        {
            total += (fromPath.path.Last() - toTile).magnitude;
        }
        if (!overrideExtraCost && extraCost.ContainsKey(toTile))
        {
            total += extraCost[toTile];
        }
        return total;
    }

    /// <summary>
    /// Returns the stored path once endTile is chosen for expansion. In nearMode it instead returns
    /// the path to the first expanded tile within 1.5 of endTile. It returns null once tileLimit
    /// expansions are used, and a tileLimit below zero disables that limit. It returns an empty
    /// list after more than 1000 ms of wall-clock time or when no open tiles remain.
    /// </summary>
    private List<Vector2Int> InternalFindPath(Vector2Int startingTile, Vector2Int endTile, List<Tilemap> avoidanceTilemaps, EntityStats entityStats, bool nearMode, int tileLimit=-1, bool combatWeights = false, bool overrideExtraCost = false)
    {
        long unixTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();

        int entityMask = GetEntityMask(entityStats);

        HashSet<Vector2Int> closedTiles = new HashSet<Vector2Int>();
        Dictionary<Vector2Int, PathInfo> paths = new Dictionary<Vector2Int, PathInfo>();
        HashSet<Vector2Int> openTiles = new HashSet<Vector2Int>();
        paths.Add(startingTile, new PathInfo(startingTile));

        Vector2Int currentTile = startingTile;
        int tiles = 0;
        while (!currentTile.Equals(endTile))
        {
            if (nearMode)
            {
                // The 1.5 threshold admits diagonal neighbours at about 1.414 but not tiles two
                // steps away at a distance of 2.
                if ((currentTile - endTile).magnitude < 1.5)
                {
                    return paths[currentTile].path;
                }
            }

            // The limit is checked before the counter rises, so a tileLimit of 50 allows exactly
            // 50 expansions before null is returned.
            if (tileLimit >= 0 && tileLimit <= tiles)
            {
                return null;
            }

            tiles += 1;
            if (DateTimeOffset.Now.ToUnixTimeMilliseconds() - unixTime > 1000)
            {
                return new List<Vector2Int>();
            }
            foreach (Vector2Int surroundingTile in GetFreeSurroundingTiles(currentTile, entityStats, entityMask, avoidanceTilemaps))
            {
                if (closedTiles.Contains(surroundingTile))
                {
                    continue;
                }
                // Closed tiles are never reopened. Because the comparison is <=, a route with
                // equal cost replaces the stored one and puts the tile back in the open set.
                if (!paths.ContainsKey(surroundingTile) || CostVia(paths[currentTile], currentTile, surroundingTile, combatWeights, overrideExtraCost) <= paths[surroundingTile].cost)
                {
                    paths[surroundingTile] = new PathInfo(paths[currentTile]);
                    if (combatWeights) {
                        paths[surroundingTile].AddTile(surroundingTile, 1.0);
                        if ((surroundingTile - currentTile).magnitude > 1)
                        {
                            paths[surroundingTile].AddCost(0.01);
                        }
                    }
                    else
                    {
                        paths[surroundingTile].AddTile(surroundingTile);
                    }
                    if (!overrideExtraCost && extraCost.ContainsKey(surroundingTile))
                    {
                        paths[surroundingTile].AddCost(extraCost[surroundingTile]);
                    }
                    openTiles.Add(surroundingTile);
                }             
            }
            // The start tile is never added to openTiles, so removing it there is harmless; later
            // tiles leave the open set as they are closed.
            closedTiles.Add(currentTile);
            openTiles.Remove(currentTile);
            // An empty open set means every reachable tile has been closed without reaching
            // endTile.
            if (openTiles.Count == 0)
            {
                return new List<Vector2Int>();
            }
            // Penalties are already part of each stored cost, so tiles with extraCost are expanded
            // later than their plain neighbours.
            currentTile = myMin(openTiles, tile => paths[tile].cost);
        }
        return paths[endTile].path;
    }

    /// <summary>
    /// Runs the same expansion as InternalFindPath but without a target, and returns every reached
    /// tile with the cheapest path found for it. The search stops when the open set empties, after
    /// 2000 ms (logging an error), or once every tile in stopAfter has been expanded. Tiles that
    /// were reached but not yet expanded when it stops may still hold a cost above their lowest.
    /// </summary>
    public Dictionary<Vector2Int, PathInfo> FindAllPaths(EntityStats entityStats, Vector2Int startTile, List<Tilemap> avoidanceTilemaps, bool combatWeights = false, bool overrideExtraCost = false, HashSet<Vector2Int> stopAfter = null)
    {
        GatherAllowedTiles(entityStats, avoidanceTilemaps);

        extraCost = new Dictionary<Vector2Int, int>();

        long unixTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();

        int entityMask = GetEntityMask(entityStats);

        HashSet<Vector2Int> closedTiles = new HashSet<Vector2Int>();
        Dictionary<Vector2Int, PathInfo> paths = new Dictionary<Vector2Int, PathInfo>();
        HashSet<Vector2Int> openTiles = new HashSet<Vector2Int>();
        paths.Add(startTile, new PathInfo(startTile));

        Vector2Int currentTile = startTile;
        int tiles = 0;
        while (true)
        {
            // stopAfter is checked as each tile is picked for expansion, and matching tiles are
            // removed from the caller's own set, which is therefore left emptied.
            if (stopAfter != null && stopAfter.Contains(currentTile))
            {
                stopAfter.Remove(currentTile);
                if (stopAfter.Count == 0)
                {
                    return paths;
                }
            }

            tiles += 1;
            if (DateTimeOffset.Now.ToUnixTimeMilliseconds() - unixTime > 2000)
            {
                Debug.LogError("Pathfinding Timed Out - Still Searching After 2 Seconds: " + this.gameObject.name + " (Returning Found Paths)");
                return paths;
            }
            foreach (Vector2Int surroundingTile in GetFreeSurroundingTiles(currentTile, entityStats, entityMask, avoidanceTilemaps))
            {
                if (closedTiles.Contains(surroundingTile))
                {
                    continue;
                }
                if (!paths.ContainsKey(surroundingTile) || CostVia(paths[currentTile], currentTile, surroundingTile, combatWeights, overrideExtraCost) <= paths[surroundingTile].cost)
                {
                    paths[surroundingTile] = new PathInfo(paths[currentTile]);
                    if (combatWeights)
                    {
                        paths[surroundingTile].AddTile(surroundingTile, 1.0);
                        if ((surroundingTile - currentTile).magnitude > 1)
                        {
                            paths[surroundingTile].AddCost(0.01);
                        }
                    }
                    else
                    {
                        paths[surroundingTile].AddTile(surroundingTile);
                    }
                    if (!overrideExtraCost && extraCost.ContainsKey(surroundingTile))
                    {
                        paths[surroundingTile].AddCost(extraCost[surroundingTile]);
                    }
                    openTiles.Add(surroundingTile);
                }
            }
            closedTiles.Add(currentTile);
            openTiles.Remove(currentTile);
            if (openTiles.Count == 0)
            {
                return paths;
            }
            currentTile = myMin(openTiles, tile => paths[tile].cost);
        }
    }
}
