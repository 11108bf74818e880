/*
 * These tests drive a rat battle the way a player would, with button clicks and world clicks, and
 * let the engine loop run until the combat cycler reaches the expected state. They check turn
 * order in Cycler.allEntitiesList, escapes in Cycler.fledHeroesList, and outcomes in the message
 * log, the game variables and the stat tracker. The last test changes the rat prefab's damage and
 * the heroes' hit points before StartBattle, so the rat's first hits end the fight.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A hero's turn commands (flip, delay, skip, flee), and a battle the party loses.
public class TurnCommandTests : CombatTest
{
    static void Click(GameObject button)
    {
        // Calls the listeners directly rather than sending a pointer event, so the result doesn't
        // depend on where the button sits on screen.
        button.GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void DelayingMovesTheHeroOnePlaceLaterAndSkippingPassesTheTurn()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        Assert.Equal(new[] { "Lannon", "Arbo", "giant_rat_1-10" }, Cycler.allEntitiesList.ConvertAll(e => e.name));
        // The Wanderer turns round.
        SpriteRenderer look = Cycler.currentEntityController.mySpriteRenderer;
        bool facing = look.flipX;
        Click(ST.uiController.movementDisplay.transform.Find("FlipButton").gameObject);
        Assert.NotEqual(facing, look.flipX);
        // The Wanderer waits: the dog goes first, then the Wanderer, before the rat.
        Click(ST.uiController.delayTurnButton);
        // Waits for the dog's turn to be ready for input (its quick slots showing) before reading
        // the new order.
        Assert.True(EngineLoop.RunUntil(() => Cycler.currentEntity.name == "Arbo" && Cycler.quickSlots.activeSelf, 300));
        Assert.Equal(new[] { "Arbo", "Lannon", "giant_rat_1-10" }, Cycler.allEntitiesList.ConvertAll(e => e.name));
        Assert.Equal("Arbo", Cycler.currentEntity.name);
        Vector3 dog = Cycler.currentEntity.transform.position;
        Click(ST.uiController.skipTurnButton);
        Assert.True(GameScene.NextHeroTurn());
        Assert.Equal("Lannon", Cycler.currentEntity.name);
        // Skipping leaves the dog where it stood; partyMembers[1] is the same dog whose position
        // was saved before the skip.
        Assert.Equal(dog, ST.partyController.partyMembers[1].transform.position);
        Assert.Equal(new[] { "Wanderer skipped a turn.", "Dog skipped a turn." }, ST.messageQueuer.logBook);
    }

    [Fact]
    public void HeroesWhoReachTheLeftEdgeFleeAndTheBattleEnds()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        // The counter is read before the flight, so the check at the end shows exactly one escape
        // was added.
        int fled = ST.gameVariables.myVariables.statTracker.timesFled;
        // A click on the tile left of the Wanderer, mid-screen, walks him there for one move.
        CombatController wanderer = Cycler.currentEntityController;
        Vector3 left = wanderer.transform.position + Vector3.left;
        WorldClick.On(left);
        EngineLoop.RunUntil(() => !wanderer.isMoving && ST.uiController.skipTurnButton.activeSelf, 600);
        Assert.Equal(left, wanderer.transform.position);
        // A one-tile step costs one point of movement: with a movementRate of 3, moveLimit would
        // be 2.
        Assert.Equal(wanderer.GetComponent<EntityStats>().movementRate - 1, wanderer.moveLimit);
        // Each hero walks left; one standing on the edge flees, else it skips.
        for (int i = 0; i < 6 && Cycler.fledHeroesList.Count < 2; i++)
        {
            CombatController hero = Cycler.currentEntityController;
            // The edge column keeps the hero's row; only x moves to the left edge.
            Vector3 edge = new Vector3(-7, hero.transform.position.y, -1);
            WorldClick.On(edge);
            WorldClick.On(edge);
            EngineLoop.RunUntil(() => !hero.isMoving && ST.uiController.skipTurnButton.activeSelf, 600);
            // The flee button shows only for a hero who reached the edge, so a hero still short of
            // it passes its turn instead.
            Click(ST.uiController.fleeButton.activeSelf ? ST.uiController.fleeButton : ST.uiController.skipTurnButton);
            GameScene.NextHeroTurn();
        }
        // The dog, nearer the edge, gets away first.
        Assert.Equal(new[] { "Arbo", "Lannon" }, Cycler.fledHeroesList.ConvertAll(h => h.name));
        // After both heroes flee, the round is flagged as over even though the rat is still alive.
        Assert.True(Cycler.roundOverPreEmpt);
        Assert.True(EngineLoop.RunUntil(() => ST.uiController.combatResolutionUIElements[0].activeSelf, 600));
        Assert.True(ST.gameVariables.justFled);
        Assert.Equal(fled + 1, ST.gameVariables.myVariables.statTracker.timesFled);
    }

    [Fact]
    public void WhenTheRatFellsEveryHeroTheDeathScreenShows()
    {
        EntityStats ratData = Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityStats>();
        // Fifty damage is far more than the 1 hit point each hero is given below, so each hit
        // fells a hero.
        ratData.minDamage = ratData.maxDamage = 50;
        foreach (EntityStats hero in ST.partyController.allCharacterStats)
        {
            hero.hitPoints = hero.totalHitPoints = 1;
        }
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        // The cap of six turns stops the test from hanging if the rat never ends the round.
        for (int i = 0; i < 6 && !Cycler.roundOverPreEmpt; i++)
        {
            Click(ST.uiController.skipTurnButton);
            GameScene.NextHeroTurn();
        }
        Assert.All(ST.partyController.allCharacterCC, cc => Assert.True(cc.isDead));
        Assert.Contains("All heroes have been defeated!", ST.messageQueuer.logBook);
        Assert.True(EngineLoop.RunUntil(() => ST.deathScreen.activeSelf, 3000));
        Assert.True(ST.gameVariables.allDied);
    }
}
