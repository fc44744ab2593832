/*
 * These tests start a game and drive it with typed commands (buttons, hovers, mouse moves, keys
 * and clicks) through Game.Play and Runner.Execute. After each step they check state read from
 * GameManager: the day and night clock, the build lists and tooltips, the placement preview,
 * blueprints and finished walls. Runner.Wait and Game.Until then advance the game until settlers
 * or timers have acted.
 */
using System;
using System.Linq;
using Assets.Script;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The new game's days and nights, and building from the build lists, played with typed commands.
public class BuildTests
{


    /// <summary>
    /// Reads the Text label of the object found at the given hierarchy path, so tooltips and list
    /// entries can be checked by path.
    /// </summary>
    internal static string TextAt(string path)
    {
        return Runner.FindPath(path).GetComponent<Text>().text;
    }

    [Fact]
    public void DayTurnsToNightAndBackDimmingTheSunAndCountingTheDay()
    {
        Game.Start();
        var main = GameManager.Main;
        var sun = main.GetComponent<Weather>().Sun;
        main.AutoSave = false;
        main.dayTimer = main.dayTimeLength - 0.5f;
        Runner.Wait(1);
        Assert.True(main.IsNight);
        Assert.Equal(0.2f, sun.intensity);
        Assert.Equal(0, main.DayCount);

        main.dayTimer = main.nightTimeLength - 0.5f;
        Runner.Wait(1);
        Assert.False(main.IsNight);
        Assert.Equal(1f, sun.intensity);
        Assert.Equal(1, main.DayCount);
    }

    [Fact]
    public void ABlueprintPlacedFromTheBuildListIsBuiltWithMaterialsFromPilesAndStorage()
    {
        Game.Start();
        var main = GameManager.Main;
        var map = GameManager.Map;
        main.AutoSave = false;
        // The only rope lies in a storage box.
        var box = Game.Build(4, -1, -2).Storage;
        // Single also asserts that exactly one pile lies on that tile before it is moved next to
        // the box.
        var rope = map.GetPiles(Game.At(1, 0).GetNode()).Single();
        map.RemovePile(rope);
        map.DropPile(rope, box.transform.position);

        string[] lists = { "Resource", "Craft", "Structure", "Furniture" };
        // Index i is compared with the cast BuildingType, so the order of the names in lists must
        // follow that enum. Each list must show, in config order, just the configs flagged
        // ShowInBuildingList for its type.
        for (int i = 0; i < lists.Length; i++)
        {
            var shown = LocationConfig.Configs.Where(c => c.ShowInBuildingList && (int)c.BuildingType == i).Select(c => c.Name);
            var list = Runner.FindPath("Canvas/" + lists[i] + "/Viewport/List").transform;
            Assert.Equal(shown, list.Cast<Transform>().Select(e => e.Find("ToolTip/Name").GetComponent<Text>().text));
        }
        Game.Play("button Canvas/BuildPanel/Structure", "hover Canvas/Structure/Viewport/List/BuildingListElement[3]");
        Assert.Equal("Wall", TextAt("Canvas/Structure/ToolTips/ToolTip/Name"));
        Assert.Equal("x3", TextAt("Canvas/Structure/ToolTips/ToolTip/MaterialSlot/BuildMaterialElement/Count"));
        Assert.Equal("x1", TextAt("Canvas/Structure/ToolTips/ToolTip/MaterialSlot/BuildMaterialElement[1]/Count"));
        Game.Play("unhover Canvas/Structure/Viewport/List/BuildingListElement[3]", "button Canvas/Structure/Viewport/List/BuildingListElement[3]", "mouse 1 1");
        // The preview is one object that follows the mouse: at 1 1 it shows on that tile, and
        // after moving to 5 5 it is hidden.
        var preview = main.BuildingBuilding;
        Assert.True(preview.gameObject.activeSelf);
        Assert.Equal(Game.At(1, 1), preview.transform.position);
        Runner.Execute("mouse 5 5");
        Assert.False(preview.gameObject.activeSelf);
        // Key R turns the placement before the click, which is why the finished wall checked below
        // faces 90 degrees.
        Game.Play("mouse 1 1", "key R", "click", "key Escape");
        Assert.Equal(OperationMode.None, main.OperationMode);

        // A raft blueprint, placed and taken back with right clicks.
        Game.Play("button Canvas/Structure/Viewport/List/BuildingListElement", "mouse -3 -2", "click", "rightclick");
        Assert.Equal(OperationMode.None, main.OperationMode);
        Assert.NotNull(map.GetBlueprint(Game.At(-3, -2).GetNode()));
        Runner.Execute("rightclick");
        Assert.Null(map.GetBlueprint(Game.At(-3, -2).GetNode()));

        // Waits until some wall is no longer a blueprint, giving up once the limit of 20 is
        // reached.
        Assert.True(Game.Until(() => map.AllWalls.Any(w => !w.IsBlueprint), 20), "the wall was not built");
        var wall = map.AllWalls.Single();
        Assert.Equal(Game.At(1, 1), wall.transform.position);
        Assert.Equal(90f, wall.transform.eulerAngles.y);
        Assert.Equal(1, box.TryRemove(ItemConfig.Rope));
        Assert.Empty(Runner.Errors);
    }

