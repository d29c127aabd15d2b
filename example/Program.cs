using System;
using SyviNo;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>The host's part: builds the game's objects in code, as the scenes would hold them,
    /// runs them for a few seconds of game time and prints what happened.</summary>
    public static class Program
    {
        public static void Main()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<TCM_DontDestroyOnLoad>();
            var title = new GameObject("Title Screen");

            TCM_InputDatabase keys = TCM_InputDatabase.Default();
            Console.WriteLine("Key map: " + string.Join(", ", keys.InputList.ConvertAll(i => i.InputID + "=" + i.KeyboardID)));

            EngineLoop.Run(1f);
            SceneManager.LoadScene("Lobby");
            EngineLoop.Run(1f);
            Console.WriteLine($"Scene '{SceneManager.GetActiveScene().name}' at {Time.time:F2} s: managers kept: {managers != null}, title screen gone: {title == null}");
        }
    }
}
