/*
 * Plays dialogue zones through the simulated engine loop and reads the result off the spawned box.
 * Level builds a floor, an input manager, a player that can press buttons, a box prefab with Boss
 * and Kid portraits, and an inactive trigger zone ahead of the player, then applies a test's
 * changes and switches the zone on. WalkIn holds the horizontal axis until a box instance exists,
 * and Press taps the interact axis for one step and lets time run. Box finds the live instance by
 * skipping the prefab. Tests follow the shown line, portrait sprites and alpha values, and whether
 * a box still exists.
 */
using System;
using System.Globalization;
using System.Linq;
using MoreMountains.CorgiEngine;
using SyviNo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Dialogue (H1-H3): a zone by the player's path plays lines of src/Resources/Dialogue.xml in its box.</summary>
    public class DialogueTests : EngineTest
    {
        /// <summary>
        /// Expected texts of Lobby_01, Lobby_02 and Lobby_03. The tests expect Welcome with the
        /// Boss portrait, Thought with no portrait, and Reply with the Kid portrait.
        /// </summary>
        const string Welcome = "Welcome to the office. Your desk is upstairs.", Thought = "Upstairs... past all of them?", Reply = "I will not be late again, boss.";
        /// <summary>
        /// Kept so Box can skip the prefab, which also carries a TCM_DialogueBox and is found by
        /// FindObjectsOfType.
        /// </summary>
        GameObject _boxPrefab;

        /// <summary>The player, a dialogue box prefab with the Boss (left) and Kid (right) portraits, and a zone ahead.</summary>
        TCM_DialogueZone Level(Action<TCM_DialogueZone> setup, params string[] lineIds)
        {
            Scene.Floor();
            new GameObject("Input Manager").AddComponent<InputManager>();
            Scene.Player(Vector2.zero, go => go.AddComponent<CharacterButtonActivation>());
            var portraits = ScriptableObject.CreateInstance<TCM_PortraitsContainer>();
            portraits.GetPortraits().Add(new PortraitInfo { Image = new Sprite("Boss"), orientation = PortraitInfo.Orientation.Left });
            portraits.GetPortraits().Add(new PortraitInfo { Image = new Sprite("Kid"), orientation = PortraitInfo.Orientation.Right });
            _boxPrefab = new GameObject("Dialogue Box");
            var box = _boxPrefab.AddComponent<TCM_DialogueBox>();
            box.DialogueText = Scene.Child(box, "Text").AddComponent<Text>();
            box.LeftPortrait = Scene.Child(box, "Left Portrait").AddComponent<Image>();
            box.RightPortrait = Scene.Child(box, "Right Portrait").AddComponent<Image>();
            box.PortraitsContainer = portraits;

            var go = new GameObject("Dialogue Zone");
            // The zone stays inactive until setup has run, and Unity defers Awake on an inactive
            // object, so the zone starts with the test's final settings.
            go.SetActive(false);
            // Centred at x 3 with width 4, the trigger spans x 1 to 5, so the player starting at 0
            // must walk about a unit right to enter.
            go.transform.position = new Vector2(3f, 1f);
            var collider = go.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(4f, 2f);
            collider.isTrigger = true;
            var zone = go.AddComponent<TCM_DialogueZone>();
            zone.DialogueXmlPath = "Dialogue";
            zone.DialogueLineIds = lineIds;
            zone.DialogueBoxPrefab = _boxPrefab;
            zone.AutoActivation = true;
            zone.ActivableMoreThanOnce = false;
            // MessageDuration and InactiveTime are what the timed tests below count against: 0.5 s
            // per message and 2 s before a reusable zone accepts the player again.
            zone.MessageDuration = 0.5f;
            zone.InactiveTime = 2f;
            setup?.Invoke(zone);
            go.SetActive(true);
            return zone;
        }

        /// <summary>
        /// Returns null once the spawned box is destroyed, which tests use to tell that the
        /// dialogue ended.
        /// </summary>
        TCM_DialogueBox Box() { return UnityEngine.Object.FindObjectsOfType<TCM_DialogueBox>().FirstOrDefault(b => b.gameObject != _boxPrefab); }

        /// <summary>Walks right until a dialogue box appears.</summary>
        TCM_DialogueBox WalkIn()
        {
            Input.SetAxis("Player1_Horizontal", 1f);
            // Gives up after 60 steps, in which case WalkIn returns null and the test fails on
            // first use.
            for (int i = 0; i < 60 && Box() == null; i++) EngineLoop.Step();
            Input.SetAxis("Player1_Horizontal", 0f);
            return Box();
        }

        void Press(float then = 1.5f)
        {
            Input.SetAxis("Player1_Interact", 1f);
            EngineLoop.Step();
            // The axis is released right away so that the next Press counts as a new press and not
            // a held button. The wait that follows, 1.5 s by default, lets the next line finish
            // typing.
            Input.SetAxis("Player1_Interact", 0f);
            EngineLoop.Run(then);
        }

        [Fact]
        public void EnteringTheZonePlaysItsLinesOnTheButtonThenItIsSpent()
        {
            TCM_DialogueZone zone = Level(null, "Lobby_01", "Lobby_02");
            TCM_DialogueBox box = WalkIn();
            // 1.5 s is enough for the first line to be fully typed.
            EngineLoop.Run(1.5f);
            Assert.Equal(Welcome, box.DialogueText.text);
            Press();
            Assert.Equal(Thought, box.DialogueText.text);
            Press();
            Assert.Null(Box());
            // With ActivableMoreThanOnce false, the zone's own object is switched off after its
            // last line.
            Assert.False(zone.gameObject.activeSelf);
        }

        [Fact]
        public void APressWhileALineIsTypedTypesTheNextLineInItsPlace()
        {
            Level(null, "Lobby_01", "Lobby_02");
            TCM_DialogueBox box = WalkIn();
            // Ten steps is too short for Welcome to finish. The press replaces it with Lobby_02
            // instead of completing it.
            EngineLoop.Step(10);
            Press();
            Assert.Equal(Thought, box.DialogueText.text);
        }

        [Fact]
        public void TheBoxTypesEachLineWithTheSpeakersPortraitOnItsSideThenFadesOut()
        {
            Level(null, "Lobby_01", "Lobby_02", "Lobby_03");
            TCM_DialogueBox box = WalkIn();
            EngineLoop.Run(0.3f);
            string typed = box.DialogueText.text;
            // After 0.3 s only a proper, non-empty prefix of Welcome is shown, which proves the
            // line is typed out character by character.
            Assert.True(typed.Length > 0 && typed.Length < Welcome.Length && Welcome.StartsWith(typed), typed);
            EngineLoop.Run(1.5f);
            Assert.Equal(Welcome, box.DialogueText.text);
            Assert.Equal(1f, box.DialogueText.color.a);
            Assert.Equal("Boss", box.LeftPortrait.sprite.name);
            Assert.Equal(1f, box.LeftPortrait.color.a);
            Assert.Equal(0f, box.RightPortrait.color.a);

            Press();   // a thought shows no portrait
            Assert.Equal(Thought, box.DialogueText.text);
            Assert.Equal(0f, box.LeftPortrait.color.a);
            Assert.Equal(0f, box.RightPortrait.color.a);

            Press();
            Assert.Equal(Reply, box.DialogueText.text);
            Assert.Equal("Kid", box.RightPortrait.sprite.name);
            Assert.Equal(1f, box.RightPortrait.color.a);
            Assert.Equal(0f, box.LeftPortrait.color.a);

            Press(0.3f);   // after the last line the box fades out, then goes
            Assert.Equal(0f, box.DialogueText.color.a);
            Assert.Equal(0f, box.RightPortrait.color.a);
            EngineLoop.Run(0.3f);
            Assert.Null(Box());
        }

        [Fact]
        public void LinesReadTheSameOnACommaDecimalSystemAndASpeakerWithoutPortraitHidesTheLastOne()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German formatting uses a comma as the decimal separator. The colour 0.8 and read
            // time 0.02 checked below show that the file's numbers still parse the same.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Level(null, "Lobby_01", "Lobby_03", "Lobby_02");
                TCM_DialogueBox box = WalkIn();
                // Index 1 is the Kid portrait added second in Level. The container is a shared
                // ScriptableObject, so removing it on the live box takes effect.
                box.PortraitsContainer.GetPortraits().RemoveAt(1);   // the Kid has no portrait
                EngineLoop.Run(1.5f);
                Press();
                Assert.Equal(Reply, box.DialogueText.text);
                // Neither portrait shows, so a speaker without a portrait hides the Boss portrait
                // from the previous line rather than leaving it up.
                Assert.Equal(0f, box.LeftPortrait.color.a);
                Assert.Equal(0f, box.RightPortrait.color.a);
                Press();
                Assert.Equal(Thought, box.DialogueText.text);
                Assert.Equal(0.8f, box.DialogueInfo.Color.r);
                Assert.Equal(0.02f, box.DialogueInfo.ReadTime);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void AZoneActivableMoreThanOnceTakesThePlayerAgainAfterItsInactiveTime()
        {
            TCM_DialogueZone zone = Level(z => z.ActivableMoreThanOnce = true, "Lobby_01");
            WalkIn();
            EngineLoop.Run(1.5f);
            Press();
            Assert.Null(Box());
            Assert.True(zone.gameObject.activeSelf);
            // 3.5 s covers the 2 s InactiveTime plus time to type Welcome again. The player never
            // left the trigger, so the zone restarts on its own.
            EngineLoop.Run(3.5f);
            Assert.Equal(Welcome, Box().DialogueText.text);
        }

        [Fact]
        public void ALineIdTheFileLacksKeepsThePreviousLineForOnePress()
        {
            // Lobby_99 is not in the file. The first press leaves Welcome on screen, and the
            // second moves on to Lobby_03.
            Level(null, "Lobby_01", "Lobby_99", "Lobby_03");
            TCM_DialogueBox box = WalkIn();
            EngineLoop.Run(1.5f);
            Press();
            Assert.Equal(Welcome, box.DialogueText.text);
            Press();
            Assert.Equal(Reply, box.DialogueText.text);
        }

        [Fact]
        public void APlayerWhoCannotMoveWhileTalkingStandsUntilTheEnd()
        {
            Level(z => z.CanMoveWhileTalking = false, "Lobby_01");
            WalkIn();
            float x = LevelManager.Instance.Players[0].transform.position.x;
            // The axis stays held from here on. The position must not change while talking, and
            // after the last press the player must cover more than a unit in 0.5 s.
            Input.SetAxis("Player1_Horizontal", 1f);
            EngineLoop.Run(1.5f);
            Assert.Equal(x, LevelManager.Instance.Players[0].transform.position.x);
            Press();
            Assert.Null(Box());
            EngineLoop.Run(0.5f);
            Assert.True(LevelManager.Instance.Players[0].transform.position.x > x + 1f);
        }

        [Fact]
        public void AZoneNotButtonHandledMovesOnByItselfAfterEachMessageDuration()
        {
            // With ButtonHandled off, no Press is used and lines change on the 2 s timer. Welcome
            // is still shown at 1.9 s, Thought by 3.4 s, and the box is gone by 7.9 s.
            Level(z => { z.ButtonHandled = false; z.MessageDuration = 2f; }, "Lobby_01", "Lobby_02");
            TCM_DialogueBox box = WalkIn();
            EngineLoop.Run(1.9f);
            Assert.Equal(Welcome, box.DialogueText.text);
            EngineLoop.Run(1.5f);
            Assert.Equal(Thought, box.DialogueText.text);
            EngineLoop.Run(4.5f);
            Assert.Null(Box());
        }
    }
}
