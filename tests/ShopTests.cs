/*
 * Tests the coffee shop menu and the unlock script in a scene that Office builds. Level wires a
 * canvas of Text, Image and Button children into a TCM_ShopMenu, and each test then drives it
 * through button clicks, direct calls and the Cancel axis. Level also registers the class for
 * TCM_ShopEvent, so _events records the shop's events in order. xUnit makes a new instance for
 * each test, so the constructor's Office and Doppio item start fresh every time. Open must follow
 * Level, because the canvas is built inactive and only wakes when Open activates it.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using SyviNo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Jobs E6 and E7: the coffee shop and the story's unlocks.</summary>
    public class ShopTests : EngineTest, MMEventListener<TCM_ShopEvent>
    {
        readonly Office _game;
        /// <summary>
        /// Shown in the second slot. Level gives it the Delegation upgrade but never adds it to the
        /// shop inventory, so its slot reads "x0" and its button stays off.
        /// </summary>
        readonly TCM_UpgradeItem _doppio;
        /// <summary>
        /// Filled by OnMMEvent in arrival order; tests compare the whole list, so a repeated event
        /// would make it unequal.
        /// </summary>
        readonly List<TCM_ShopEventTypes> _events = new List<TCM_ShopEventTypes>();
        TCM_ShopMenu _shop;
        TCM_FmodParameter _music;

        public ShopTests()
        {
            _game = new Office();
            _doppio = Office.Item<TCM_UpgradeItem>("Doppio", ItemClasses.Neutral, 1);
        }

        /// <summary>
        /// Only runs once Level has called AddListener, and only the event type is kept.
        /// </summary>
        public void OnMMEvent(TCM_ShopEvent shopEvent) { _events.Add(shopEvent.EventType); }

        /// <summary>A level whose shop sells two espressos (invulnerable dash); its doppio (delegation) is sold out.
        /// The shop's canvas is closed; the player has the coupons given.</summary>
        void Level(int coupons)
        {
            _game.Scene("1-1");
            // SelectItem later copies this sprite to the blackboard image.
            _game.Espresso.BlackboardIcon = new Sprite("Espresso Cup");
            _doppio.Upgrade = TCM_UpgradeItem.Upgrades.Delegation;
            // Two in stock, so slot 0 first reads "x2" and one purchase takes it to "x1".
            _game.Shop.AddItem(_game.Espresso, 2);
            var go = new GameObject("Shop Canvas");
            // The canvas stays inactive, which is the closed shop, until Open; every field below
            // is set before the menu's own startup runs.
            go.SetActive(false);
            go.AddComponent<Animator>();
            _shop = go.AddComponent<TCM_ShopMenu>();
            _shop.ShopCanvas = go.AddComponent<Canvas>();
            _shop.GuiMenu = go.AddComponent<TCM_GUIMenu>();
            // Zero scroll delays make the dialogue and blackboard text complete at once, so
            // assertions can read it straight after a call.
            _shop.DialogueScrollDelay = _shop.BlackboardScrollDelay = 0f;
            _shop.DialogueText = Ui<Text>(go);
            _shop.BlackboardTitle = Ui<Text>(go);
            _shop.BlackboardDesc = Ui<Text>(go);
            _shop.BlackboardImage = Ui<Image>(go);
            _shop.BlackBoardSound = Ui<StudioEventEmitter>(go);
            _shop.CouponsGui = Ui<TCM_HeartsGUI>(go);
            // Three heart slots drawn with the Coupon sprite; CouponsShown counts the ones using
            // it, so two coupons show as 2.
            _shop.CouponsGui.HeartProvision = 3;
            _shop.CouponsGui.HeartFull = new Sprite("Coupon");
            // Array order is the index passed to PurchaseItem: 0 is the espresso, 1 the doppio.
            _shop.ItemSlots = new[] { Slot(go, _game.Espresso, 0), Slot(go, _doppio, 1) };
            _shop.BuyingAnimationObject = Tests.Scene.Child(go.transform, "Buying");
            Ui<Image>(_shop.BuyingAnimationObject);
            // The shop sets its music parameter on this emitter, which CafeZone reads back.
            _music = new GameObject("Music").AddComponent<TCM_FmodParameter>();
            _music.Emitter = _music.gameObject.AddComponent<StudioEventEmitter>();
            _shop.FmodParameter = _music;
            MMEventManager.AddListener(this);
            // Coupons are set after these frames, once the player has been built and started.
            EngineLoop.Step(2);
            _game.Player.Coupon = coupons;
        }

        /// <summary>
        /// Each element gets its own child named after its type, such as a "Text" child holding a
        /// Text.
        /// </summary>
        static T Ui<T>(GameObject parent) where T : Component { return Tests.Scene.Child(parent.transform, typeof(T).Name).AddComponent<T>(); }

        TCM_ShopMenu.ItemSlotInfo Slot(GameObject shop, TCM_UpgradeItem item, int index)
        {
            var slot = new TCM_ShopMenu.ItemSlotInfo { RefItem = item, SlotImage = Ui<Image>(shop), QuantityText = Ui<Text>(shop), PurchaseButton = Ui<Button>(shop) };
            // The index is captured, so clicking a slot's button takes the same PurchaseItem path
            // as the direct call in the second test.
            slot.PurchaseButton.onClick.AddListener(() => _shop.PurchaseItem(index));
            return slot;
        }

        /// <summary>The player walks up to the counter: the canvas shows, the items are set up.</summary>
        void Open()
        {
            _shop.gameObject.SetActive(true);
            EngineLoop.Step(3);
        }

        float CafeZone()
        {
            // Expected at 1 while the shop is open and 0 after it closes.
            _music.Emitter.EventInstance.getParameterByName("CafeZone", out float value);
            return value;
        }

        /// <summary>
        /// Counts the Image children that show the full-coupon sprite, one for each coupon the
        /// player holds.
        /// </summary>
        int CouponsShown() { return _shop.CouponsGui.GetComponentsInChildren<Image>().Count(heart => heart.sprite == _shop.CouponsGui.HeartFull); }

        [Fact]
        public void BuyingAnEspressoTakesACouponLowersTheStockAndGivesItsUpgrade()
        {
            Level(coupons: 2);
            Open();
            TCM_ShopMenu.ItemSlotInfo[] slots = _shop.ItemSlots;
            // Opening pauses time and forbids the dash until the shop closes.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(1f, CafeZone());
            Assert.False(_game.Player.GetComponent<CharacterDash>().AbilityPermitted);
            Assert.Equal(new[] { "x2", "x0" }, new[] { slots[0].QuantityText.text, slots[1].QuantityText.text });
            Assert.Equal(new[] { true, false }, new[] { slots[0].PurchaseButton.interactable, slots[1].PurchaseButton.interactable });
            Assert.Same(_game.Espresso.Icon, slots[0].SlotImage.sprite);
            Assert.Equal(2, CouponsShown());

            _shop.SelectItem(0);
            Assert.Equal("Espresso", _shop.BlackboardTitle.text);
            Assert.Same(_game.Espresso.BlackboardIcon, _shop.BlackboardImage.sprite);

            // OnPointerClick with no event data fires the button's onClick, which runs
            // PurchaseItem(0).
            slots[0].PurchaseButton.OnPointerClick(null);
            Assert.Equal(1, _game.Player.Coupon);
            Assert.Equal(1, CouponsShown());
            Assert.Equal("x1", slots[0].QuantityText.text);
            // The shop's stock falls from 2 to 1 together with the slot's text.
            Assert.Equal(1, _game.Shop.Content[0].Quantity);
            Assert.True(_game.Player.InvulnerableDash);
            Assert.True(_shop.GetComponent<Animator>().GetBool("Buy"));
            // The blackboard title is cleared after a purchase.
            Assert.Equal("", _shop.BlackboardTitle.text);

            // The Cancel axis closes the shop within two frames, restoring the music parameter,
            // the time scale and the dash.
            Input.SetAxis("Cancel", 1f);
            EngineLoop.Step(2);
            Assert.False(_shop.gameObject.activeSelf);
            Assert.Equal(0f, CafeZone());
            Assert.Equal(1f, Time.timeScale);
            Assert.True(_game.Player.GetComponent<CharacterDash>().AbilityPermitted);
            // Exactly three events, in this order.
            Assert.Equal(new[] { TCM_ShopEventTypes.Open, TCM_ShopEventTypes.Purchase, TCM_ShopEventTypes.Close }, _events);
        }

        [Fact]
        public void WithoutCouponsOrStockNothingIsSold()
        {
            Level(coupons: 0);
            Open();

            // With no coupons only the no-coupon dialogue changes: the stock stays 2 and no
            // upgrade is given.
            _shop.ItemSlots[0].PurchaseButton.OnPointerClick(null);
            Assert.Equal(_shop.NoCouponDialogue, _shop.DialogueText.text);
            Assert.Equal(2, _game.Shop.Content[0].Quantity);
            Assert.False(_game.Player.InvulnerableDash);

            // Now a coupon is held but the doppio is out of stock, so the coupon is kept and
            // Delegation stays off.
            _game.Player.Coupon = 1;
            _shop.PurchaseItem(1);
            Assert.Equal(1, _game.Player.Coupon);
            Assert.False(_game.Player.Delegation);
            // Neither attempt raised a Purchase event.
            Assert.DoesNotContain(TCM_ShopEventTypes.Purchase, _events);
        }

        [Fact]
        public void EachUnlockNameUnlocksItsPart()
        {
            // The abilities start forbidden so the unlocks can be seen turning them on.
            _game.Scene("1-1", playerSetup: go =>
            {
                Tests.Scene.Melee(go, Tests.Scene.EnemyMask).AbilityPermitted = false;
                go.AddComponent<TCM_CharacterJump>().AbilityPermitted = false;
                go.GetComponent<CharacterDash>().AbilityPermitted = false;
                go.AddComponent<CharacterInventory>();
            });
            var display = Object.FindObjectOfType<TCM_GUIManager>().WeaponDisplay = new GameObject("Weapon").AddComponent<TCM_WeaponDisplay>();
            display.WeaponImage = display.gameObject.AddComponent<Image>();
            var story = new GameObject("Story").AddComponent<TCM_UnlockPlayerAbility>();
            story.inventoryToAdd = Office.Item<InventoryEngineWeapon>("Email Blaster", ItemClasses.Weapon, 1);
            EngineLoop.Step(2);

            // All five names run in one pass: "coupon" gives one coupon and "emailBlaster" puts
            // the weapon in slot 0 of the weapon inventory and shows its icon.
            foreach (string unlock in new[] { "melee", "jump", "dash", "coupon", "emailBlaster" }) story.TCM_UnlockPlayer(unlock);
            GameObject player = _game.Player.gameObject;
            Assert.True(player.GetComponent<TCM_CharacterMeleeAttack>().AbilityPermitted);
            Assert.True(player.GetComponent<TCM_CharacterJump>().AbilityPermitted);
            Assert.True(player.GetComponent<CharacterDash>().AbilityPermitted);
            Assert.Equal(1, _game.Player.Coupon);
            Assert.Equal("Email Blaster", _game.Weapons.Content[0].ItemID);
            Assert.Same(story.inventoryToAdd.Icon, display.WeaponImage.sprite);

            story.inventoryToAdd = Office.Item<InventoryEngineWeapon>("Stapler Gun", ItemClasses.Weapon, 1);
            // Called twice with a new weapon, it ends up once in the main inventory and leaves the
            // equipped Email Blaster in place.
            story.TCM_UnlockPlayer("UnlockWeapon");
            story.TCM_UnlockPlayer("UnlockWeapon");
            Assert.Single(_game.Main.InventoryContains("Stapler Gun"));
            Assert.Equal("Email Blaster", _game.Weapons.Content[0].ItemID);
        }
    }
}
