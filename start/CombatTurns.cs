// The start's part for a hero's turn commands and targets (jobs 35–36): the delay and flee
// buttons as the designer wired them to the UI's turn handlers, and the combat scene's two
// area-of-effect marker templates (small and large) that a held target click copies.
using UnityEngine;
using UnityEngine.UI;

public static partial class GameScene
{
    static void WireTurnButtons(UIController ui)
    {
        ui.delayTurnButton = Child("DelayTurnButton", ui.transform, true).gameObject;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.delayTurnButton.AddComponent<Button>().onClick, ui.DelayTurnProxy);
        ui.fleeButton = Child("FleeButton", ui.transform, true).gameObject;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.fleeButton.AddComponent<Button>().onClick, ui.FleeProxy);
    }

    // Each marker shows a sprite and stays put; its copies fade out and go when released.
    static void WireAreaMarkers(CombatCycler cycler)
    {
        foreach (FadeToNothing marker in new[] { cycler.areaOfEffectHighlighter1, cycler.areaOfEffectHighlighter2 })
        {
            marker.gameObject.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            marker.destroyOnFade = true;
        }
    }
}
