using System;
using System.Linq;
using Assets.Script;
using UnityEngine;
using Xunit;
using static Game;

// Sharks and seagulls in play: placed where a save puts them, driven by their own AI, fought by
// the player's clicks.
public class CreatureTests
{
    // The new game with the menu's autosave off, so no day's end writes a save.
    public static void StartGame()
    {
        Game.Start();
        GameManager.Main.SetAutoSave(false);
    }

    // A creature as a loaded save places it.
    public static T Place<T>(string prefab, Vector3 at, float hp) where T : Entity
    {
        var entity = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefab)).GetComponent<T>();
        entity.transform.position = at;
        entity.Hp = hp;
        entity.transform.SetParent(GameManager.Map.Animals);
        GameManager.EntityManager.Add<T>(entity);
        return entity;
    }

    // Points the mouse at a creature; returns the cursor shown over it.
    public static string Hover(Component target)
    {
        var at = target.transform.position;
        Runner.Execute(FormattableString.Invariant($"mouse {at.x} {at.z}"));
        return GameManager.Main.CurrentCursor.name;
    }

    public static string ClickOn(Component target)
    {
        var cursor = Hover(target);
        Runner.Execute("click");
        return cursor;
    }

    // Takes away the placed creatures but the one kept, and stops the generator, so none comes in front of it.
    internal static T Alone<T>(T[] placed, T kept) where T : Entity
    {
        GameObject.Find("EntityGenerator").SetActive(false);
        foreach (var other in placed.Where(e => e != kept))
        {
            GameManager.EntityManager.Remove(other);
            UnityEngine.Object.DestroyImmediate(other.gameObject);
        }
        return kept;
    }

    // Eight sharks placed in the deep water round the raft, at night, until one bites while every
    // settler is free (each shark chooses now and then to bite); then it is the only creature about.
    static Shark ABite(float hp)
    {
        var sharks = new[] { 3, -4 }.SelectMany(x => new[] { Game.At(x, 0), Game.At(0, x), Game.At(x, x), Game.At(x, -1 - x) })
            .Select(at => Place<Shark>("Shark", at, hp)).ToArray();
        Shark biting = null;
        for (float t = 0; t < 30 && biting == null; t += Time.deltaTime)
        {
            GameManager.Main.IsNight = true; // a night as long as a save keeps it
            GameManager.Main.dayTimer = 0;
            Runner.Frame();
            biting = sharks.FirstOrDefault(s => s.Bitting != null && GameManager.EntityManager.AllPirates.All(p => p.CanBeUnderControl));
        }
        Assert.True(biting != null, "no bite by night");
        return Alone(sharks, biting);
    }

    [Fact]
    public void ANightSharkBitesAnEdgeTileAndTheNearestFreeSettlerSentByAClickDefeatsItTillItDies()
    {
        StartGame();
        var shark = ABite(20); // a shark that has lost two fights
        var tile = shark.Bitting;
        var settlers = GameManager.EntityManager.AllPirates.ToArray();
        foreach (var settler in settlers)
        {
            settler.StopCurrentState(); // standing on one tile, as a save places them
            settler.transform.position = Game.At(-1, -1);
        }
        settlers[0].PickUp(Pile.Add(ItemConfig.Wood, 1)); // busy carrying, as a save can hold it
        Assert.Equal("Cursors/Attack", ClickOn(shark));
        Assert.Same(shark, settlers[1].Attacking);
        Assert.True(Until(() => !shark, 15), "the shark did not die");
        Assert.True(tile.Hp < tile.HpMax, "the bitten tile kept its health");
        Assert.Contains(GameManager.Map.AllBuildings, l => l.Config.Id == LocationConfig.SharkBody);
        Assert.Empty(Runner.Errors);
    }

    [Fact]
    public void ASelectedSettlerIsSentRatherThanTheNearestAndADefeatCostsTheShark20()
    {
        StartGame();
        var shark = ABite(60);
        var nearest = GameManager.Map.FindNearestPirate(shark.Bitting.transform.position, p => true);
        var selected = GameManager.EntityManager.AllPirates.First(p => p != nearest);
        GameManager.CanvasManager.ToggleCharacterPanel(selected); // what a click on the settler does
        ClickOn(shark);
        Assert.Same(shark, selected.Attacking);
        Assert.Null(nearest.Attacking);
        Assert.True(Until(() => shark.Defeated && shark.Bitting == null, 15), "the fight was not won");
        Assert.Equal(40, shark.Hp);
    }

    [Fact]
    public void TheCreatureCapsGrowWithTheRaftAndTheGeneratorKeepsToThem()
    {
        StartGame(); // 16 tiles
        Place<Shark>("Shark", Game.At(3, 0), 60);
        Place<Shark>("Shark", Game.At(-4, 0), 60);
        Assert.Equal(2, EntityGenerator.ActiveSharkCount());
        Assert.Equal(2, EntityGenerator.ActiveSeagullCount());
        Runner.Wait(15); // the generator's first shark check: the cap is reached
        Assert.Equal(2, GameManager.EntityManager.Count<Shark>());

        for (int z = -2; z <= 1; z++)
        {
            Game.Build(2, 2, z);
            Game.Build(2, -3, z);
        }
        Assert.Equal(3, EntityGenerator.ActiveSharkCount()); // 24 tiles: 24 / 10 + 1
        Game.Build(2, 0, 2);
        Assert.Equal(6, EntityGenerator.ActiveSharkCount()); // 25 tiles: 25 * 25 / 100
        Assert.Equal(3, EntityGenerator.ActiveSeagullCount());
    }

    [Fact]
    public void AGullEatsAnUnshelteredPileUntilAClickedSettlerDefeatsItAndStarvingItFallsToABody()
    {
        StartGame();
        var food = GameManager.Map.GetAllPiles().Where(p => p.ResourceEntry.Type.CanBeEat(null)).ToArray();
        var roofed = food[0].transform.position;
        Game.Build(2, roofed.x, roofed.z, 1); // a floor above the first food pile shelters it
        // Five gulls, each choosing now and then to eat; the first to eat is then the only one.
        var gulls = new[] { Game.At(0, 3, 1), Game.At(3, 0, 1), Game.At(-4, 0, 1), Game.At(0, -4, 1), Game.At(3, 3, 1) }.Select(at => Place<Seagull>("Seagull", at, 50)).ToArray();
        Seagull gull = null;
        Assert.True(Until(() => (gull = gulls.FirstOrDefault(g => g.Bitting != null)) != null, 40), "no gull ate");
        Alone(gulls, gull);
        var pile = gull.Bitting;
        Assert.Same(food[1], pile);
        int count = pile.ResourceEntry.Count;
        Assert.True(Until(() => pile.ResourceEntry.Count < count, 11), "nothing eaten");

        Assert.Equal("Cursors/Attack", ClickOn(gull));
        Assert.Contains(GameManager.EntityManager.AllPirates, p => p.Attacking == gull);
        float hp = gull.Hp;
        Assert.True(Until(() => { hp = gull.Bitting == null ? hp : gull.Hp; return gull.Bitting == null; }, 8));
        Assert.True(gull.Defeated);
        Assert.Equal(hp - 20, gull.Hp, 2);

        gull.transform.position = Game.At(-1, -1, 1); // over an empty tile, starved
        gull.Hp = 0;
        Assert.True(Until(() => !gull, 4), "the starving gull did not fall");
        Assert.Contains(GameManager.Map.AllBuildings, l => l.Config.Id == LocationConfig.SeagullBody);
        Assert.Empty(Runner.Errors);
    }
}
