using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using Xunit;

// Explore with fog of war and the map.
public class FogMapTests : GameTest
{
    // The fog cell over a world tile (cells are centred one cell up and right of their index).
    static Vector3Int Cell(int x, int y)
    {
        return new Vector3Int(x - 1, y - 1, 0);
    }

    // The designer's fog over the world tiles from (x0, y0) to (x1, y1).
    static Tilemap Fog(int x0, int x1, int y0, int y1)
    {
        Tilemap fog = SceneController.sceneController.fogBlockerTilemap;
        Tile tile = ScriptableObject.CreateInstance<Tile>();
        for (int x = x0; x <= x1; x++)
        {
            for (int y = y0; y <= y1; y++)
            {
                fog.SetTile(Cell(x, y), tile);
            }
        }
        return fog;
    }

    // A left click (clickCount 2: a double click) on the map at a world tile.
    static void ClickMap(Vector3Int tile, int clickCount)
    {
        EngineInput.mousePosition = ST.uiController.mapCamera.WorldToScreenPoint(tile);
        PointerEventData click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = clickCount };
        if (clickCount == 2)
        {
            ST.mapController.OnPointerClick(click);
        }
        else
        {
            ST.mapController.OnPointerUp(click);
        }
    }

    // The pointer coming onto or leaving a part of the UI.
    static void Hover<T>(GameObject part, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
    {
        ExecuteEvents.Execute(part, new PointerEventData(EventSystem.current), handler);
    }

    [Fact]
    public void TheMapTakesAWaypointOutsideTheFogOnlyAndTheWalkThereClearsTheFogInSight()
    {
        Assert.True(GameScene.StartNewGame());
        Vector3Int at = Vector3Int.RoundToInt((Vector2)ST.player.transform.position);
        // The cave east of the player lies in fog from three tiles on.
        Tilemap fog = Fog(at.x + 3, at.x + 10, at.y - 6, at.y + 6);
        // A door in view, and one hidden in the wall.
        GameScene.Place<DoorController>("Door", new Vector3(at.x - 2, at.y + 1, 0), d => d.thisDoor.Add(d.GetComponent<SpriteRenderer>()));
        GameScene.Place<DoorController>("SecretDoor", new Vector3(at.x - 2, at.y - 1, 0), d => d.doorBase.hidden = true);
        MapController map = ST.mapController;
        ST.uiController.ToggleMap();
        Assert.True(map.inMap);
        Assert.Equal(0f, Time.timeScale);
        // The marker button, then a click in the fog: refused. The close button shuts the map
        // (once the frame is drawn) and time runs again.
        map.waypointButton.onClick.Invoke();
        ClickMap(at + new Vector3Int(5, 0, 0), 1);
        Assert.True(map.wayPoint == null);
        map.closeButton.onClick.Invoke();
        EngineLoop.RunFrames(1);
        Assert.False(map.inMap);
        Assert.Equal(1f, Time.timeScale);
        ST.uiController.ToggleMap();
        // A double click on clear ground drops the marker and walks there.
        Vector3Int target = at + new Vector3Int(2, 0, 0);
        ClickMap(target, 2);
        Assert.Equal((Vector3)target, map.wayPoint.transform.position);
        Assert.True(EngineLoop.RunUntil(() => (Vector2)ST.player.transform.position == (Vector2Int)target && !ST.playerController.currentlyMoving, 300));
        Assert.False(map.inMap);
        Assert.Equal(1f, Time.timeScale);
        // The fog in sight (up to six tiles from where the player looked) is gone and recorded.
        for (int x = at.x + 3; x <= at.x + 5; x++)
        {
            Assert.Null(fog.GetTile(Cell(x, at.y)));
            Assert.Contains(Cell(x, at.y), SceneController.sceneController.fogBlockerRemovedList);
        }
        Assert.NotNull(fog.GetTile(Cell(at.x + 9, at.y)));
        // The map again: pins where the player stands and on the door seen; the spot refused
        // before is now taken.
        ST.uiController.ToggleMap();
        Tilemap pins = fog.transform.GetChild(0).GetComponent<Tilemap>();
        Assert.Same(ST.uiController.playerPositionTile, pins.GetTile(Cell(target.x, target.y)));
        Assert.Same(ST.uiController.greenHighLightTile, pins.GetTile(Cell(at.x - 2, at.y + 1)));
        Assert.Null(pins.GetTile(Cell(at.x - 2, at.y - 1)));
        map.waypointButton.onClick.Invoke();
        // A click let go over one of the map's buttons moves no marker there; off them, it does.
        GameObject marker = map.wayPoint;
        Hover(map.walkerButton.gameObject, ExecuteEvents.pointerEnterHandler);
        ClickMap(at + new Vector3Int(5, 0, 0), 1);
        Assert.Same(marker, map.wayPoint);
        Hover(map.walkerButton.gameObject, ExecuteEvents.pointerExitHandler);
        ClickMap(at + new Vector3Int(5, 0, 0), 1);
        Assert.Equal(at + new Vector3Int(5, 0, 0), Vector3Int.RoundToInt(map.wayPoint.transform.position));
        // The walker button closes the map and walks there.
        map.walkerButton.onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => (Vector2)ST.player.transform.position == new Vector2(at.x + 5, at.y) && !ST.playerController.currentlyMoving, 300));
        Assert.False(map.inMap);
    }

    // With the marker armed, a drag pans the map and its release drops no marker; a click does.
    [Fact]
    public void DraggingTheMapPansItWithoutDroppingTheMarker()
    {
        Assert.True(GameScene.StartNewGame());
        Vector3Int at = Vector3Int.RoundToInt((Vector2)ST.player.transform.position);
        MapController map = ST.mapController;
        ST.uiController.ToggleMap();
        map.waypointButton.onClick.Invoke();
        Vector3 camera = map.thisCamera.transform.position;
        PointerEventData drag = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        EngineInput.mousePosition = ST.uiController.mapCamera.WorldToScreenPoint(at + new Vector3Int(2, 0, 0));
        EngineInput.SetMouseButton(0, true);
        map.OnPointerDown(drag);
        EngineInput.mousePosition += new Vector3(60, 0, 0);
        map.OnBeginDrag(drag);
        map.OnDrag(drag);
        EngineLoop.RunFrames(1);
        EngineInput.SetMouseButton(0, false);
        map.OnPointerUp(drag);
        Assert.NotEqual(camera, map.thisCamera.transform.position);
        Assert.True(map.wayPoint == null);
        ClickMap(at + new Vector3Int(2, 0, 0), 1);
        Assert.True(map.wayPoint != null);
    }

    [Fact]
    public void OpeningADoorClearsTheFogInSightRingByRingAndAWallHidesWhatLiesBehindIt()
    {
        Assert.True(GameScene.StartNewGame());
        Vector3Int at = Vector3Int.RoundToInt((Vector2)ST.player.transform.position);
        // The player stands in a cleared room: fog from three tiles east, and over the wall two
        // tiles thick three tiles north and what lies beyond.
        Tilemap fog = Fog(at.x + 3, at.x + 14, at.y - 8, at.y + 8);
        Fog(at.x - 8, at.x + 2, at.y + 3, at.y + 8);
        GameObject wall = new GameObject("Ceiling");
        wall.layer = LayerMask.NameToLayer("Ceiling");
        wall.transform.position = new Vector3(at.x - 3, at.y + 3.5f, 0);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(11, 2);
        DoorController door = GameScene.Place<DoorController>("Door", ST.player.transform.position + Vector3.left, d => d.thisDoor.Add(d.GetComponent<SpriteRenderer>()));
        EngineLoop.RunFrames(10);
        door.OpenCloseDoor();
        EngineLoop.RunFrames(10);
        // East the night ring clears the first fogged tile, the day ring the next; north the wall's
        // face shows. Each is recorded for the save.
        foreach (Vector3Int cell in new[] { Cell(at.x + 3, at.y), Cell(at.x + 4, at.y), Cell(at.x, at.y + 3) })
        {
            Assert.Null(fog.GetTile(cell));
            Assert.Contains(cell, SceneController.sceneController.fogBlockerRemovedList);
        }
        Assert.NotNull(fog.GetTile(Cell(at.x + 5, at.y)));
        // Behind the wall the fog stays.
        Assert.NotNull(fog.GetTile(Cell(at.x, at.y + 4)));
    }

    [Fact]
    public void FogTouchingTheColliderThatFollowsThePlayerClears()
    {
        Assert.True(GameScene.StartNewGame());
        // The player is put down in the fog with the camera over him, as a teleport does (no sight
        // check runs).
        Vector3Int at = Vector3Int.RoundToInt((Vector2)ST.player.transform.position) + new Vector3Int(20, 0, 0);
        Tilemap fog = Fog(at.x - 3, at.x + 3, at.y - 3, at.y + 3);
        ST.player.transform.position = ST.playerController.pos = new Vector3(at.x, at.y, -1);
        ST.cameraController.transform.position = new Vector3(at.x + 0.5f, at.y + 0.25f, -25);
        Transform collider = ST.cameraController.transform.GetChild(3);
        Vector3Int under = fog.WorldToCell((Vector2)collider.position);
        Assert.NotNull(fog.GetTile(under));
        // It touches the fog one frame and stays on it the next.
        EngineLoop.RunFrames(2);
        Assert.Null(fog.GetTile(under));
        Assert.NotNull(fog.GetTile(Cell(at.x - 3, at.y)));
    }
}
