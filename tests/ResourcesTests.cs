/*
 * Checks that the Game scene, loaded through the registered scenes, lays out the map held in the
 * init resource and saves it back unchanged. Also checks that a prefab's copies resolve their
 * internal references to the copy and their external ones to other assets.
 */
using System.Linq;
using Assets.Script;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class ResourcesTests
{
    [Fact]
    public void ANewGameFromInitBuildsItsMapAndSavesTheSameWorld()
    {
        Player.Scenes.Register();
        Runner.LoadScene(Player.Scenes.Game);
        // Clears errors logged while loading, so only errors from the first frame count.
        Runner.Errors.Clear();
        Runner.Frame();
        Assert.Empty(Runner.Errors);

        var init = JsonConvert.DeserializeObject<SaveData>(Resources.Load<TextAsset>("init").text);
        var map = GameManager.Map;
        foreach (var asset in init.Assets)
        {
            var node = Utils.Deserialize(asset.Position).GetNode();
            // Lands and buildings sit in separate indexes per node, so the config's type picks
            // which one to read.
            var location = LocationConfig.Get(asset.TempalteId).Type == LocationType.Land ? map.GetLand(node) : map.GetBuilding(node);
            Assert.Equal(asset.TempalteId, location.Config.Id);
        }

        var save = GameManager.GetSaveData();
        // Sorted tuples let assets and piles come back in any order. Positions compare by X and Z
        // only.
        Assert.Equal(init.Assets.Select(a => (a.TempalteId, a.Position.X, a.Position.Z)).OrderBy(a => a),
            save.Assets.Select(a => (a.TempalteId, a.Position.X, a.Position.Z)).OrderBy(a => a));
        Assert.Equal(init.Piles.Select(p => (p.Resourece.Type, p.Resourece.Count, p.Position.X, p.Position.Z)).OrderBy(p => p),
            save.Piles.Select(p => (p.Resourece.Type, p.Resourece.Count, p.Position.X, p.Position.Z)).OrderBy(p => p));
        // Genders compare in order, so settlers must save in their init order. Positions may shift
        // by up to 0.1 during the frame.
        Assert.Equal(init.Pirates.Select(p => p.Gender), save.Pirates.Select(p => p.Gender));
        foreach (var (was, now) in init.Pirates.Zip(save.Pirates))
            Assert.True(Vector3.Distance(Utils.Deserialize(was.Position), Utils.Deserialize(now.Position)) < 0.1f);
    }

    [Fact]
    public void APrefabsReferencesPointIntoEachCopyAndAtOtherAssets()
    {
        Game.Start();
        var prefab = Resources.Load<GameObject>("Location/Hammock");
        var hammock = Object.Instantiate(prefab);
        var rope = hammock.GetComponentInChildren<Rope>();
        Assert.Equal(new[] { "End0", "End1" }, rope.pos.Select(t => t.name));
        // Each rope end's parent must be the copy's Rope child, not the prefab's.
        Assert.All(rope.pos, t => Assert.Same(hammock.transform.Find("Rope"), t.parent));
        Assert.Same(hammock.transform.Find("HUD"), hammock.GetComponent<Location>().HUD);

        var fire = Resources.Load<GameObject>("Location/Camp Fire").GetComponent<Location>();
        Assert.Equal("Cursors/Craft", fire.InteractCursor.name);
        var grow = Resources.Load<GameObject>("baby").GetComponent<GrowUp>();
        Assert.NotNull(grow.playerPrefab.GetComponent<Pirate>());
    }
}
