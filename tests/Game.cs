using System;
using Assets.Script;
using UnityEngine;

// The game scene started from the new-game save (a 4 x 4 raft at x -2..1, z -2..1 with two
// settlers), and locations built on its map the way a settler finishes a blueprint.
static class Game
{
    public static void Start()
    {
        Player.Scenes.Register();
        Runner.LoadScene(Player.Scenes.Game);
        Runner.Wait(1);
        Runner.Errors.Clear();
    }

    public static Vector3 At(float x, float z, int level = 0)
    {
        return new Vector3(x, 4.1f + level * Graph.CellY, z);
    }

    public static Location Build(int configId, float x, float z, int level = 0, float facing = 0)
    {
        var location = Location.Load(configId);
        location.transform.position = At(x, z, level);
        location.transform.eulerAngles = new Vector3(0, facing, 0);
        location.BuildComplete();
        return location;
    }

    public static void Play(params string[] commands)
    {
        foreach (var command in commands)
        {
            Runner.Execute(command);
        }
    }

    // Checks done once a frame and runs frames until it holds or the game seconds (at 60 frames a second) run out.
    public static bool Until(Func<bool> done, float seconds)
    {
        for (int frame = 0; frame < seconds * 60; frame++)
        {
            if (done())
            {
                return true;
            }
            Runner.Frame();
        }
        return done();
    }
}
