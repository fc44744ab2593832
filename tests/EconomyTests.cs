/*
 * Drives the new game with typed mouse, click and button commands, then runs frames until piles,
 * loads and storages reach the expected counts. Start calms the settlers and turns off the
 * creature generator, so only work moves resources. Loose and Carried read totals from the map's
 * piles plus what each settler holds, so an item counts the same whether it lies on a tile or is
 * being carried. Each test builds locations straight through Game.Build, clicks them or presses
 * panel buttons, and waits with Game.Until before it asserts.
 */
using System;
using System.Linq;
using Assets.Script;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Gathering, growing, crafting and storing, played with typed commands on the new game.
public class EconomyTests
{
    /// <summary>
    /// Item type ids compared against ResourceEntry.Type; wood, water and rope come from ItemConfig
    /// instead.
    /// </summary>
    const int Fish = 3, CookedFish = 4, Meat = 7;

    // A new game whose settlers want nothing, so they only work; no creatures come.
    static void Start()
    {
        Game.Start();
        // Autosave is turned off on Main directly, so a day's end during a long wait writes no
        // save file.
        GameManager.Main.AutoSave = false;
        // This runs after Game.Start because the generator object exists only once the scene is
        // loaded.
        GameObject.Find("EntityGenerator").SetActive(false);
        foreach (var pirate in GameManager.EntityManager.AllPirates)
        {
            // The chained assignment zeroes all three needs in one statement for each settler
            // present at the start.
            pirate.PirateStatus.Hunger = pirate.PirateStatus.Thirsty = pirate.PirateStatus.Sleepy = 0;
        }
    }

    /// <summary>
    /// Sums a type over the piles lying on the map plus each settler's Carrying pile. Items held in
    /// a location's Storage are left out, which is why the fishing test adds the rod's storage on
    /// its own.
    /// </summary>
    static int Loose(int type)
    {
        var carried = GameManager.EntityManager.AllPirates.Select(p => p.Carrying).Where(c => c != null);
        return GameManager.Map.GetAllPiles().Concat(carried).Where(p => p.ResourceEntry.Type == type).Sum(p => p.ResourceEntry.Count);
    }

    /// <summary>
    /// True when some settler holds exactly count of the type. It is checked at the moment a source
    /// is used up, to see that its whole yield went into one load.
    /// </summary>
    static bool Carried(int type, int count)
    {
        return GameManager.EntityManager.AllPirates.Any(p => p.Carrying != null && p.Carrying.ResourceEntry.Type == type && p.Carrying.ResourceEntry.Count == count);
    }

    /// <summary>
    /// Moves the mouse to world x, z and clicks there, as CreatureTests.ClickOn does for a creature
    /// but by coordinates.
    /// </summary>
    static void Click(float x, float z)
    {
        Game.Play(string.Format("mouse {0} {1}", x, z), "click");
    }

    [Fact]
    public void AClickedTreeBodyAndFishingRodAreWorkedAndTheirYieldCarriedOff()
    {
        Start();
        // The tree already stands at (0, -1) in the new game, so it is fetched from the map rather
        // than built.
        var tree = GameManager.Map.GetBuilding(Game.At(0, -1).GetNode());
        var body = Game.Build(LocationConfig.SharkBody, -1, -2);
        var rod = Game.Build(1, -2, -2);
        // One frame lets the freshly built locations settle before the clicks below reach them.
        Runner.Frame();
        Click(0, -1);
        Click(-1, -2);
        Click(-2, -2);
        // Null means not yet known. Each is set once, on the first frame its source is disposed,
        // so it records the load a settler held right then.
        bool? carriedWood = null, carriedMeat = null;
        Game.Until(() =>
        {
            // The ?? operator keeps the first non-null answer. Until the tree is disposed, the
            // right side stays null and the check repeats on the next frame.
            carriedWood = carriedWood ?? (tree.Disposed ? Carried(ItemConfig.Wood, 4) : (bool?)null);
            carriedMeat = carriedMeat ?? (body.Disposed ? Carried(Meat, 3) : (bool?)null);
            // More than 3 means the rod gave at least one fish beyond the 3 already loose in the
            // new game (the merge test drops 4 and expects 7).
            return tree.Disposed && body.Disposed && Loose(Fish) > 3;
        }, 30);
        Assert.True(tree.Disposed, "the tree was not used up"); // its worker takes the whole yield
        // 14 is the wood loose at the start plus the tree's yield of 4.
        Assert.Equal(14, Loose(ItemConfig.Wood));
        Assert.Equal(3, Loose(Meat));
        Assert.True(carriedWood == true && carriedMeat == true);
        // Fish still inside the rod, counted by the value TryRemove returns, are added to the
        // loose total, so a catch not yet carried off still counts.
        Assert.True(Loose(Fish) + rod.Storage.TryRemove(Fish) > 3, "no fish");
    }

