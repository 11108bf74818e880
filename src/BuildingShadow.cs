/*
 * Places and tints a building's shadow tilemap using the day-night and shadow controllers held by
 * Tracker.ST. Start fixes the renderer's chunk culling bounds, drops the tilemap alpha to 0.25 and
 * records the parent's position as the shadow's anchor. Each frame at night the shadow is made
 * fully transparent. In daytime it takes the shared alpha, skew and scale, and is shifted sideways
 * by skew times its start height, so shadows of higher buildings slide farther.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class BuildingShadow : MonoBehaviour
{

    public DayNightController dnController;
    public ShadowController shadowController;
    private GameObject unitGameObject;
    public TilemapRenderer thisTilemapRenderer;
    public Tilemap thisTileMap;
    private static bool playerExists = false;

    private float myHorizontalSkew = 0f;

    private Vector3 pos;
    private Vector3 startPosition;
    private Vector3Int initialCullingBounds;

    private Color shadowAlpha;
    
    void Start()
    {
        thisTilemapRenderer = GetComponent<TilemapRenderer>();
        initialCullingBounds = new Vector3Int(35, 10, 0); ;
        thisTilemapRenderer.chunkCullingBounds = initialCullingBounds;



        dnController = Tracker.ST.dayNightController;
        shadowController = Tracker.ST.shadowController;
        var tempColor = thisTileMap.color;

        tempColor.a = 0.25f;

        thisTileMap.color = tempColor;
        unitGameObject = transform.parent.gameObject;
        startPosition = unitGameObject.transform.position;


        myHorizontalSkew = 0f;
        pos = unitGameObject.transform.position;

        
    }

    // Update is called once per frame
    void Update()
    {
        if (dnController.nightTime)
        {
            
            // shadowAlpha is never given a colour, so it keeps the default black RGB and only its
            // alpha changes.
            shadowAlpha.a = 0f;
            thisTileMap.color = shadowAlpha;
            
        }
        else if (dnController.dayTime)
        {
            
            shadowAlpha.a = shadowController.shadowDayAlpha;
            thisTileMap.color = shadowAlpha;
            myHorizontalSkew = shadowController.buildingMyHorizontalSkew;
            thisTilemapRenderer.material.SetFloat(Tracker.ST.gameVariables.shadows_HorizontalSkew, myHorizontalSkew);

            transform.localScale = shadowController.buildingReScale;
            // Example: skew 0.2 with start position (10, 5) gives x = 10 - 0.2 * 5 = 9, with y
            // unchanged and z forced to 0.
            pos = new Vector3(startPosition.x - (myHorizontalSkew * startPosition.y), startPosition.y, 0.0f);
            transform.position = pos;
        }
        


    }
}
