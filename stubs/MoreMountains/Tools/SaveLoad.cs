// Stand-in for MoreMountains.Tools.MMSaveLoadManager: not the real MoreMountains library. Objects
// are written as JSON files under Application.persistentDataPath/MMData/<folder>/ and read back
// into the type asked for (the engine's binary format is not available on .NET 10).
using System;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMSaveLoadManager
    {
        static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

        static string Folder(string folderName) { return Path.Combine(Application.persistentDataPath, "MMData", folderName); }

        public static void Save(object saveObject, string fileName, string foldername = "")
        {
            string folder = Folder(foldername);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, fileName), JsonSerializer.Serialize(saveObject, saveObject.GetType(), _options));
        }

        public static object Load(Type objectType, string fileName, string foldername = "")
        {
            string path = Path.Combine(Folder(foldername), fileName);
            return File.Exists(path) ? JsonSerializer.Deserialize(File.ReadAllText(path), objectType, _options) : null;
        }

        public static void DeleteSave(string fileName, string folderName = "")
        {
            string path = Path.Combine(Folder(folderName), fileName);
            if (File.Exists(path)) File.Delete(path);
        }

        public static void DeleteSaveFolder(string folderName)
        {
            string folder = Folder(folderName);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }
}
