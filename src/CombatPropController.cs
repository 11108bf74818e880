/*
 * Sets up draw order, water state and combat bookkeeping for a scene prop made of several sprite
 * renderers. Awake registers the prop, its light and any crevice with the combat cycler and
 * measures its tallest sprite. Start derives one base sorting order from the first sprite's world
 * height, spreads it across the four renderer lists, checks the water tilemaps under the prop's
 * footing, and disables the component outside combat. SetLayerRanges, CheckForHiddenEntities and
 * ApplyOffset read that base order or the sprite lists, so they rely on Start having run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CombatPropController : MonoBehaviour
{
    public CombatCycler combatCycler;

    public List<SpriteRenderer> mySpriteRenderers;
    public List<SpriteRenderer> overLayerSpriteRenderers;
    public List<SpriteRenderer> overLayerSpriteRenderers2;
    public List<SpriteRenderer> underLayerSpriteRenderers;

    public Light sceneLight;

    public float forceY = 9999;

    /// <summary>
    /// Base sorting order shared by the prop's renderers; the other lists sit at fixed steps around
    /// it: under-layer at -1, water sprite at +2, overlays at +3 and +4.
    /// </summary>
    public float myLayerOrder;

    public bool lesserProp;
    /// <summary>
    /// Set to 100 in Start for lesser props, which puts them 100 orders behind a normal prop at the
    /// same height.
    /// </summary>
    public int lesserCost;
    public GameObject waterOverlay;
    public SpriteRenderer waterRenderer;

    public SpriteMask mainMask;

    public GameObject fourOrHigher;
    public GameObject threeOrHigher;
    public GameObject twoOrHigher;

    public TreeShadow treeShadow;

    public Vector3 footingOffset;
    public List<Vector2> overlapLocs = new List<Vector2>();

    public int waterMask;
    public bool inWater;
    public TreeShadow shadowController;
    public bool noShadow;

    public bool overlapTops;
    public bool overTreeLine;
    public bool crevice;

    public float pivotYOffset;
    public bool doNotUseOffset;

    public Vector3 waterTile;

    public float checkOpacityTime = 0.05f;
    public float checkOpacityTicker = 0.05f;

    public IEnumerator opacityFader;
    public bool opacityRunningUp;
    public bool opacityRunningDown;

    public float maxHeight;
    public float maxWidth;

    /// <summary>
    /// Extra sorting shift added to every renderer at the end of Start when it is non-zero.
    /// </summary>
    public int applyOffset;

    /// <summary>
    /// Union of the four renderer lists, filled only in combat; a renderer listed twice appears
    /// twice.
    /// </summary>
    List<SpriteRenderer> allSRs = new List<SpriteRenderer>();

    public float opacitySet = 1f;
    public float minOpacity = 0.65f;

    void Awake()
    {
        waterMask = LayerMask.GetMask("Water");

        // A light is tracked only during combat, but a crevice is added to ventCracks in any
        // scene, so combatCycler must be assigned for crevices.
        if(sceneLight != null && SceneController.sceneController.inCombat)
        {
            combatCycler.listOfLights.Add(sceneLight);
        }

        if (crevice)
        {
            combatCycler.ventCracks.Add(gameObject);
        }

        if(SceneController.sceneController.inCombat)
        {
            Tracker.ST.uiController.combatCycler.allProps.Add(this);
        }

        if (SceneController.sceneController.inCombat)
        {
            // Takes the highest local y among the sprites, then adds one; with maxHeight starting
            // at 0, sprites at local 0 and 1.5 give 2.5.
            for (int i = 0; i < mySpriteRenderers.Count; i++)
            {
                if (mySpriteRenderers[i] != null && maxHeight < mySpriteRenderers[i].transform.localPosition.y)
                {
                    maxHeight = mySpriteRenderers[i].transform.localPosition.y;
                }
            }
            maxHeight++;
        }
    }

    // Start is called before the first frame update
    public void Start()
    {
        // The footing point is the first sprite's world position lowered by pivotYOffset, and it
        // feeds both the tile lookup and the water raycast.
        footingOffset = mySpriteRenderers[0].transform.position;

        if (!doNotUseOffset)
        {
            // Pivot y in pixels divided by 32, so a pivot at 16 gives 0.5; with doNotUseOffset the
            // inspector value is kept.
            pivotYOffset = mySpriteRenderers[0].sprite.pivot.y / 32;
        }
        footingOffset[1] -= pivotYOffset;         

        if (lesserProp)
        {
            lesserCost = 100;
        }
        if (!crevice)
        {
            // Example: a sprite at y 2.5, a pivot offset of 0.5 and lesser cost 100 give -250 -
            // 100 - 50 = -400, so props lower on screen draw in front.
            myLayerOrder = Mathf.RoundToInt(-mySpriteRenderers[0].transform.position.y * 100) - lesserCost - (pivotYOffset * 100);
        }

        if (treeShadow != null && treeShadow.fakeRimLight != null)
        {
            // A shadow with a rim light overrides the order, basing it on the shadow sprite's
            // height and leaving out the pivot offset.
            myLayerOrder = Mathf.RoundToInt(-treeShadow.mySpriteRenderer.transform.position.y * 100) - lesserCost;
        }

        for (int i = 0; i < mySpriteRenderers.Count; i++)
        {
            if (mySpriteRenderers[i] != null)
            {
                mySpriteRenderers[i].sortingOrder = (int)myLayerOrder;
                if (mySpriteRenderers[i].name == "waterSprite" && !crevice)
                {
                    mySpriteRenderers[i].sortingOrder = (int)myLayerOrder + 2;
                }

                // Sprites above the tree line move to the Tops layer and gain 2000 so they stay
                // above the ordinary tops.
                if (overTreeLine)
                {
                    mySpriteRenderers[i].sortingLayerName = "Tops";
                    mySpriteRenderers[i].sortingOrder += 2000;
                }
            }
        }

        for (int i = 0; i < overLayerSpriteRenderers.Count; i++)
        {
            if (overLayerSpriteRenderers[i] != null)
            {
                overLayerSpriteRenderers[i].sortingOrder = (int)myLayerOrder;
                overLayerSpriteRenderers[i].sortingLayerName = "Characters";
                // Overlays draw on the Characters layer just above the base order, with the second
                // overlay list one step higher.
                overLayerSpriteRenderers[i].sortingOrder = (int)myLayerOrder + 3;
            }
        }

        for (int i = 0; i < overLayerSpriteRenderers2.Count; i++)
        {
            if (overLayerSpriteRenderers2[i] != null)
            {
                overLayerSpriteRenderers2[i].sortingOrder = (int)myLayerOrder;
                overLayerSpriteRenderers2[i].sortingLayerName = "Characters";
                overLayerSpriteRenderers2[i].sortingOrder = (int)myLayerOrder + 4;
            }
        }

        for (int i = 0; i < underLayerSpriteRenderers.Count; i++)
        {
            if (underLayerSpriteRenderers[i] != null)
            {
           
                underLayerSpriteRenderers[i].sortingOrder = (int)myLayerOrder - 1;
            }
        }

        // Unity's overloaded check is true once this object has been destroyed, and then the
        // remaining setup is skipped.
        if (!this)
        {
            return;
        }

        // For a crevice standing in water this call destroys the prop and removes it from
        // ventCracks.
        CheckTileType(footingOffset);

        if (lesserProp)
        {
            // The last sprite of a lesser prop goes one step above the rest.
            mySpriteRenderers[mySpriteRenderers.Count - 1].sortingOrder += 1;
        }

        if(noShadow && shadowController != null)
        {
            shadowController.noShadow = true;
        }

        if (crevice)
        {
            Vector3 pos = transform.position;
            pos[2] = 0f;
            transform.position = pos;
        }

        if(!SceneController.sceneController.inCombat)
        {
            enabled = false;
        }
        else
        {
            // A small random addition spreads out the ticker so that props do not all start in
            // step.
            checkOpacityTicker += UnityEngine.Random.Range(0.001f, 0.01f);

            CollectOverlapLocs();

            allSRs.AddRange(mySpriteRenderers);
            allSRs.AddRange(underLayerSpriteRenderers);
            allSRs.AddRange(overLayerSpriteRenderers);
            allSRs.AddRange(overLayerSpriteRenderers2);
        }

        if(applyOffset != 0)
        {
            // Runs after all orders are assigned, so the offset adds on top of them.
            ApplyOffset(applyOffset);
        }
    }

    /// <summary>
    /// Flags each living combatant that stands at the same world height as a raised sprite and
    /// within half a unit of it horizontally. The flag is only set here and never cleared.
    /// </summary>
    public void CheckForHiddenEntities()
    {
        checkOpacityTicker -= Time.deltaTime;

        checkOpacityTicker = checkOpacityTime;

        if (SceneController.sceneController.inCombat)
        {
            // allEntitiesList and allCombatController are read with the same index, so they must
            // hold the same entities in the same order.
            for (int i = 0; i < Tracker.ST.uiController.combatCycler.allEntitiesList.Count; i++)
            {
                if (!Tracker.ST.uiController.combatCycler.allCombatController[i].isDead)
                {
                    for (int j = 0; j < mySpriteRenderers.Count; j++)
                    {
                        // Sprites at local y 0 sit on the ground row and are skipped.
                        if (mySpriteRenderers[j] != null && mySpriteRenderers[j].transform.localPosition.y != 0)
                        {
                            if (Mathf.Abs(mySpriteRenderers[j].transform.position.x - Tracker.ST.uiController.combatCycler.allEntitiesList[i].transform.position.x) <= 0.5f && mySpriteRenderers[j].transform.position.y == Tracker.ST.uiController.combatCycler.allEntitiesList[i].transform.position.y)
                            {
                                    Tracker.ST.uiController.combatCycler.allCombatController[i].behindSomething = true;
                            }
                        }
                    }
                }
               
            }
        }
        
    }

    /// <summary>
    /// Detects whether the prop stands on water and, if so, shows the water overlay and swaps in a
    /// matching water sprite. Once inWater is set, later calls only re-show the overlay.
    /// </summary>
    public void CheckTileType(Vector3 testPos)
    {
        if (inWater)
        {
            waterOverlay.SetActive(true);
            SortWaterSprites();
            return;
        }
        Vector3Int tileToCheck;
        if (combatCycler != null)
        {
            // Tile coordinates are taken relative to the water object, then x moves one tile left
            // and z is zeroed; (3.7, 2.2, 5) with the water object at the origin gives (2, 2, 0).
            tileToCheck = Vector3Int.FloorToInt(testPos - combatCycler.waterPresence.transform.position);
        }
        else
        {
            tileToCheck = Vector3Int.FloorToInt(testPos);
        }       
        tileToCheck[0]--;
        tileToCheck[1] = tileToCheck[1];
        tileToCheck[2] = 0;
        if (waterOverlay)
        {
            // With a combat cycler present, the lookup runs only while its water object is active.
            if (combatCycler == null || combatCycler.waterPresence.activeSelf)
            {
                for (int i = 0; i < SceneController.sceneController.waterTilemaps.Count; i++)
                {
                    if (SceneController.sceneController.waterTilemaps[i].GetTile(tileToCheck) != null)
                    {
                        string thisTile = SceneController.sceneController.waterTilemaps[i].GetTile(tileToCheck).name;

                        if (Tracker.ST.gameVariables.waterTileNames.Contains(thisTile))
                        {
                            // The tile name alone is not enough: a 2D raycast from the footing
                            // point against the Water layer must also hit a collider before the
                            // prop counts as being in water.
                            RaycastHit2D raycastHit = Physics2D.Raycast(footingOffset, Vector3.forward, 5, waterMask);

                            if (raycastHit.collider != null)
                            {
                                if (crevice)
                                {
                                    combatCycler.ventCracks.Remove(gameObject);
                                    Destroy(gameObject);
                                    return;
                                }
                                waterOverlay.SetActive(true);
                                inWater = true;
                                waterTile = footingOffset;
                                if (treeShadow != null)
                                {
                                    treeShadow.inWater = 0.1f;
                                }
                            }

                            // The sprite is picked by adding the tile's trailing number to the
                            // overlay sprite's trailing number taken modulo 16; "water_5" with
                            // "prop_18" gives 5 + 2 = 7, that is waterAtlas[7].
                            string[] strToCut = thisTile.Split('_');
                            string[] myStrToCut = waterRenderer.sprite.name.Split('_');
                            int offset = int.Parse(strToCut[strToCut.Length - 1]);
                            int myOffset = int.Parse(myStrToCut[myStrToCut.Length - 1]);
                            myOffset %= 16;
                            offset += myOffset;

                            waterRenderer.sprite = Tracker.ST.gameVariables.waterAtlas[offset];                          

                            SortWaterSprites();
                        }                        
                    }
                }
            }                         
        }
    }

    /// <summary>
    /// Puts the water overlay on the Default physics layer.
    /// </summary>
    public void SortWaterSprites()
    {
        waterOverlay.layer = LayerMask.NameToLayer("Default");
    }

    /// <summary>
    /// When the main mask uses a custom range, it covers the first sprite's sorting layer from base
    /// order -1 to +3, the same span as the under-layer and overlay renderers. In that case
    /// treeShadow must be assigned.
    /// </summary>
    public void SetLayerRanges()
    {
        if(mainMask != null)
        {
            if (mainMask.isCustomRangeActive)
            {
                mainMask.frontSortingLayerID = SortingLayer.NameToID(mySpriteRenderers[0].sortingLayerName);
                mainMask.frontSortingOrder = (int)myLayerOrder + 3;

                mainMask.backSortingLayerID = SortingLayer.NameToID(mySpriteRenderers[0].sortingLayerName);
                mainMask.backSortingOrder = (int)myLayerOrder - 1;

                treeShadow.mySpriteRenderer.sortingOrder = (int)myLayerOrder;

                if (waterRenderer)
                {
                    waterRenderer.sortingOrder = (int)myLayerOrder + 2;
                }
            }
        }       
    }

    /// <summary>
    /// Stores the world positions of the raised sprites, using the same local-y test as
    /// CheckForHiddenEntities.
    /// </summary>
    public void CollectOverlapLocs()
    {
        for (int i = 0; i < mySpriteRenderers.Count; i++)
        {
            if (mySpriteRenderers[i] != null && mySpriteRenderers[i].transform.localPosition.y != 0)
            {
                overlapLocs.Add(mySpriteRenderers[i].transform.position);
            }
        }
    }

    /// <summary>
    /// Shifts every renderer in all four lists by the same amount, so their relative order stays
    /// the same; repeated calls add up.
    /// </summary>
    public void ApplyOffset(int thisOffset)
    {
        for (int i = 0; i < mySpriteRenderers.Count; i++)
        {
            if (mySpriteRenderers[i] != null)
            {
                mySpriteRenderers[i].sortingOrder += thisOffset;
            }
        }

        for (int i = 0; i < overLayerSpriteRenderers.Count; i++)
        {
            if (overLayerSpriteRenderers[i] != null)
            {
                overLayerSpriteRenderers[i].sortingOrder += thisOffset;
            }
        }

        for (int i = 0; i < overLayerSpriteRenderers2.Count; i++)
        {
            if (overLayerSpriteRenderers2[i] != null)
            {
                overLayerSpriteRenderers2[i].sortingOrder += thisOffset;
            }
        }

        for (int i = 0; i < underLayerSpriteRenderers.Count; i++)
        {
            if (underLayerSpriteRenderers[i] != null)
            {
                underLayerSpriteRenderers[i].sortingOrder += thisOffset;
            }
        }
    }
}
