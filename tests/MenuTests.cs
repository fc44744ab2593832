/*
 * Drives the menus with Runner's typed commands, then checks the UI, Time.timeScale, the cursor
 * and the save files on disk. Typed.Printed captures what a run of commands prints by swapping
 * Runner.Output for a StringWriter, and Shown reads whether a UI path is active. Save, SaveList
 * and Load work the SystemMenu. The tests that write files wrap their steps in try/finally, so
 * Clean deletes the files and sets LoadName back to init for the next Game.Start.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Script;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Typed;

// Typed commands, as the start reads them.
static class Typed
{

    // What the player loop prints (Debug.Log, screen) while it runs these commands.
    public static string[] Printed(params string[] commands)
    {
        var output = new StringWriter();
        // Output is redirected only for this run and set back to the console afterwards, so later
        // runs print normally.
        Runner.Output = output;
        // The commands are joined with newlines and read as one script.
        Runner.Run(new StringReader(string.Join("\n", commands)));
        Runner.Output = Console.Out;
        // Lines are split on '\n' and trimmed, with blanks dropped, so a "\r\n" ending leaves no
        // stray '\r'.
        return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    /// <summary>
    /// This uses activeInHierarchy, so an object under a hidden parent counts as hidden.
    /// </summary>
    public static bool Shown(string path) => Runner.FindPath(path).activeInHierarchy;
}

// The character panel, pause and cursors, saving and loading.
public class MenuTests
{
    /// <summary>
    /// The cursor's name, such as "Cursors/Attack", which the tests compare.
    /// </summary>
    static string Cursor => GameManager.Main.CurrentCursor.name;

    // Types a name in the save input, opening it first (the Save button toggles it).
    static void Save(string name) =>
        Game.Play(Shown("Canvas/SystemMenu/SaveInput") ? "" : "button Canvas/SystemMenu/Save", "type Canvas/SystemMenu/SaveInput " + name);

    // Opens the save list; the saves it shows, in order.
    static string[] SaveList()
    {
        Game.Play("button Canvas/SystemMenu/Load");
        // Only Text children named SaveName are read, in child order, which is the list's display
        // order.
        return Runner.FindPath("Canvas/SystemMenu/SaveList/Slots").GetComponentsInChildren<Text>()
            .Where(t => t.name == "SaveName").Select(t => t.text).ToArray();
    }

    /// <summary>
    /// The name must be in the list; otherwise IndexOf gives -1. The wait lets the loaded scene
    /// run.
    /// </summary>
    static void Load(string name) => Game.Play($"button Canvas/SystemMenu/SaveList/Slots/SaveElement[{Array.IndexOf(SaveList(), name)}]", "wait 0.1");

    // The raft tile that the tests build at (2, 0) before a save.
    static bool HasTile => GameManager.Map.GetLand(Game.At(2, 0).GetNode()) != null;

    // Deletes what a test wrote (save/<name>, save05, an emptied save/); the next game starts from init.
    static void Clean(params string[] names)
    {
        // Game.Start loads whatever LoadName names, so the next game starts from init.
        GameManager.LoadName = "init";
        // save05 is the file F5 writes, in the working directory rather than in save/.
        File.Delete("save05");
        names.ToList().ForEach(name => File.Delete("save/" + name));
        // save/ is deleted only when empty, so saves from elsewhere stay.
        if (Directory.Exists("save") && !Directory.EnumerateFileSystemEntries("save").Any())
        {
            Directory.Delete("save");
        }
    }

    [Fact]
    public void AClickedSettlerShowsItsNameAndNeedsAndEscapeClosesPanelsBeforeTheMenu()
    {
        Game.Start();
        // Space pauses first, so the settlers cannot walk off the tiles they are moved to.
        Game.Play("key Space");
        var jack = GameManager.EntityManager.AllPirates.First(p => p.name == "Jack");
        jack.transform.position = Game.At(-1, -2);
        GameManager.EntityManager.AllPirates.First(p => p != jack).transform.position = Game.At(1, 1); // paused: Jack alone on his tile
        jack.PirateStatus.Thirsty = 80;
        Game.Play("mouse -1 -2", "click", "wait 0.1");
        Assert.Equal("Jack", Runner.FindPath("Canvas/CharacterPanel/Name").GetComponent<Text>().text);
        Assert.Equal(new[] { "Thirsty" }, Runner.FindPath("Canvas/CharacterPanel/BuffList").GetComponentsInChildren<Text>().Select(t => t.text));
        // The click centres the camera rig on Jack.
        Assert.Equal(jack.transform.position, Runner.FindPath("CameraRig").transform.position);

        Game.Play("key Escape");
        Assert.False(Shown("Canvas/CharacterPanel") || Shown("Canvas/SystemMenu"));
        // The first Escape only closed the panel; it takes this second one to bring up the system
        // menu.
        Game.Play("key Escape");
        Assert.True(Shown("Canvas/SystemMenu"));
    }

    [Fact]
    public void SpacePausesAndTheMenuPausesThenRestoresTheStateBeforeIt()
    {
        Game.Start();
        // Space pauses; opening and closing the menu must leave the game paused as before.
        Game.Play("key Space", "key Escape", "key Escape");
        Assert.Equal(0, Time.timeScale);
        Game.Play("key Space", "key Escape");
        Assert.Equal(0, Time.timeScale);
        Game.Play("key Escape");
        // After Space unpaused the game, the menu still paused it while open and restores
        // timeScale 1 when closed.
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void TheCursorFollowsTheModeAndABitingShark()
    {
        Game.Start();
        // Picking the first Structure entry enters build mode with the mouse over (2, 0).
        Game.Play("key Space", "mouse 2 0", "button Canvas/BuildPanel/Structure", "button Canvas/Structure/Viewport/List/BuildingListElement");
        Assert.Equal("Cursors/Build", Cursor);
        Game.Play("rightclick", "button Canvas/Tools/Repair");
        Assert.Equal("Cursors/Repair", Cursor);
        Game.Play("button Canvas/Tools/Demolish");
        Assert.Equal("Cursors/Demolish", Cursor);
        Game.Play("rightclick", "mouse -2 1");
        // Over (-2, 1), a building with storage, the cursor becomes Craft.
        Assert.Equal("Cursors/Craft", Cursor);

        var shark = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Shark")).GetComponent<Shark>();
        shark.transform.position = Game.At(2, 0);
        Game.Play("mouse 2 0");
        Assert.Equal("Cursors/Normal", Cursor);
        // Hovering the shark showed the Normal cursor while it bit nothing. Setting Bitting to the
        // tile at (1, 0) turns the cursor to Attack after the short wait.
        shark.Bitting = GameManager.Map.GetLand(Game.At(1, 0).GetNode());
        Game.Play("wait 0.1");
        Assert.Equal("Cursors/Attack", Cursor);
    }

    [Fact]
    public void ATypedNameF5AndEachNewDaySaveButAnEmptyOrCancelledNameDoesNot()
    {
        Game.Start();
        var main = GameManager.Main;
        // Autosave names carry the world and the day number.
        string day1 = $"AutoSave{main.World}_Day1", day2 = $"AutoSave{main.World}_Day2";
        void NewDay() // the night's end, as a save would set it
        {
            main.IsNight = true;
            // Setting dayTimer to nightTimeLength puts the night at its end, so the next frames
            // begin a new day.
            main.dayTimer = main.nightTimeLength;
            Game.Play("wait 0.1");
        }
        try
        {
            Game.Play("key Escape");
            Save("t7");
            Assert.True(File.Exists("save/t7"));
            File.Delete("save/t7");
            // Submitting an empty name must log no error.
            Game.Play("type Canvas/SystemMenu/SaveInput");
            Assert.Empty(Runner.Errors);
            Runner.FindPath("Canvas/SystemMenu/SaveInput").GetComponent<InputField>().text = "t7"; // typed, then Escape
            Game.Play("cancel Canvas/SystemMenu/SaveInput");
            Assert.False(File.Exists("save/t7"));

            // Escape closes the menu before F5 is pressed.
            Game.Play("key Escape", "key F5");
            Assert.True(File.Exists("save05"));

            NewDay();
            Assert.True(File.Exists("save/" + day1));
            Game.Play("key Escape", "toggle Canvas/SystemMenu/AutoSave off", "key Escape");
            NewDay();
            // With autosave toggled off in the menu, day 2 still comes but writes no file.
            Assert.Equal(2, main.DayCount);
            Assert.False(File.Exists("save/" + day2));
        }
        finally
        {
            Clean("t7", day1, day2);
        }
    }

    [Fact]
    public void TheSaveListShowsTheNewestFirstAndLoadsTheChosenOneRestartAndQuit()
    {
        Game.Start();
        try
        {
            Game.Play("key Escape");
            Save("t8old");
            // Backdating t8old by a minute gives the two saves distinct times for the newest-first
            // order.
            File.SetLastWriteTime("save/t8old", DateTime.Now.AddMinutes(-1));
            // Parented under Map.Lands, the tile at (2, 0) goes into t8new but not into t8old.
            Game.Build(2, 2, 0).transform.SetParent(GameManager.Map.Lands);
            Save("t8new");
            var saves = SaveList();
            Assert.True(Array.IndexOf(saves, "t8new") >= 0 && Array.IndexOf(saves, "t8new") < Array.IndexOf(saves, "t8old"));
            Game.Play($"button Canvas/SystemMenu/SaveList/Slots/SaveElement[{Array.IndexOf(saves, "t8old")}]", "wait 0.1");
            Assert.False(HasTile);
            Game.Play("key Escape");
            Load("t8new");
            Assert.True(HasTile);
            var main = GameManager.Main;
            Game.Play("hold LeftControl", "key R", "release LeftControl", "wait 0.1");
            // Ctrl+R reloads the game. The old Main is destroyed and so compares equal to null as
            // a Unity object, while the tile from t8new is still present.
            Assert.True(main == null && HasTile);
            // Restart returns to the game without the tile.
            Game.Play("key Escape", "button Canvas/SystemMenu/Restart", "wait 0.1");
            Assert.False(HasTile);

            // Quit ends the player loop, so the screen command after it prints no heading.
            Assert.DoesNotContain("== screen: test2 ==", Printed("key Escape", "button Canvas/SystemMenu/Quit", "screen"));
        }
        finally
        {
            Printed(); // a new run of the loop, not ended by the quit
            Clean("t8old", "t8new");
        }
    }

    [Fact]
    public void ASaveLoadedBackIsTheOneWritten()
    {
        Game.Start();
        try
        {
            // Each built location is parented under Lands or Buildings, as in the list test, so it
            // is written to the save.
            Game.Build(2, 2, 0).transform.SetParent(GameManager.Map.Lands);
            Game.Build(5, -1, 1).transform.SetParent(GameManager.Map.Buildings);
            GameManager.Map.GetBuilding(Game.At(-2, 1).GetNode()).Storage.Add(ItemConfig.Water, 2);
            // The blueprint is placed at (-3, -2) while paused, so no settler builds it before the
            // save.
            Game.Play("key Space", "button Canvas/BuildPanel/Structure", "button Canvas/Structure/Viewport/List/BuildingListElement",
                "mouse -3 -2", "click", "rightclick", "key Escape", "key Escape");
            Save("t8");
            var written = File.ReadAllText("save/t8");
            Assert.Contains("\"BuildingState\": 1", written); // the raft blueprint at (-3, -2)
            Game.Play($"button Canvas/SystemMenu/SaveList/Slots/SaveElement[{Array.IndexOf(SaveList(), "t8")}]");
            GameManager.Main.SetPause(true); // paused from the loaded game's first frame, as Space would
            Game.Play("wait 0.1");
            // The loaded game, serialised indented, must match the written file's text exactly, so
            // a field lost or changed on load would show.
            Assert.Equal(written, JsonConvert.SerializeObject(GameManager.GetSaveData(), Formatting.Indented));
            var stair = GameManager.Map.GetBuilding(Game.At(-1, 1).GetNode()); // a built stair wants nothing
            Assert.Equal(LocationState.Idle, stair.State);
            Assert.Empty(stair.GetNeedResource());

            // The loaded blueprint is built as a placed one is.
            GameManager.Main.SetPause(false);
            Assert.True(Game.Until(() => GameManager.Map.GetLand(Game.At(-3, -2).GetNode()) != null, 30), "the blueprint was not built");
        }
        finally
        {
            Clean("t8");
        }
    }
}