    [Fact]
    public void PlantsGrowByDaySlowerByNightAndNotUnderShelter()
    {
        Start();
        // Loads config 9 at (x, z), waits one frame before BuildComplete, and returns its Growable
        // so the stage can be read.
        Func<float, float, Growable> plant = (x, z) =>
        {
            var flax = Location.Load(9);
            flax.transform.position = Game.At(x, z);
            Runner.Frame();
            flax.BuildComplete();
            return flax.GetComponent<Growable>();
        };
        Game.Build(8, -1, -1);
        // This level-1 build over (-1, -2) is what shelters the second plant.
        Game.Build(2, -1, -2, level: 1);
        var open = plant(-2, -2);
        var sheltered = plant(-1, -2);
        // Resetting the timer starts the wait at the beginning of a day, so 10.5 seconds cannot
        // cross into night. Stage 1 then means one stage grew in the open by day.
        GameManager.Main.dayTimer = 0;
        Runner.Wait(10.5f);
        Assert.Equal(1, open.CurStage);
        Assert.Equal(0, sheltered.CurStage);

        GameManager.Main.IsNight = true;
        // Night is forced with a fresh timer; the plant placed now gets the same 10.5 seconds.
        GameManager.Main.dayTimer = 0;
        var byNight = plant(-2, 0);
        Runner.Wait(10.5f);
        Assert.Equal(0, byNight.CurStage);
    }

    [Fact]
    public void QueuedBillsAreFedAndWorkedAndTheirProductCarriedOff()
    {
        Start();
        // Built at (-1, -2) and then clicked to open its BillPanel; the recipe names are read in
        // child order.
        Game.Build(13, -1, -2);
        Click(-1, -2);
        Assert.Equal(new[] { "Rope", "Cloth", "Sushi" }, Runner.FindPath("Canvas/BillPanel/Recipes").GetComponentsInChildren<Text>().Select(t => t.text));
        // Clicking (-2, 1) switches the BillPanel to that location, so the button pressed below
        // queues bills there; the bills read Cooked Fish, not Rope.
        Click(-2, 1);
        Runner.Execute("hover Canvas/BillPanel/Recipes/BillButton");
        Assert.Equal("x1", BuildTests.TextAt("Canvas/ToolTips/ToolTip/BillRecipeElement/Count"));
        // The index [1] selects the second BillRecipeElement, so both ingredient rows of the
        // hovered recipe show x1.
        Assert.Equal("x1", BuildTests.TextAt("Canvas/ToolTips/ToolTip/BillRecipeElement[1]/Count"));
        // The button is pressed twice, which queues two bills that show as two Cooked Fish rows.
        Game.Play("unhover Canvas/BillPanel/Recipes/BillButton", "button Canvas/BillPanel/Recipes/BillButton", "button Canvas/BillPanel/Recipes/BillButton");
        Assert.Equal(new[] { "Cooked Fish", "Cooked Fish" }, Runner.FindPath("Canvas/BillPanel/Bills").GetComponentsInChildren<Text>().Select(t => t.text));

        // The fire is fed fish and wood from the piles; when they run out, its worker takes
        // the cooked fish out of the fire and carries them off.
        Assert.True(Game.Until(() => Loose(CookedFish) == 7, 30), "not carried off");
        // The game starts with 3 loose fish, so 1 left means two went into the fire.
        Assert.Equal(1, Loose(Fish));
        Assert.Equal(8, Loose(ItemConfig.Wood));
        // No frame has logged an error since Game.Start cleared the list.
        Assert.Empty(Runner.Errors);
    }

