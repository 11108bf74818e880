// The start's part for dialogue, quests, scripted events, items, loot and shops (jobs 21-29): the
// scene's objects that the designer set up for them.
using UnityEngine;

public static partial class GameScene
{
    static void WireStory()
    {
        UIController ui = Manager<UIController>();
        // The dialogue scroll, the book and the alert are the objects that carry their controllers.
        ui.dialogueScroll = ui.scrollController.gameObject;
        ui.dialogueBook = ui.bookController.gameObject;
        ui.alertScroll = ui.alertController.gameObject;
        // The parchment unrolls in 0.8 × fillTime seconds.
        ui.scrollController.fillTime = 2;
        // The invoker and item-use templates wait switched off: the game copies them and switches
        // the copy on, which fires its handler.
        Manager<Tracker>().universalInvoker.SetActive(false);
        Manager<Tracker>().itemInvoker.SetActive(false);
    }
}
