// Stand-in for MoreMountains.Tools achievements (MMAchievementManager, MMAchievement,
// MMAchievementUnlockedEvent): not the real MoreMountains library. The list is the game's
// Resources/Achievements/AchievementList file (JSON: its list ID and the achievement IDs, in place of
// the MMAchievementList asset); the unlocked IDs are saved to MMData/MMAchievements/<list ID>.achievements
// through MMSaveLoadManager and read back from it.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMAchievement
    {
        public string AchievementID;
        public bool UnlockedStatus;
    }

    public struct MMAchievementUnlockedEvent
    {
        public MMAchievement Achievement;
        public MMAchievementUnlockedEvent(MMAchievement newAchievement) { Achievement = newAchievement; }
        public static void Trigger(MMAchievement newAchievement) { MMEventManager.TriggerEvent(new MMAchievementUnlockedEvent(newAchievement)); }
    }

    public static class MMAchievementManager
    {
        const string _saveFolderName = "MMAchievements";
        const string _saveFileExtension = ".achievements";
        static string _listID = "";
        static readonly List<MMAchievement> _achievements = new List<MMAchievement>();

        /// <summary>The list file's content.</summary>
        class AchievementList { public string AchievementsListID = ""; public List<string> Achievements = new List<string>(); }
        /// <summary>What the save file holds.</summary>
        class SerializedMMAchievementManager { public List<string> UnlockedAchievements = new List<string>(); }

        static MMAchievementManager() { EngineLoop.Resetting += () => { _listID = ""; _achievements.Clear(); }; }

        /// <summary>Reads the list from Resources/Achievements/AchievementList: every achievement locked.</summary>
        public static void LoadAchievementList()
        {
            var asset = Resources.Load("Achievements/AchievementList") as TextAsset;
            if (asset == null) return;
            var list = JsonSerializer.Deserialize<AchievementList>(asset.text, new JsonSerializerOptions { IncludeFields = true });
            _listID = list.AchievementsListID;
            _achievements.Clear();
            foreach (string id in list.Achievements) _achievements.Add(new MMAchievement { AchievementID = id });
        }

        /// <summary>A listed, still locked achievement unlocks: the game saves, and the unlock is announced.</summary>
        public static void UnlockAchievement(string achievementID)
        {
            MMAchievement achievement = _achievements.Find(a => a.AchievementID == achievementID);
            if (achievement == null || achievement.UnlockedStatus) return;
            achievement.UnlockedStatus = true;
            MMGameEvent.Trigger("Save");
            MMAchievementUnlockedEvent.Trigger(achievement);
        }

        public static void SaveAchievements()
        {
            var saved = new SerializedMMAchievementManager();
            foreach (MMAchievement achievement in _achievements)
                if (achievement.UnlockedStatus) saved.UnlockedAchievements.Add(achievement.AchievementID);
            MMSaveLoadManager.Save(saved, _listID + _saveFileExtension, _saveFolderName);
        }

        public static void LoadSavedAchievements()
        {
            var saved = (SerializedMMAchievementManager)MMSaveLoadManager.Load(typeof(SerializedMMAchievementManager), _listID + _saveFileExtension, _saveFolderName);
            if (saved == null) return;
            foreach (MMAchievement achievement in _achievements)
                achievement.UnlockedStatus = saved.UnlockedAchievements.Contains(achievement.AchievementID);
        }

        /// <summary>Locks every achievement again and deletes the save of the given list.</summary>
        public static void ResetAchievements(string listID)
        {
            foreach (MMAchievement achievement in _achievements) achievement.UnlockedStatus = false;
            MMSaveLoadManager.DeleteSave(listID + _saveFileExtension, _saveFolderName);
        }
    }
}
