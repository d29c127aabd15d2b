// Stand-in for Unity's platform services (Application, Screen, Cursor, QualitySettings, Resources,
// TextAsset, the IMGUI Event): not the real Unity engine. Resources are the data files shipped
// beside the built game under Resources/.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>A folder of this run under the system's temp folder; EngineLoop.Reset empties it.</summary>
        public static string persistentDataPath { get; } = Path.Combine(Path.GetTempPath(), "TCM-" + Environment.ProcessId);

        /// <summary>Ends the run: every script gets OnApplicationQuit, then every object is destroyed.</summary>
        public static void Quit() { EngineLoop.Quit(); }
    }

    /// <summary>The display: a full screen of 1920x1080 at start (and after EngineLoop.Reset).</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        static Screen() { EngineLoop.Resetting += () => SetResolution(1920, 1080, true); }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        static Cursor() { EngineLoop.Resetting += () => { visible = true; lockState = CursorLockMode.None; }; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        /// <summary>Loads Resources/&lt;path&gt;.* beside the game as a TextAsset; null when there is none.</summary>
        public static Object Load(string path)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(folder)) return null;
            foreach (string file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
                return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            return null;
        }
    }

    /// <summary>An IMGUI event: OnGUI runs once for each key that went down in a frame, then once more.</summary>
    public class Event
    {
        public static Event current { get; internal set; }
        public bool isKey { get; internal set; }
        public KeyCode keyCode { get; internal set; }
    }
}
