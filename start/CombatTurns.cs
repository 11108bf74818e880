// The start's part for a hero's turn commands: the delay, flee,
// flip and auto buttons as the designer wired them to the UI's turn handlers, the
// button that cancels a cast, and the spells and summon buttons.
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
        // The hero turns to face the other way.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("FlipButton", ui.transform).onClick, ui.FlipCharProxy);
    }

    // The button that lets the hero's turn play itself.
    static void WireAutoTurn(UIController ui)
    {
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.autoTurnButton.GetComponent<Button>().onClick, ui.AutoProxy);
    }

    // The battle's spells button lists the hero's spells and abilities (a second press puts the
    // list away), as copies of the quick bar's last part, whose two parts space the rows; the
    // summon button offers the heroes waiting outside the battle to swap in.
    static void WireCombatSpellButtons(UIController ui)
    {
        Children(ui.quickSlotLineUp[0].transform.GetChild(8).gameObject, 2);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("SpellsButton", ui.transform).onClick, ui.GenerateSpellsAbilitiesCombat);
        UnityEditor.Events.UnityEventTools.AddStringPersistentListener(ui.combatSummonButton.onClick, Manager<PartyController>().PopulateCharacterChocies, "");
    }

    // The button that backs out of an ability or spell waiting for its target (a quick-slot key
    // presses it too).
    static void WireCancelCasting()
    {
        SpellDetails spellDetails = Manager<SpellDetails>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(spellDetails.cancelCastingButton.GetComponent<Button>().onClick, spellDetails.CancelSpellsCasting);
    }
}
