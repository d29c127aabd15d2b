/*
 * Covers the achievement rules, the Steam overlay pause and the GRound sign-up panel.
 * SceneManager.LoadScene sets the scene that the rules read. CorgiEngineEvent and TCM_ShopEvent
 * triggers then fire the unlocks. Results are checked both through SteamUserStats and in the
 * achievements file under Application.persistentDataPath. Application.Quit ends a run, and a fresh
 * rules object made afterwards stands for the next start, loading only what the file kept.
 */
using System.IO;
using HeathenEngineering.SteamApi.Foundation;
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using Steamworks;
using SyviNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Jobs J1, J2, J3: achievements saved and passed to Steam, the Steam overlay pause, the GRound sign-up panel.</summary>
    public class AchievementTests : EngineTest
    {
        /// <summary>
        /// A new rules object on each call. The save test calls it a second time after Quit to
        /// stand for the next start of the game.
        /// </summary>
        static TCM_AchievementRules Rules() { return new GameObject("Achievement Rules").AddComponent<TCM_AchievementRules>(); }

        /// <summary>
        /// Reads only the achieved flag and ignores whether the lookup itself succeeded.
        /// </summary>
        static bool SteamHas(string id)
        {
            SteamUserStats.GetAchievement(id, out bool achieved);
            return achieved;
        }

        static string SavedAchievements()
        {
            // A missing file reads as "", so Contains checks fail on it and the Equal("") check
            // after a reset passes.
            string path = Path.Combine(Application.persistentDataPath, "MMData", "MMAchievements", "AchievementsList.achievements");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void TutorialLevelStartUnlocksClockInSavesItAndPassesItToSteam()
        {
            // The tutorial start alone should unlock Clock In. The Keyboard Warrior check shows
            // the start does not unlock everything at once.
            SceneManager.LoadScene("0.1_Tutorial_Final");
            Scene.Managers();
            new GameObject("Input Manager").AddComponent<TCM_InputManager>();
            Scene.Progress();
            Rules();
            Scene.Player(Vector2.zero);
            EngineLoop.Step(10);

            Assert.True(SteamHas("Clock In"));
            Assert.False(SteamHas("Keyboard Warrior"));
            Assert.Contains("Clock In", SavedAchievements());
        }

        [Fact]
        public void LevelEndTrapKillOfAnEnemyAndEmptiedShopUnlockTheirAchievements()
        {
            SceneManager.LoadScene("1.1_CustomerService_Final");
            Rules();
            // Completing level 1.1 unlocks Damage Control.
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelComplete);
            Assert.True(SteamHas("Damage Control"));
            Assert.False(SteamHas("Keyboard Warrior"));

            // The kill is credited through the damager's Shredder tag. Killing the player must not
            // count; killing an AI enemy with the same object must.
            var shredder = new GameObject("Shredder") { tag = "Shredder" };
            Scene.Player(Vector2.zero).GetComponent<Health>().Damage(1000, shredder, 0f, 0f);
            Assert.False(SteamHas("Not Safe for Work"));
            Scene.Character("Enemy", new Vector2(3f, 0f), Scene.EnemyLayer, Character.CharacterTypes.AI).GetComponent<Health>().Damage(1000, shredder, 0f, 0f);
            Assert.True(SteamHas("Not Safe for Work"));

            var shop = new GameObject("Shop Inventory").AddComponent<Inventory>();
            // Three empty slots stand for a shop with nothing left, so a purchase in it unlocks
            // Coffee Addict.
            shop.Content = new InventoryItem[3];
            TCM_ShopEvent.Trigger(TCM_ShopEventTypes.Purchase, shop, null, 0);
            Assert.True(SteamHas("Coffee Addict"));
        }

        [Fact]
        public void GameEndInTheLobbyRewardsFastPlayAndAPurchaseWithEverythingDoneRewardsTheSalaryman()
        {
            SceneManager.LoadScene("7.1_Lobby_Final");
            TCM_ProgressManager progress = Scene.Progress();
            // 8 × 60 = 480 saved seconds. With that time, completing the lobby level unlocks
            // Office Hours and Peak Hour but not Rush Hour. Salaryman stays locked because no
            // upgrades are saved yet.
            progress._savedPlayTime = 8f * 60f;
            Rules();
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelComplete);
            Assert.True(SteamHas("Office Hours"));
            Assert.True(SteamHas("Peak Hour"));
            Assert.False(SteamHas("Rush Hour"));
            Assert.False(SteamHas("Salaryman"));

            // Fills every saved upgrade and marks the one level as complete. A shop that still
            // holds one item is not empty, so only Salaryman should follow the purchase.
            progress._savedMaxHealth = 15;
            progress._savedMaxEnergy = 20;
            progress._savedEnergyRecoveryDelay = 3f;
            progress._savedInvulnerableDash = progress._savedDelegation = progress._savedVampireSword = true;
            progress._savedLevelProgress = new[] { new TCM_ProgressManager.LevelData { LevelComplete = true } };
            var shop = new GameObject("Shop Inventory").AddComponent<Inventory>();
            shop.Content = new[] { ScriptableObject.CreateInstance<InventoryItem>() };
            shop.Content[0].Quantity = 1;
            TCM_ShopEvent.Trigger(TCM_ShopEventTypes.Purchase, shop, null, 0);
            Assert.True(SteamHas("Salaryman"));
            Assert.False(SteamHas("Coffee Addict"));
        }

        [Fact]
        public void SavedAchievementsComeBackAtTheNextStartAndResetLocksThemAll()
        {
            SceneManager.LoadScene("0.1_Tutorial_Final");
            Rules();
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelStart);
            // Quit ends the first run after Clock In was unlocked, so the check below shows that
            // Clock In came back from the file.
            Application.Quit();

            SceneManager.LoadScene("1.1_CustomerService_Final");
            TCM_AchievementRules rules = Rules();
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelComplete);
            Assert.Contains("Clock In", SavedAchievements());
            Assert.Contains("Damage Control", SavedAchievements());

            // Reset must empty the file. The next LevelComplete then writes back only Damage
            // Control, and the Clock In from the earlier start stays gone.
            rules.ResetAchievements();
            Assert.Equal("", SavedAchievements());
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelComplete);
            Assert.DoesNotContain("Clock In", SavedAchievements());
            Assert.Contains("Damage Control", SavedAchievements());
        }

        [Fact]
        public void SteamOverlayPausesTheGameWhileOpenButLeavesAnEarlierPauseAlone()
        {
            TCM_GameManager game = Scene.Managers();
            // The SteamworksFoundationManager is read from the same object right after adding
            // TCM_SteamManager, so adding that component brings the manager with it.
            var overlay = new GameObject("Steam").AddComponent<TCM_SteamManager>().GetComponent<SteamworksFoundationManager>().onOverlayActivated;

            overlay.Invoke(true);
            Assert.True(game.Paused);
            Assert.Equal(0f, Time.timeScale);
            overlay.Invoke(false);
            Assert.False(game.Paused);
            Assert.Equal(1f, Time.timeScale);

            // With the game already paused before the overlay opens, closing the overlay must
            // leave it paused with time stopped.
            game.Pause();
            overlay.Invoke(true);
            overlay.Invoke(false);
            Assert.True(game.Paused);
            Assert.Equal(0f, Time.timeScale);
        }

        static TCM_GRound SignUp()
        {
            // The object stays inactive until every field and the Submit listener are set, so its
            // scripts see the whole setup once it is activated.
            var go = new GameObject("GRound");
            go.SetActive(false);
            var ground = go.AddComponent<TCM_GRound>();
            ground.CoreManager = go.AddComponent<StorageCoreManager>();
            ground.GRoundPanel = Scene.Child(ground, "GRound Panel");
            ground.GRoundPanel.SetActive(false);
            ground.EmailInput = Scene.Child(ground.GRoundPanel.transform, "Email").AddComponent<InputField>();
            ground.SubmitButton = Scene.Child(ground.GRoundPanel.transform, "Submit").AddComponent<Button>();
            ground.SubmitButton.onClick.AddListener(ground.Submit);
            go.SetActive(true);
            return ground;
        }

        [Fact]
        public void WithNoSavedEmailThePanelAsksForItSubmittingKeepsItLogsInAndTheNextStartSkipsIt()
        {
            Scene.Progress();
            var menu = new GameObject("Main Menu");
            var social = new GameObject("Social Media");
            TCM_GRound ground = SignUp();
            EngineLoop.Step(2);
            // With no saved email, the panel shows, the menu and social objects are hidden, and
            // Submit stays disabled while the input is empty.
            Assert.True(ground.GRoundPanel.activeInHierarchy);
            Assert.False(menu.activeSelf);
            Assert.False(social.activeSelf);
            Assert.False(ground.SubmitButton.interactable);

            ground.EmailInput.text = "jim@office.com";
            // One step lets the filled input enable Submit. OnPointerClick only raises onClick
            // when the button is interactable.
            EngineLoop.Step();
            ground.SubmitButton.OnPointerClick(null);
            Assert.False(ground.GRoundPanel.activeSelf);
            Assert.True(menu.activeSelf);
            Assert.True(social.activeSelf);
            // StorageCoreManager.Calls logs each call: the first is the initialisation with the
            // entered email, and the latest is the login.
            Assert.Equal("Initialize jim@office.com", StorageCoreManager.Calls[0]);
            Assert.Equal("ConnectInfos ConnectDB Login Begin", StorageCoreManager.Calls[^1]);

            // Quit logs the logout. Reading progress afterwards shows the email was kept for the
            // next start.
            Application.Quit();
            Assert.Equal("ConnectInfos ConnectDB Logout End", StorageCoreManager.Calls[^1]);
            // The log is cleared so that index 0 below refers to the second start only.
            StorageCoreManager.Calls.Clear();
            Assert.Equal("jim@office.com", Scene.Progress().GRoundEmail);
            menu = new GameObject("Main Menu");
            ground = SignUp();
            EngineLoop.Step(2);
            // With the email saved, the panel stays hidden, the menu shows and login happens at
            // once.
            Assert.False(ground.GRoundPanel.activeSelf);
            Assert.True(menu.activeSelf);
            Assert.Equal("Initialize jim@office.com", StorageCoreManager.Calls[0]);
            Assert.Equal("ConnectInfos ConnectDB Login Begin", StorageCoreManager.Calls[^1]);
        }
    }
}
