using System;
using System.IO;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// The game as the player program starts it: the scene built by the player, in a data folder of
    /// its own, driven by the player's typed commands with frames stepped unpaced.
    /// </summary>
    public sealed class TestGame : IDisposable
    {
        public readonly string DataPath;
        public readonly StringWriter Log = new StringWriter();
        public readonly Commands Commands;

        public TestGame(string dataPath = null, bool paced = false)
        {
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
            Debug.Output = Log;
            ResetProcessState();
            Boot.Start();
            Commands = new Commands(Log, paced);
            Commands.RunFrames(1);
        }

        /// <summary>
        /// Game state that outlives a scene, as it outlives the engine's scene loads, put back as a new
        /// start of the program finds it: what GameManager.RestartGame clears (modules and GameManager's
        /// events, which hold the last game's handlers), the save module cached by SaveManager, the
        /// tutorial, advice and pin-hover flags, the pointer, ExceptionManager's stop on saving and the store.
        /// </summary>
        private static void ResetProcessState()
        {
            const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
            Alvario.Modules.Core.ModuleManager.UnregisterAllModules();
            foreach (string gameEvent in new[] { "OnSave", "OnLoad", "OnInitialized" }) typeof(GameManager).GetField(gameEvent, statics).SetValue(null, null);
            typeof(SaveManager).GetField("module", statics).SetValue(null, null);
            typeof(ExceptionManager).GetProperty("SavingAllowed", statics).SetValue(null, true);
            typeof(ExceptionManager).GetField("pendingException", statics).SetValue(null, null);
            TutorialManager.tutorialRunning = false;
            AdviceManager.adviceNeeded = true;
            FellieManager.Summoning = false;
            FellieManager.CurrentFellieSpawning = null;
            FellieManager.oneOrange = false;
            GameManager.ThreadSaving = false;
            InputManager.NoZooming = false;
            Input.SetPointer(Vector2.zero);
            // The store PaymentModule keeps, whose listener is the last game's module.
            typeof(Alvario.Modules.Payment.PaymentModule).GetField("MyStoreController", statics).SetValue(null, null);
            typeof(Alvario.Modules.Payment.PaymentModule).GetField("MyStoreExtensionProvider", statics).SetValue(null, null);
        }

        private static string afterTutorial;

        /// <summary>The log of the tutorial that AfterTutorial played, with the screen at its end.</summary>
        public static string TutorialLog;

        /// <summary>
        /// A game right after its tutorial: the first call plays tutorial.commands through in real time
        /// (the tutorial waits on the clock) and keeps that data folder; each call starts from a copy.
        /// </summary>
        public static TestGame AfterTutorial()
        {
            if (afterTutorial == null)
            {
                string folder = Path.Combine(Path.GetTempPath(), "game-test-tutorial-" + Guid.NewGuid().ToString("N"));
                using (var game = new TestGame(folder, paced: true))
                {
                    foreach (string line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "tutorial.commands")))
                    {
                        if (line.Trim() != "quit") game.Commands.Execute(line);
                    }
                    Assert.False(TutorialManager.tutorialRunning, "the tutorial did not end:\n" + game.Log);
                    TutorialLog = game.Log + game.Screen();
                    game.Quit();
                }
                afterTutorial = folder;
            }
            string copy = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(copy);
            foreach (string file in Directory.GetFiles(afterTutorial)) File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            return new TestGame(copy);
        }

        /// <summary>Runs typed commands, one per argument.</summary>
        public TestGame Run(params string[] lines)
        {
            foreach (string line in lines) Commands.Execute(line);
            return this;
        }

        /// <summary>The player's screen listing.</summary>
        public string Screen()
        {
            var output = new StringWriter();
            UiScreen.Print(output);
            return output.ToString();
        }

        /// <summary>Closes the open windows, the topmost first (only it takes the click); the daily login by collecting.</summary>
        public TestGame CloseWindows()
        {
            for (int i = 0; i < 6 && WindowManager.IsAnyWindowOpen(); i++)
            {
                GUIBaseWindow top = WindowManager.Instance.ActiveWindows[WindowManager.Instance.ActiveWindows.Count - 1];
                Run("click " + top.name + (top is GUIDailyLogin ? "/button" : "/Close Button"), "wait 1");
            }
            return this;
        }

        /// <summary>Runs frames until the condition holds or the game time runs out.</summary>
        public bool RunUntil(Func<bool> condition, float seconds = 30f)
        {
            for (float t = 0f; t < seconds; t += 1f / 30f)
            {
                if (condition()) return true;
                Commands.RunFrames(1);
            }
            return condition();
        }

        /// <summary>Quits as the player does, so the game saves, and leaves the data folder in place.</summary>
        public void Quit()
        {
            Commands.Execute("quit");
        }

        public void Dispose()
        {
            // A background save (GameManager.SaveGame(false)) would otherwise write into the next game's folder.
            while (GameManager.ThreadSaving) System.Threading.Thread.Sleep(10);
            Engine.Reset();
            Debug.Output = Console.Out;
        }
    }
}
