/*
 * Starts the Crevice spell. The first phase shows enemy positions and waits for a tile to be
 * picked. Crevice_Phase2 then takes that tile, or the current target's position for an automated
 * caster, and hands it to Crevice_Phase3.
 */
using UnityEngine;


public partial class CombatAbilities
{
    private void Crevice()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;

        ShowEnemyPositions(true, false, false);

        combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        print("PREPARING TO OPEN A CREVBICE!");

        combatCycler.abilityActionText = "Select a Location";
    }
    private void Crevice_Phase2()
    {
        executingAbilityOrSpell = true;

        combatCycler.waitingForResponse = false;

        // The released mouse position is used unless the caster is automated, since an automated
        // caster makes no click.
        Vector3 calcLocation = combatCycler.releasedPos;

        if (IsAutomated(combatCycler.currentEntityController))
        {
            calcLocation = combatCycler.currentTarget.transform.position;
        }
        StartCoroutine(Crevice_Phase3(calcLocation));

        // The cancel button is hidden once the location has been passed on.
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
    }
}
