/*
 * Drives the game and the other scenes by typed input through Game.Play. It reads back the level
 * shown, the debug views, the camera rig, the system menu's toggles, and what the title, UI block
 * and colour picker scenes show.
 */
using System.Linq;
using Assets.Script;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Typed;

// Floors, the camera and sound, and the other scenes.
public class ViewTests
{
    /// <summary>
    /// One shown level must agree in four places: the graph's ShowLevel, the only active touch
    /// layer, the only red mark among the first nine floor marks, and the camera height, 20 above
    /// that level's floor height.
    /// </summary>
    static void AssertShownLevel(int level)
    {
        var map = GameManager.Map;
        var floors = Runner.FindPath("Canvas/Floors").transform;
        Assert.Equal(level, map.Graph.ShowLevel);
        Assert.Equal(new[] { level }, Enumerable.Range(0, map.TouchLayers.Count).Where(i => map.TouchLayers[i].gameObject.activeSelf));
        Assert.Equal(new[] { level }, Enumerable.Range(0, 9).Where(i => floors.GetChild(i).GetComponent<Image>().color == Color.red));
        Assert.Equal(map.Graph.GetPosYByLevel(level) + 20, Camera.main.transform.position.y, 3);
    }

    static void Open(string scene)
    {
        Player.Scenes.Register();
        Runner.LoadScene(scene);
    }

    [Fact]
    public void FloorKeysAndTabShowALevelItsTouchLayerCameraHeightAndMark()
    {
        Game.Start();
        Game.Play("key Alpha3");
        // A number key shows the level one below its digit, so Alpha3 gives level 2.
        AssertShownLevel(2);
        Game.Play("key Tab");
        AssertShownLevel(3);
        // Alpha9 shows level 8, and Tab then wraps to level 0.
        Game.Play("key Alpha9", "key Tab");
        AssertShownLevel(0);
    }

    [Fact]
    public void F10CyclesTheLevelsShownF12TheStatesAndERebuildsTheGraph()
    {
        Game.Start();
        var raft = GameManager.Map.GetLand(Game.At(0, 0).GetNode()).GetComponentInChildren<MeshRenderer>();
        Game.Play("key Alpha2");
        // From level 1, each F10 steps the draw mode. The level-0 raft draws only in the below and
        // all modes.
        foreach (var shown in new[] { false, true, false, true }) // level 1 only, and below, and above, all
        {
            Game.Play("key F10");
            Assert.Equal(shown, raft.enabled);
        }
        foreach (var debug in new[] { true, false })
        {
            Game.Play("key F12");
            Assert.All(GameManager.EntityManager.AllPirates, p => Assert.Equal(debug, p.HUDView.State.gameObject.activeInHierarchy));
        }

        // A tile placed and parented under Lands without being registered. E rebuilds the graph so
        // the node lookup finds it.
        var tile = Location.Load(2);
        tile.transform.position = Game.At(2, 0);
        tile.transform.SetParent(GameManager.Map.Lands);
        Game.Play("key E");
        Assert.Equal(tile, GameManager.Map.GetLand(Game.At(2, 0).GetNode()));
    }

    [Fact]
    public void TheCameraPansTurnsZoomsWithinLimitsRecentresAndTheTogglesApply()
    {
        Game.Start();
        var rig = Runner.FindPath("CameraRig").transform;
        var camera = rig.GetChild(0);
        float z = rig.position.z;
        Game.Play("hold W", "wait 0.5", "release W");
        // Half a second of W moves the rig 10 along z, checked to whole units.
        Assert.Equal(z + 10, rig.position.z, 0);
        Game.Play("mouse 0 0", "hold Mouse1", "mouse 30 0", "release Mouse1");
        Assert.Equal(30, rig.eulerAngles.y, 3);
        float height = camera.localPosition.y;
        Game.Play("scroll 0.1");
        Assert.True(camera.localPosition.y < height);
        height = camera.localPosition.y;
        // Past the zoom limit, a further scroll leaves the height as it was.
        Game.Play("scroll 1");
        Assert.Equal(height, camera.localPosition.y);
        Game.Play("hold C", "release C");
        // C recentres the rig on the centre of the graph's bounds in x and z.
        Assert.Equal(GameManager.Map.Graph.Bounds.center.x, rig.position.x, 3);
        Assert.Equal(GameManager.Map.Graph.Bounds.center.z, rig.position.z, 3);

        // Escape opens and then closes the system menu around the two toggles. M then mutes the
        // camera's audio source.
        Game.Play("key Escape", "toggle Canvas/SystemMenu/Pan off", "toggle Canvas/SystemMenu/Sea on", "key Escape", "key M");
        var at = rig.position;
        Game.Play("hold D", "wait 0.5", "release D");
        // With panning off, holding D leaves the rig where it was.
        Assert.Equal(at, rig.position);
        Assert.True(Runner.FindPath("SeaLow").activeSelf && !Runner.FindPath("SeaHigh").activeSelf);
        Assert.True(camera.GetComponent<AudioSource>().mute);
    }

    [Fact]
    public void TheTitleShowsTheVersionAndItsStartButtonOpensTheGame()
    {
        Open(Player.Scenes.Title);
        Game.Play("wait 0.1");
        Assert.Equal(GameManager.Version, Runner.FindPath("Canvas/Version").GetComponent<Text>().text);
        Game.Play("button Canvas/Start", "wait 0.1");
        Assert.Equal(Player.Scenes.Game, Runner.SceneName);
        // The Start button loads the Game scene, which has 16 level-0 tiles.
        Assert.Equal(16, GameManager.Map.Level0LandCount);
    }

    [Fact]
    public void AUIBlockTestClickLogsTheObjectHitUnlessOverTheBlockPanel()
    {
        Open(Player.Scenes.UIBlockTest);
        // Only the first click logs a hit. The second, at (3, 3), logs nothing, as it falls over
        // the block panel.
        Assert.Equal(new[] { "[InputController] Hit gameObject:Cube" }, Printed("mouse 0 0", "click", "mouse 3 3", "click"));
    }

    [Fact]
    public void APickedColourRecoloursItsObjectAndThePickersDrawInTheirOrder()
    {
        Open(Player.Scenes.ColorPickerDemo);
        // A picker's label: 300 x 30 at GUI (10, 10 + 30 x order), GUI y down from the top (1080).
        var gui = Printed("mouse 10 1040", "click", "mouse 160 1005", "click", "mouse 110 970", "click", "screen")
            .Where(l => l.StartsWith("gui: ")).Select(l => l.Substring(5).Split(':')[0]);
        // gui holds the labels the screen command lists, in draw order, so the three pickers come
        // before the two footer lines.
        Assert.Equal(Color.red, Camera.main.backgroundColor);
        Assert.Equal(Color.HSVToRGB(0.5f, 1, 1 - 5f / 30), Runner.FindPath("Cube").GetComponent<Renderer>().material.color);
        Assert.Equal(Color.HSVToRGB(1 / 3f, 1, 1 - 10f / 30), Runner.FindPath("Particle System").GetComponent<Renderer>().material.GetColor("_TintColor"));
        Assert.Equal(new[] { "ParticlePicker", "CubePicker", "CameraPicker", "Copyright (C) Eldenex Quabevo", "Website http" }, gui);
    }
}
