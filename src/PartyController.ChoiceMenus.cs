/*
 * Builds the pick-one grids inside the shared character-select menu: party members to swap out, a
 * hero's castable spells, known monsters to browse or track, and monsters the current combatant
 * may summon. Each builder sets both SceneController clicking flags and destroys every child of
 * charSelectMenu past index 3. It then clones a template child once for each eligible entry and
 * stores that entry's identity in the clone's GameObject name. The clones are laid out left to
 * right from child 0's position and wrap to a new row at a fixed marker. Children 0 to 3 of
 * charSelectMenu are templates and a text panel addressed by index, so their order matters. Each
 * builder ends by passing the fresh buttons to SetCharacterButtons or SetMonsterHighlightButtons.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public partial class PartyController : MonoBehaviour
{
    /// <summary>
    /// Offers current party members as candidates to be replaced, with fallen or petrified ones
    /// shown but not selectable.
    /// </summary>
    public void PopulateSwapChocies()
    {
        // In combat the menu is not rebuilt while either clicking flag is already set; outside
        // combat the flags are not checked.
        if (SceneController.sceneController.inCombat == true) 
        {
            if (SceneController.sceneController.clickingDeactivated || SceneController.sceneController.disableAllClicking)
            {
                return;
            }
        }
        // Shows the info panel, the first child of child 3, and fills its title and body; the
        // spell and monster builders hide this panel again.
        Tracker.ST.uiController.charSelectMenu.transform.GetChild(3).GetChild(0).gameObject.SetActive(true);
        Tracker.ST.partyController.trainingTextTitle.text = "Choose a Character to Replace";
        Tracker.ST.partyController.trainingText.text = "The replaced character will find a place to rest in Kalindraur, or the Town Hall";
        Tracker.ST.uiController.charSelectMenu.SetActive(true);
        // Time.timeScale 0 halts time-scaled updates while the menu is open.
        Time.timeScale = 0;
        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.clickingDeactivated = true;
        // Removes every button left by an earlier call, counting down to index 4 so children 0 to
        // 3 survive for the cloning and measuring below.
        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }

        // offsetter is the running displacement from child 0's position: x grows one column per
        // button, and it resets to 0 with y stepping down when a row overflows.
        Vector3 offsetter = Vector3.zero;

        List<string> partyNames = new List<string>();

        // Party names are collected only outside combat; in combat the list stays empty, so no
        // hero passes the Contains check below and the grid gets no hero buttons.
        if(!SceneController.sceneController.inCombat)
        {
            for (int i = 0; i < partyMembers.Count; i++)
            {
                partyNames.Add(partyMembers[i].name);
            }
        }
        GameObject bullshit = Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).gameObject;
        // The distance from child 1 to a point with child 1's x and child 2's y is just the
        // vertical gap between those two children of the template. Example: children at y 120 and
        // y 40 give 80, so each column step is 84.
        float distanceFromGameObjectCenter = Vector2.Distance(bullshit.transform.GetChild(1).transform.position, new Vector2(bullshit.transform.GetChild(1).transform.position.x, bullshit.transform.GetChild(2).transform.position.y));

        // Walks the hero database rather than the party, so buttons follow database order, and a
        // hero gets a button only when its originalName equals a party member's name.
        for (int i = 0; i < database._heroBase.Count; i++)
        {

            if (partyNames.Contains(database._heroBase[i].originalName))
            {
                float offsetX = distanceFromGameObjectCenter * 1.05f;
                GameObject newButton = Instantiate(Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).gameObject, Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter, Quaternion.identity);
                newButton.transform.SetParent(Tracker.ST.uiController.charSelectMenu.transform);

                Sprite mySprite = null;
                // Takes sprite 0 of the first stats entry whose heroBase originalName matches;
                // with no match mySprite stays null and the image gets no sprite.
                for (int j = 0; j < Tracker.ST.partyController.allCharacterStats.Count; j++)
                {
                    if (Tracker.ST.partyController.allCharacterStats[j].heroBase.originalName == database._heroBase[i].originalName)
                    {
                        mySprite = Tracker.ST.partyController.allCharacterStats[j].entityController.mySprites[0];
                        break;
                    }
                }

                Parser.GetHeroStats(allCharacterStats, database._heroBase[i].originalName);
                Image spriteChoice = newButton.transform.GetChild(0).GetComponent<Image>();
                // The clone's child carries the hero's originalName as its name, so the chosen
                // hero can be read back from the clicked object.
                newButton.transform.GetChild(0).gameObject.name = database._heroBase[i].originalName;
                spriteChoice.sprite = mySprite;
                newButton.transform.localScale = Vector3.one;
                newButton.SetActive(true);
                // partyMembers[g] is paired with allCharacterStats[g] by index; the flag is set
                // only when the stats entry at that same index has 0 or fewer total hit points.
                bool alreadyInParty = false;
                for (int g = 0; g < partyMembers.Count; g++)
                {
                    if (database._heroBase[i].originalName == partyMembers[g].name)
                    {
                        if (allCharacterStats[g].totalHitPoints <= 0)
                        {
                            alreadyInParty = true;
                        }
                    }

                }
                // A hero with no database hit points, petrified, or flagged above is tinted
                // half-transparent red and made non-interactable.
                if(database._heroBase[i].hitPoints <= 0 || database._heroBase[i].entityState.petrified || alreadyInParty)
                {
                    spriteChoice.color = new Color(1, 0, 0, .5f);
                    newButton.GetComponent<Button>().interactable = false;
                }

                // Wrap rule: once a new button's x passes buttonLineUp[2]'s x, the x offset
                // returns to 0, the row drops by offsetX, and the button moves to the start of
                // that row. Example with offsetX 84: buttons go at 0, 84 and 168; if the one at
                // 168 passes the marker it moves to (0, -84), and the next lands at (84, -84).
                if(newButton.GetComponent<RectTransform>().transform.position.x > uiController.buttonLineUp[2].GetComponent<RectTransform>().transform.position.x)
                {
                    offsetter[0] = 0;
                    offsetter[1] -= offsetX;
                    newButton.transform.position = Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter;

                }
                // Runs after the wrap check, so the next button always sits one column right of
                // this one.
                offsetter[0] += offsetX;

                // The hero's iconSize scales the icon in x and y only.
                spriteChoice.transform.GetComponent<RectTransform>().localScale = new Vector3(database._heroBase[i].iconSize, database._heroBase[i].iconSize, 1);

                // The hero with this fixed originalName is always non-selectable and greyed to
                // half alpha; because this runs last, its white tint replaces any red set above.
                if (database._heroBase[i].originalName == "Lannon")
                {
                    newButton.GetComponent<Button>().interactable = false;
                    newButton.transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, .5f);
                }
            }

        }
        Tracker.ST.partyController.SetCharacterButtons();
    }
    /// <summary>
    /// Lists spells of the hero named by thisButton's GameObject name that qualify and whose tier
    /// is within the hero's limit.
    /// </summary>
    public void PopulateSpellChoices(GameObject thisButton)
    {
        print("Populating Spells");
        print(thisButton.name);
        Time.timeScale = 0;
        // Hides the info panel that the swap and tracking menus show.
        Tracker.ST.uiController.charSelectMenu.transform.GetChild(3).GetChild(0).gameObject.SetActive(false);
        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.clickingDeactivated = true;
        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }
        Vector3 offsetter = Vector3.zero;

        // Both lookups are keyed on thisButton.name: the stats supply SPI and MND for the tier
        // limit, the base supplies the spell list.
        EntityStats thisHero = GetHeroFromPartyOrHeroContainer(thisButton.name);
        HeroBase theHeroBase = Parser.GetHeroBase(database._heroBaseCollection, thisButton.name);
        // Spacing is measured from the spell template, child 1, rather than the hero template.
        GameObject bullshit = Tracker.ST.uiController.charSelectMenu.transform.GetChild(1).gameObject;
        float distanceFromGameObjectCenter = Vector2.Distance(bullshit.transform.GetChild(1).transform.position, new Vector2(bullshit.transform.GetChild(1).transform.position.x, bullshit.transform.GetChild(2).transform.position.y));
        for (int i = 0; i < theHeroBase.mySpells.Count; i++)
        {
            // Because && binds tighter than ||, a spell qualifies if it is learned, or if it is
            // both unlocked and in the spell book.
            if (theHeroBase.mySpells[i].isLearned || (!theHeroBase.mySpells[i].isLocked) && theHeroBase.mySpells[i].inSpellBook)
            {
                // The limit is one more than the larger of the SPI and MND bonuses, clamped to
                // 0..9999; it is the same for every spell in the loop. Example: bonuses 1 and 3
                // give a limit of 4, so spells of tier 4 or lower are shown.
                float lvlToUnlock = Mathf.Clamp(Mathf.Max(GetStatBonus(thisHero.totalSPI), GetStatBonus(thisHero.totalMND)) + 1, 0, 9999);


                if (theHeroBase.mySpells[i].spellTier <= lvlToUnlock)
                {
                    float offsetX = distanceFromGameObjectCenter * 1.05f;


                    // Clones template child 1 but positions it against child 0, so every grid
                    // starts from the same origin.
                    GameObject newButton = Instantiate(Tracker.ST.uiController.charSelectMenu.transform.GetChild(1).gameObject, Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter, Quaternion.identity);
                    newButton.transform.SetParent(Tracker.ST.uiController.charSelectMenu.transform);
                    // The icon is loaded from Resources under Abilities by skill name; a missing
                    // asset yields null and an empty image.
                    Sprite mySprite = Resources.Load<Sprite>("Abilities/" + theHeroBase.mySpells[i].skillName);
                    Image mySpriteOutline = newButton.transform.GetChild(0).GetComponent<Image>();

                    // The name joins hero and skill as hero/Spell/skill, so both can be split back
                    // out on '/'.
                    newButton.transform.GetChild(0).gameObject.name = thisButton.name + "/Spell/" + theHeroBase.mySpells[i].skillName;
                    mySpriteOutline.sprite = mySprite;
                    newButton.transform.localScale = Vector3.one;
                    newButton.SetActive(true);
                    if (newButton.GetComponent<RectTransform>().transform.position.x > uiController.buttonLineUp[2].GetComponent<RectTransform>().transform.position.x)
                    {
                        offsetter[0] = 0;
                        offsetter[1] -= offsetX;
                        newButton.transform.position = Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter;

                    }
                    offsetter[0] += offsetX;

                }
            }

        }
        print("GETTING SPELL BUTTONS");
        SetCharacterButtons();
    }
    /// <summary>
    /// Opens the full monster browser: hides the first child of the first monster statistics
    /// element and the joystick, builds the grid of every enemy sprite, then plays menu sound 38 at
    /// half the master volume.
    /// </summary>
    public void ShowAllMonsters()
    {
        Tracker.ST.uiController.monsterStatisticsUIElements[0].transform.GetChild(0).gameObject.SetActive(false);
        Tracker.ST.uiController.ToggleJoystick(false);
        Tracker.ST.uiController.charSelectMenu.SetActive(true);
        PopulateMonsterChoices();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[38], .5f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Builds the tracking choice list from known monsters with a nonzero kill count, cloning child
    /// 2 of template child 2 as each button.
    /// </summary>
    public void PopulateMonsterChoicesRycard()
    {
        Tracker.ST.uiController.charSelectMenu.transform.GetChild(3).GetChild(0).gameObject.SetActive(true);
        Tracker.ST.partyController.trainingTextTitle.text = "Choose a Monster to Track";
        Tracker.ST.partyController.trainingText.text = "If that monster type is nearby, you will find tracks leading to it";
        Time.timeScale = 0;
        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.clickingDeactivated = true;

        Tracker.ST.uiController.charSelectMenu.gameObject.SetActive(true);
        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }
        Vector3 offsetter = Vector3.zero;


        GameObject bullshit = Tracker.ST.uiController.charSelectMenu.transform.GetChild(2).gameObject;
        // Spacing comes from children 3 and 4 of the monster template, child 2.
        float distanceFromGameObjectCenter = Vector2.Distance(bullshit.transform.GetChild(3).transform.position, new Vector2(bullshit.transform.GetChild(3).transform.position.x, bullshit.transform.GetChild(4).transform.position.y));
        for (int i = 0; i < database._knownMonsters.Count; i++)
        {
            if (database._knownMonsters[i].kills != 0)
            {

                float offsetX = distanceFromGameObjectCenter * 1.05f;


                GameObject newButton = Instantiate(Tracker.ST.uiController.charSelectMenu.transform.GetChild(2).transform.GetChild(2).gameObject, Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter, Quaternion.identity);
                newButton.transform.SetParent(Tracker.ST.uiController.charSelectMenu.transform);

                // Only the text before the first '-' is matched against sprite names, and a name
                // without '-' is used whole. Example: "abc-2" yields "abc".
                string[] monsterNameSplit = database._knownMonsters[i].monsterName.Split('-');
                print(monsterNameSplit[0]);
                Sprite mySprite = null;
                // There is no break, so when several sprite names start with the prefix the last
                // one in allEnemySprites wins; with no match the image gets no sprite.
                for (int j = 0; j < Tracker.ST.spriteCollections.allEnemySprites.Count; j++)
                {
                    if (Tracker.ST.spriteCollections.allEnemySprites[j].name.StartsWith(monsterNameSplit[0], System.StringComparison.Ordinal))
                    {
                        mySprite = Tracker.ST.spriteCollections.allEnemySprites[j];
                    }
                }
                Image mySpriteImage = newButton.transform.GetChild(0).GetComponent<Image>();


                // The "temp/Monster/" prefix plus the full monsterName, suffix included,
                // identifies the chosen monster.
                newButton.transform.GetChild(0).gameObject.name = "temp/Monster/" + database._knownMonsters[i].monsterName;
                mySpriteImage.sprite = mySprite;
                newButton.transform.localScale = Vector3.one;
                newButton.SetActive(true);
                if (newButton.GetComponent<RectTransform>().transform.position.x > uiController.buttonLineUp[2].GetComponent<RectTransform>().transform.position.x)
                {
                    offsetter[0] = 0;
                    offsetter[1] -= offsetX;
                    newButton.transform.position = Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter;

                }
                offsetter[0] += offsetX;

                // Applies the known monster's iconSize to the icon, after layout.
                mySpriteImage.transform.GetComponent<RectTransform>().localScale = new Vector3(database._knownMonsters[i].iconSize, database._knownMonsters[i].iconSize, 1);

            }

        }
        Tracker.ST.playerController.upClickDamper = 2;

        SetMonsterHighlightButtons();

    }
    /// <summary>
    /// Builds one button per enemy sprite in sprite-collection order: sprites that match a known
    /// monster become selectable, and the rest become greyed placeholders, so unknown monsters
    /// still take up a slot.
    /// </summary>
    public void PopulateMonsterChoices()
    {
        Tracker.ST.uiController.charSelectMenu.transform.GetChild(3).GetChild(0).gameObject.SetActive(false);
        Time.timeScale = 0;
        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.clickingDeactivated = true;
        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }
        Vector3 offsetter = Vector3.zero;


        GameObject bullshit = Tracker.ST.uiController.charSelectMenu.transform.GetChild(2).gameObject;
        float distanceFromGameObjectCenter = Vector2.Distance(bullshit.transform.GetChild(3).transform.position, new Vector2(bullshit.transform.GetChild(3).transform.position.x, bullshit.transform.GetChild(4).transform.position.y));
        for (int i = 0; i < Tracker.ST.spriteCollections.allEnemySprites.Count; i++)
        {
            bool knownMonster = false;
            // The first known monster whose name prefix begins the sprite name claims the sprite,
            // and the break keeps each sprite at one button. A short prefix can also match longer
            // sprite names, and an empty prefix matches every sprite.
            for (int j = 0; j < database._knownMonsters.Count; j++)
            {
                string[] monsterNameSplit = database._knownMonsters[j].monsterName.Split('-');

                if (Tracker.ST.spriteCollections.allEnemySprites[i].name.StartsWith(monsterNameSplit[0], System.StringComparison.Ordinal))
                {
                    knownMonster = true;

                    float offsetX = distanceFromGameObjectCenter * 1.05f;


                    GameObject newButton = Instantiate(Tracker.ST.uiController.charSelectMenu.transform.GetChild(2).gameObject, Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter, Quaternion.identity);
                    newButton.transform.SetParent(Tracker.ST.uiController.charSelectMenu.transform);
                    // The icon is the outer loop's sprite, while the name and icon size come from
                    // the matched monster.
                    Sprite mySprite = Tracker.ST.spriteCollections.allEnemySprites[i];
                    Image mySpriteImage = newButton.transform.GetChild(0).GetComponent<Image>();


                    newButton.transform.GetChild(0).gameObject.name = "temp/Monster/" + database._knownMonsters[j].monsterName;
                    mySpriteImage.sprite = mySprite;
                    newButton.transform.localScale = Vector3.one;
                    newButton.SetActive(true);
                    if (newButton.GetComponent<RectTransform>().transform.position.x > uiController.buttonLineUp[2].GetComponent<RectTransform>().transform.position.x)
                    {
                        offsetter[0] = 0;
                        offsetter[1] -= offsetX;
                        newButton.transform.position = Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter;

                    }
                    offsetter[0] += offsetX;

                    mySpriteImage.transform.GetComponent<RectTransform>().localScale = new Vector3(database._knownMonsters[j].iconSize, database._knownMonsters[j].iconSize, 1);
                    break;
                }

            }
            // Placeholders are non-interactable, half-alpha white and named with "?"; no sprite is
            // assigned, so the image shows whatever the template carries.
            if (!knownMonster)
            {
                float offsetX = distanceFromGameObjectCenter * 1.05f;


                GameObject newButton = Instantiate(Tracker.ST.uiController.charSelectMenu.transform.GetChild(2).gameObject, Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter, Quaternion.identity);
                newButton.transform.SetParent(Tracker.ST.uiController.charSelectMenu.transform);
                Sprite mySprite = Tracker.ST.spriteCollections.allEnemySprites[i];
                newButton.GetComponent<Button>().interactable = false;
                newButton.transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, .5f);
                newButton.transform.GetChild(0).gameObject.name = "temp/Monster/" + "?";
                
                newButton.transform.localScale = Vector3.one;
                newButton.SetActive(true);
                if (newButton.GetComponent<RectTransform>().transform.position.x > uiController.buttonLineUp[2].GetComponent<RectTransform>().transform.position.x)
                {
                    offsetter[0] = 0;
                    offsetter[1] -= offsetX;
                    newButton.transform.position = Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter;

                }
                offsetter[0] += offsetX;
            }

        }
        SetMonsterHighlightButtons();

    }
    /// <summary>
    /// Builds summon choices for the combatant whose turn it is. Only known monsters with all
    /// traits discovered and creature types passing the allowed and restricted filters get a
    /// button. Each button shows a mana cost and is disabled when the tier or mana falls short;
    /// Time.timeScale is left unchanged here.
    /// </summary>
    public void PopulateMonsterChoicesCombat(List<string> allowedTypes, List<string> restrictedTypes)
    {
       
        Tracker.ST.uiController.charSelectMenu.transform.GetChild(3).GetChild(0).gameObject.SetActive(false);
        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.clickingDeactivated = true;
        // Clears any previous summon selection before the new grid is offered.
        SceneController.sceneController.combatCycler.combatAbilities.summonName = "";
        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }
        Vector3 offsetter = Vector3.zero;
        CombatCycler tempCycler = SceneController.sceneController.combatCycler;

        GameObject bullshit = Tracker.ST.uiController.charSelectMenu.transform.GetChild(2).gameObject;
        float distanceFromGameObjectCenter = Vector2.Distance(bullshit.transform.GetChild(3).transform.position, new Vector2(bullshit.transform.GetChild(3).transform.position.x, bullshit.transform.GetChild(4).transform.position.y));
        
        for (int i = 0; i < database._knownMonsters.Count; i++)
        {
            print(database._knownMonsters[i].monsterName);
            // Requires each trait to have amountKnown of at least 1; a monster with an empty trait
            // list passes.
            bool allTraitsKnown = true;
            for (int j = 0; j < database._knownMonsters[i].monsterTraits.Count; j++)
            {
                if (database._knownMonsters[i].monsterTraits[j].amountKnown < 1)
                {
                    allTraitsKnown = false;
                }
            }
            if (allTraitsKnown)
            {
                List<string> monsterCreatureTypes = new List<string>();
                // monsterLvl 0 marks an unfilled record. The monster prefab is loaded from
                // Resources by name, and its level, creature types, icon size, boss flag and water
                // need are cached, so later calls skip the load. A prefab whose LVL is 0 is
                // reloaded on every call.
                if (database._knownMonsters[i].monsterLvl == 0)
                {
                    EntityStats monsterPrefabData = (Resources.Load("Prefabs/Monsters/" + database._knownMonsters[i].monsterName) as GameObject).GetComponent<EntityStats>();
                    database._knownMonsters[i].monsterLvl = (int)monsterPrefabData.LVL;
                    if (database._knownMonsters[i].monsterType == null)
                    {
                        database._knownMonsters[i].monsterType = new List<string>();
                    }
                    // Types are filled only when the stored list is empty; the secondary type is
                    // added only when its enum name is not "None".
                    if (database._knownMonsters[i].monsterType.Count == 0)
                    {
                        database._knownMonsters[i].monsterType.Add(monsterPrefabData.entityController.combatController.featController.m_CreatureType.ToString());
                        if(monsterPrefabData.entityController.combatController.featController.m_CreatureTypeSecondary.ToString() != "None")
                        {
                            database._knownMonsters[i].monsterType.Add(monsterPrefabData.entityController.combatController.featController.m_CreatureTypeSecondary.ToString());
                        }
                        
                    }
                    database._knownMonsters[i].iconSize = monsterPrefabData.iconSize;
                    database._knownMonsters[i].isBoss = monsterPrefabData.isBoss;
                    database._knownMonsters[i].needsWater = monsterPrefabData.entityController.needsWater;
                }
                monsterCreatureTypes.AddRange(database._knownMonsters[i].monsterType);


                // This one monster name gets Vermin added to the local list only; the stored types
                // stay unchanged, but it now takes the Vermin cost below.
                if (database._knownMonsters[i].monsterName == "slime_drop_1-1")
                {
                    monsterCreatureTypes.Add("Vermin");
                }

                // A water-needing monster gets no button when the water-presence object sits at
                // the exact position compared here, and Unity's Vector3 == tolerates tiny float
                // differences; every other monster goes through the type filters.
                if (database._knownMonsters[i].needsWater && Tracker.ST.uiController.combatCycler.waterPresence.transform.position == new Vector3(0,30,0))
                {

                }
                else
                {
                    // Allowed if any allowed entry is among the monster's types or is "Any"; then
                    // any restricted type present forces false, so restrictions win. Example:
                    // allowed {A}, restricted {B}, monster {A, B} is excluded. An empty
                    // allowedTypes list excludes every monster, which also keeps allowedTypes[0]
                    // below in range.
                    bool allowedTypeFound = false;
                    for (int j = 0; j < allowedTypes.Count; j++)
                    {
                        if (monsterCreatureTypes.Contains(allowedTypes[j]) || allowedTypes[j] == "Any")
                        {
                            allowedTypeFound = true;
                        }
                    }
                    for (int j = 0; j < restrictedTypes.Count; j++)
                    {
                        if (monsterCreatureTypes.Contains(restrictedTypes[j]))
                        {
                            allowedTypeFound = false;
                        }
                    }

                    if (allowedTypeFound)
                    {
                        print("Monster LVL: " + database._knownMonsters[i].monsterName + ": " + database._knownMonsters[i].monsterLvl);
                        float monsterManaCost = 0; //DETERMINED ACOORDING TO MONSTER LEVEL
                        // The cost is 12 per level for Vermin and 8 per level otherwise; the level
                        // is an int, so the product is already whole before rounding.
                        if (monsterCreatureTypes.Contains("Vermin"))
                        {
                            monsterManaCost = Mathf.RoundToInt(database._knownMonsters[i].monsterLvl * 12);
                        }
                        else
                        {
                            monsterManaCost = Mathf.RoundToInt(database._knownMonsters[i].monsterLvl * 8);
                        }
                        // monsterLvl / 3 is integer division, so Floor gets a whole number.
                        // Example: level 7, not Vermin, gives cost 56 and tier 2.
                        float monsterTier = Mathf.Floor(database._knownMonsters[i].monsterLvl / 3);

                        // Uses the same limit formula as spells, taken from the combatant whose
                        // turn it is.
                        float tierRequirement = Mathf.Clamp(Mathf.Max(GetStatBonus(tempCycler.currentEntityStats.totalSPI), GetStatBonus(tempCycler.currentEntityStats.totalMND)) + 1, 0, 9999);

                        print("Mana Cost: " + monsterManaCost);
                        print("Monster Tier: " + monsterTier);
                        print("Spell Tier Req: " + tierRequirement);

                        // Bosses rise one tier and cost four times as much. Example: a level 7
                        // Vermin boss costs 84 × 4 = 336 at tier 3.
                        if (database._knownMonsters[i].isBoss)
                        {
                            monsterTier += 1;
                            monsterManaCost *= 4;
                        }

                        float offsetX = distanceFromGameObjectCenter * 1.05f;

                        // Rows step down 1.328125 times the column step, so rows in this grid sit
                        // further apart than in the other grids.
                        float offsetY = offsetX * 1.328125f;
                        GameObject newButton = Instantiate(Tracker.ST.uiController.charSelectMenu.transform.GetChild(2).gameObject, Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter, Quaternion.identity);
                        newButton.transform.SetParent(Tracker.ST.uiController.charSelectMenu.transform);


                        string[] monsterNameSplit = database._knownMonsters[i].monsterName.Split('-');
                        print(monsterNameSplit[0]);
                        Sprite mySprite = null;
                        for (int j = 0; j < Tracker.ST.spriteCollections.allEnemySprites.Count; j++)
                        {
                            if (Tracker.ST.spriteCollections.allEnemySprites[j].name.StartsWith(monsterNameSplit[0], System.StringComparison.Ordinal))
                            {
                                mySprite = Tracker.ST.spriteCollections.allEnemySprites[j];
                            }
                        }
                        Image mySpriteImage = newButton.transform.GetChild(0).GetComponent<Image>();

                        // The button and its icon child both carry the monster name and
                        // allowedTypes[0]; the button name starts with the literal "manaCost",
                        // while the icon child's name starts with the actual cost.
                        newButton.name = "manaCost/SummonMonster/" + database._knownMonsters[i].monsterName + "/" + allowedTypes[0];
                        newButton.transform.GetChild(0).gameObject.name = monsterManaCost.ToString() + "/SummonMonster/" + database._knownMonsters[i].monsterName + "/" + allowedTypes[0];
                        mySpriteImage.sprite = mySprite;
                        newButton.transform.localScale = Vector3.one;
                        newButton.SetActive(true);
                        // Shows child 1 of the clone and writes the cost into the Text on its
                        // second child.
                        newButton.transform.GetChild(1).gameObject.SetActive(true);
                        newButton.transform.GetChild(1).GetChild(1).GetComponent<Text>().text = monsterManaCost.ToString();
                        Button myButton = newButton.GetComponent<Button>();

                        // The two checks run independently. When both fail, the mana check runs
                        // second, so the icon ends black at half alpha. Both set disabledColor to
                        // opaque white before disabling.
                        if (monsterTier > tierRequirement)
                        {
                            print("Tier too high");
                            mySpriteImage.color = new Color(1, 0, 0, .5f);
                            var colors = myButton.colors;
                            colors.disabledColor = new Color(1, 1, 1, 1);
                            myButton.colors = colors;
                            myButton.interactable = false;
                        }
                        if (monsterManaCost > tempCycler.currentEntityStats.totalManaPoints)
                        {
                            print("Not enough mana");
                            mySpriteImage.color = new Color(0, 0, 0, .5f);
                            var colors = myButton.colors;
                            colors.disabledColor = new Color(1, 1, 1, 1);
                            myButton.colors = colors;
                            myButton.interactable = false;
                        }

                        // Wrapping drops a row by offsetY here, while x still advances by offsetX.
                        if (newButton.GetComponent<RectTransform>().transform.position.x > uiController.buttonLineUp[2].GetComponent<RectTransform>().transform.position.x)
                        {
                            offsetter[0] = 0;
                            offsetter[1] -= offsetY;
                            newButton.transform.position = Tracker.ST.uiController.charSelectMenu.transform.GetChild(0).transform.position + offsetter;

                        }
                        offsetter[0] += offsetX;

                        newButton.transform.GetChild(0).transform.GetComponent<RectTransform>().localScale = new Vector3(database._knownMonsters[i].iconSize, database._knownMonsters[i].iconSize, 1);

                    }

                }


                




            }
        }
        SetMonsterHighlightButtons();
        // After the highlight buttons are set, the highlighter's image is reset to its first
        // sprite.
        Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];

    }
}
