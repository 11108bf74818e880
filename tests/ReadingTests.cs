/*
 * Drives reading through the inventory UI and checks what each text teaches. Read makes sure the
 * item is held, opens the inventory only if it is closed, selects the item's slot, loads its
 * stats, presses Read and runs a frame. The tests cover a note that teaches a word and fires a
 * trigger, a skill primer read by a hero and a dog, a primer of a skill nobody has, and magic-word
 * endings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Read books, notes and lore.
public class ReadingTests : GameTest
{
    // Adds the item to the shared inventory, opens the inventory, picks it and presses Read.
    static ItemBase Read(string item)
    {
        UIController ui = Tracker.ST.uiController;
        // The prefab's identified name is looked up in the group inventory, and a copy is added
        // only when the lookup returns 999999, so a second read uses the item already held.
        if (Parser.FindItemIndexInGroupInv(((GameObject)Resources.Load("Prefabs/Items/" + item)).GetComponent<ItemHolder>().itemBase.identifiedName) == 999999)
        {
            GF.AddWeakItem(item);
        }
        // The guard keeps a second read from toggling an open inventory shut.
        if (!ui.inventoryToggle)
        {
            EventSystem.current.SetSelectedGameObject(ui.ui_playerSlots[0]);
            ui.ToggleInventory();
        }
        // The slot is matched by the path's ending, e.g. "Note/old_note_1-1" ends with
        // "old_note_1-1"; the same index picks both the UI slot and the returned item.
        int index = Tracker.ST.partyController.inventoryItems.FindIndex(i => item.EndsWith(i.prefabName));
        EventSystem.current.SetSelectedGameObject(ui.ItemInvSlot[index]);
        ui.FetchInventoryItemStats();
        ui.readButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // One frame lets the read's effects run before the caller checks them.
        EngineLoop.RunFrames(1);
        return Tracker.ST.partyController.inventoryItems[index];
    }

    [Fact]
    public void ReadingANoteTeachesItsWordAndMagicWordAndFiresItsTriggerOnce()
    {
        Assert.True(GameScene.StartNewGame());
        Read("Note/old_note_1-1");
        string magicWord = ST.gameVariables.myVariables.magicWords[1];
        Assert.NotEqual("unlearned", magicWord);
        NoteController note = ST.uiController.noteController;
        Assert.Equal("Say " + magicWord + " at the crypt.", note.displayText.text);
        Assert.True(note.displayText.gameObject.activeInHierarchy);
        note.CloseScroll();
        Assert.False(note.displayText.gameObject.activeInHierarchy);
        Assert.Contains("crypt", ST.database._knownTopicWords);
        Assert.True(ST.gameVariables.myVariables.foundFairy);
        // Read again: the same word, and the trigger stays spent.
        ST.gameVariables.myVariables.foundFairy = false;
        Read("Note/old_note_1-1");
        Assert.Equal(magicWord, ST.gameVariables.myVariables.magicWords[1]);
        Assert.False(ST.gameVariables.myVariables.foundFairy);
    }

    [Fact]
    public void APrimerTeachesItsSkillOncePerHeroButNotToAnimals()
    {
        Assert.True(GameScene.StartNewGame());
        SkillBase hero = Parser.GetSkillBase(ST.partyController.allCharacterStats[0].skillsHolder.mySkills, "Identify");
        SkillBase dog = Parser.GetSkillBase(ST.partyController.allCharacterStats[1].skillsHolder.mySkills, "Identify");
        float heroProgress = hero.skill_Progress, dogProgress = dog.skill_Progress;
        ItemBase primer = Read("Book/identify_primer_1-1");
        Assert.True(ST.uiController.bookController.gameObject.activeSelf);
        Assert.Equal(heroProgress + 5, hero.skill_Progress);
        Assert.Equal(dogProgress, dog.skill_Progress);
        Assert.Contains("Lannon", primer.charactersWhoUsed);
        ST.uiController.bookController.closeButtonUnder.onClick.Invoke();
        Assert.False(ST.uiController.bookController.gameObject.activeSelf);
        // A second read by the same hero leaves progress at the first read's +5.
        Read("Book/identify_primer_1-1");
        Assert.Equal(heroProgress + 5, hero.skill_Progress);
    }

    [Fact]
    public void APrimerOfASkillNoHeroHasTeachesNothingAndStaysUnread()
    {
        Assert.True(GameScene.StartNewGame());
        SkillBase hero = Parser.GetSkillBase(ST.partyController.allCharacterStats[0].skillsHolder.mySkills, "Identify");
        hero.doIHaveThisSkill = false;
        float heroProgress = hero.skill_Progress;
        ItemBase primer = Read("Book/identify_primer_1-1");
        Assert.Equal(heroProgress, hero.skill_Progress);
        Assert.False(primer.used);
    }

    [Fact]
    public void EachNewMagicWordEndsInASyllableNotUsedBefore()
    {
        Assert.True(GameScene.StartNewGame());
        // Twelve words from the maker's twelve endings (capitalised after a ' or a -).
        MagicWordGenerator maker = ST.database.GetComponent<MagicWordGenerator>();
        // A fixed seed makes the twelve words, and so this test, repeatable.
        Random.InitState(3);
        for (int slot = 10; slot < 22; slot++)
        {
            maker.AddNewMagicWord(slot);
        }
        // Words are lower-cased before matching because the maker capitalises after ' or -; Find
        // takes the first suffix a word ends with as its ending.
        List<string> endings = ST.gameVariables.myVariables.magicWords.GetRange(10, 12).ConvertAll(w => maker.suffixWord.Find(s => w.ToLower().EndsWith(s)));
        Assert.Equal(12, new HashSet<string>(endings).Count);
    }
}
