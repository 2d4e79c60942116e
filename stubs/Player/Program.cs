// The player program: does the part of the Unity player and of the scene file. It builds the scene
// (Scene.cs) with the game's own components, declares the prefabs the scripts load (Prefabs.cs),
// runs the engine stand-in's player loop paced in real time, and reads typed commands (Commands.cs)
// from standard input. The Debug log goes to standard output.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Boot
    {
        private static bool registered;

        /// <summary>Declares the project's layers, tags and prefabs and builds the scene.</summary>
        public static void Start()
        {
            if (!registered)
            {
                registered = true;
                Scene.DeclareLayers();
                Prefabs.Register();
            }
            Engine.Reset();
            Engine.SceneBuilder = Scene.Build;
            Engine.BuildScene();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            Boot.Start();
            var commands = new Commands(Console.Out, paced: true);
            commands.RunFrames(1);

            if (Console.IsInputRedirected)
            {
                string line;
                while (!Engine.QuitRequested && (line = Console.ReadLine()) != null) commands.Execute(line);
            }
            else
            {
                var lines = new BlockingCollection<string>();
                var reader = new Thread(() =>
                {
                    string l;
                    while ((l = Console.ReadLine()) != null) lines.Add(l);
                    lines.CompleteAdding();
                }) { IsBackground = true };
                reader.Start();
                while (!Engine.QuitRequested && !lines.IsCompleted)
                {
                    if (lines.TryTake(out string line, 0)) commands.Execute(line);
                    else commands.RunFrames(1);
                }
            }
            if (!Engine.QuitRequested) commands.Execute("quit");
            return 0;
        }
    }
}
