// Stand-in for MoreMountains.Tools achievements (MMAchievementManager, MMAchievement,
// MMAchievementUnlockedEvent): not the real MoreMountains library.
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
        public static void UnlockAchievement(string achievementID) { }
        public static void LoadAchievementList() { }
        public static void SaveAchievements() { }
        public static void ResetAchievements(string listID) { }
        public static void LoadSavedAchievements() { }
    }
}
