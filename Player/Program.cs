// The start: registers the scenes (Unity would load them from scene files), loads the one named
// by the first argument (default Title) and runs the stand-in's player loop on typed commands.
using System;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Scenes.Register();
            Runner.DescribeWorld = Scenes.DescribeWorld;
            Runner.LoadScene(args.Length > 0 ? args[0] : "Title");
            Runner.Run(Console.In);
        }
    }
}
