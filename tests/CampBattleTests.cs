using System.Collections.Generic;
using UnityEngine;
using Xunit;

// A battle begun by a monster that creeps up on the party (an ambush), at camp or not.
public class CampBattleTests : CombatTest
{
    static void Ambush()
    {
        Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityController>().entityState.unnoticed = true;
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        Assert.True(ST.gameVariables.ambushed);
    }

    [Fact]
    public void AnAmbushAtCampFieldsThePartyInItsSeatsRoundTheCampfire()
    {
        ST.dayNightController.currentTimeOfDay = 0.9f;
        EngineLoop.RunFrames(1);
        ST.toggleLight.ToggleCampFire();
        Assert.True(EngineLoop.RunUntil(() => ST.toggleLight.camping, 300));
        List<Vector3> seats = new List<Vector3>(ST.partyController.campPlacement);
        Ambush();
        // The heroes keep the seats they had round the fire; the rat strikes first (+11).
        for (int i = 0; i < seats.Count; i++)
        {
            Assert.Equal(new Vector3(seats[i].x, seats[i].y, -1), ST.partyController.partyMembers[i].transform.position);
        }
        EntityStats rat = Stats(Cycler.enemiesList[0]);
        Assert.InRange(rat.rolledInitiative, rat.initiative + 6, rat.initiative + 16);
        // The field is lit by a campfire in its middle, not the torch.
        Assert.Equal(Vector3.zero, ST.toggleLight.campFire.transform.position);
        Assert.False(Cycler.combatTorchImage.transform.GetChild(1).GetComponent<SpriteRenderer>().enabled);
        Assert.Equal("CampFireLightWard_3x3", Cycler.mainLightWard.name);
    }

    [Fact]
    public void AnAmbushWithTooFewFreeTilesRoundTheMiddleStillFieldsEveryHero()
    {
        // A combat scene whose designer set boulders on all but one tile round its middle.
        System.Action<string> build = EngineLoop.sceneBuilder;
        EngineLoop.sceneBuilder = name =>
        {
            build(name);
            foreach (Vector2 tile in GF.GetSpiralNum(1, 0, 0, 0, true))
            {
                if (name.Contains("combat") && tile != new Vector2(-1, -1))
                {
                    GameObject boulder = new GameObject("Boulder");
                    boulder.layer = LayerMask.NameToLayer("Obstructions");
                    boulder.transform.position = tile;
                    boulder.AddComponent<BoxCollider2D>().size = new Vector2(0.9f, 0.9f);
                }
            }
        };
        Ambush();
        // The leader takes the free tile; the dog, with none left, the fallback tile by his place.
        Assert.Equal(new Vector3(-1, -1, -1), Cycler.heroesList[0].transform.position);
        Assert.Equal(Cycler.surroundingTiles[1] - Vector3.forward, Cycler.heroesList[1].transform.position);
    }
}
