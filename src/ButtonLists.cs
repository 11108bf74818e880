/*
 * Holds the navigable object sets for each menu and screen, and builds lists on the fly from
 * generated UI hierarchies. The two builders first destroy the highlighter's dropdown clone, then
 * walk the live transform tree and keep only active children. GetDropDownItems serves whichever of
 * the lore, action or search dropdowns is open. GetListFromGeneratedList serves any container of
 * generated children, with an optional step one level down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonLists : MonoBehaviour {

	/// <summary>
	/// Each list below is one screen's set of selectable objects; being public, they are serialized
	/// by Unity and can be assigned in the inspector.
	/// </summary>
	public List<GameObject> introButtons;
	public List<GameObject> newGameButtons;
	public List<GameObject> skillSelectionButtons;
	public List<GameObject> saveLoadButtons;
	public List<GameObject> preferencesButtons;
	public List<GameObject> creditsButtons;
	public List<GameObject> topBarButtons;

	public List<GameObject> settingsButtons;
	public List<GameObject> achievementButtons;

	public List<GameObject> binaryChoiceButtons;

	public List<GameObject> playerButtons;
	public List<GameObject> availablePlayerButtons;

	public List<GameObject> individualQuestButtons;
	public List<GameObject> questListButtons;

	public List<GameObject> individualRecipeButtons;
	public List<GameObject> recipeListButtons;

	public List<GameObject> individualMonsterButtons;

	public List<GameObject> talkDialogueButtons;
	public List<GameObject> exchangeButtons;

	public List<GameObject> disarmButtons;

	public List<GameObject> inventoryButtons;
	public List<GameObject> inventoryWChestButtons;
	public List<GameObject> shopInventoryButtons;
	public List<GameObject> shopSellButtons;

	public List<GameObject> stashButtons;

	public List<GameObject> trashButtons;

	public List<GameObject> sortButtons;

	public List<GameObject> formationButtons;
	public List<GameObject> abilitySpellSkillButtons;

	public List<GameObject> combatEndButtons;
	public List<GameObject> minorBugButtons;
	public List<GameObject> majorBugButtons;

	public List<GameObject> campingButtons;
	public List<GameObject> characterButtons;
	public List<GameObject> trainButtons;
	public List<GameObject> renameButtons;
	public List<GameObject> identifyButtons;
	public List<GameObject> enchantButtons;
	public List<GameObject> forgeButtons;
	public List<GameObject> sharpenButtons;
	public List<GameObject> brewButtons;
	public List<GameObject> dismissButtons;

	public List<GameObject> inputButtons;

	public List<GameObject> oskButtons1;

	public int inventoryTabIndex;
	public List<GameObject> inventoryTabs;

	public List<GameObject> alertButtons;

	public int combatState;
	public List<GameObject> combatButtons;

	public List<GameObject> respectButtons;

	public List<GameObject> informationButtons;

	public List<GameObject> subInformationButtons;

	public List<GameObject> controlsButtons;
	public List<GameObject> rebindButtons;
	public List<GameObject> thumbStickButtons;

    //Automagic
    public List<GameObject> GetDropDownItems (){



        // The clone is detached before Destroy because Destroy takes effect only at the end of the
        // frame; once detached, it is no longer counted among the children of the hierarchy it sat
        // in during this frame.
        if (Tracker.ST.buttonHighlighter.dropDownMimic)
        {
            Tracker.ST.buttonHighlighter.dropDownMimic.transform.SetParent(null);
            Destroy(Tracker.ST.buttonHighlighter.dropDownMimic);
        }

        List<GameObject> buttons = new List<GameObject>();
        // A dropdown counts as open when it has more than one child, and only the first open one
        // is read, in lore, action, search order. Items sit at
        // GetChild(1).GetChild(0).GetChild(0); the loop starts at 1, so child 0 is never listed,
        // and inactive items are dropped.
        if (Tracker.ST.uiController.loreDropdown.transform.childCount > 1)
        {
            for (int i = 1; i < Tracker.ST.uiController.loreDropdown.transform.GetChild(1).GetChild(0).GetChild(0).childCount; i++)
            {
                if (Tracker.ST.uiController.loreDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(i).gameObject.activeSelf)
                {
                    buttons.Add(Tracker.ST.uiController.loreDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(i).gameObject);
                }
            }

        }else if (Tracker.ST.uiController.actionDropdown.transform.childCount > 1)
        {
            for (int i = 1; i < Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).childCount; i++)
            {
                if (Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(i).gameObject.activeSelf)
                {
                    buttons.Add(Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(i).gameObject);
                }
            }

            // With a remembered spell icon, option 4 and content child 5 become the repeat-spell
            // entry; the indices stay one apart, consistent with child 0 being skipped. The rename
            // and icon change act on the object itself, so an entry already added to buttons shows
            // them too.
            if (Tracker.ST.uiController.lastSpellImage != null)
            {
                Tracker.ST.uiController.actionDropdown.options[4].image = Tracker.ST.uiController.lastSpellImage;
                Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(5).name = Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(5).name.Replace("NullOption", "RepeatSpell");
                Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(5).GetChild(0).GetComponent<Image>().sprite = Tracker.ST.uiController.lastSpellImage;
                Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(5).GetChild(0).GetComponent<Image>().enabled = true;
            }

        }else if (Tracker.ST.uiController.searchDropdown.transform.childCount > 1)
        {
            for (int i = 1; i < Tracker.ST.uiController.searchDropdown.transform.GetChild(1).GetChild(0).GetChild(0).childCount; i++)
            {
                if (Tracker.ST.uiController.searchDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(i).gameObject.activeSelf)
                {
                    buttons.Add(Tracker.ST.uiController.searchDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(i).gameObject);
                }
            }

        }
        // Empty when no dropdown is open.
        return buttons;
    }

    //Automagic
    public List<GameObject> GetListFromGeneratedList(Transform toCheck, bool levelsDown = false, int howManyLevels = 0, int startIndex = 0)
    {
        // Collects active children of toCheck from startIndex on whose names do not start with
        // '_'. Example: startIndex 1 over Header, A, _B, C (inactive) returns only A.
        if (Tracker.ST.buttonHighlighter.dropDownMimic)
        {
            Destroy(Tracker.ST.buttonHighlighter.dropDownMimic);
        }
        // Child and result counts are printed to the console.
        print(toCheck.childCount);

        List<GameObject> buttons = new List<GameObject>();
        // With levelsDown, each child's own child at index howManyLevels is tested and added
        // instead. A child without a child at that index makes GetChild throw, so every entry must
        // share one layout.
        for (int i = startIndex; i < toCheck.transform.childCount; i++){
			if (!levelsDown) {
				if (toCheck.transform.GetChild (i).gameObject.activeSelf && toCheck.transform.GetChild (i).gameObject && !toCheck.transform.GetChild (i).gameObject.name.StartsWith ("_")) {
					buttons.Add (toCheck.transform.GetChild (i).gameObject);
				}
			} else {
				if (toCheck.transform.GetChild (i).GetChild(howManyLevels).gameObject.activeSelf && toCheck.transform.GetChild (i).GetChild(howManyLevels).gameObject && !toCheck.transform.GetChild (i).GetChild(howManyLevels).gameObject.name.StartsWith ("_")) {
					buttons.Add (toCheck.transform.GetChild (i).GetChild(howManyLevels).gameObject);
				}
			}
        }

        print(buttons.Count);
        return buttons;
    }

}