    [Fact]
    public void AWaterBuildingBuiltFromABlueprintFillsWithWaterToItsLimit()
    {
        Start();
        foreach (var at in new[] { Game.At(-2, -2), Game.At(-1, -1), Game.At(-1, 1) })
        {
            // Three piles of 5 water, 15 in all, each on its own tile.
            GameManager.Map.DropPile(new ResourceEntry { Type = ItemConfig.Water, Count = 5 }, at);
        }
        // Opens the Resource list, picks its fifth entry ([4] counts from zero), places a
        // blueprint at (-1, -2), then right-clicks.
        Game.Play("button Canvas/BuildPanel/Resource", "button Canvas/Resource/Viewport/List/BuildingListElement[4]", "mouse -1 -2", "click", "rightclick");
        // Reads the water held by every location of config 12, through the count that TryRemove
        // returns.
        Func<int> water = () => GameManager.Map.AllBuildings.Where(b => b.Config.Id == 12).Sum(b => b.Storage.TryRemove(ItemConfig.Water));
        Assert.True(Game.Until(() => water() == 20, 40), "filled to " + water());
        // Five more seconds must leave the total at 20.
        Runner.Wait(5);
        Assert.Equal(20, water());
        Click(-1, -2);
        // The StoragePanel of the clicked building shows the same 20.
        Assert.Equal("x20", BuildTests.TextAt("Canvas/StoragePanel/List/ItemElement/Count"));
    }

    [Fact]
    public void ARainCollectorFinishedWithNoWaterAboutTakesWaterAndNotItsLeftoverRope()
    {
        Start();
        var map = GameManager.Map;
        // Single requires exactly one pile at (0, -2). Taking it off the map and disposing it
        // means the collector is finished with no water near.
        var water = map.GetPiles(Game.At(0, -2).GetNode()).Single();
        map.RemovePile(water);
        water.Dispose();
        Game.Play("button Canvas/BuildPanel/Resource", "button Canvas/Resource/Viewport/List/BuildingListElement[3]", "mouse -1 -2", "click", "rightclick");
        Func<Location> collector = () => map.GetBuilding(Game.At(-1, -2).GetNode());
        Assert.True(Game.Until(() => collector() != null, 30), "not built");
        // Once built, the collector's storage limit must list no Rope, so rope left over from its
        // building is not pulled in as stock.
        Assert.DoesNotContain(collector().Storage.StoreLimit.Resources, re => re.Type == ItemConfig.Rope);
        map.DropPile(new ResourceEntry { Type = ItemConfig.Water, Count = 3 }, Game.At(-2, -2));
        Assert.True(Game.Until(() => collector().Storage.TryRemove(ItemConfig.Water) == 3, 20), "no water taken");
        // The one loose rope stays out of the collector.
        Assert.Equal(1, Loose(ItemConfig.Rope));
    }

    [Fact]
    public void SettlersMergeLoosePilesOfOneTypeAndCarryThemIntoStorage()
    {
        Start();
        var map = GameManager.Map;
        map.DropPile(new ResourceEntry { Type = Fish, Count = 2 }, Game.At(-2, -2));
        map.DropPile(new ResourceEntry { Type = Fish, Count = 2 }, Game.At(-1, -2));
        Func<Pile[]> fish = () => map.GetAllPiles().Where(p => p.ResourceEntry.Type == Fish).ToArray();
        // 3 fish at the start plus the 4 dropped make 7. Fewer than two non-full piles means the
        // fish were gathered into full piles, with at most one part-filled.
        Assert.True(Game.Until(() => fish().Count(p => !p.IsFull) < 2 && Loose(Fish) == 7, 20), "not merged");

        // The box takes the rope or the fish, whichever comes first, and then all of that type.
        var box = Game.Build(4, -1, -1).Storage;
        // Done once some type the box holds is no longer loose anywhere, so all of it is inside.
        Assert.True(Game.Until(() => box.Store.Resources.Any(e => Loose(e.Type) == 0), 20), "not stored");
        var stored = box.Store.Resources.Single();
        // The box holds 7 if it took fish, otherwise 2 rope.
        Assert.Equal(stored.Type == Fish ? 7 : 2, stored.Count);
    }
}
