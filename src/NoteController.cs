/*
 * Shows the current item's text in the note panel. On each read it adds the item's keywords to the
 * dictionary, replaces every @-marker in the text with a generated magic word, and fires the
 * item's trigger on the first read only. CloseScroll hides the panel and restores the inventory
 * buttons when the inventory is open.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoteController : MonoBehaviour
{
    public GameObject note;

    public Sprite noteImage;

    public Text displayText;

    public UIController uiController;

    public void OpenScroll()
    {
        Tracker.ST.uiJoystickController.SetWindowState("None");

        Tracker.ST.database.SetMenuButtons();

        ItemBase retrievedItem = uiController.currentItem.GetComponent<ItemHolder>().itemBase;

        if (retrievedItem.keyword != null)
        {
            // Keywords are '/'-separated, e.g. "fire/ice" adds two words.
            string[] wordsToAdd = retrievedItem.keyword.Split('/');

            for (int i = 0; i < wordsToAdd.Length; i++)
            {
                Tracker.ST.invoker.AddWordToDictionary(wordsToAdd[i]);
            }
        }

        string tempString = uiController.currentItem.GetComponent<UnityEngine.UI.Text>().text;
        // Text before the first @ is kept as is. Each later piece must start with one digit naming
        // a magic-word index, e.g. "You see @3 glow" becomes "You see " followed by word 3 and
        // then " glow".
        string[] splitString = tempString.Split('@');

        tempString = "";
        tempString += splitString[0];

        for (int i = 1; i < splitString.Length; i++)
        {
            print(i);
            print(splitString[i]);
            string myTempString = splitString[i];

            // Only one character is read, so indexes run from 0 to 9, and a non-digit there makes
            // Parse throw.
            int wordIndex = int.Parse(myTempString.Substring(0, 1));

            myTempString = myTempString.Remove(0, 1);

            // The word at this index is generated before it is read from the saved magic-word
            // list.
            Tracker.ST.database.GetComponent<MagicWordGenerator>().AddNewMagicWord(wordIndex);
            print(Tracker.ST.gameVariables.myVariables.magicWords[wordIndex]);
            tempString += Tracker.ST.gameVariables.myVariables.magicWords[wordIndex] + myTempString;
        }

        gameObject.GetComponent<NoteController>().displayText.text = tempString;

        TriggerController triggerController = null;

        if (retrievedItem.activateTriggerOnRead)
        {
            triggerController = uiController.currentItem.GetComponent<TriggerController>();
        }

        // The trigger fires only when the item allows it, the component exists and the item is
        // unread. The used flag is set on every read.
        if (triggerController != null && retrievedItem.used == false)
        {
            triggerController.TriggerInitiate();
        }

        retrievedItem.used = true;
    }

    public void CloseScroll()
    {
        if (gameObject.activeSelf)
        {
            uiController.noteScroll.SetActive(false);

            if (Tracker.ST.uiController.displayInventory)
            {
                Tracker.ST.uiController.SetUpInventoryButtons();
            }
        }
    }
}
