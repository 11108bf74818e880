/*
 * Static helpers shared across the game, reaching scene state through the Tracker.ST and
 * SceneController.sceneController singletons. Item creation starts in GenerateStringItems, which
 * parses slash-separated item strings and hands random entries to GenerateItem. Both can add
 * enchantments through FindEnchantedAttributeModifier and set sprites through the ring, necklace
 * and stash pickers. DamageProcessor applies resistances, and CalcualteHPLoss and CalcualteMPLoss
 * drain temporary pools on status effects and worn gear before real points. Awake must fill
 * surroundingTiles before the tile-neighbour lookups run, and strCut is static scratch written by
 * both GenerateStringItems and CalculateSpritePosition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using UnityEngine.SceneManagement;
using System.Globalization;
using System.IO;

/// <summary>
/// Every member is static or const. Deriving from MonoBehaviour gives this static code direct
/// access to Instantiate, Destroy and print without needing a component instance.
/// </summary>
public class GF : MonoBehaviour
{
    public static GF GlobalFunctionsInstance;
    /// <summary>
    /// Written by AddWeakItem. GenerateItem declares a local of the same name, which hides this
    /// field inside that method.
    /// </summary>
    public static ItemBase newItemBase = new ItemBase(); //Only used for specific item generation. For random generation, use a local version
    /// <summary>
    /// GetRandomMetal compares its 0–100 roll against indices 1 and 2 only. A roll above 90 selects
    /// metal index 1, and a roll above 98 selects index 2.
    /// </summary>
    public static List<float> metalChances = new List<float> { 70, 90, 98 }; //3 tiered system. Add as needed
    /// <summary>
    /// Indexed by the result of GetRandomMetal, which clamps to Count - 1. With two entries, any
    /// roll above 90 yields Silver.
    /// </summary>
    public static List<string> availableMetals = new List<string> { "Iron", "Silver" }; //Descending order - start with all being iron. Placeholder for ore in future

    /// <summary>
    /// A 36-character alphabet that GenerateDynamicName samples uniformly, four characters per
    /// name.
    /// </summary>
    private const string glyphs = "abcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>
    /// The nine offsets of a tile and its eight neighbours, filled by Awake. Index 0 is the tile
    /// itself, which GetNearestTile and GetAdjacentTiles skip when allowThisSpot is false.
    /// </summary>
    public static List<Vector3> surroundingTiles = new List<Vector3>();
    /// <summary>
    /// Static scratch values. CalculateSpritePosition writes strToCut, strCut and animationNumber,
    /// and GenerateStringItems also writes strCut, so a value left by one call is overwritten by
    /// the next.
    /// </summary>
    public static string strToCut = "";
    public static string[] strCut;
    public static int animationNumber;


    /// <summary>
    /// Invariant culture used by FixTime's ParseExact calls, so month numbers and AM/PM designators
    /// are read the same way under every system locale.
    /// </summary>
    public static CultureInfo provider = CultureInfo.InvariantCulture;

    /// <summary>
    /// Clears the list before adding, so repeated calls always leave exactly nine entries. The
    /// order is: centre, then the row above from left to right, then left and right on the same
    /// row, then the row below from left to right.
    /// </summary>
    public static void Awake()
    {
        surroundingTiles.Clear();
        surroundingTiles.Add(new Vector3(0, 0, 0));
        surroundingTiles.Add(new Vector3(-1, 1, 0));
        surroundingTiles.Add(new Vector3(0, 1, 0));
        surroundingTiles.Add(new Vector3(1, 1, 0));
        surroundingTiles.Add(new Vector3(-1, 0, 0));
        surroundingTiles.Add(new Vector3(1, 0, 0));
        surroundingTiles.Add(new Vector3(-1, -1, 0));
        surroundingTiles.Add(new Vector3(0, -1, 0));
        surroundingTiles.Add(new Vector3(1, -1, 0));

    }
    /// <summary>
    /// Sum of the absolute axis differences. From (1,2) to (4,0) this gives 3 + 2 = 5.
    /// </summary>
    public static int ManhattanDistance2D(Vector2Int a, Vector2Int b)
    {
        return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
    }
    public static int ManhattanDistance3D(Vector3Int a, Vector3Int b)
    {
        return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y) + Mathf.Abs(a.z - b.z);
    }
    /// <summary>
    /// dx + dy - min(dx, dy) equals the larger of dx and dy, which is the step count when diagonal
    /// steps cost the same as straight ones. The argument order is x1, x2, y1, y2. From (0,0) to
    /// (3,5), dx = 3 and dy = 5, so the result is 5.
    /// </summary>
    public static int CalculateChebyshevDistance(int x1, int x2, int y1, int y2)
    {
        var dx = Mathf.Abs(x2 - x1);
        var dy = Mathf.Abs(y2 - y1);
        return dx + dy - Mathf.Min(dx, dy);
    }
    public static void AddMessage(string messageToAdd)
    {
        // Clones the message template at the position of the first child of the last message
        // already in messageHolder. The holder must therefore already contain at least one message
        // that has a child. The new text then becomes the holder's last child.
        GameObject newObj = Instantiate(Tracker.ST.messageQueuer.messageTemplate.gameObject, Tracker.ST.messageQueuer.messageHolder.GetChild(Tracker.ST.messageQueuer.messageHolder.childCount - 1).GetChild(0).transform.position, Quaternion.identity); //create the new object
        newObj.transform.SetParent(Tracker.ST.messageQueuer.messageHolder); //put it in the correct parent
        // SetParent keeps world scale by default, so the local scale is reset to 1 to stop the
        // holder's scale from carrying over.
        newObj.transform.localScale = new Vector3(1f, 1f, 1f);
        newObj.GetComponent<Text>().text = messageToAdd;
        newObj.SetActive(true);


    }
    /// <summary>
    /// Returns tile positions in a counter-clockwise square spiral around (positionX, positionY),
    /// each step asking NextDirection for the offset after the previous one. Ring k holds 8k tiles,
    /// so count sums 8 + 16 + ... over moveLimit + moveCountOffset rings. moveLimit 2 gives 8 + 16
    /// = 24 tiles plus the centre. A moveLimit of 0 or less returns an empty list even when
    /// moveCountOffset is positive.
    /// </summary>
    public static List<Vector2> GetSpiralNum(int moveLimit, float positionX, float positionY, int moveCountOffset = 0, bool trimEnds = true, bool addLastSpiralHalf = false)
    {
        print("Spiral move limit: " + moveLimit);
        List<Vector2> chosenDirections = new List<Vector2>();
        Vector2 centerOffset = new Vector2(positionX, positionY);

        if (moveLimit <= 0)
        {
            return chosenDirections;
        }

        chosenDirections.Add(new Vector2(0, 0));

        int count = 0;
        int baseMoveAmount = 0;
        // When this loop ends, baseMoveAmount is 8 times the ring count, which is the size of the
        // outermost ring. addLastSpiralHalf reuses that value.
        for (int i = 0; i < moveLimit + moveCountOffset; i++)
        {
            baseMoveAmount += 8;
            count += baseMoveAmount;
        }

        // Extends into the next ring by baseMoveAmount - 1 tiles. With one ring, count becomes 8 +
        // 7 = 15.
        if (addLastSpiralHalf)
        {
            count += baseMoveAmount - 1;
        }

        // Each pass appends the next raw offset, computed from entry i, before entry i is shifted
        // by the centre. This keeps NextDirection working on offsets relative to (0,0). The loop
        // appends count + 1 entries; the last one is never shifted and is removed below, leaving
        // the centre plus count tiles.
        for (int i = 0; i < count + 1; i++)
        {
            chosenDirections.Add(NextDirection(chosenDirections[i].x, chosenDirections[i].y));
            chosenDirections[i] += centerOffset;
        }
        chosenDirections.RemoveAt(chosenDirections.Count - 1);

        count = 0;
        baseMoveAmount = 0;

        // trimEnds drops only the centre tile at index 0, so one ring yields just the eight
        // neighbours.
        if (trimEnds)
        {
            chosenDirections.RemoveAt(0);
        }

        return chosenDirections;
    }

    /// <summary>
    /// nearbyTriggers and nearbyTriggerController are read as parallel lists: a name match at index
    /// i returns the controller at the same index. The first match wins, and no match returns null.
    /// </summary>
    public static TriggerController GetTriggerByName(string triggerName)
    {
        for (int i = 0; i < SceneController.sceneController.nearbyTriggers.Count; i++)
        {
            if (SceneController.sceneController.nearbyTriggers[i].name == triggerName)
            {
                return SceneController.sceneController.nearbyTriggerController[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Takes the current spiral offset and returns the next one, using the angle from the origin
    /// measured in half-turns (atan2 / pi, range -1 to 1). The lower quadrant steps right, the
    /// upper steps left, the right steps up and the left steps down. From (0,0) the walk runs
    /// (1,0), (1,1), (0,1), (-1,1), (-1,0), (-1,-1), (0,-1), (1,-1), and then (2,-1) opens the next
    /// ring.
    /// </summary>
    public static Vector2 NextDirection(float x, float y)
    {
        if (x == 0 && y == 0)
        {
            return new Vector2(1f, 0f);
        }
        else
        {
            float rad = Mathf.Atan2(y, x);
            float angle = rad / Mathf.PI;
            // The boundary angles decide the corners. -0.25, as at (1,-1), falls in this branch
            // and steps right, which is how the walk moves out to the next ring. 0.25 goes to the
            // step-left branch, and 0.75 goes to the final step-down branch.
            if (angle >= -0.75f && angle <= -0.25f)
            {
                return new Vector2(x + 1, y);
            }
            else if (angle >= 0.25f && angle < 0.75f)
            {
                return new Vector2(x - 1, y);
            }
            else if (angle > -0.25 && angle < 0.25f)
            {
                return new Vector2(x, y + 1);
            }
            else
            {
                return new Vector2(x, y - 1);
            }
        }
    }


    /// <summary>
    /// Refills controllerMoveList with inputMoveList followed by pos, so the walk finishes back on
    /// the starting position. Its outward effects are the refilled list, MoveX set to 1 on the
    /// animator, and the player's flipXTicker set to -0.1. The caller receives the first waypoint.
    /// </summary>
    public static Vector3 ActivateWandering(List<Vector2> controllerMoveList, List<Vector2> inputMoveList, int walkCounter, Animator anim, Vector3 pos)
    {
        controllerMoveList.Clear();

        controllerMoveList.AddRange(inputMoveList);
        controllerMoveList.Add(pos); //This is so it always steps back into line with the player once finished

        walkCounter = controllerMoveList.Count - 1;

        anim.SetFloat("MoveX", 1);

        pos = controllerMoveList[walkCounter];

        Tracker.ST.playerController.flipXTicker = -.1f;
        print("Walk Counter: " + walkCounter);
        print("POS: " + pos);

        pos.z = -1f;

        return controllerMoveList[0];
    }


    /// <summary>
    /// Runs the shared test pather from startPos to endPos with this entity's avoidance tiles and
    /// tilemaps and with capAttempts. It reports success only when the resulting closed list is
    /// non-empty and its last entry equals endPos. It reads whatever testPather.closedList holds
    /// after this FindPath call.
    /// </summary>
    public static bool TestRun(bool testRun, Vector3 startPos, Vector2 endPos, EntityController eController, int capAttempts)
    {
        print("FindPath 4");
        Tracker.ST.testPather.FindPath(testRun, eController.entityStats, startPos, endPos, eController.avoidanceTiles, eController.avoidanceTilemaps, false, capAttempts, false, false);

        if (Tracker.ST.testPather.closedList.Count > 0 && Tracker.ST.testPather.closedList[Tracker.ST.testPather.closedList.Count - 1] == endPos)
        {
            return true;
        }
        else
        {
            return false;
        }

    }

    /// <summary>
    /// Cubic Bezier curve using the Bernstein weights (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2 and t^3,
    /// which always sum to 1. At t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125. t = 0
    /// returns p0 and t = 1 returns p3.
    /// </summary>
    public static Vector3 CubeBezier3(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float c0 = (1 - t) * (1 - t) * (1 - t);
        float c1 = (1 - t) * (1 - t) * t * 3;
        float c2 = (1 - t) * t * t * 3;
        float c3 = t * t * t;
        return c0 * p0 + c1 * p1 + c2 * p2 + c3 * p3;
    }
    /// <summary>
    /// Grows with the square root of lvl and is floored before clamping. Modifier 10 at lvl 4 gives
    /// floor(10 * 2) = 20, and at lvl 9 gives 30. At lvl 0 the value is 0, which is then raised to
    /// minClamp.
    /// </summary>
    public static int GetLevelingCurve(float modifier, int lvl, int minClamp, int maxClamp = 9999)
    {
        //Increases diminishingly for every level up - Use on defense for attack, and attack for defense
        return Mathf.Clamp((int)Mathf.Floor((modifier * Mathf.Sqrt(lvl))), minClamp, maxClamp);
    }
    /// <summary>
    /// Changes the pivot without moving the rect on screen, by shifting localPosition by the pivot
    /// change multiplied by the rect size. For a 100 x 50 rect whose pivot moves from (0.5,0.5) to
    /// (0,0), deltaPivot is (0.5,0.5) and localPosition moves by (-50,-25). A null rect is ignored.
    /// </summary>
    public static void SetPivot(RectTransform rectTransform, Vector2 pivot)
    {
        if (rectTransform == null) return;

        Vector2 size = rectTransform.rect.size;
        Vector2 deltaPivot = rectTransform.pivot - pivot;
        Vector3 deltaPosition = new Vector3(deltaPivot.x * size.x, deltaPivot.y * size.y);
        rectTransform.pivot = pivot;
        rectTransform.localPosition -= deltaPosition;
    }
    /// <summary>
    /// Shows the flash image in flashColor and holds it for 0.055 s. It then lowers alpha by 0.035
    /// every 0.01 s until the image's alpha reaches 0 or below, which takes 29 steps when starting
    /// from alpha 1. Finally it hides the image.
    /// </summary>
    public static IEnumerator ScreenFlash(Color flashColor)
    {
        Tracker.ST.uiController.screenFlash.gameObject.SetActive(true);
        Tracker.ST.uiController.screenFlash.color = flashColor;
        yield return new WaitForSeconds(.055f);
        while (Tracker.ST.uiController.screenFlash.color.a > 0)
        {
            flashColor.a -= .035f;
            Tracker.ST.uiController.screenFlash.color = flashColor;
            yield return new WaitForSeconds(.01f);
        }
        Tracker.ST.uiController.screenFlash.gameObject.SetActive(false);
    }
    public static List<GameObject> GenerateStringItems(List<string> itemsToGenerate)
    {
        if (itemsToGenerate == null)
        {
            return null;
        }
        GameObject itemObj = null;
        GameObject newObj = null;
        List<GameObject> generatedItems = new List<GameObject>();

        for (int i = 0; i < itemsToGenerate.Count; i++)
        {

            // Each string needs at least two slash-separated parts, because strCut[1] is read
            // next.
            strCut = itemsToGenerate[i].Split('/');

            string myString = strCut[0] + "/" + strCut[1]; //Category/Item

            GameObject checkForRandom = null;

            if (strCut[1] == "Random")
            {

                // A numeric category is used directly as the listOfDirectories index. A random
                // entry must have four parts: "3/Random/x/2" asks directory 3 for an item of tier
                // 2 or lower.
                if (int.TryParse(strCut[0], out int result))
                {
                    checkForRandom = GF.GenerateItem(int.Parse(strCut[3]), int.Parse(strCut[0]), "", new List<string>(), false);
                }
                else
                {
                    // A named category resolves only to a directory whose itemDirectory holds
                    // exactly that one folder. If none matches, checkForRandom stays null and the
                    // code falls through to loading a prefab literally named Random.
                    for (int j = 0; j < Tracker.ST.gameVariables.listOfDirectories.Count; j++)
                    {
                        if (Tracker.ST.gameVariables.listOfDirectories[j].itemDirectory.Count == 1 && Tracker.ST.gameVariables.listOfDirectories[j].itemDirectory[0] == strCut[0])
                        {
                            checkForRandom = GenerateItem(int.Parse(strCut[3]), j, "", new List<string>(), false);
                            break;
                        }
                    }

                }

            }
            if (checkForRandom != null)
            {
                newObj = checkForRandom;
            }
            else
            {
                itemObj = Resources.Load("Prefabs/Items/" + myString) as GameObject;
                if (itemObj == null)
                {

                    continue;
                }
                newObj = Instantiate(itemObj, Vector3.zero, Quaternion.identity);
                newObj.SetActive(false);
                newObj.name = strCut[1];

            }


            ItemBase thisItemBase = newObj.GetComponent<ItemHolder>().itemBase;

            // A unique item is dropped when it is already in uniquesObtained, or is found in any
            // group inventory, chest or character inventory. This stops a second copy from being
            // handed out.
            if (thisItemBase.unique && (Tracker.ST.gameVariables.myVariables.uniquesObtained.Contains(thisItemBase.identifiedName)
                || Parser.FindItemInGroupInvAndChests(thisItemBase.identifiedName) != null || Parser.FindItemInAllCharInv(thisItemBase.identifiedName) != null))
            {
                continue;
            }

            int iNum = 0;
            // A "Random" material is rolled only when the item's material is Iron, replacing it
            // with availableMetals[GetRandomMetal()]. Items with any other base material keep it.
            if (strCut.Length > 2 && strCut[2] == "Random")
            {
                if (thisItemBase.m_MaterialType.ToString() == "Iron")
                {
                    iNum = GetRandomMetal();
                    strCut[2] = availableMetals[iNum];
                    thisItemBase.SetMaterialType(strCut[2]);
                }
            }
            if ((strCut.Length > 3 && strCut[3] == "*") || (strCut.Length > 4 && strCut[4] == "*"))
            {
                if (thisItemBase.canBeEnchanted && thisItemBase.m_ItemType.ToString() != "Gem" && thisItemBase.m_ItemType.ToString() != "Chest")
                {
                    thisItemBase.forcedEnchant = true;
                    thisItemBase.generateFromScratch = false;
                    GF.FindEnchantedAttributeModifier(thisItemBase).ApplyBonuses(thisItemBase, Tracker.ST.gameVariables.itemAttributes, SceneController.sceneController.sceneLevel);
                }
            }

            thisItemBase.MakeMaterialAdjustments();
            thisItemBase.CalculateValue();
            // The creation time is recorded on the game clock with the accumulated accelerated
            // time subtracted.
            thisItemBase.timeCreated = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
            generatedItems.Add(newObj);
            // Ring, necklace and chest sprites are set after the value is calculated. Random items
            // already passed through these pickers in GenerateItem, which set ringIndex2, so here
            // they only reapply the same sprite.
            if (newObj.name.Contains("ring"))
            {
                GF.CheckForRingThings(newObj, thisItemBase);
            }
            if (newObj.name.Contains("necklace"))
            {
                GF.CheckForNecklaceThings(newObj, thisItemBase);
            }
            if (thisItemBase.m_ItemType.ToString() == "Chest")
            {
                GF.CheckForStashThings(newObj, thisItemBase);

            }

        }

        return generatedItems;

    }

    /// <summary>
    /// Rolls 0–100 and returns an index into availableMetals: above 90 gives 1, above 98 gives 2,
    /// and the result is clamped to the last available metal. With the defaults, 60 gives 0 (Iron),
    /// 95 gives 1 (Silver), and 99 gives 2, which is clamped to 1. Silver therefore comes up about
    /// 10% of the time.
    /// </summary>
    public static int GetRandomMetal()
    {
        float randomPercentage = UnityEngine.Random.value * 100;
        int chosenMetal = 0;

        if (randomPercentage > metalChances[1])
        {
            chosenMetal = 1;
        }
        if (randomPercentage > metalChances[2])
        {
            chosenMetal = 2;
        }

        print(randomPercentage);
        return Mathf.Clamp(chosenMetal, 0, availableMetals.Count - 1);

    }

    /// <summary>
    /// Compares only the first folder of each directory. Returns 0 when nothing matches, which a
    /// caller cannot tell apart from a real match at index 0.
    /// </summary>
    public static int GetDirectoryNumFromName(string nameToLookFor)
    {
        for (int i = 0; i < Tracker.ST.gameVariables.listOfDirectories.Count; i++)
        {
            if (Tracker.ST.gameVariables.listOfDirectories[i].itemDirectory[0] == nameToLookFor)
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Draws a random item of tier tier or lower from directory directoryInt, retrying up to 999
    /// times until a candidate passes every filter. It then instantiates the candidate, rolls
    /// special, superior and enchanted bonuses on the clone, and returns it inactive. restriction
    /// limits the weapon type. restrictedAttr can name folders, prefab names, material, weapon
    /// class, weapon type, item type, or "unique". Returns null when no candidate passes within the
    /// cap.
    /// </summary>
    public static GameObject GenerateItem(int tier, int directoryInt, string restriction, List<string> restrictedAttr, bool fromShop = false)
    {
        bool tierReached = false;

        GameObject itemObj = null;
        ItemBase newItemBase = new ItemBase();
        List<string> itemsSelected = new List<string>();
        ResourceItem folderInfo = null;

        // Each folder name is added once per child it holds, which weights the folder draw by
        // size: folders with 3 children and 1 child are picked 3 in 4 and 1 in 4. Folders named in
        // restrictedAttr are left out. At least one folder must remain, because the draw below
        // indexes this list.
        for (int j = 0; j < Tracker.ST.gameVariables.listOfDirectories[directoryInt].itemDirectory.Count; j++)
        {
            folderInfo = ResourceDB.GetFolder("Prefabs/Items/" + Tracker.ST.gameVariables.listOfDirectories[directoryInt].itemDirectory[j]);

            for (int i = 0; i < folderInfo.childs.Count; i++)
            {
                if (!restrictedAttr.Contains(Tracker.ST.gameVariables.listOfDirectories[directoryInt].itemDirectory[j]))
                {
                    itemsSelected.Add(Tracker.ST.gameVariables.listOfDirectories[directoryInt].itemDirectory[j]);
                }
            }

        }


        string myString = itemsSelected[UnityEngine.Random.Range(0, itemsSelected.Count)];


        int chosenTierStart = 100;
        int infLoopCollector = 0;
        // The loop stops at the first accepted item, because acceptance sets tierReached and
        // records an itemTier already checked to be at most tier. The filters below redraw the
        // folder before retrying. infLoopCollector caps the attempts at 999.
        while ((!tierReached || chosenTierStart > tier) && infLoopCollector < 999)
        {
            infLoopCollector++;
            List<GameObject> itemObjList = Resources.LoadAll<GameObject>(("Prefabs/Items/" + myString)).ToList();
            if (itemObjList.Count == 0)
            {
                continue; //User has put a category that doesn't exsist in a file somewhere
            }
            GameObject pickedObj = itemObjList[UnityEngine.Random.Range(0, itemObjList.Count)];
            newItemBase = pickedObj.GetComponent<ItemHolder>().itemBase;

            if (newItemBase.unique && (Tracker.ST.gameVariables.myVariables.uniquesObtained.Contains(newItemBase.identifiedName)
                || Parser.FindItemInGroupInvAndChests(newItemBase.identifiedName) != null || Parser.FindItemInAllCharInv(newItemBase.identifiedName) != null))
            {
                continue;
            }

            bool colorCheck = false;
            // A recipe passes this check only when a second draw over the folder lands on index 0.
            // In a folder of 5 prefabs, a recipe therefore survives 1 time in 5.
            if (newItemBase.m_ItemType.ToString() == "Recipe")
            {
                colorCheck = UnityEngine.Random.Range(0, itemObjList.Count) > 0;
            }

            if (newItemBase.itemTier > tier)
            {
                myString = itemsSelected[UnityEngine.Random.Range(0, itemsSelected.Count)];
                continue;
            }
            // An item not flagged canBeGenerated is still allowed when generating for a shop,
            // provided it is marked shopOnly.
            if (!newItemBase.canBeGenerated && !(fromShop && newItemBase.shopOnly))
            {
                myString = itemsSelected[UnityEngine.Random.Range(0, itemsSelected.Count)];
                continue;
            }
            if (restriction != "" && newItemBase.m_WeaponType.ToString() != restriction)
            {
                myString = itemsSelected[UnityEngine.Random.Range(0, itemsSelected.Count)];
                continue;
            }
            if (colorCheck)
            {
                myString = itemsSelected[UnityEngine.Random.Range(0, itemsSelected.Count)];
                continue;
            }
            if (restrictedAttr.Contains(newItemBase.prefabName))
            {
                myString = itemsSelected[UnityEngine.Random.Range(0, itemsSelected.Count)];
                continue;
            }
            if (newItemBase.unique && restrictedAttr.Contains("unique"))
            {
                myString = itemsSelected[UnityEngine.Random.Range(0, itemsSelected.Count)];
                continue;
            }

            // Enum values are compared by their ToString names, so restrictedAttr entries must
            // match the enum member names exactly, including case.
            if (restrictedAttr.Contains(newItemBase.m_MaterialType.ToString())
                || restrictedAttr.Contains(newItemBase.m_WeaponClass.ToString())
                || restrictedAttr.Contains(newItemBase.m_WeaponType.ToString())
                || restrictedAttr.Contains(newItemBase.m_ItemType.ToString()))
            {
                myString = itemsSelected[UnityEngine.Random.Range(0, itemsSelected.Count)];
                continue;
            }

            // The ItemBase is re-read from the clone, so the rolls below act on the clone's
            // component rather than on pickedObj's.
            itemObj = Instantiate(pickedObj, Vector3.zero, Quaternion.identity);


            newItemBase = itemObj.GetComponent<ItemHolder>().itemBase;

            tierReached = true;
            chosenTierStart = newItemBase.itemTier;

            // Three independent 0–99 rolls. Special and enchanted succeed at enchantDifficulty or
            // above, so a difficulty of 80 gives 20%. Superior succeeds at 94 or above, which is
            // 6%. One item can receive all three.
            int enchantAttempt = UnityEngine.Random.Range(0, 100);
            int superiorAttempt = UnityEngine.Random.Range(0, 100);
            int magicalAttempt = UnityEngine.Random.Range(0, 100);

            // Glyph charms take their tier from the scene: two below sceneLevel, with a floor of
            // 1. Level 7 gives tier 5, and level 2 gives 1. chosenTierStart was read before this
            // line, so the loop test is unaffected.
            if (newItemBase.prefabName.Contains("charm_glyph"))
            {
                newItemBase.itemTier = Mathf.Clamp(SceneController.sceneController.sceneLevel - 2, 1, 9999);
            }
            if (newItemBase.canBeSpecial && enchantAttempt >= newItemBase.enchantDifficulty)
            {
                newItemBase.itemAttributeModifiers[0].ApplyBonuses(newItemBase, Tracker.ST.gameVariables.specialAttributes, SceneController.sceneController.sceneLevel);
                newItemBase.generateFromScratch = false;
                newItemBase.hasBeenModified = true;
            }
            if (newItemBase.canBeSuperior && superiorAttempt >= 94)
            {

                newItemBase.itemAttributeModifiers[0].MakeSuperior(SceneController.sceneController.sceneLevel);
                newItemBase.generateFromScratch = false;
                newItemBase.hasBeenModified = true;
            }
            if (newItemBase.canBeEnchanted && magicalAttempt >= newItemBase.enchantDifficulty && newItemBase.m_ItemType.ToString() != "Gem" && newItemBase.m_ItemType.ToString() != "Chest")
            {
                FindEnchantedAttributeModifier(newItemBase).ApplyBonuses(newItemBase, Tracker.ST.gameVariables.itemAttributes, SceneController.sceneController.sceneLevel);
                newItemBase.generateFromScratch = false;
                newItemBase.hasBeenModified = true;
            }
            // invokeOnGenerate names a post-generation step by string. Only SelectLowestLoreType
            // is handled here.
            if (newItemBase.invokeOnGenerate == "SelectLowestLoreType")
            {
                newItemBase.itemAttributeModifiers[0].SelectLowestLoreType(newItemBase);
            }


        }


        if (itemObj == null)
        {
            return null;
        }

        if (itemObj.name.Contains("ring"))
        {
            GF.CheckForRingThings(itemObj, newItemBase);

        }
        if (itemObj.name.Contains("necklace"))
        {
            GF.CheckForNecklaceThings(itemObj, newItemBase);
        }
        if (newItemBase.m_ItemType.ToString() == "Chest")
        {
            GF.CheckForStashThings(itemObj, newItemBase);

        }

        // Renamed to prefabName, which drops Unity's "(Clone)" suffix, then deactivated and
        // flagged as randomly generated.
        itemObj.name = newItemBase.prefabName;
        itemObj.SetActive(false);
        newItemBase.randomlyGenerated = true;

        return itemObj;
    }
    /// <summary>
    /// Works like GenerateItem but without restrictions, shop rules or the 999 cap. It draws from
    /// the size-weighted folder list until it finds an item of tier tier or lower with
    /// canBeGenerated set, then rolls bonuses and applies material adjustments and value. It
    /// returns only the ItemBase, taken from a temporary clone that is destroyed, so no scene
    /// object remains. The loop ends only if the directory holds at least one such item.
    /// </summary>
    public static ItemBase GenerateItemBase(int tier, int directoryInt)
    {
        bool tierReached = false;

        GameObject itemObj = null;
        ItemBase thisItemBase = new ItemBase();
        List<string> itemDirectory = new List<string>();
        ResourceItem folderInfo = null;

        for (int j = 0; j < Tracker.ST.gameVariables.listOfDirectories[directoryInt].itemDirectory.Count; j++)
        {
            folderInfo = ResourceDB.GetFolder("Prefabs/Items/" + Tracker.ST.gameVariables.listOfDirectories[directoryInt].itemDirectory[j]);

            for (int i = 0; i < folderInfo.childs.Count; i++)
            {
                itemDirectory.Add(Tracker.ST.gameVariables.listOfDirectories[directoryInt].itemDirectory[j]);
            }

        }


        string myString = itemDirectory[UnityEngine.Random.Range(0, itemDirectory.Count)];
        int chosenTierStart = 100;

        while (!tierReached || chosenTierStart > tier)
        {
            List<GameObject> itemObjList = Resources.LoadAll<GameObject>(("Prefabs/Items/" + myString)).ToList();
            itemObj = itemObjList[UnityEngine.Random.Range(0, itemObjList.Count)];
            thisItemBase = itemObj.GetComponent<ItemHolder>().itemBase;

            if (thisItemBase.itemTier > tier)
            {
                myString = itemDirectory[UnityEngine.Random.Range(0, itemDirectory.Count)];
                continue;
            }
            else if (!thisItemBase.canBeGenerated)
            {
                myString = itemDirectory[UnityEngine.Random.Range(0, itemDirectory.Count)];
                continue;
            }
            else
            {
                tierReached = true;
                // Rolls and bonuses are applied to a copy, not the loaded prefab.
                GameObject itemCopy = Instantiate(itemObj, Vector3.zero, Quaternion.identity);
                itemCopy.SetActive(false);
                thisItemBase = itemCopy.GetComponent<ItemHolder>().itemBase;
                // Destroy takes effect at the end of the frame. The ItemBase reference taken above
                // stays in use after the object is gone.
                Destroy(itemCopy);
                chosenTierStart = thisItemBase.itemTier;

                int enchantAttempt = UnityEngine.Random.Range(0, 100);
                int superiorAttempt = UnityEngine.Random.Range(0, 100);
                int magicalAttempt = UnityEngine.Random.Range(0, 100);
                if (thisItemBase.canBeSpecial && enchantAttempt >= thisItemBase.enchantDifficulty)
                {
                    thisItemBase.itemAttributeModifiers[0].ApplyBonuses(thisItemBase, Tracker.ST.gameVariables.specialAttributes, SceneController.sceneController.sceneLevel);
                    thisItemBase.generateFromScratch = false;
                    thisItemBase.hasBeenModified = true;
                }
                if (thisItemBase.canBeSuperior && superiorAttempt >= 94)
                {

                    thisItemBase.itemAttributeModifiers[0].MakeSuperior(SceneController.sceneController.sceneLevel);
                    thisItemBase.generateFromScratch = false;
                    thisItemBase.hasBeenModified = true;
                }
                if (thisItemBase.canBeEnchanted && magicalAttempt >= thisItemBase.enchantDifficulty && thisItemBase.m_ItemType.ToString() != "Gem" && thisItemBase.m_ItemType.ToString() != "Chest")
                {
                    FindEnchantedAttributeModifier(thisItemBase).ApplyBonuses(thisItemBase, Tracker.ST.gameVariables.itemAttributes, SceneController.sceneController.sceneLevel);
                    thisItemBase.generateFromScratch = false;
                    thisItemBase.hasBeenModified = true;
                }
                if (thisItemBase.invokeOnGenerate == "SelectLowestLoreType")
                {
                    thisItemBase.itemAttributeModifiers[0].SelectLowestLoreType(thisItemBase);
                }

            }
        }
        // Material adjustments and value are applied once, after the loop, to the accepted item
        // only.
        thisItemBase.MakeMaterialAdjustments();
        thisItemBase.CalculateValue();

        return thisItemBase;
    }

    /// <summary>
    /// Returns the first modifier flagged enchantment. If there is none, it appends a new flagged
    /// modifier and returns that, so the item gains a modifier as a side effect. Later calls find
    /// the appended one and add no more.
    /// </summary>
    public static ItemAttributeModifier FindEnchantedAttributeModifier(ItemBase thisItem)
    {
        for (int i = 0; i < thisItem.itemAttributeModifiers.Count; i++)
        {
            if (thisItem.itemAttributeModifiers[i].enchantment)
            {
                return thisItem.itemAttributeModifiers[i];
            }
        }

        //Doesn't contain it - add it
        thisItem.itemAttributeModifiers.Add(new ItemAttributeModifier());
        thisItem.itemAttributeModifiers[thisItem.itemAttributeModifiers.Count - 1].enchantment = true;
        return thisItem.itemAttributeModifiers[thisItem.itemAttributeModifiers.Count - 1];

    }



    /// <summary>
    /// Quarter-sine curve: the value rises quickly, then flattens, reaching maxValue when myLevel
    /// equals maxLevel. myLevel 5, maxLevel 10 and maxValue 100 give floor(sin(pi/4) * 100) = 70.
    /// Past maxLevel the sine falls again, so level 15 also gives 70.
    /// </summary>
    public static float LevelScaleMultiplier(float myLevel, float maxLevel, float maxValue)
    {
        return Mathf.Floor(Mathf.Sin(myLevel / maxLevel * Mathf.PI * .5f) * maxValue);
    }


    /// <summary>
    /// input must be non-empty, because LINQ First throws on an empty sequence. Only the first
    /// character changes, so "sword" becomes "Sword". ToUpper uses the current culture.
    /// </summary>
    public static string FirstCharToUpper(string input)
    {
        char first = input.First();
        return first.ToString().ToUpper() + input.Substring(1);
    }


    /// <summary>
    /// Spawns buffName_1-1, or the buff_null_1-1 placeholder when that prefab is missing, under the
    /// combatant's buffHolder at quarter scale. It adds the buff to cC.buffs and places it in the
    /// first buffLocations slot not already taken by a real buff. The buff draws one sorting order
    /// above its owner and starts disabled when the owner is hidden. A null cC returns null.
    /// </summary>
    public static SpriteRenderer GenerateBuffDebuff(string buffName, CombatController cC)
    {
        if (cC == null)
        {
            return null;
        }
        GameObject buffObj = Resources.Load("Prefabs/Effects/Buffs/" + buffName + "_1-1") as GameObject;
        if (buffObj == null)
        {
            buffObj = Resources.Load("Prefabs/Effects/Buffs/buff_null_1-1") as GameObject;
        }
        SpriteRenderer newObj = Instantiate(buffObj, Vector3.zero, Quaternion.identity).GetComponent<SpriteRenderer>();
        cC.buffs.Add(newObj);
        newObj.name = buffObj.gameObject.name;
        newObj.transform.SetParent(cC.buffHolder, true);
        newObj.transform.localScale = new Vector3(.25f, .25f, .25f);
        List<Vector3> locationsToRemove = new List<Vector3>();
        // Marks every location occupied by a buff other than the placeholder. The inner loop stops
        // before the last location, so that slot is never marked as taken.
        for (int i = 0; i < cC.buffs.Count; i++)
        {
            for (int j = 0; j < cC.buffLocations.Count - 1; j++)
            {
                if (cC.buffs[i].transform.localPosition == cC.buffLocations[j] && cC.buffs[i].name != "buff_null_1-1")
                {
                    locationsToRemove.Add(cC.buffLocations[j]);
                }
            }
        }

        // Walks the slots from last to first and assigns each free one, so the final assignment is
        // the lowest-index free slot. With slots 0 and 1 taken among slots 0–3, it ends on slot 2.
        for (int i = cC.buffLocations.Count - 1; i > -1; i--)
        {
            if (!locationsToRemove.Contains(cC.buffLocations[i]))
            {
                newObj.transform.localPosition = cC.buffLocations[i];
            }
        }
        SpriteRenderer newObjSr = newObj.GetComponent<SpriteRenderer>();
        newObjSr.sortingLayerName = cC.mySpriteRenderer.sortingLayerName;
        newObjSr.sortingOrder = cC.mySpriteRenderer.sortingOrder + 1;

        if (cC.hidden)
        {
            newObj.enabled = false;
        }
        return newObj;
    }

    /// <summary>
    /// Returns a whole-number bearing measured counter-clockwise from straight up: right of vec1
    /// gives 270, up gives 0, left 90 and down 180. Vector2.Angle is unsigned, so the sign is
    /// restored from whether vec2 lies below vec1. Then 270 is added and the result is wrapped into
    /// 0–359.
    /// </summary>
    public static float GetAngleBetweenPoints(Vector2 vec1, Vector2 vec2)
    {
        Vector2 relative = vec2 - vec1;
        float multiplier = vec2.y < vec1.y ? -1 : 1;
        int angle = Mathf.RoundToInt(Vector2.Angle(Vector2.right, relative) * multiplier + 270);

        if (angle > 360)
        {
            angle -= 360;
        }

        if (angle == 360)
        {
            angle = 0;
        }

        return angle;
    }


    public static Vector3 GetDirectionBetweenPoints(Vector3 pointA, Vector3 pointB)
    {
        return (pointB - pointA).normalized;
    }



    /// <summary>
    /// In-place Fisher–Yates shuffle. Position i swaps with a random index from i to Count - 1,
    /// because Random.Range excludes its int maximum, so every order is equally likely. The same
    /// list is returned, not a copy.
    /// </summary>
    public static List<Vector3> ShuffleVectorList(List<Vector3> vertorList)
    {
        for (int i = 0; i < vertorList.Count; i++)
        {
            Vector3 tempVect = vertorList[i];
            int randomIndex = UnityEngine.Random.Range(i, vertorList.Count);
            vertorList[i] = vertorList[randomIndex];
            vertorList[randomIndex] = tempVect;
        }
        return vertorList;
    }



    /// <summary>
    /// Sum of timesToRoll rolls of 1 to diceMax inclusive; (2, 6) gives 2–12. Zero or negative
    /// timesToRoll gives 0.
    /// </summary>
    public static int DiceRoll(int timesToRoll, int diceMax)
    {
        int collector = 0;

        for (int i = 0; i < timesToRoll; i++)
        {
            collector += UnityEngine.Random.Range(1, diceMax + 1);
        }
        return collector;
    }

    /// <summary>
    /// ringIndex2 == 9999 means no sprite has been chosen yet. In that case one is drawn from tier
    /// ringIndex1 of the ring sprite table and stored, so later calls show the same sprite; once
    /// chosen, the sprite is only reapplied. thisItem may be null, which lets the index be set on
    /// the data alone.
    /// </summary>
    public static void CheckForRingThings(GameObject thisItem, ItemBase thisItemBase)
    {
        if (thisItemBase.randomRingImage && thisItemBase.ringIndex2 == 9999)
        {
            thisItemBase.ringIndex2 = UnityEngine.Random.Range(0, Tracker.ST.ringSprites.ringSpritesTiers[thisItemBase.ringIndex1].ringSprites.Count);

            if (thisItem)
            {
                thisItem.GetComponent<SpriteRenderer>().sprite = Tracker.ST.ringSprites.ringSpritesTiers[thisItemBase.ringIndex1].ringSprites[thisItemBase.ringIndex2];
            }
            thisItemBase.generateFromScratch = false;
        }
        else if (thisItemBase.randomRingImage && thisItemBase.ringIndex2 != 9999 && thisItem)
        {
            thisItem.GetComponent<SpriteRenderer>().sprite = Tracker.ST.ringSprites.ringSpritesTiers[thisItemBase.ringIndex1].ringSprites[thisItemBase.ringIndex2];
        }

    }
    /// <summary>
    /// Same scheme as CheckForRingThings, applied to the necklace sprite table and reusing the
    /// randomRingImage, ringIndex1 and ringIndex2 fields.
    /// </summary>
    public static void CheckForNecklaceThings(GameObject thisItem, ItemBase thisItemBase)
    {
        if (thisItemBase.randomRingImage && thisItemBase.ringIndex2 == 9999)
        {
            thisItemBase.ringIndex2 = UnityEngine.Random.Range(0, Tracker.ST.necklaceSprites.necklaceSpritesTiers[thisItemBase.ringIndex1].necklaceSprites.Count);
            if (thisItem)
            {
                thisItem.GetComponent<SpriteRenderer>().sprite = Tracker.ST.necklaceSprites.necklaceSpritesTiers[thisItemBase.ringIndex1].necklaceSprites[thisItemBase.ringIndex2];
            }
            thisItemBase.generateFromScratch = false;
        }
        else if (thisItemBase.randomRingImage && thisItemBase.ringIndex2 != 9999 && thisItem)
        {
            thisItem.GetComponent<SpriteRenderer>().sprite = Tracker.ST.necklaceSprites.necklaceSpritesTiers[thisItemBase.ringIndex1].necklaceSprites[thisItemBase.ringIndex2];
        }

    }
    /// <summary>
    /// Same scheme again, applied to the stash sprite table for chest items.
    /// </summary>
    public static void CheckForStashThings(GameObject thisItem, ItemBase thisItemBase)
    {
        if (thisItemBase.randomRingImage && thisItemBase.ringIndex2 == 9999)
        {
            thisItemBase.ringIndex2 = UnityEngine.Random.Range(0, Tracker.ST.stashSprites.stashSpritesTiers[thisItemBase.ringIndex1].stashSprites.Count);
            if (thisItem)
            {
                thisItem.GetComponent<SpriteRenderer>().sprite = Tracker.ST.stashSprites.stashSpritesTiers[thisItemBase.ringIndex1].stashSprites[thisItemBase.ringIndex2];
            }
            thisItemBase.generateFromScratch = false;
        }
        else if (thisItemBase.randomRingImage && thisItemBase.ringIndex2 != 9999 && thisItem)
        {
            thisItem.GetComponent<SpriteRenderer>().sprite = Tracker.ST.stashSprites.stashSpritesTiers[thisItemBase.ringIndex1].stashSprites[thisItemBase.ringIndex2];
        }

    }


    /// <summary>
    /// Applies damageDealt by draining temporary hit-point pools first. The order is: each status
    /// effect's modHitPoints and its modifiers, then each worn item's modifiers, its statChangeBase
    /// entries, and their modifiers. Every drained amount also comes off totalHitPoints. What
    /// remains comes off hitPoints and totalHitPoints and is returned. 30 damage against a 10-point
    /// buff pool and a 5-point item modifier drains both and returns 15.
    /// </summary>
    public static float CalcualteHPLoss(EntityStats entityStats, int damageDealt)
    {
        int hpLeft = damageDealt;
        int hpToRemove = 0;
        for (int i = 0; i < entityStats.statChange.Count; i++)
        {
            if (entityStats.statChange[i] == null)
            {
                continue;
            }
            // Clamped between 0 and the damage not yet absorbed. A negative pool absorbs nothing,
            // and a positive pool is drained no lower than 0.
            hpToRemove = Mathf.Clamp((int)entityStats.statChange[i].SB.modHitPoints, 0, hpLeft);
            entityStats.statChange[i].SB.modHitPoints -= hpToRemove;
            entityStats.totalHitPoints -= hpToRemove;
            hpLeft -= hpToRemove;

            for (int j = 0; j < entityStats.statChange[i].SB.itemAttributeModifiers.Count; j++)
            {
                if (entityStats.statChange[i].SB.itemAttributeModifiers[j] == null)
                {
                    continue;
                }
                hpToRemove = Mathf.Clamp((int)entityStats.statChange[i].SB.itemAttributeModifiers[j].modHitPoints, 0, hpLeft);
                entityStats.statChange[i].SB.itemAttributeModifiers[j].modHitPoints -= hpToRemove;
                entityStats.totalHitPoints -= hpToRemove;
                hpLeft -= hpToRemove;
            }
        }
        ItemBase myItem = null;
        for (int i = 0; i < entityStats.myWornEquipment.Count; i++)
        {
            if (entityStats.myWornEquipment[i] == null)
            {
                continue;
            }
            myItem = entityStats.myWornEquipment[i].GetComponent<ItemHolder>().itemBase;

            for (int j = 0; j < myItem.itemAttributeModifiers.Count; j++)
            {
                if (myItem.itemAttributeModifiers[j] == null)
                {
                    continue;
                }
                hpToRemove = Mathf.Clamp((int)myItem.itemAttributeModifiers[j].modHitPoints, 0, hpLeft);
                myItem.itemAttributeModifiers[j].modHitPoints -= hpToRemove;
                entityStats.totalHitPoints -= hpToRemove;
                hpLeft -= hpToRemove;
            }

            for (int j = 0; j < myItem.statChangeBase.Count; j++)
            {
                if (myItem.statChangeBase[j] == null)
                {
                    continue;
                }
                hpToRemove = Mathf.Clamp((int)myItem.statChangeBase[j].modHitPoints, 0, hpLeft);
                myItem.statChangeBase[j].modHitPoints -= hpToRemove;
                entityStats.totalHitPoints -= hpToRemove;
                hpLeft -= hpToRemove;

                for (int k = 0; k < myItem.statChangeBase[j].itemAttributeModifiers.Count; k++)
                {
                    if (myItem.statChangeBase[j].itemAttributeModifiers[k] == null)
                    {
                        continue;
                    }
                    hpToRemove = Mathf.Clamp((int)myItem.statChangeBase[j].itemAttributeModifiers[k].modHitPoints, 0, hpLeft);
                    myItem.statChangeBase[j].itemAttributeModifiers[k].modHitPoints -= hpToRemove;
                    entityStats.totalHitPoints -= hpToRemove;
                    hpLeft -= hpToRemove;
                }



            }

        }

        // For party members, the unabsorbed damage is added to damageTaken and the 50,000-damage
        // achievement tally is updated. Damage to anyone else counts toward damageDealt unless the
        // target is a summoned hero.
        if (Tracker.ST.partyController.allCharacterStats.Contains(entityStats))
        {
            Tracker.ST.gameVariables.myVariables.statTracker.damageTaken += hpLeft;
            AchievementBase thisAB = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TAKE_50000_DAMAGE");
            thisAB.tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.damageTaken;

            if (Tracker.ST.gameVariables.myVariables.statTracker.damageTaken >= 50000)
            {
                thisAB.CheckTally();
            }
        }
        else
        {
            if (!entityStats.entityController.combatController.heroSummoned)
            {
                Tracker.ST.gameVariables.myVariables.statTracker.damageDealt += hpLeft;
            }
        }
        // In the tutorial, targets outside the party are floored at 1 hit point, so they cannot
        // reach 0. Everywhere else the floor is 0. The upper bound is 9999 in both cases.
        if (SceneController.sceneController.inTutorial && !Tracker.ST.partyController.partyMembers.Contains(entityStats.gameObject))
        {
            entityStats.hitPoints = Mathf.Clamp(entityStats.hitPoints - hpLeft, 1, 9999);
            entityStats.totalHitPoints = Mathf.Clamp(entityStats.totalHitPoints - hpLeft, 1, 9999);
        }
        else
        {

            entityStats.hitPoints = Mathf.Clamp(entityStats.hitPoints - hpLeft, 0f, 9999);
            entityStats.totalHitPoints = Mathf.Clamp(entityStats.totalHitPoints - hpLeft, 0f, 9999);
        }


        return hpLeft;
    }


    /// <summary>
    /// Mana counterpart of CalcualteHPLoss, with the same pool order and clamping. It has no stat
    /// tracking, no tutorial floor and no return value.
    /// </summary>
    public static void CalcualteMPLoss(EntityStats entityStats, int damageDealt)
    {

        //Order of removal - negative stat buffs, (armor, weapon), class attributes - stat buffs

        int mpLeft = damageDealt;
        int mpToRemove = 0;
        for (int i = 0; i < entityStats.statChange.Count; i++)
        {
            if (entityStats.statChange[i] == null)
            {
                continue;
            }
            mpToRemove = Mathf.Clamp((int)entityStats.statChange[i].SB.modManaPoints, 0, mpLeft);
            entityStats.statChange[i].SB.modManaPoints -= mpToRemove;
            entityStats.totalManaPoints -= mpToRemove;
            mpLeft -= mpToRemove;

            for (int j = 0; j < entityStats.statChange[i].SB.itemAttributeModifiers.Count; j++)
            {
                if (entityStats.statChange[i].SB.itemAttributeModifiers[j] == null)
                {
                    continue;
                }
                mpToRemove = Mathf.Clamp((int)entityStats.statChange[i].SB.itemAttributeModifiers[j].modManaPoints, 0, mpLeft);
                entityStats.statChange[i].SB.itemAttributeModifiers[j].modManaPoints -= mpToRemove;
                entityStats.totalManaPoints -= mpToRemove;
                mpLeft -= mpToRemove;
            }
        }
        ItemBase myItem = null;
        for (int i = 0; i < entityStats.myWornEquipment.Count; i++)
        {
            if (entityStats.myWornEquipment[i] == null)
            {
                continue;
            }
            myItem = entityStats.myWornEquipment[i].GetComponent<ItemHolder>().itemBase;

            for (int j = 0; j < myItem.itemAttributeModifiers.Count; j++)
            {
                mpToRemove = Mathf.Clamp((int)myItem.itemAttributeModifiers[j].modManaPoints, 0, mpLeft);
                myItem.itemAttributeModifiers[j].modManaPoints -= mpToRemove;
                entityStats.totalManaPoints -= mpToRemove;
                mpLeft -= mpToRemove;
            }

            for (int j = 0; j < myItem.statChangeBase.Count; j++)
            {
                if (myItem.statChangeBase[j] == null)
                {
                    continue;
                }
                mpToRemove = Mathf.Clamp((int)myItem.statChangeBase[j].modManaPoints, 0, mpLeft);
                myItem.statChangeBase[j].modManaPoints -= mpToRemove;
                entityStats.totalManaPoints -= mpToRemove;
                mpLeft -= mpToRemove;

                for (int k = 0; k < myItem.statChangeBase[j].itemAttributeModifiers.Count; k++)
                {
                    if (myItem.statChangeBase[j].itemAttributeModifiers[k] == null)
                    {
                        continue;
                    }
                    mpToRemove = Mathf.Clamp((int)myItem.statChangeBase[j].itemAttributeModifiers[k].modManaPoints, 0, mpLeft);
                    myItem.statChangeBase[j].itemAttributeModifiers[k].modManaPoints -= mpToRemove;
                    entityStats.totalManaPoints -= mpToRemove;
                    mpLeft -= mpToRemove;
                }



            }

        }
        entityStats.manaPoints = Mathf.Clamp(entityStats.manaPoints - mpLeft, 0f, 9999);
        entityStats.totalManaPoints = Mathf.Clamp(entityStats.totalManaPoints - mpLeft, 0f, 9999);

    }

    /// <summary>
    /// Heals and restores mana up to totalMaxHP and totalMaxMP, and adds the amount actually gained
    /// to the total pools. At 80 of 100 HP, healing 50 gains 20. Negative amounts lower the values
    /// down to -9999. Reviving a hero from 0 or less counts a resuscitation. For party members, the
    /// icon flashes cyan when more health than mana was gained, blue for the reverse, and not at
    /// all on a tie.
    /// </summary>
    public static void GainLifeAndMana(EntityStats entityStats, float amountToHeal, float amountToEnergize = 0, bool fillStatBoxes = true, bool flash = true)
    {
        if (entityStats.entityController && entityStats.entityController.isHero && entityStats.totalHitPoints <= 0)
        {
            Tracker.ST.gameVariables.myVariables.statTracker.resuscitations++;
        }
        float totalAmountHealed = Mathf.Clamp(entityStats.hitPoints + amountToHeal, -9999, entityStats.totalMaxHP) - entityStats.hitPoints;
        entityStats.hitPoints = Mathf.Clamp(entityStats.hitPoints + amountToHeal, -9999, entityStats.totalMaxHP);
        entityStats.totalHitPoints += totalAmountHealed;
        float totalAmountEnergized = Mathf.Clamp(entityStats.manaPoints + amountToEnergize, -9999, entityStats.totalMaxMP) - entityStats.manaPoints;
        entityStats.manaPoints = Mathf.Clamp(entityStats.manaPoints + amountToEnergize, -9999, entityStats.totalMaxMP);
        entityStats.totalManaPoints += totalAmountEnergized;
        // Looked up by name before the party test. The index selects the UI player slot to flash.
        int charNum = Parser.GetHeroNum(Tracker.ST.database._heroBase, entityStats.name);

        if (Tracker.ST.partyController.allCharacterStats.Contains(entityStats))
        {

            if (totalAmountHealed > totalAmountEnergized && flash)
            {
                Tracker.ST.uiController.BeginFlashCharacterIcon(Tracker.ST.uiController.ui_playerSlots[charNum], new Color(0, 1, 1), 10f);
            }

            if (totalAmountEnergized > totalAmountHealed && flash)
            {
                Tracker.ST.uiController.BeginFlashCharacterIcon(Tracker.ST.uiController.ui_playerSlots[charNum], new Color(0, 0, 1, 1), 10f);
            }
            Tracker.ST.uiController.UpdateStatSlider();
            if (fillStatBoxes)
            {
                Tracker.ST.uiController.FillStatBoxes();
            }

        }




    }


    /// <summary>
    /// Selection sort by straight-line distance to measureFrom, nearest first. The caller's
    /// inputList is emptied as its objects move into the returned list. In combat, the sorted
    /// distances are stored as distancesToTargets, in the same order as the returned list.
    /// </summary>
    public static List<GameObject> SortObjectsByDistance(List<GameObject> inputList, Vector2 measureFrom)
    {
        //No diagonal movement is accounted for yet. If enabled, will have to do sqrmagnitude instead of .distance
        List<float> distanceList = new List<float>();
        List<float> distanceListOriginal = new List<float>();

        List<GameObject> returnList = new List<GameObject>();

        for (int i = 0; i < inputList.Count; i++)
        {
            distanceList.Add(Vector2.Distance(inputList[i].transform.position, measureFrom));
        }

        float comparisonFloat = 0;
        int myIndex = 99;

        // Each pass finds the smallest remaining distance using a strict <, so equal distances
        // keep their input order.
        while (inputList.Count > 0)
        {
            comparisonFloat = Mathf.Infinity;
            myIndex = 99;

            for (int j = 0; j < inputList.Count; j++)
            {
                if (distanceList[j] < comparisonFloat)
                {
                    comparisonFloat = distanceList[j];
                    myIndex = j;
                }
            }
            returnList.Add(inputList[myIndex]);
            distanceListOriginal.Add(distanceList[myIndex]);

            inputList.RemoveAt(myIndex);
            distanceList.RemoveAt(myIndex);

        }

        if (SceneController.sceneController.inCombat)
        {
            SceneController.sceneController.combatCycler.combatAbilities.distancesToTargets = distanceListOriginal;
        }
        return returnList;

    }

    /// <summary>
    /// Integer division, so a 1921 x 1081 screen gives (960, 540).
    /// </summary>
    public static Vector2 GetScreenCenter()
    {
        int xPos = Screen.width / 2;
        int yPos = Screen.height / 2;

        return new Vector2(xPos, yPos);
    }

    /// <summary>
    /// startingIndex lets callers skip the first clips. Any index from startingIndex to Count - 1
    /// can be chosen. Volume is scaled by the master setting, and an empty list plays nothing.
    /// </summary>
    public static void PlayRandomSound(AudioSource audioSource, List<AudioClip> audioClips, float audioVolume, int startingIndex = 0)
    {
        if (audioClips.Count > 0)
        {
            int playedClipNum = UnityEngine.Random.Range(startingIndex, audioClips.Count);
            AudioClip chosenClip = audioClips[playedClipNum];
            audioSource.PlayOneShot(chosenClip, audioVolume * Tracker.ST.settingsController.masterSoundVolume);
        }

    }

    /// <summary>
    /// Waits in scaled time, then plays the clip through the shared sfx player at the master-scaled
    /// volume.
    /// </summary>
    public static IEnumerator PlayDelayedSound(AudioClip soundToDelay, float audioVolume, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(soundToDelay, audioVolume * Tracker.ST.settingsController.masterSoundVolume);
    }
    /// <summary>
    /// Moves localScale toward (targetSize, targetSize, 1) at speed units per second, stepping
    /// every 0.01 s, until x lands exactly on targetSize, which MoveTowards guarantees. After
    /// inbetweenDelay, rebound scales back to the original x value on all three axes.
    /// </summary>
    public static IEnumerator ChangeSizeOverTime(GameObject objectToScale, float speed, float targetSize, float inbetweenDelay, bool rebound = false)
    {
        Transform thisTransform = objectToScale.transform;
        float originalScale = objectToScale.transform.localScale.x;
        Vector3 originalSize = new Vector3(originalScale, originalScale, originalScale);
        while (thisTransform.localScale.x != targetSize)
        {

            thisTransform.localScale = Vector3.MoveTowards(thisTransform.localScale, new Vector3(targetSize, targetSize, 1f), speed * Time.smoothDeltaTime);
            yield return new WaitForSeconds(.01f);
        }
        yield return new WaitForSeconds(inbetweenDelay);
        if (rebound)
        {
            while (thisTransform.localScale.x != originalScale)
            {
                thisTransform.localScale = Vector3.MoveTowards(thisTransform.localScale, new Vector3(originalSize.x, originalSize.y, originalSize.z), speed * Time.smoothDeltaTime);
                yield return new WaitForSeconds(.01f);
            }
        }
    }

    /// <summary>
    /// Reduces damage by percentage resistances read by reflection from the EntityStats field named
    /// "resist" plus the type; that field must exist and hold a float. Both reductions are computed
    /// from the original damage: 100 damage with resistFire 25 and resistMagic 10 gives 100 - 25 -
    /// 10 = 65. "None" skips a type, a secondary type of "Generic" reads resistMagic, and negative
    /// resistance increases damage.
    /// </summary>
    public static float DamageProcessor(EntityStats defenderES, float damage, string damageType, string secondaryDamageType)
    {
        float mainDamage = damage;
        float resistance = 0;
        if (damageType != "None")
        {
            print("resist" + damageType);
            resistance = (float)defenderES.GetType().GetField("resist" + damageType).GetValue(defenderES);

            // Mathf.RoundToInt rounds halves to the even integer, so 10% of 25 removes 2, not 3.
            float dealtDamage = Mathf.RoundToInt(mainDamage * (resistance / 100f));
            damage -= dealtDamage;
            print("Dealing Primary: " + damage);

        }
        if (secondaryDamageType != "None")
        {
            if (secondaryDamageType == "Generic")
            {
                secondaryDamageType = "Magic";
            }
            print("resist" + secondaryDamageType);
            resistance = (float)defenderES.GetType().GetField("resist" + secondaryDamageType).GetValue(defenderES);

            float dealtDamage = Mathf.RoundToInt(mainDamage * (resistance / 100f));
            damage -= dealtDamage;
            print("Dealing Secondary: " + damage);
        }
        return damage;

    }


    /// <summary>
    /// Picks uniformly among spells with spellTier at or below spellLevel and canBeRandom set. At
    /// least one spell must qualify, because the final line indexes the list.
    /// </summary>
    public static string GetSpellWithinRange(int spellLevel)
    {
        List<string> spellsWithin = new List<string>();
        for (int i = 0; i < Tracker.ST.database.defaultSkillsHolder.mySpells.Count; i++)
        {
            if (Tracker.ST.database.defaultSkillsHolder.mySpells[i].spellTier <= spellLevel && Tracker.ST.database.defaultSkillsHolder.mySpells[i].canBeRandom)
            {
                spellsWithin.Add(Tracker.ST.database.defaultSkillsHolder.mySpells[i].skillName);
            }
        }

        return spellsWithin[UnityEngine.Random.Range(0, spellsWithin.Count)];

    }

    /// <summary>
    /// Coroutine that shows an outline sprite over a combatant, or over a projectile when cC is
    /// null, then optionally hides it and fades its outline alpha. All waits use real time, so the
    /// effect still runs while the game is paused or slowed. sR is rechecked after every wait
    /// because the object can be destroyed in the meantime. A hidden combatant gets no flash.
    /// </summary>
    public static IEnumerator ActivateOutlineFlash(float delay, CombatController cC, SpriteRenderer sR, Color outlineColor, float outlineSize, float alphaValue, float duration, bool turnOffAtEnd, bool fadeAway, float fadeSpeed, float fadeStart, float fadeEnd)
    {
        if (sR == null)
        {
            yield break;
        }
        if (cC != null)
        {
            if (cC.hidden)
            {
                yield break;
            }
        }
        yield return new WaitForSecondsRealtime(delay);

        if (sR == null)
        {
            yield break;
        }

        // For a combatant, the sprite object itself is the outline. For a projectile, sR's
        // ProjectileController outliner is switched on instead.
        if (cC != null)
        {
            if (sR)
            {
                sR.gameObject.SetActive(true);
            }
        }
        else
        {
            if (sR)
            {
                ProjectileController thisPC = sR.GetComponent<ProjectileController>();
                if (thisPC)
                {
                    thisPC.outliner.SetActive(true);
                }
            }
        }

        // The outline copies its source's sprite once, at this moment, so it keeps the frame shown
        // now.
        if (cC != null)
        {
            if (sR)
            {
                sR.sprite = cC.mySpriteRenderer.sprite;
            }
        }
        else
        {
            if (sR)
            {
                ProjectileController thisPC = sR.GetComponent<ProjectileController>();
                if (thisPC)
                {
                    sR.sprite = thisPC.mySpriteRenderer.sprite;
                }

            }
        }
        if (sR)
        {
            // Shader property IDs come from gameVariables. Accessing renderer.material gives this
            // renderer its own material instance, so other renderers sharing the material keep
            // their values.
            sR.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, outlineColor);
            sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, outlineSize);
            sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, alphaValue);
            if (cC != null && cC.entityController)
            {
                sR.flipX = cC.entityController.mySpriteRenderer.flipX;
            }
        }

        yield return new WaitForSecondsRealtime(duration);

        if (sR == null)
        {
            yield break;
        }
        if (turnOffAtEnd)
        {
            if (sR)
            {
                sR.gameObject.SetActive(false);
            }
        }

        // fadeStart moves toward fadeEnd at fadeSpeed per real second, stepping every 0.01 s. From
        // 1 to 0 at speed 2, the fade takes about half a second.
        if (fadeAway)
        {

            while (fadeStart != fadeEnd)
            {
                fadeStart = Mathf.MoveTowards(fadeStart, fadeEnd, fadeSpeed * Time.unscaledDeltaTime);
                if (sR)
                {
                    sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, fadeStart);
                }
                yield return new WaitForSecondsRealtime(.01f);

                if (sR == null)
                {
                    yield break;
                }
            }
            print("Finished Outline Fade");
        }
    }


    /// <summary>
    /// Player version of ActivateOutlineFlash that copies the player's current sprite and flip. It
    /// has no null checks, so sR must outlive the coroutine.
    /// </summary>
    public static IEnumerator PlayerOutlineFlash(float delay, SpriteRenderer sR, Color outlineColor, float outlineSize, float alphaValue, float duration, bool turnOffAtEnd, bool fadeAway, float fadeSpeed, float fadeStart, float fadeEnd)
    {
        yield return new WaitForSecondsRealtime(delay);

        sR.gameObject.SetActive(true);
        sR.sprite = Tracker.ST.playerController.mySpriteRenderer.sprite;
        sR.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, outlineColor);
        sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, outlineSize);
        sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, alphaValue);
        sR.flipX = Tracker.ST.playerController.mySpriteRenderer.flipX;

        yield return new WaitForSecondsRealtime(duration);

        if (turnOffAtEnd)
        {
            sR.gameObject.SetActive(false);
        }

        if (fadeAway)
        {

            while (fadeStart != fadeEnd)
            {
                fadeStart = Mathf.MoveTowards(fadeStart, fadeEnd, fadeSpeed * Time.unscaledDeltaTime);
                sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, fadeStart);
                yield return new WaitForSecondsRealtime(.01f);
            }
            print("Finished Outline Fade");
        }



    }
    /// <summary>
    /// Fades the outline alpha from startingFade to amountToFadeIn at speed per real second.
    /// MoveTowards lands exactly on the target, so the loop ends.
    /// </summary>
    public static IEnumerator FadeOutline(SpriteRenderer sR, float speed, float amountToFadeIn, float startingFade, Color inputColor)
    {
        while (startingFade != amountToFadeIn)
        {
            startingFade = Mathf.MoveTowards(startingFade, amountToFadeIn, speed * Time.unscaledDeltaTime);
            sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, startingFade);
            yield return new WaitForSecondsRealtime(.01f);
        }
        print("Finished Outline Fade");
        yield break;
    }
    /// <summary>
    /// Draws a two-point line in the instance's local space, fading from full alpha to zero alpha
    /// and tapering from 0.2 to 0.001 wide. It is stored as the scroll controller's speakerPointer.
    /// </summary>
    public static void DrawLineBetweenPoints(Vector2 point1, Vector2 point2)
    {
        GameObject line = Instantiate(Tracker.ST.speakingLine, Vector3.zero, Quaternion.identity);
        LineRenderer lr = line.GetComponent<LineRenderer>();
        lr.startColor = new Color(1, .9215f, .74117f, 1);
        lr.endColor = new Color(1, .9215f, .74117f, 0);
        lr.startWidth = .2f;
        lr.endWidth = .001f;
        lr.positionCount = 2;
        lr.useWorldSpace = false;
        line.SetActive(true);
        lr.SetPosition(0, point1);
        lr.SetPosition(1, point2);
        Tracker.ST.uiController.scrollController.speakerPointer = line;

    }

    /// <summary>
    /// Returns the local offset for the mask sprite that matches the wielder's current animation
    /// frame. The frame number comes from the last four characters of the sprite name, after the
    /// last '_': "walk_12" gives "k_12", then 12, and a failed parse gives 0. That frame's mask
    /// pivot, in pixels of a 32-pixel cell, becomes an offset from the centre. The offset is
    /// mirrored for flipX and shifted half a unit for 64-pixel wielders.
    /// </summary>
    public static Vector3 CalculateSpritePosition(EntityStats myWeilderStats, SpriteRenderer myWeilderSpriteRenderer, Sprite[] newMaskSprite)
    {
        strToCut = myWeilderSpriteRenderer.sprite.name.Substring(myWeilderSpriteRenderer.sprite.name.Length - 4);

        strCut = strToCut.Split('_');

        int.TryParse(strCut[strCut.Length - 1], out animationNumber);

        Vector3 pivot = newMaskSprite[animationNumber].pivot;
        // A pivot of 24 gives 24 / 32 - 0.5 = 0.25. Only a pivot below half a pixel is negated, so
        // a pivot of 0 gives +0.5 rather than -0.5.
        float xAxis = (pivot.x / 32) - .5f;
        if (pivot.x < .5f)
        {
            xAxis *= -1f;
        }
        float yAxis = (pivot.y / 32) - .5f;
        if (pivot.y < .5f)
        {
            yAxis *= -1f;
        }

        Vector3 newPos = new Vector3(xAxis, yAxis, -1);

        if (myWeilderSpriteRenderer.flipX)
        {
            newPos = Vector3.Scale(newPos, new Vector3(-1, 1, 1));
        }

        // The 64-pixel shift follows the entity controller's sprite flip, not
        // myWeilderSpriteRenderer's: +0.5 when flipped and -0.5 otherwise.
        if (myWeilderStats.pixel64)
        {
            if (myWeilderStats.entityController.mySpriteRenderer.flipX)
            {
                newPos[0] += .5f;
            }
            else
            {
                newPos[0] -= .5f;
            }

        }
        return newPos;
    }



    /// <summary>
    /// Groups traits rather than sorting them by name. The returned order is duplicated,
    /// equippable, locked, then traits usable only by animals, with each group keeping its input
    /// order. A null currentStats is replaced by a fresh EntityStats, so isAnimal reads that
    /// object's default.
    /// </summary>
    public static List<TraitBase> SortTraitListByName(List<TraitBase> traitList, bool useCurrentMonsterList, EntityStats currentStats)
    {
        print("Sorting traits");
        List<TraitBase> equippableTraits = new List<TraitBase>();
        List<TraitBase> lockedTraits = new List<TraitBase>();
        List<TraitBase> duplicatedTraits = new List<TraitBase>();
        List<TraitBase> tooBigTraits = new List<TraitBase>();

        if (!currentStats)
        {
            currentStats = new EntityStats();
        }
        bool monsterCheck = true;
        bool dupCheck = false;
        bool sizeCheck = false;

        for (int i = 0; i < traitList.Count; i++)
        {
            dupCheck = false;

            // A trait starts out locked when it names a lockedByMonster. With
            // useCurrentMonsterList set, a known monster whose name contains that text and differs
            // in length by at most 4 sets the lock to whether the roster does not know the
            // species. "Wolf" matches "Wolfen" (6 vs 4) but not "Dire Wolf" (9 vs 4).
            monsterCheck = traitList[i].lockedByMonster != "" && traitList[i].lockedByMonster != null;
            sizeCheck = traitList[i].usableOnlyByAnimals && !currentStats.isAnimal;
            for (int j = 0; j < Tracker.ST.database._knownMonsters.Count; j++)
            {
                int knownNameLength = Tracker.ST.database._knownMonsters[j].monsterName.Length;
                int lockedNameLength = traitList[i].lockedByMonster.Length;

                if (traitList[i].lockedByMonster != "" && (Tracker.ST.database._knownMonsters[j].monsterName.Contains(traitList[i].lockedByMonster))
                    && Mathf.Abs(knownNameLength - lockedNameLength) <= 4)
                {
                    if (useCurrentMonsterList)
                    {
                        monsterCheck = !Tracker.ST.generateMonsterRoster.GetSpeciesKnown(Tracker.ST.database._knownMonsters[j].monsterName);
                    }

                }
            }

            // Any trait left unlocked is marked dupCheck. In the branches below, the animal
            // restriction takes precedence, then the lock state.
            if (!monsterCheck)
            {
                dupCheck = true;
            }

            if (sizeCheck)
            {
                tooBigTraits.Add(traitList[i]);
            }
            else if (monsterCheck)
            {
                lockedTraits.Add(traitList[i]);
            }
            else if (dupCheck)
            {
                duplicatedTraits.Add(traitList[i]);
            }
            else
            {
                equippableTraits.Add(traitList[i]);
            }
        }

        List<TraitBase> totalList = new List<TraitBase>();

        totalList.AddRange(duplicatedTraits);
        totalList.AddRange(equippableTraits);
        totalList.AddRange(lockedTraits);
        totalList.AddRange(tooBigTraits);



        return totalList;
    }

    /// <summary>
    /// Appends four random characters from glyphs, so "chest_" might become "chest_a7k2". There are
    /// 36^4 = 1,679,616 possible suffixes, so repeats are rare but possible.
    /// </summary>
    public static string GenerateDynamicName(string startString)
    {
        string endString = startString;
        for (int i = 0; i < 4; i++)
        {
            endString += glyphs[UnityEngine.Random.Range(0, glyphs.Length)];
        }
        return endString;
    }

    /// <summary>
    /// Rotates by delta degrees, turned into radians by pi / 180, about 0.01745.
    /// </summary>
    public static Vector2 rotate(Vector2 v, float delta)
    {
        // Standard 2D rotation matrix. A positive delta turns counter-clockwise, so (1,0) rotated
        // by 90 becomes about (0,1).
        delta *= 0.017453292f;
        var newVector = new Vector2(
              v.x * Mathf.Cos(delta) - v.y * Mathf.Sin(delta),
              v.x * Mathf.Sin(delta) + v.y * Mathf.Cos(delta));
        return newVector;
    }



    /// <summary>
    /// Maps a screen point to world space through SafeScreenToWorldPoint, which clamps off-screen
    /// points to the edge. It then rounds x and y to whole units and zeroes z. Mathf.Round sends
    /// halves to the even integer, so 2.5 becomes 2.
    /// </summary>
    public static Vector3 GetScreenPos(Vector3 screenPoint)
    {
        screenPoint = (SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, screenPoint));
        screenPoint[0] = Mathf.Round(screenPoint[0]); //Had to round this to remove "aliasing" from world position
        screenPoint[1] = Mathf.Round(screenPoint[1]);
        screenPoint.z = 0f;
        return screenPoint;
    }

    /// <summary>
    /// Same as GetScreenPos, but converts through the map camera.
    /// </summary>
    public static Vector3 GetScreenPosMap(Vector3 screenPoint)
    {
        screenPoint = SafeScreenToWorldPoint(Tracker.ST.uiController.mapCamera, screenPoint);
        screenPoint[0] = Mathf.Round(screenPoint[0]); //Had to round this to remove "aliasing" from world position
        screenPoint[1] = Mathf.Round(screenPoint[1]);
        screenPoint.z = 0f;
        return screenPoint;
    }


    /// <summary>
    /// Same conversion as GetScreenPos, without the rounding.
    /// </summary>
    public static Vector3 GetTrueScreenPos(Vector3 screenPoint)
    {
        screenPoint = (SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, screenPoint));
        screenPoint.z = 0f;
        print("Screen Position: " + screenPoint);
        return screenPoint;
    }

    /// <summary>
    /// Uniform random point inside an axis-aligned Bounds. A flat axis always returns its single
    /// value.
    /// </summary>
    public static Vector3 RandomPointInBounds(Bounds bounds)
    {
        return new Vector3(
            UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
            UnityEngine.Random.Range(bounds.min.y, bounds.max.y),
            UnityEngine.Random.Range(bounds.min.z, bounds.max.z)
        );
    }

    /// <summary>
    /// Searches party members, townsfolk, entities, triggers and other objects for a name match
    /// without stopping early. A later container therefore overrides an earlier one, and the last
    /// match found wins. Returns null when nothing matches. otherObjectsTransform is optional; the
    /// other containers must exist.
    /// </summary>
    public static GameObject GetEntity(string thisEntity)
    {   //Called to get entity from inside the quest dialogue scripts
        print("Getting Entity: " + thisEntity);
        GameObject entity = null;
        for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++) //Party Member Check
        {
            if (Tracker.ST.partyController.partyMembers[i].name == thisEntity)
            {
                print("Found Entity in Party Member");
                entity = Tracker.ST.partyController.partyMembers[i];
            }
        }

        for (int i = 0; i < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.childCount; i++) //Townsfolk Check
        {
            if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.GetChild(i).name == thisEntity)
            {
                print("Found Entity in Townsfolk");
                entity = SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.GetChild(i).gameObject;
            }
        }

        for (int i = 0; i < SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.childCount; i++) //Entity Check
        {
            if (SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.GetChild(i).name == thisEntity)
            {
                print("Found Entity in Entities");
                entity = SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.GetChild(i).gameObject;

            }
        }

        for (int i = 0; i < SceneController.sceneController.containerDataHandler.triggerContainerTransform.transform.childCount; i++) //Trigger Check
        {
            if (SceneController.sceneController.containerDataHandler.triggerContainerTransform.transform.GetChild(i).name == thisEntity)
            {
                print("Found Entity in Entities");
                entity = SceneController.sceneController.containerDataHandler.triggerContainerTransform.transform.GetChild(i).gameObject;

            }
        }

        if (SceneController.sceneController.containerDataHandler.otherObjectsTransform != null)
        {
            for (int i = 0; i < SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.childCount; i++) //Other Check
            {
                if (SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.GetChild(i).name == thisEntity)
                {
                    print("Found Entity in Other");
                    entity = SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.GetChild(i).gameObject;
                }
            }
        }
        if (entity == null)
        {
            print("Entity Null");
        }
        else
        {
            print(entity.name);
        }

        return entity;

    }

    /// <summary>
    /// Tries the nine tiles around fromHere in surroundingTiles order. It returns the player's path
    /// to the first tile that lies within 100 units of the player, has no collider on the listed
    /// layers, and yields a non-empty path. The 100 threshold is never lowered, so the first
    /// qualifying tile in list order wins. If no tile qualifies, it returns whatever closedList the
    /// last search left, which requires a non-null thisCont.
    /// </summary>
    public static List<Vector2> GetNearestTile(PlayerController thisCont, Vector3 fromHere, bool allowThisSpot)
    {
        float comparisonFloat = 100;
        float distanceCheckerFloat = 100;
        Vector3 chosenTile = Vector3.zero;
        int layerMask = LayerMask.GetMask("Obstructions", "Ceiling", "MinorObstructions", "Gates", "TransparentFX");

        for (int i = 0; i < surroundingTiles.Count; i++)
        {
            if (!allowThisSpot && i == 0)
            {
                continue;
            }
            distanceCheckerFloat = Vector2.Distance(Tracker.ST.player.transform.position, fromHere + surroundingTiles[i]);
            if (distanceCheckerFloat < comparisonFloat)
            {
                if (thisCont)
                {
                    // A raycast with a zero direction tests only the point itself. It reports
                    // whether any collider on these layers covers the tile.
                    RaycastHit2D foundHit = Physics2D.Raycast(fromHere + surroundingTiles[i], Vector2.zero, 1f, layerMask);
                    if (foundHit.collider == null)
                    {
                        print("FindPath 5");

                        thisCont.findPaths.FindPath(false, thisCont.myEntityController.entityStats, Tracker.ST.player.transform.position, fromHere + surroundingTiles[i], null, null, false, 0, false, false);
                        if (thisCont.findPaths.closedList.Count > 0)
                        {
                            chosenTile = fromHere + surroundingTiles[i];
                            chosenTile[2] = -1f;
                            return thisCont.findPaths.closedList;
                        }

                    }

                }

            }
        }
        print("chosenTile: " + chosenTile);
        chosenTile[2] = -1f;
        return thisCont.findPaths.closedList;



    }




    /// <summary>
    /// Returns the entry of locList closest to fromHere in x and y, with ties keeping the earlier
    /// entry, and forces its z to -1. Entries 1000 or more units away are never chosen. An empty
    /// list, or one where every entry is that far, returns (0, 0, -1).
    /// </summary>
    public static Vector3 GetNearestTileV2Distance(List<Vector3> locList, Vector3 fromHere)
    {
        float comparisonFloat = 1000;
        float distanceCheckerFloat = 1000;
        Vector3 chosenTile = Vector3.zero;


        for (int i = 0; i < locList.Count; i++)
        {

            distanceCheckerFloat = Vector2.Distance(fromHere, locList[i]);
            if (distanceCheckerFloat < comparisonFloat)
            {
                chosenTile = locList[i];
                comparisonFloat = distanceCheckerFloat;
            }

        }

        chosenTile[2] = -1f; //just in case z whacked out
        return chosenTile;



    }

    /// <summary>
    /// Collects every one of the nine tiles around fromHere that is within 100 units of the player
    /// and free of colliders on the obstruction layers; the centre tile counts only when
    /// allowThisSpot is true. thisCont is only checked for null, and a null controller yields an
    /// empty list.
    /// </summary>
    public static List<Vector2> GetAdjacentTiles(PlayerController thisCont, Vector3 fromHere, bool allowThisSpot)
    {
        float comparisonFloat = 100;
        Vector3 chosenTile = Vector3.zero;
        List<Vector2> workingTiles = new List<Vector2>();
        int layerMask = LayerMask.GetMask("Obstructions", "Ceiling", "MinorObstructions", "Gates", "TransparentFX");

        for (int i = 0; i < surroundingTiles.Count; i++)
        {
            if (!allowThisSpot && i == 0)
            {
                continue;
            }
            if (Vector2.Distance(Tracker.ST.player.transform.position, fromHere + surroundingTiles[i]) < comparisonFloat)
            {
                if (thisCont)
                {
                    RaycastHit2D foundHit = Physics2D.Raycast(fromHere + surroundingTiles[i], Vector2.zero, 1f, layerMask);
                    if (foundHit.collider == null)
                    {
                        workingTiles.Add(fromHere + surroundingTiles[i]);

                    }

                }

            }
        }
        return workingTiles;

    }

    /// <summary>
    /// True when any of the nine tiles, centre included, is free of obstruction colliders.
    /// surroundingTiles must already be filled by Awake; if it is empty, this returns false.
    /// </summary>
    public static bool GetSurroundingValidity(Vector3 fromHere)
    {
        int layerMask = LayerMask.GetMask("Obstructions", "Ceiling", "MinorObstructions", "Gates", "TransparentFX");

        for (int i = 0; i < surroundingTiles.Count; i++)
        {

            RaycastHit2D foundHit = Physics2D.Raycast(fromHere + surroundingTiles[i], Vector2.zero, 1f, layerMask);
            if (foundHit.collider == null)
            {
                return true;

            }

        }
        return false;

    }
    /// <summary>
    /// Sums every numberCounters entry of the form "name/value" whose name matches. ["kills/3",
    /// "kills/2", "gold/5"] with "kills" gives 5. Values go through int.Parse, so every matching
    /// entry must hold a whole number. No match gives 0.
    /// </summary>
    public static float GetNumberCounter(string stringToCheckFor)
    {
        float number = 0;
        string[] counterCut;
        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.numberCounters.Count; i++)
        {
            counterCut = Tracker.ST.gameVariables.myVariables.numberCounters[i].Split('/');

            if (counterCut[0] == stringToCheckFor)
            {
                number += int.Parse(counterCut[1]);
            }

        }
        return number;
    }

    public static void ScreenFade(bool fadeToColor, Color colorToFadeTo)
    {
    }

    /// <summary>
    /// Returns true when versionToCheck is the same as, or newer than, the game's currentVersion. A
    /// check string that is shorter gets one ".0" appended. Against "1.2.3", "1.2" becomes "1.2.0"
    /// and is out of date at the third part, while "1.3" is up to date at the second part. Null or
    /// empty input returns false.
    /// </summary>
    public static bool ParseVersionNumber(string versionToCheck)
    {
        if (versionToCheck == null || versionToCheck == "")
        {
            return false;
        }
        string[] versionToCheckArray = versionToCheck.Split('.');
        string[] gameVersionArray = Tracker.ST.database.currentVersion.Split('.');
        if (versionToCheckArray.Length < gameVersionArray.Length)
        {
            versionToCheck += ".0";
            versionToCheckArray = versionToCheck.Split('.');
        }
        bool isUpToDate = true;
        int i = 0;
        // The first part that differs from the game's decides: lower is out of date.
        for (i = 0; i < versionToCheckArray.Count(); i++)
        {
            if (int.Parse(versionToCheckArray[i]) != int.Parse(gameVersionArray[i]))
            {
                isUpToDate = int.Parse(versionToCheckArray[i]) > int.Parse(gameVersionArray[i]);
                break;
            }
        }

        print("[[[[[[[[[[[[[ Up To Date: " + isUpToDate + " ]]]]]]]]]]]]]]]]]]]]]]]]]");

        return isUpToDate;
    }

    /// <summary>
    /// True when myVersion is equal to or newer than versionToMatch at the first part that differs.
    /// "1.3" against "1.2.5" is true, and "1.2" against "1.3" is false. Either string being null or
    /// empty gives false.
    /// </summary>
    public static bool CheckVersionMatch(string myVersion, string versionToMatch)
    {
        if (myVersion == null || myVersion == "")
        {
            return false;
        }
        if (versionToMatch == null || versionToMatch == "")
        {
            return false;
        }
        bool match = true;

        string[] myVersionArray = myVersion.Split('.');
        string[] versionToMatchArray = versionToMatch.Split('.');
        if (versionToMatchArray.Length < myVersionArray.Length)
        {
            versionToMatch += ".0";
            versionToMatchArray = versionToMatch.Split('.');
        }
        // Parts are compared in order; the first that differs decides. A shorter target is
        // padded with ".0", e.g. "1.2" becomes "1.2.0".
        for (int i = 0; i < myVersionArray.Count(); i++)
        {
            if (int.Parse(myVersionArray[i]) != int.Parse(versionToMatchArray[i]))
            {
                match = int.Parse(myVersionArray[i]) > int.Parse(versionToMatchArray[i]);
                break;
            }
        }


        return match;
    }

    /// <summary>
    /// Splits an entity's skill points among its starting skills by percentage. Entries have the
    /// form "Skill_Percent", and each matching skill gains round(skillPoints * percent / 100). 50
    /// points over "Sword_60" and "Bow_40" give 30 and 20. Rounding can make the shares add up to
    /// slightly more or less than skillPoints, and the pool is set to 0 either way.
    /// </summary>
    public static void DistributeSkillPoints(EntityStats thisES, int skillPoints)
    {
        print("Attempting to distribute skill points");
        List<string> skillClassArray = new List<string>();
        List<string> skillValueArray = new List<string>();
        List<string> reorderedSkillArray = new List<string>();

        for (int i = 0; i < thisES.myStartingSkillValues.Count; i++)
        {
            skillClassArray.Add(thisES.myStartingSkillValues[i].Split('_')[0]);
            skillValueArray.Add(thisES.myStartingSkillValues[i].Split('_')[1]);

        }

        // Orders the entries by descending percent using a selection pass. Ties keep the earlier
        // entry, and when every remaining value is 0 or less, the first remaining entry is taken.
        while (skillClassArray.Count > 0)
        {
            int comparisonNumber = 0;
            int comparisonSkill = 0;
            int skillId = 0;

            for (int i = 0; i < skillClassArray.Count; i++)
            {
                comparisonSkill = int.Parse(skillValueArray[i]);
                if (comparisonSkill > comparisonNumber)
                {
                    comparisonNumber = comparisonSkill;
                    skillId = i;
                }
            }

            reorderedSkillArray.Add(skillClassArray[skillId] + "_" + skillValueArray[skillId]);
            skillClassArray.RemoveAt(skillId);
            skillValueArray.RemoveAt(skillId);

        }

        for (int i = 0; i < reorderedSkillArray.Count; i++)
        {
            print(reorderedSkillArray[i]);
        }

        print("Reorder count: " + reorderedSkillArray.Count);

        for (int i = 0; i < reorderedSkillArray.Count; i++)
        {
            print(reorderedSkillArray[i]);
            string[] skillValues = reorderedSkillArray[i].Split('_');
            for (int j = 0; j < thisES.skillsHolder.mySkills.Count; j++)
            {
                if (thisES.skillsHolder.mySkills[j].skillName == skillValues[0]) //Found our skill
                {
                    print("Found skill: " + skillValues[0]);
                    print("Value: " + skillValues[1]);
                    int skillRatio = int.Parse(skillValues[1]);
                    thisES.skillsHolder.mySkills[j].skill_Progress += Mathf.RoundToInt(skillPoints * (skillRatio * .01f));
                }
            }
        }
        thisES.skillPoints = 0;

    }








    /// <summary>
    /// Maps a trap's effect name onto AttachSpellEffect with no spell, the trap's damage range and
    /// difficulty, and the scene level as the effect's starting timer. Ice and Poison also tint the
    /// defender's party slot, looking the defender up as a hero by name. An unknown effect name
    /// does nothing.
    /// </summary>
    public static void AttachEffectOutsideCombat(string effectType, GameObject effectDefender, TrapController thisTrap)
    {

        int thisSceneLevel = SceneController.sceneController.sceneLevel;
        CombatController thisDefenderCC = effectDefender.GetComponent<CombatController>();


        // Ice reads resistIce with no ongoing damage. Poison reads resistPoison and does deal
        // ongoing damage. Silence and Blind both read resistMind and record the damage type as
        // Magic.
        if (effectType == "Ice")
        {
            print("Attaching Ice Effect");
            AttachSpellEffect(null, effectDefender, thisDefenderCC,
                thisDefenderCC.entityStats.resistIce, thisTrap.difficulty,
                thisSceneLevel, "chilled_1-1", true,
                false, "Chilled", "Ice",
                "debuff_spell_1-1", thisTrap.dmgMin, thisTrap.dmgMax, thisTrap);

            Tracker.ST.uiController.ui_playerSlots[Parser.GetHeroNum(Tracker.ST.database._heroBase, effectDefender.name)].GetComponent<Image>().color = Tracker.ST.partyController.frostTint;

        }
        if (effectType == "Poison")
        {
            print("Attaching Poison Effect");
            AttachSpellEffect(null, effectDefender, thisDefenderCC,
                thisDefenderCC.entityStats.resistPoison, thisTrap.difficulty,
                thisSceneLevel, "poisoned_1-1", true,
                true, "Poisoned", "Poison",
                "debuff_spell_1-1", thisTrap.dmgMin, thisTrap.dmgMax, thisTrap);

            Tracker.ST.uiController.ui_playerSlots[Parser.GetHeroNum(Tracker.ST.database._heroBase, effectDefender.name)].GetComponent<Image>().color = Tracker.ST.partyController.poisonedTint;

        }
        if (effectType == "Silence")
        {
            print("Attaching Silence Effect");
            AttachSpellEffect(null, effectDefender, thisDefenderCC,
            thisDefenderCC.entityStats.resistMind, thisTrap.difficulty,
            thisSceneLevel, "silenced_1-1", true,
            false, "Silence", "Magic",
            "debuff_spell_1-1", thisTrap.dmgMin, thisTrap.dmgMax, thisTrap);
        }
        if (effectType == "Blind")
        {
            print("Attaching Blind Effect");
            AttachSpellEffect(null, effectDefender, thisDefenderCC,
            thisDefenderCC.entityStats.resistMind, thisTrap.difficulty,
            thisSceneLevel, "blinded_1-1", true,
            false, "Blind", "Magic",
            "debuff_spell_1-1", thisTrap.dmgMin, thisTrap.dmgMax, thisTrap);
        }
    }

    /// <summary>
    /// Adds a StatChange to defender, fills its SB data from the arguments and the effect name, and
    /// calls Initiate last, once every field is set. It creates a buff_null placeholder sprite
    /// under the defender's buffHolder and records it in both defenderController.buffs and the
    /// status's icons. Either spellBase or thisTrap must be non-null, because the break difficulty
    /// is taken from one of them.
    /// </summary>
    public static StatChange AttachSpellEffect(SpellBase spellBase, GameObject defender, CombatController defenderController, float vulnerability, float breakDiff, float timerStart, string effectName, bool onGoingEffect, bool onGoingDamage, string statChangeTitle, string damageType, string statModType, int minDamage, int maxDamage, TrapController thisTrap)
    {
        print("Attaching spell effect");
        StatChange thisSC = defender.AddComponent<StatChange>();
        thisSC.entityStats = defenderController.entityStats;
        thisSC.attachedTo = defender;
        thisSC.SB.statTimer = timerStart;
        thisSC.buffController = Tracker.ST.buffController;
        // Constriction, silence and blindness show no visible effect sprite.
        if (effectName == "constricted_1-1" || effectName == "silenced_1-1" || effectName == "blinded_1-1")
        {
            thisSC.SB.visibleEffect = false;
        }
        else
        {
            thisSC.SB.visibleEffect = true;
        }
        thisSC.SB.effectName = effectName;

        SpriteRenderer nullObject = Instantiate(Resources.Load("Prefabs/Effects/Buffs/buff_null_1-1") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<SpriteRenderer>();
        nullObject.transform.SetParent(defenderController.buffHolder, true);
        defenderController.buffs.Add(nullObject);
        if (onGoingEffect)
        {
            thisSC.SB.ongoingEffect = true;
            thisSC.SB.ongoingDamage = onGoingDamage;
            // mana_fire sets the per-turn mana damage range instead of the hit-point range.
            if (effectName != "mana_fire_1-1")
            {
                thisSC.SB.minDamagePerTurn = minDamage;
                thisSC.SB.maxDamagePerTurn = maxDamage;
            }
            else
            {
                thisSC.SB.minManaDamagePerTurn = minDamage;
                thisSC.SB.maxManaDamagePerTurn = maxDamage;
            }

            thisSC.SB.vulnerabilityToDmg = vulnerability;


        }

        // Fire and Lava bodies are not chilled. With a spell, the penalty base is iceDmg + iceMult
        // * skill_Lvl: iceDmg 4 and iceMult 2 at level 3 give 10, so movement drops by round(10 /
        // 3) = 3 and dodge and initiative by 10 each. Without a spell, each drops by 1. Chilling
        // also halves the defender's speed modifier and animation speed.
        if (effectName == "chilled_1-1" && defenderController.featController.m_BodyType.ToString() != "Fire" && defenderController.featController.m_BodyType.ToString() != "Lava")
        {
            print("DOING ICE");
            thisSC.clearAtEndOfCombat = true;
            thisSC.spellBase = spellBase;
            if (spellBase != null)
            {
                thisSC.SB.modMovementRate -= Mathf.RoundToInt(((spellBase.iceDmg + (spellBase.iceMult * spellBase.skill_Lvl)) / 3f));
                thisSC.SB.modDodge -= Mathf.RoundToInt((spellBase.iceDmg + (spellBase.iceMult * spellBase.skill_Lvl)));
                thisSC.SB.modInitiative -= Mathf.RoundToInt((spellBase.iceDmg + (spellBase.iceMult * spellBase.skill_Lvl)));
            }
            else
            {
                thisSC.SB.modMovementRate -= 1;
                thisSC.SB.modDodge -= 1;
                thisSC.SB.modInitiative -= 1;
            }


            defenderController.speedModifier = .5f;
            defenderController.anim.speed = defenderController.anim.speed * .5f;
            defenderController.chilled = true;

            // Freezing adds the same penalty base to frozen and stops the animation of a target
            // that still has hit points. It also calls ReturnStatsToNormal on every status whose
            // damage type is Fire.
            if (spellBase != null && spellBase.freeze && !defenderController.entityStats.cannotBeFrozen)
            {
                print("Freezing");
                thisSC.SB.frozen += Mathf.RoundToInt((spellBase.iceDmg + (spellBase.iceMult * spellBase.skill_Lvl)));
                if (defenderController.entityStats.totalHitPoints > 0)
                {
                    defenderController.anim.speed = 0f;
                }
                for (int i = 0; i < defenderController.entityStats.statChange.Count; i++)
                {
                    if (defenderController.entityStats.statChange[i].SB.damageType == "Fire")
                    {
                        defenderController.entityStats.statChange[i].ReturnStatsToNormal();
                    }

                }
            }


        }


        // Poison ticks every turn and tints the defender's party slot, looking the defender up as
        // a hero by name.
        if (effectName == "poisoned_1-1")
        {

            thisSC.SB.cycleEveryTurn = true;

            defenderController.poisoned = true;


            Tracker.ST.uiController.ui_playerSlots[Parser.GetHeroNum(Tracker.ST.database._heroBase, defender.name)].GetComponent<Image>().color = Tracker.ST.partyController.poisonedTint;
        }
        if (effectName == "on_fire_1-1")
        {
            thisSC.clearAtEndOfCombat = true;
        }
        if (effectName == "mana_fire_1-1")
        {
            thisSC.clearAtEndOfCombat = true;
        }
        if (effectName == "silenced_1-1")
        {
            // silenced and blind are counters that go up by one per application.
            thisSC.SB.silenced++;
            thisSC.clearAtEndOfCombat = true;
        }
        if (effectName == "blinded_1-1")
        {
            thisSC.SB.blind++;
            thisSC.clearAtEndOfCombat = true;
        }
        // A spell's break difficulty scales with its level: level 3 with a breakEffectMod of 5
        // gives 15.
        if (spellBase != null)
        {
            thisSC.SB.difficultyToBreak = spellBase.skill_Lvl * spellBase.breakEffectMod;
        }
        else
        {
            thisSC.SB.difficultyToBreak = thisTrap.difficulty;
        }
        thisSC.icons.Add(nullObject);

        thisSC.SB.statChangeTitle = statChangeTitle;
        thisSC.SB.damageType = damageType;
        thisSC.SB.statModType = statModType;


        thisSC.Initiate();

        return thisSC;
    }


    /// <summary>
    /// Lists the scene names from the build settings, leaving out any name that contains "combat".
    /// Contains is case-sensitive, so a name containing "Combat" stays in the list.
    /// </summary>
    public static List<string> GetAllSceneNames()
    {
        List<string> sceneNames = new List<string>();
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            string sceneName = Path.GetFileNameWithoutExtension(scenePath);

            if (!sceneName.Contains("combat"))
            {
                sceneNames.Add(sceneName);

            }


        }

        return sceneNames;
    }
    /// <summary>
    /// Clones an item prefab, stores its ItemBase in the static newItemBase, and parks it inactive
    /// under combatItemsHolder with its prefab name. It then sends the item to a blank
    /// shared-inventory slot. Afterwards it destroys whatever is the first child of
    /// combatItemsHolder at that point.
    /// </summary>
    public static void AddWeakItem(string newItemString)
    {
        GameObject nullItem = Instantiate(Resources.Load("Prefabs/Items/" + newItemString) as GameObject, Vector3.zero, Quaternion.identity);

        newItemBase = nullItem.GetComponent<ItemHolder>().itemBase;

        nullItem.transform.SetParent(Tracker.ST.uiController.combatItemsHolder.transform);
        nullItem.SetActive(false);
        nullItem.name = newItemBase.prefabName;
        Tracker.ST.uiController.SendItemToSharedInventory(Tracker.ST.uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform), nullItem, newItemBase);
        GameObject.Destroy(Tracker.ST.uiController.combatItemsHolder.transform.GetChild(0).gameObject);
    }


    public static void XMarkTarget(Vector3 dropLoc)
    {
        GameObject obj = Instantiate(Resources.Load("Prefabs/Highlighters/fail_highlighter") as GameObject, dropLoc, Quaternion.identity);
        if (Tracker.ST.mapController.inMap)
        {
            obj.transform.position += new Vector3(0f, 0f, -20f);	//Only move it for mapping system
        }
    }

    /// <summary>
    /// Creates a standalone two-point line at sorting order 14, using the shared line material.
    /// Alpha is always set to 0.25, whatever color holds. A duration of 9999 means no timed
    /// destroy; any other value destroys the line after that many seconds. fadeAway adds
    /// FadeToNothing set to destroy the line once it has faded, so either path can remove it.
    /// </summary>
    public static GameObject DrawLine(Vector3 start, Vector3 end, Color color, float width, bool fadeAway, float duration = 0.2f)
    {
        GameObject myLine = new GameObject();
        myLine.name = "_line";
        myLine.transform.position = start;
        myLine.AddComponent<LineRenderer>();
        LineRenderer lr = myLine.GetComponent<LineRenderer>();
        lr.sortingOrder = 14;
        lr.material = Tracker.ST.gameVariables.drawLineMat;
        color.a = 0.25f;
        lr.SetColors(color, color);
        lr.SetWidth(width, width);
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);
        if (duration != 9999)
        {
            GameObject.Destroy(myLine, duration);
        }

        if (fadeAway)
        {
            FadeToNothing thisFade = myLine.AddComponent<FadeToNothing>();
            thisFade.thisLR = lr;
            thisFade.destroyOnFade = true;
            thisFade.fadeSpeed = .25f;
            thisFade.objectAlpha = color;

        }

        return myLine;
    }

    /// <summary>
    /// Draws each segment between consecutive path points as two overlapping lines with no timed
    /// destroy, parented under otherObjectsTransform. The offset factor 0.3 / 6.5 is about 0.046 of
    /// the segment. For (0,0) to (1,0), line1 runs from (-0.046,0) to (1.046,0), just past both
    /// points, and line2 from (0.046,0) to (0.954,0), just short of them.
    /// </summary>
    public static void MakeHighlightPath(List<Vector2> pathToHighlight, bool fadeAway, Color thisColor)
    {
        float movementSize = .3f;
        for (int i = 0; i < pathToHighlight.Count; i++)
        {

            if (i < pathToHighlight.Count - 1)
            {
                Vector2 temp = pathToHighlight[i] - pathToHighlight[i + 1];

                print(temp);
                GameObject line1 = GF.DrawLine(temp * (movementSize / 6.5f) + pathToHighlight[i], pathToHighlight[i + 1] - temp * (movementSize / 6.5f), thisColor, movementSize, fadeAway, 9999f);
                GameObject line2 = GF.DrawLine(pathToHighlight[i] - temp * (movementSize / 6.5f), pathToHighlight[i + 1] + temp * (movementSize / 6.5f), thisColor, movementSize, fadeAway, 9999f);
                line1.transform.SetParent(SceneController.sceneController.containerDataHandler.otherObjectsTransform);
                line2.transform.SetParent(SceneController.sceneController.containerDataHandler.otherObjectsTransform);
            }


        }
    }


    /// <summary>
    /// Spawns a trail marker when forMap is true, or a track marker otherwise, adds it to the
    /// matching list, and returns its WaypointChecker. The sorting order and colour are always
    /// written to the map trail's renderer, even when a track is spawned. The scale is set on the
    /// prefab itself before cloning, so it stays on the prefab for later spawns.
    /// </summary>
    public static WaypointChecker DropTrail(Vector3 prefabLoc, Color trailColor, int trailLayer, float trailSize, bool forMap)
    {
        Tracker.ST.mapController.dropTrail.ftn.thisSpriteR.sortingOrder = trailLayer;
        Tracker.ST.mapController.dropTrail.ftn.thisSpriteR.color = trailColor;

        GameObject prefab = Tracker.ST.mapController.dropTrack.gameObject;
        if (forMap)
        {
            prefab = Tracker.ST.mapController.dropTrail.gameObject;
        }

        prefab.transform.localScale = new Vector3(trailSize, trailSize, trailSize);
        GameObject thisRectangle = Instantiate(prefab, prefabLoc, Quaternion.identity);

        WaypointChecker thisWC = thisRectangle.GetComponent<WaypointChecker>();
        thisRectangle.transform.SetParent(SceneController.sceneController.gameObject.transform);
        thisRectangle.SetActive(true);
        if (forMap)
        {
            Tracker.ST.mapController.trails.Add(thisRectangle);
        }
        else
        {
            Tracker.ST.mapController.tracks.Add(thisRectangle);
        }

        return thisWC;
    }

    /// <summary>
    /// Points inside the camera's pixel rectangle convert directly and keep their z. Points outside
    /// are clamped to the edge with z set to 0, so (-10, 50, 5) converts as (0, 50, 0).
    /// </summary>
    public static Vector3 SafeScreenToWorldPoint(Camera camera, Vector3 position)
    {
        if (0 <= position.x && camera.pixelWidth >= position.x
            && 0 <= position.y && camera.pixelHeight >= position.y)
        {
            return camera.ScreenToWorldPoint(position);
        }
        else
        {
            return camera.ScreenToWorldPoint(new Vector3(Mathf.Clamp(position.x, 0, camera.pixelWidth),
                Mathf.Clamp(position.y, 0, camera.pixelHeight), 0));
        }
    }
    /// <summary>
    /// Draws two fading red lines of length dist from start, one on each side of the direction to
    /// end. GetAngleBetweenPoints measures from straight up, so adding 90 turns it into the angle
    /// from +x that AngleAxis expects. The lines sit at that angle plus and minus 0.5 * dist
    /// degrees, so a distance of 4 gives a 4-degree spread.
    /// </summary>
    public static void DrawAngleLines(Vector3 start, Vector3 end)
    {
        float dist = Vector2.Distance(start, end);
        float angle = GetAngleBetweenPoints(start, end) + 90;
        Vector2 res2 = Vector2.zero;

        float ang = angle + 0.5f * dist;
        Quaternion q = Quaternion.AngleAxis(ang, Vector3.forward);

        res2 = start + q * Vector3.right * dist;
        DrawLine(start, res2, Color.red, .1f, true);

        q = Quaternion.AngleAxis(ang - 1 * dist, Vector3.forward);

        res2 = start + q * Vector3.right * dist;
        DrawLine(start, res2, Color.red, .1f, true);
    }

    /// <summary>
    /// Rolls for a gem using the first character's findGems plus boostAmount; an empty name means
    /// nothing was found. A hit shows a pop-up with the gem's sprite, plays menu sound 5, counts it
    /// in gemsMined, and adds the gem to the shared inventory. When CheckForFreeStackMatch returns
    /// true, the new object is destroyed; otherwise it goes to a blank slot.
    /// </summary>
    public static void CheckForGemChange(int boostAmount)
    {
        string gemName = Tracker.ST.gameVariables.RollForGem(Tracker.ST.partyController.allCharacterStats[0].findGems + boostAmount);
        if (gemName != "")
        {

            GameObject startLoc = Instantiate(Tracker.ST.uiController.popUpGem.gameObject, Tracker.ST.uiController.popUpGem.transform.position, Quaternion.identity);
            startLoc.SetActive(true);
            startLoc.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);
            // Sibling index 0 places the pop-up first among the canvas's children, so the other
            // children draw over it.
            startLoc.transform.SetSiblingIndex(0);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[5], 1f * Tracker.ST.settingsController.masterSoundVolume);

            GameObject itemToAdd = Instantiate(Resources.Load("Prefabs/Items/Gem/" + gemName) as GameObject, Vector3.zero, Quaternion.identity);

            startLoc.transform.GetChild(0).GetComponent<Image>().sprite = itemToAdd.GetComponent<SpriteRenderer>().sprite;
            ItemBase thisItemBase = itemToAdd.GetComponent<ItemHolder>().itemBase;


            itemToAdd.name = thisItemBase.prefabName;
            itemToAdd.SetActive(false);

            Tracker.ST.gameVariables.myVariables.statTracker.gemsMined++;

            if (!Tracker.ST.uiController.CheckForFreeStackMatch(thisItemBase, itemToAdd))
            {
                Tracker.ST.uiController.SendItemToSharedInventory(Tracker.ST.uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform), itemToAdd, thisItemBase);
            }
            else
            {
                Destroy(itemToAdd);
            }

        }
    }




    public static float FixParse(string toFix)
    {
        // Splits on "." or on ",", so both decimal separators read alike. For "3,25": wholePart = 3,
        // fractionString = "25", fractionCoef = 100, and the result is 3.25.
        string[] strCut = toFix.Split('.');
        if (toFix.Contains(","))
        {
            strCut = toFix.Split(',');
        }
        float wholePart;
        float fractionPart;
        // An empty whole part, as in ".5", reads as 0, giving 0.5. The current culture is never
        // consulted.
        if (strCut[0] == "")
        {
            wholePart = 0;
        }
        else
        {
            wholePart = int.Parse(strCut[0]);
        }
        fractionPart = 0;
        string fractionString = "";
        int fractionCoef = 1;
        if (strCut.Length > 1)
        {
            string fractionOriginalString = strCut[1];
            // fractionCoef grows by ten per fractional digit, so "05" gives 5 / 100 = 0.05 rather than
            // 0.5.
            for (int i = 0; i < fractionOriginalString.Length; i++)
            {
                fractionString += fractionOriginalString[i];
                fractionCoef *= 10;
            }
        }

        if (strCut.Length > 1)
        {
            fractionPart += int.Parse(fractionString);
            fractionPart /= fractionCoef;
        }


        // Both tests are needed because "-0.5" gives wholePart == 0, which loses the sign. The "-"
        // check restores it. For "-1.5", wholePart = -1 and fractionPart becomes -0.5, giving -1.5.
        if (wholePart < 0 || toFix.Contains("-"))//Checked both ways to be sure
        {
            fractionPart *= -1;

        }

        float newValue = (wholePart);
        if (fractionPart != 0)
        {
            newValue += fractionPart;
        }

        return newValue;
    }

    /// <summary>
    /// True when the string parses as a date and time under the invariant culture.
    /// </summary>
    public static bool TestTime(string toFix)
    {
        DateTime insertedTime;

        bool parseTime = DateTime.TryParse(toFix, CultureInfo.InvariantCulture, DateTimeStyles.None, out insertedTime);
        if (!parseTime)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Returns strings that the invariant culture already parses unchanged. Otherwise it tries
    /// day-first patterns chosen by the separator and rewrites them month-first. A string that
    /// matches no separator branch is returned unchanged. One that reaches a branch but does not
    /// fit its exact pattern makes ParseExact throw.
    /// </summary>
    public static string FixTime(string toFix)
    {

        if (!GF.TestTime(toFix))
        {
            print("Could not detect Date/Time");
            if (!toFix.Contains("AM") && !toFix.Contains("PM"))
            {
                if (toFix.Contains("."))
                {
                    print("did 1");
                    // Reached only when the invariant-culture parse failed. Strings without AM or
                    // PM are read as day-first 24-hour times, with the separator choosing the
                    // pattern, and are rewritten month-first. For example "25.12.2020 18:30:00"
                    // becomes "12/25/2020 18:30:00".
                    toFix = DateTime.ParseExact(toFix, "dd.MM.yyyy HH:mm:ss",
                        provider).ToString("MM/dd/yyyy HH:mm:ss");
                }
                else if (toFix.Contains("/"))
                {
                    print("did 2");
                    toFix = DateTime.ParseExact(toFix, "dd/MM/yyyy HH:mm:ss",
                        provider).ToString("MM/dd/yyyy HH:mm:ss");
                }
                else if (toFix.Contains("-"))
                {
                    print("did 3");
                    toFix = DateTime.ParseExact(toFix, "dd-MM-yyyy HH:mm:ss",
                        provider).ToString("MM/dd/yyyy HH:mm:ss");
                }
            }
            else if (toFix.Contains("."))
            {
                // 12-hour strings choose their hour pattern from the second space-separated part.
                // A leading 0, as in "07:05:00", uses two-digit hh; anything else uses one-digit
                // h, and the output keeps the same style. "25.12.2020 7:05:00 PM" becomes
                // "12/25/2020 7:05:00 PM".
                print("did 3");
                if (toFix.Split(' ')[1].StartsWith("0"))
                {
                    toFix = DateTime.ParseExact(toFix, "dd.MM.yyyy hh:mm:ss tt",
                        provider).ToString("MM/dd/yyyy hh:mm:ss tt");
                }
                else
                {
                    toFix = DateTime.ParseExact(toFix, "dd.MM.yyyy h:mm:ss tt",
                        provider).ToString("MM/dd/yyyy h:mm:ss tt");
                }



            }
            else if (toFix.Contains("/"))
            {
                print("did 4");
                if (toFix.Split(' ')[1].StartsWith("0"))
                {
                    toFix = DateTime.ParseExact(toFix, "dd/MM/yyyy hh:mm:ss tt",
                        provider).ToString("MM/dd/yyyy hh:mm:ss tt");
                }
                else
                {
                    toFix = DateTime.ParseExact(toFix, "dd/MM/yyyy h:mm:ss tt",
                        provider).ToString("MM/dd/yyyy h:mm:ss tt");
                }


            }
            else if (toFix.Contains("-"))
            {
                print("did 5");
                if (toFix.Split(' ')[1].StartsWith("0"))
                {
                    toFix = DateTime.ParseExact(toFix, "dd-MM-yyyy hh:mm:ss tt",
                        provider).ToString("MM/dd/yyyy hh:mm:ss tt");
                }
                else
                {
                    toFix = DateTime.ParseExact(toFix, "dd-MM-yyyy h:mm:ss tt",
                        provider).ToString("MM/dd/yyyy h:mm:ss tt");
                }


            }
        }
        return toFix;
    }
    /// <summary>
    /// Upper-cases the first character using the current culture. Null or empty input gives an
    /// empty string, whereas FirstCharToUpper throws on empty input.
    /// </summary>
    public static string FirstLetterToUpperCaseOrConvertNullToEmptyString(string s)
    {
        if (string.IsNullOrEmpty(s))
            return string.Empty;

        char[] a = s.ToCharArray();
        a[0] = char.ToUpper(a[0]);
        return new string(a);
    }

    /// <summary>
    /// True when another's world rect fits inside rct's with no horizontal margin and with
    /// extendedLimits of slack at both the top and bottom. With a limit of 5, a child reaching 3
    /// units above the parent still counts as contained.
    /// </summary>
    public static bool RectContainsAnother(RectTransform rct, RectTransform another, float extendedLimits)
    {
        Rect rectA = GetWorldRect(rct); //this
        Rect rectB = GetWorldRect(another);
        return rectA.xMin <= rectB.xMin && rectA.yMin - extendedLimits <= rectB.yMin && rectA.xMax >= rectB.xMax && rectA.yMax + extendedLimits >= rectB.yMax;
    }
    public static Rect GetWorldRect(RectTransform rectTransform)
    {
        // Convert the rectangle to world corners and grab the bottom left
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        Vector2 topLeft = corners[0];

        // Size spans from the first corner to the opposite corner
        Vector2 scaledSize = corners[2] - corners[0];

        return new Rect(topLeft, scaledSize);
    }
    /// <summary>
    /// Starts at the parent, so the object's own tag is never matched. Returns the nearest ancestor
    /// with the tag.
    /// </summary>
    public static GameObject FindParentWithTag(GameObject childObject, string tag)
    {
        Transform t = childObject.transform;
        while (t.parent != null)
        {
            if (t.parent.tag == tag)
            {
                return t.parent.gameObject;
            }
            t = t.parent.transform;
        }
        return null; // Could not find a parent with given tag.
    }

    /// <summary>
    /// Takes one player button per party member by index, so playerButtons must have at least as
    /// many entries as there are party members. The result replaces availablePlayerButtons.
    /// </summary>
    public static List<GameObject> AddValidPlayerButtons()
    {
        List<GameObject> toAdd = new List<GameObject>();

        for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++) //Checking every possible player.
        {
            toAdd.Add(Tracker.ST.buttonLists.playerButtons[i]);
        }

        Tracker.ST.buttonLists.availablePlayerButtons.Clear();
        Tracker.ST.buttonLists.availablePlayerButtons.AddRange(toAdd);
        return toAdd;
    }

    /// <summary>
    /// Bounds centred on the transform's world position (its pivot point), sized by the rect size
    /// times uiScaleFactor. It grows to include each direct child's bounds, built the same way.
    /// Grandchildren are not visited, and every direct child must be a RectTransform for the
    /// foreach cast to succeed.
    /// </summary>
    public static Bounds CalculateBounds(RectTransform transform, float uiScaleFactor)
    {
        Bounds bounds = new Bounds(transform.position, new Vector3(transform.rect.width, transform.rect.height, 0) * uiScaleFactor);

        if (transform.childCount > 0)
        {
            foreach (RectTransform child in transform)
            {
                Bounds childBounds = new Bounds(child.position, new Vector3(child.rect.width, child.rect.height, 0) * uiScaleFactor);
                bounds.Encapsulate(childBounds);
            }
        }

        return bounds;
    }
}
