/*
 * Holds UIController state that lives across menu interactions: stat allocation values, skill and
 * trait selection, inventory and save-slot objects, tile sets, and flags for which menus and
 * panels are shown. It only declares fields and initial values, so any behaviour comes from the
 * methods that read and change them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.SceneManagement;
using System.Globalization;

public partial class UIController : MonoBehaviour
{
    public DragObject itemToSwap1Drag = new DragObject();
    public string lastClickedOn = "";

    public List<GameObject> combatItems = new List<GameObject>();
    /// <summary>
    /// The pool starts at 24 points, and every temporary stat below starts at 10.
    /// </summary>
    public float statPoints = 24f;
    public float statChangeCost = 1f;

    public float tempSTR = 10f;
    public float tempAGI = 10f;
    public float tempMND = 10f;
    public float tempSPI = 10f;
    public float tempRES = 10f;
    public float tempSPD = 10f;

    public int advanceBy = 15;

    public List<Sprite> subSpritesAction = new List<Sprite>();
    public List<Sprite> subSpritesLore = new List<Sprite>();

    public SkillBase tempSkill = new SkillBase();
    [Header("SKILL SELECTION MENU")]
    public int abilityIndex = -1;
    List<TraitBase> traitList = new List<TraitBase>();
    public int traitIndex = -1;

    public List<TileBase> exitTiles = new List<TileBase>();
    public List<TileBase> stashTiles = new List<TileBase>();

    public List<Vector3> ui_playerSlotsLocs = new List<Vector3>();
    public float inventorySlots = 15;
    public List<GameObject> saveLoadButtons = new List<GameObject>();

    public bool gridToggle = true;
    public List<Image> bodySlots = new List<Image>();
    public List<Image> bodySlotFrames = new List<Image>();

    public List<PopUpChatController> chatterList = new List<PopUpChatController>();
    public List<ButtonBlinker> itemBlinkers = new List<ButtonBlinker>();

    [Header("STATS")]
    public bool showingStats = true;
    public string lastPriceColor = "";

    public bool showAllRecipe = true;
    public bool showAllQuests = true;
    public bool showMonsterAll = true;

    public bool aMenuIsOpen = true;
    public bool screenIsCoveredByMenu = true;

    public bool displayInventory = true;
    public bool statsUp = true;

    public List<GameObject> buttonMenuToggles = new List<GameObject>();

    /// <summary>
    /// The invariant culture formats and parses numbers the same way in every locale.
    /// </summary>
    CultureInfo provider = CultureInfo.InvariantCulture;
    public float lastSetSkillScroll = 1f;

}
