// The player program's typed commands: wait, frames, screen, click, type, tap, down, move, up, key,
// pause, resume, quit. They set the engine stand-in's input and run frames of its player loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public class Commands
    {
        private const float FrameTime = 1f / 30f;
        private readonly TextWriter output;
        private readonly bool paced;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private double lastFrame;
        private bool paused;

        public Commands(TextWriter output, bool paced)
        {
            this.output = output;
            this.paced = paced;
            lastFrame = clock.Elapsed.TotalSeconds;
        }

        /// <summary>Runs one typed command; unknown commands and missing targets are reported.</summary>
        public void Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            string rest = line.Trim().Substring(words[0].Length).Trim();
            output.WriteLine("> " + line.Trim());
            switch (words[0].ToLowerInvariant())
            {
                case "wait": RunFor(Number(rest)); break;
                case "frames": RunFrames((int)Number(rest)); break;
                case "screen": UiScreen.Print(output); break;
                case "click": Click(rest); break;
                case "type": Type(rest); break;
                case "tap": Tap(words.Skip(1).ToArray()); break;
                case "down": Down(words.Skip(1).ToArray()); break;
                case "move": Move(words.Skip(1).ToArray()); break;
                case "up": Up(words.Skip(1).ToArray()); break;
                case "key": Key(rest); break;
                case "pause":
                    paused = true;
                    Engine.SendApplicationMessage("OnApplicationFocus", false);
                    Engine.SendApplicationMessage("OnApplicationPause", true);
                    break;
                case "resume":
                    paused = false;
                    Engine.SendApplicationMessage("OnApplicationPause", false);
                    Engine.SendApplicationMessage("OnApplicationFocus", true);
                    RunFrames(1);
                    break;
                case "quit": Application.Quit(); break;
                default: output.WriteLine("unknown command: " + words[0]); break;
            }
        }

        private static float Number(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        public void RunFor(float seconds)
        {
            // A paused app runs no frames: only real time passes.
            if (paused)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
                lastFrame = clock.Elapsed.TotalSeconds;
                return;
            }
            if (!paced)
            {
                RunFrames(Mathf.Max(1, Mathf.CeilToInt(seconds / FrameTime)));
                return;
            }
            double end = clock.Elapsed.TotalSeconds + seconds;
            while (clock.Elapsed.TotalSeconds < end && !Engine.QuitRequested) RunFrames(1);
        }

        public void RunFrames(int count)
        {
            for (int i = 0; i < count && !Engine.QuitRequested; i++)
            {
                float dt = FrameTime;
                if (paced)
                {
                    double now = clock.Elapsed.TotalSeconds;
                    double wait = lastFrame + FrameTime - now;
                    if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
                    now = clock.Elapsed.TotalSeconds;
                    dt = (float)(now - lastFrame);
                    lastFrame = now;
                }
                Engine.Step(dt);
            }
        }

        private void Click(string target)
        {
            GameObject go = Find(target, ui: true);
            if (go == null)
            {
                output.WriteLine("no visible UI object named " + target);
                return;
            }
            Vector2 point = UiScreen.ScreenPoint(go);
            EventSystem.PointerTarget = go;
            Input.SetPointer(point);
            Input.SetButton(0, true);
            RunFrames(1);
            Input.SetButton(0, false);
            RunFrames(1);
            EventSystem.PointerTarget = null;
            RunFrames(2);
        }

        private void Type(string rest)
        {
            int space = rest.IndexOf(' ');
            string name = space < 0 ? rest : rest.Substring(0, space);
            string text = space < 0 ? "" : rest.Substring(space + 1);
            GameObject go = Find(name, ui: true);
            TMP_InputField field = go == null ? null : go.GetComponentInChildren<TMP_InputField>();
            if (field == null)
            {
                output.WriteLine("no visible input field named " + name);
                return;
            }
            field.text = text;
            field.onEndEdit.Invoke(text);
            RunFrames(2);
        }

        private bool Point(string[] args, out Vector2 point)
        {
            point = Vector2.zero;
            if (args.Length >= 2 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            {
                point = new Vector2(x, y);
                return true;
            }
            string name = string.Join(" ", args);
            GameObject go = Find(name, ui: false) ?? Find(name, ui: true);
            if (go == null)
            {
                output.WriteLine("no visible object named " + name);
                return false;
            }
            point = UiScreen.ScreenPoint(go);
            return true;
        }

        private void Tap(string[] args)
        {
            if (!Point(args, out Vector2 point)) return;
            Input.SetPointer(point);
            Input.SetButton(0, true);
            RunFrames(1);
            Input.SetButton(0, false);
            RunFrames(3);
        }

        private static int Button(ref string[] args)
        {
            if (args.Length > 0 && (args[0] == "right" || args[0] == "left"))
            {
                int b = args[0] == "right" ? 1 : 0;
                args = args.Skip(1).ToArray();
                return b;
            }
            return 0;
        }

        private void Down(string[] args)
        {
            int button = Button(ref args);
            if (!Point(args, out Vector2 point)) return;
            Input.SetPointer(point);
            Input.SetButton(button, true);
            RunFrames(1);
        }

        private void Move(string[] args)
        {
            if (!Point(args, out Vector2 point)) return;
            Vector2 start = Input.mousePosition;
            const int steps = 10;
            for (int i = 1; i <= steps; i++)
            {
                Input.SetPointer(Vector2.Lerp(start, point, i / (float)steps));
                RunFrames(1);
            }
        }

        private void Up(string[] args)
        {
            int button = Button(ref args);
            Input.SetButton(button, false);
            RunFrames(2);
        }

        private void Key(string key)
        {
            switch (key.ToLowerInvariant())
            {
                case "escape": Input.PressKey(KeyCode.Escape); break;
                case "wheel-up": Input.Scroll(0.1f); break;
                case "wheel-down": Input.Scroll(-0.1f); break;
                default: output.WriteLine("unknown key: " + key); return;
            }
            RunFrames(2);
        }

        /// <summary>Finds a visible object by name or by a path that its hierarchy path ends with; the one drawn last wins,
        /// or with "#N" after the name the N-th of that name in hierarchy order.</summary>
        public static GameObject Find(string nameOrPath, bool ui)
        {
            int hash = nameOrPath.LastIndexOf('#');
            int nth = 0;
            if (hash > 0 && int.TryParse(nameOrPath.Substring(hash + 1), out nth)) nameOrPath = nameOrPath.Substring(0, hash);
            GameObject found = null;
            foreach (GameObject go in UiScreen.Walk())
            {
                bool isUi = go.GetComponent<RectTransform>() != null;
                if (isUi != ui || !UiScreen.Visible(go)) continue;
                string path = UiScreen.PathOf(go);
                if (go.name == nameOrPath || path == nameOrPath || path.EndsWith("/" + nameOrPath))
                {
                    found = go;
                    if (--nth == 0) return go;
                }
            }
            return nth > 0 ? null : found;
        }
    }
}