    [Fact]
    public void ASettlerFeedsABlueprintOnlyOverAPathAndItsLoadCountsForThatBlueprintAlone()
    {
        CreatureTests.StartGame();
        var settlers = GameManager.EntityManager.AllPirates.ToArray();
        var jack = CreatureTests.Alone(settlers, settlers.First(p => p.name == "Jack"));
        // The coordinates go into the mouse command as text, and the blueprint now on that tile is
        // returned for later checks.
        Func<float, float, Location> place = (x, z) =>
        {
            // placed while paused, so the settler starts on it after this
            Game.Play("key Space", "button Canvas/BuildPanel/Structure", "button Canvas/Structure/Viewport/List/BuildingListElement", "mouse " + x + " " + z, "click", "rightclick", "key Space");
            return GameManager.Map.GetBlueprint(Game.At(x, z).GetNode());
        };
        // Total wood the blueprint still needs.
        Func<Location, int> wood = b => b.GetNeedResource().Where(e => e.Type == ItemConfig.Wood).Sum(e => e.Count);

        var cutOff = place(-3, 1);
        Assert.True(Game.Until(() => jack.EntityState == EntityStateType.Feed, 10), "not fed");
        Game.Build(14, -2, 1, facing: 270); // a wall goes up between it and the raft while the wood is fetched
        Assert.True(Game.Until(() => jack.EntityState != EntityStateType.Feed, 10));
        Assert.Equal(LocationState.WaitForFeed, cutOff.State); // no wood fed from across the wall

        var both = new[] { place(2, -1), place(-3, -2) };
        Assert.True(Game.Until(() => jack.EntityState == EntityStateType.Feed && jack.Occupy != null, 10), "not fed");
        // Sorting makes the check hold whichever blueprint Jack fed: one has all its wood (0
        // left), the other still lacks 2.
        Assert.Equal(new[] { 0, 2 }, both.Select(wood).OrderBy(n => n)); // the other still needs its 2 wood
    }

    [Fact]
    public void ThePreviewShowsOnlyWhereThePlacementRulesAllow()
    {
        Game.Start();
        var main = GameManager.Main;
        Game.Build(8, -1, 0);
        Game.Build(2, -1, -1, level: 1);
        // Each call selects the building anew and reports whether the preview is active at the
        // spot. Key presses such as R and Alpha2 are not undone between calls, so they carry into
        // the later checks.
        Func<int, string, bool> shows = (id, spot) =>
        {
            main.ClickBuildButton(id);
            Runner.Execute("mouse " + spot);
            return main.BuildingBuilding.gameObject.activeSelf;
        };
        const int raft = 2, box = 4, stair = 5, hammock = 7, wall = 14, rod = 1;

        Assert.True(shows(raft, "-3 -2"));
        Assert.False(shows(raft, "-4 -2")); // water not beside land
        Assert.False(shows(raft, "0 0")); // land
        Assert.True(shows(wall, "1 1"));
        Assert.False(shows(wall, "1 2")); // water
        Game.Build(wall, 0, 0);
        Assert.False(shows(wall, "0 0")); // fenced
        Assert.True(shows(box, "-2 -2"));
        Assert.False(shows(box, "0 -1")); // a tree
        Assert.True(shows(stair, "-1 -2"));
        Assert.False(shows(stair, "-1 -1")); // a floor above
        Assert.False(shows(hammock, "-1 -1"));
        Runner.Execute("key R");
        Assert.True(shows(hammock, "-1 -1")); // turned between the two trees
        Assert.True(shows(rod, "0 -2"));

        // Alpha2 switches placement to another level: the rod allowed at 0 -2 above is refused
        // there, as level 0 only.
        Runner.Execute("key Alpha2");
        Assert.True(shows(raft, "-2 0")); // beside the pillar
        Assert.False(shows(raft, "1 0")); // no support
        Assert.True(shows(box, "-1 -1"));
        Assert.False(shows(rod, "-1 -1")); // level 0 only
    }
}
