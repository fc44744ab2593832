using System;
using System.Linq;
using Assets.Script;
using UnityEngine;
using Xunit;
using static CreatureTests;
using static Game;

// Drowning, rescue, falls and families: settlers placed where a save puts them, tiles broken as a
// shark's last bite breaks them.
public class SettlerTests
{
    // Runs till the settler is walking.
    static void Walking(Pirate settler, Func<bool> also)
    {
        var at = settler.transform.position;
        Assert.True(Until(() =>
        {
            bool moved = settler.transform.position != at;
            at = settler.transform.position;
            return moved && also();
        }, 30), "the settler never walked");
    }

    [Fact]
    public void ASettlerOnABrokenTileDrownsTillAClickedHelperPullsItOut()
    {
        StartGame();
        var settlers = GameManager.EntityManager.AllPirates.ToArray();
        var drowning = settlers[0];
        Walking(drowning, () => settlers[1].CanBeUnderControl);
        var tile = GameManager.Map.GetLand(drowning.GetNode());
        // The helper stands on another tile, as a save places it, so no walk begun before the break crosses the hole.
        settlers[1].StopCurrentState();
        settlers[1].transform.position = GameManager.Map.AllLands.First(l => l != tile).transform.position;
        tile.Dispose();
        Assert.Equal(EntityStateType.Drown, drowning.EntityState);
        Runner.Wait(1);
        Assert.Equal(tile.transform.position, drowning.transform.position); // where the tile was: the walk ended
        Assert.True(drowning.Hp < 100, "no harm in the sea");

        Assert.True(Until(() => Hover(drowning) == "Cursors/Attack", 3), "no attack cursor"); // once the other is not in front
        Runner.Execute("click");
        Assert.Equal(EntityStateType.Help, settlers[1].EntityState);
        Assert.True(Until(() => drowning.EntityState != EntityStateType.Drown, 10), "not pulled out");
        Assert.False(drowning.Die);
        Assert.NotNull(GameManager.Map.GetLand(drowning.GetNode()));
        Assert.Empty(Runner.Errors);
    }

    [Fact]
    public void ASettlerOnABrokenUpperFloorFallsHurtOntoTheRaftOrIntoTheSeaWhereSharksComeForIt()
    {
        StartGame();
        var settlers = GameManager.EntityManager.AllPirates.ToArray();
        var floors = new[] { Game.Build(2, -2, -2, 1), Game.Build(2, 3, 0, 1) }; // over the raft, over the sea
        for (int i = 0; i < 2; i++)
        {
            settlers[i].transform.position = floors[i].transform.position; // as a save places it
            floors[i].Dispose();
            Assert.Equal(EntityStateType.FallDown, settlers[i].EntityState);
            Assert.True(Until(() => settlers[i].EntityState != EntityStateType.FallDown, 2));
            Assert.Equal(floors[i].transform.position - new Vector3(0, Graph.CellY, 0), settlers[i].transform.position);
            Assert.Equal(i == 0 ? 100 - 30 * Graph.CellY : 100, settlers[i].Hp, 0); // hurt by the fall onto the raft
        }
        Assert.Equal(EntityStateType.Drown, settlers[1].EntityState);

        var sharks = new[] { Game.At(-4, 0), Game.At(0, 3), Game.At(0, -4), Game.At(3, 3), Game.At(3, -3) }.Select(at => Place<Shark>("Shark", at, 60)).ToArray();
        // By day, when sharks bite no tiles.
        Assert.True(Until(() => { GameManager.Main.dayTimer = 0; return sharks.Any(s => s.EntityState == EntityStateType.AttackEntity); }, 18), "the sharks let it be");
    }

    [Fact]
    public void ASatisfiedPairHasABabyOnceTheRaftIsBigEnoughAndItGrowsIntoASettler()
    {
        StartGame();
        var settlers = GameManager.EntityManager.AllPirates.ToArray();
        foreach (var settler in settlers)
        {
            settler.PirateStatus = new PirateStatus(); // fed, watered and rested, as a save holds it
        }
        Assert.False(EntityGenerator.CanGenerateBaby()); // 16 tiles: room for one settler
        for (int z = -2; z <= 1; z++)
        {
            Game.Build(2, 2, z);
            Game.Build(2, -3, z);
        }
        for (int x = -3; x <= 2; x++)
        {
            Game.Build(2, x, 2);
        }
        Assert.True(EntityGenerator.CanGenerateBaby()); // 30 tiles: room for three

        var man = settlers.Single(p => p.GetComponent<CharacterRender>().gender == CharacterRender.sex.man);
        var woman = settlers.Single(p => p.GetComponent<CharacterRender>().gender == CharacterRender.sex.woman);
        Assert.True(man.IsSatisfied && woman.IsSatisfied);
        man.ForceFuck(woman); // the generator's pairing
        Assert.True(Until(() => GameManager.Map.Babies.childCount == 1, 30), "no baby");
        Runner.Frame();
        Assert.False(EntityGenerator.CanGenerateBaby()); // the baby takes the third place

        var baby = GameManager.Map.Babies.GetComponentInChildren<GrowUp>();
        baby.age = baby.growTime; // grown, as a save's age sets it
        Runner.Wait(0.1f);
        Assert.Equal(0, GameManager.Map.Babies.childCount);
        Assert.Equal(3, GameManager.EntityManager.AllPirates.Count());
        Assert.Equal(3, GameManager.Map.Pirates.childCount);
        Assert.Empty(Runner.Errors);
    }
}
