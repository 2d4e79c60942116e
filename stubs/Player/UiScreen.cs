// The player program's "screen": the open windows and the visible texts, buttons, toggles and input
// fields of the UI in hierarchy order, and the screen points that the commands aim at.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    public static class UiScreen
    {
        /// <summary>Every scene object, roots in order, each followed by its children.</summary>
        public static IEnumerable<GameObject> Walk()
        {
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                foreach (GameObject go in Below(root.transform)) yield return go;
            }
        }

        private static IEnumerable<GameObject> Below(Transform t)
        {
            yield return t.gameObject;
            for (int i = 0; i < t.childCount; i++)
            {
                foreach (GameObject go in Below(t.GetChild(i))) yield return go;
            }
        }

        public static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            return path;
        }

        /// <summary>Active, and not faded out by a CanvasGroup.</summary>
        public static bool Visible(GameObject go)
        {
            if (!go.activeInHierarchy) return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.alpha <= 0.01f) return false;
            }
            return true;
        }

        /// <summary>The screen point (pixels) of an object: the centre of a UI rectangle, else of its collider or renderer.</summary>
        public static Vector2 ScreenPoint(GameObject go)
        {
            if (go.transform is RectTransform rt) return rt.GetScreenCenter();
            Vector3 world = go.transform.position;
            Collider collider = go.GetComponentInChildren<Collider>();
            Renderer renderer = go.GetComponentInChildren<Renderer>();
            if (collider != null) world = collider.bounds.center;
            else if (renderer != null) world = renderer.bounds.center;
            return Camera.main.WorldToScreenPoint(world);
        }

        public static void Print(TextWriter output)
        {
            WindowManager manager = WindowManager.Instance;
            string windows = manager == null ? "" : string.Join(", ", manager.ActiveWindows.Where(w => w != null).Select(w => w.GetType().Name));
            string menu = WindowManager.openMenu == null ? "-" : WindowManager.openMenu.GetType().Name;
            output.WriteLine("windows: " + (windows.Length == 0 ? "-" : windows) + "   menu: " + menu);
            foreach (GameObject go in Walk())
            {
                if (go.GetComponent<RectTransform>() == null || !Visible(go)) continue;
                string line = Describe(go);
                if (line == null) continue;
                int depth = PathOf(go).Count(c => c == '/');
                output.WriteLine(new string(' ', System.Math.Min(depth, 8) * 2) + line);
            }
        }

        private static string Describe(GameObject go)
        {
            var parts = new List<string>();
            if (go.GetComponent<GUIBaseWindow>() != null) parts.Add("== " + go.name + " ==");
            TMP_InputField input = go.GetComponent<TMP_InputField>();
            if (input != null && input.enabled) parts.Add("<" + go.name + ": " + input.text + ">");
            Button button = go.GetComponent<Button>();
            if (button != null && button.enabled) parts.Add("[" + go.name + (button.interactable ? "]" : " (disabled)]"));
            Toggle toggle = go.GetComponent<Toggle>();
            if (toggle != null && toggle.enabled) parts.Add((toggle.isOn ? "[x] " : "[ ] ") + go.name);
            if (input == null)
            {
                TMP_Text tmp = go.GetComponent<TMP_Text>();
                if (tmp != null && tmp.enabled && !string.IsNullOrWhiteSpace(tmp.text)) parts.Add("\"" + tmp.text.Replace("\n", " ") + "\"");
                Text text = go.GetComponent<Text>();
                if (text != null && text.enabled && !string.IsNullOrWhiteSpace(text.text)) parts.Add("\"" + text.text.Replace("\n", " ") + "\"");
            }
            return parts.Count == 0 ? null : string.Join(" ", parts);
        }
    }
}
