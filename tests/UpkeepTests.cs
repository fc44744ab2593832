using System.Linq;
using Assets.Script;
using UnityEngine;
using Xunit;

// Repair and demolish with the tools, floors one level up and the item counters, played through
// typed commands on the new game.
public class UpkeepTests
{
    static void Start()
    {
        Game.Start();
        GameManager.Main.SetAutoSave(false); // as the system menu's toggle: no saves past a day
    }

    static Location Land(float x, float z, int level = 0)
    {
        return GameManager.Map.GetLand(Game.At(x, z, level).GetNode());
    }

    static int Total(int item)
    {
        GameManager.ItemManager.Refresh();
        return GameManager.ItemManager.GetResourceCount(item);
    }

    static bool Shown(Transform t)
    {
        return t.gameObject.activeSelf;
    }

    [Fact]
    public void TheRepairToolBringsWoodToADamagedTileUntilItIsWhole()
    {
        Start();
        var tile = Land(-2, -2);
        tile.Hp = 40; // as a shark's bite leaves it
        Game.Play("button Canvas/Tools/Repair", "mouse -2 -2", "click", "rightclick");
        Assert.True(tile.Repairing);
        Game.Until(() => !tile.Repairing, 10);
        Assert.Equal(tile.HpMax, tile.Hp);
        Assert.False(tile.Repairing);
        Assert.Equal(10 - 2, Total(ItemConfig.Wood)); // 2 wood a tile, times the damage, rounded up
        Assert.Empty(Runner.Errors);
    }

    [Fact]
    public void ASecondRepairClickCancelsAndAWholeTileIsNotRepaired()
    {
        Start();
        var tile = Land(-2, -2);
        tile.Hp = 40;
        Game.Play("button Canvas/Tools/Repair", "mouse -2 -2", "click", "click", "mouse -1 -2", "click");
        Assert.False(tile.Repairing);
        Assert.False(Land(-1, -2).Repairing);
        Runner.Wait(6);
        Assert.Equal(40, tile.Hp);
        Assert.Equal(LocationState.Idle, tile.State);
        Assert.Equal(10, Total(ItemConfig.Wood));
    }

    [Fact]
    public void TheDemolishToolTakesDownABuildingAWallAndATileAndGivesBackTheirMaterials()
    {
        Start();
        var wall = Game.Build(14, -1, 1);
        // Emma alone: an idle settler could walk onto the tile in the moment before it goes.
        var settlers = GameManager.EntityManager.AllPirates.ToArray();
        var emma = CreatureTests.Alone(settlers, settlers.First(p => p.name == "Emma"));
        Game.Play("button Canvas/Tools/Demolish", "mouse -2 -2", "click");
        bool steppedOff = false;
        Game.Until(() => (steppedOff |= emma.EntityState == EntityStateType.ForceMoveTo) && Land(-2, -2) == null, 7.5f);
        Assert.Null(Land(-2, -2));
        // The settler who took the tile apart stepped off it first.
        Assert.True(steppedOff, "not sent off the tile");
        Assert.Equal(100, emma.Hp);
        Assert.NotEqual(EntityStateType.Drown, emma.EntityState);
        Game.Play("mouse -2 1", "click", "mouse -1 1.45", "click");
        Game.Until(() => wall == null && GameManager.Map.GetBuilding(Game.At(-2, 1).GetNode()) == null, 10);
        Assert.Null(GameManager.Map.GetBuilding(Game.At(-2, 1).GetNode()));
        Assert.True(wall == null, "the wall still stands");
        Assert.Equal(10 + 2 + 4 + 3, Total(ItemConfig.Wood));
        Assert.Equal(2 + 1, Total(ItemConfig.Rope));
        Assert.Empty(Runner.Errors);
    }

    [Fact]
    public void ADemolishedPartGivesBackItsShareOfHealthAndASecondClickCancels()
    {
        Start();
        var fire = GameManager.Map.GetBuilding(Game.At(-2, 1).GetNode());
        fire.Hp = 60; // 60% of 4 wood
        Land(-2, -2).Hp = 50; // 50% of 2 wood
        Game.Play("button Canvas/Tools/Demolish", "mouse -2 1", "click", "mouse -2 -2", "click", "mouse -1 -2", "click", "click");
        Game.Until(() => fire == null && Land(-2, -2) == null, 10);
        Assert.Null(Land(-2, -2));
        Assert.NotNull(Land(-1, -2));
        Assert.False(Land(-1, -2).Demolishing);
        Assert.Equal(10 + 2 + 1, Total(ItemConfig.Wood));
    }

    [Fact]
    public void SettlersBuildTilesOneLevelUpOverAStairAndAPillar()
    {
        Start();
        // One settler, so the first tile is built before the second is fed.
        var settlers = GameManager.EntityManager.AllPirates.ToArray();
        CreatureTests.Alone(settlers, settlers[0]);
        Game.Build(5, -1, 1);
        var pillar = Game.Build(8, -1, -2);
        GameManager.Map.DropPile(new ResourceEntry { Type = ItemConfig.Wood, Count = 10 }, Game.At(-2, -2));
        Game.Play("key Alpha2", "button Canvas/BuildPanel/Structure", "button Canvas/Structure/Viewport/List/BuildingListElement",
             "mouse -1 0", "click", "mouse -1 -1", "click", "rightclick");
        Game.Until(() => Land(-1, 0, 1) != null && Land(-1, -1, 1) != null, 20);
        Assert.NotNull(Land(-1, 0, 1));
        Assert.NotNull(Land(-1, -1, 1));
        var slots = pillar.GetComponent<Pillar>().slots;
        Assert.Equal(new[] { true, false, false, false }, slots.Select(Shown));
        Assert.Empty(Runner.Errors);
    }

    [Fact]
    public void APillarShowsASlotTowardEachTileItHoldsAndItsRemovalDropsTheTilesItAloneHeld()
    {
        Start();
        var turned = Game.Build(8, -1, -2, facing: 90);
        var other = Game.Build(8, 1, -2);
        Game.Build(2, -1, -1, level: 1); // world +z of the turned pillar: its left
        Game.Build(2, 0, -2, level: 1);  // world +x: its front, and beside the other pillar
        Game.Build(2, -1, -2, level: 1); // right above it
        // Slots face +z, +x, -z, -x of the pillar itself.
        Assert.Equal(new[] { true, false, false, true }, turned.GetComponent<Pillar>().slots.Select(Shown));
        Assert.Equal(new[] { false, false, false, true }, other.GetComponent<Pillar>().slots.Select(Shown));

        turned.Dispose();
        Assert.Null(Land(-1, -1, 1));
        Assert.Null(Land(-1, -2, 1));
        Assert.NotNull(Land(0, -2, 1));
    }

    [Fact]
    public void TheItemCountersAddUpPilesCarriedItemsAndStorage()
    {
        Start();
        GameManager.EntityManager.AllPirates.First().PickUp(Pile.Add(ItemConfig.Wood, 3));
        GameManager.Map.GetBuilding(Game.At(-2, 1).GetNode()).Storage.Add(ItemConfig.Wood, 2); // the camp fire
        var rope = GameManager.Map.GetAllPiles().Single(p => p.ResourceEntry.Type == ItemConfig.Rope);
        GameManager.Map.RemovePile(rope); // as a seagull takes it
        rope.Dispose();
        Runner.Wait(1);
        Assert.Equal("15", Runner.FindPath("Canvas/Items/0/Count").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("3", Runner.FindPath("Canvas/Items/3/Count").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Throws<System.ArgumentException>(() => Runner.FindPath("Canvas/Items/2"));
    }
}
