/*
 * Runs the shop screen. Enabling it pauses the game, blocks the player's own pause, sets the
 * CafeZone FMOD parameter when one is wired and posts an Open shop event; disabling it undoes
 * these and posts Close. Two frames after Start, SetupShop matches Neutral items of the game
 * manager's shop inventory to the slots by item name. Only after that do purchase, select and
 * deselect act. A purchase applies the item as an upgrade, lowers its quantity, spends one coupon,
 * plays the buy animation and posts a Purchase event. Dialogue and blackboard texts type in one
 * character at a time on real time, unaffected by Time.timeScale.
 */
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.InventoryEngine;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
    /// <summary>
    /// Custom Shop menu script
    /// </summary>
    public class TCM_ShopMenu : MonoBehaviour
    {
        [System.Serializable]
        public struct UnlockItemInfo
        {
            public TCM_UpgradeItem Item;
            public int Quantity;
        }

        /// <summary>
        /// One shop slot: RefItem is only compared by ItemName, while Item is the live inventory
        /// entry filled by SetupShop and decremented by purchases.
        /// </summary>
        [System.Serializable]
        public struct ItemSlotInfo
        {
            public TCM_UpgradeItem RefItem;
            public Image SlotImage;
            public Text QuantityText;
            public Button PurchaseButton;

            /// <summary>
            /// Stays null for a slot with no matching inventory item, and SetupShop then shows that
            /// slot as x0 and unbuyable.
            /// </summary>
            [MMReadOnly]
            public InventoryItem Item;
        }

        [Header("Canvas")]
        public Canvas ShopCanvas;
        public TCM_GUIMenu GuiMenu;

        [Header("Dialogue")]
        public FMODUnity.StudioEventEmitter BlackBoardSound;
        public Text DialogueText;
        public string StartDialogue = "Hmmm....What coffee should I get today?";
        public string NoCouponDialogue = "Sorry but it seems you are out of coupons.";

        [Header("Blackboard")]
        public Text BlackboardTitle;
        public Text BlackboardDesc;
        public Image BlackboardImage;

        [Header("Coupons")]
        public TCM_HeartsGUI CouponsGui;

        [Header("Items")]
        public ItemSlotInfo[] ItemSlots;

        [Header("BuyingEffect")]
        public GameObject BuyingAnimationObject;

        /// <summary>
        /// Seconds between typed characters; zero or less shows the whole text at once.
        /// </summary>
        public float DialogueScrollDelay = 0.02f;
        public float BlackboardScrollDelay = 0.02f;

        [Header ("AudioEffects")]
        public TCM_FmodParameter FmodParameter;

        protected TCM_GameManager _gameManager;
        protected Inventory _shopInventory;
        protected TCM_Player _player;
        /// <summary>
        /// False until SetupShop has run; purchase, select and deselect calls made before then are
        /// ignored.
        /// </summary>
        protected bool _isSetup;

        /// <summary>
        /// Handles kept so that a new line of text can stop the previous typing coroutine.
        /// </summary>
        protected Coroutine dialogueTyping;
        protected Coroutine blackboardTyping;

        /// <summary>
        /// Fetched in OnEnable, which is why Update checks it for null.
        /// </summary>
        protected TCM_InputManager _inputManager;

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
            Initialization();

            // Setup shop items a couple of frames later to ensure that the player is first created            
            StartCoroutine(SetupShopRoutine());
        }

        protected virtual void Initialization()
        {
            // Games Manager
            _gameManager = (TCM_GameManager)GameManager.Instance;
            // The cast requires the GameManager instance to be a TCM_GameManager.
            _shopInventory = _gameManager.ShopInventory;

            // Get the player
            Character p = LevelManager.Instance.Players[0];
            // Only the first player is used; _player stays null if that character has no
            // TCM_Player component.
            if (p)
            {
                _player = p.GetComponent<TCM_Player>();
            }

            _isSetup = false;
        }

        protected virtual void Update()
        {
            // Get back to game
            if (Input.GetButton("Cancel") || (_inputManager != null && _inputManager.PauseButton.State.CurrentState == MMInput.ButtonStates.ButtonDown))
            {
                // Input.GetButton is true on every frame the key is held. The shop closes by
                // hiding its canvas, and CafeZone is reset here rather than in OnDisable.
                ShopCanvas.gameObject.SetActive(false);
                FmodParameter.TCM_SetParameters ("CafeZone", 0);
            }
        }

        /// <summary>
        /// When this gui is shown, pause game and setup shop items
        /// </summary>
        protected virtual void OnEnable()
        {
            // Pauses with PauseMethods.NoPauseMenu, the same mode that OnDisable unpauses with.
            PauseGame(true);

            if (DialogueScrollDelay > 0)
            {
                // Stored so that PurchaseItem can stop this typing before starting the no-coupon
                // line.
                dialogueTyping = StartCoroutine(AnimateDialogueText(StartDialogue));
            }
            else
            {
                DialogueText.text = StartDialogue;
            }

            // Disable player pause
            Character p = LevelManager.Instance.Players[0];
            if (p)
            {
                _player = p.GetComponent<TCM_Player>();
                if (_player)
                {
                    // The player's own pause stays off while the shop is open and is turned back
                    // on in OnDisable.
                    _player.EnablePause(false);
                }
            }

            // The cast requires InputManager.Instance to be a TCM_InputManager.
            _inputManager = (TCM_InputManager)InputManager.Instance;

            if (FmodParameter)
            {
                FmodParameter.TCM_SetParameters ("CafeZone", 1);
            }

            // Reports the player's current coupons to shop listeners; _player is dereferenced
            // here, so it must have been found above.
            TCM_ShopEvent.Trigger(TCM_ShopEventTypes.Open, _shopInventory, null, _player.Coupon);
        }

        /// <summary>
        /// When this gui is hidden, unpause game and deselect the current item
        /// </summary>
        protected virtual void OnDisable()
        {
            PauseGame(false);

            // DeselectItem does nothing before setup, but GuiMenu.Deselect runs regardless.
            DeselectItem();
            GuiMenu.Deselect();

            // Enable player pause
            if (_player)
            {
                _player.EnablePause(true);
            }

            TCM_ShopEvent.Trigger(TCM_ShopEventTypes.Close, _shopInventory, null, _player.Coupon);
        }

        /// <summary>
		/// Pauses / unpauses the game
		/// </summary>
        protected virtual void PauseGame(bool pause)
        {
            if (pause)
            {
                GameManager.Instance.Pause(PauseMethods.NoPauseMenu);
            }
            else
            {
                GameManager.Instance.UnPause(PauseMethods.NoPauseMenu);
            }
        }

        protected virtual IEnumerator SetupShopRoutine()
        {
            yield return null;
            yield return null;
            SetupShop();
        }

        /// <summary>
        /// Sets up shop items with the content of shop inventory
        /// </summary>
        protected virtual void SetupShop()
        {
            // _player must exist by now; the two-frame wait in SetupShopRoutine gives it time to
            // be created.
            CouponsGui.UpdateHearts(_player.Coupon);

            // Only non-null Neutral items are placed. Each one fills every slot whose RefItem has
            // the same ItemName, so two slots with the same reference both get it.
            foreach (InventoryItem item in _shopInventory.Content)
            {
                if (!InventoryItem.IsNull(item) && item.ItemClass == ItemClasses.Neutral)
                {
                    for (int i = 0; i < ItemSlots.Length; i++)
                    {
                        if (ItemSlots[i].RefItem.ItemName == item.ItemName)
                        {
                            ItemSlots[i].Item = item;
                            ItemSlots[i].SlotImage.sprite = item.Icon;
                            ItemSlots[i].QuantityText.text = "x" + item.Quantity;
                            // An item with quantity 0 still fills its slot, but the button stays
                            // disabled.
                            ItemSlots[i].PurchaseButton.interactable = item.Quantity > 0;
                        }
                    }
                }
            }

            // For slots that have no items, disable them
            for (int i = 0; i < ItemSlots.Length; i++)
            {
                // SetupShop runs once from Start, so this check only sees matches made in that
                // single pass.
                if (ItemSlots[i].Item == null)
                {
                    ItemSlots[i].QuantityText.text = "x0";
                    ItemSlots[i].PurchaseButton.interactable = false;
                }
            }

            _isSetup = true;
        }

        public virtual void PurchaseItem(int slotNum)
        {
            if (!_isSetup)
                return;

            // With no coupons left, the refusal line is typed and nothing is bought.
            if (_player.Coupon <= 0)
            {
                if(dialogueTyping != null)
                {
                    StopCoroutine(dialogueTyping);
                }

                if (DialogueScrollDelay > 0)
                {
                    dialogueTyping = StartCoroutine(AnimateDialogueText(NoCouponDialogue));
                }
                else
                {
                    DialogueText.text = NoCouponDialogue;
                }
                
                return;
            }        

            // A slotNum at or beyond ItemSlots.Length is ignored.
            if (ItemSlots.Length > slotNum)
            {
                // ItemSlotInfo is a struct, so info is a copy. Item and the UI fields are
                // references, though, so the quantity, text and button changes below still reach
                // the real inventory entry and components.
                ItemSlotInfo info = ItemSlots[slotNum];

                if (info.Item != null && info.Item.Quantity > 0)
                {
                    // The upgrade is applied before the quantity and coupon counts drop.
                    _player.ApplyUpgrade(ItemSlots[slotNum].Item);

                    info.Item.Quantity--;
                    info.QuantityText.text = "x" + info.Item.Quantity;
                    info.PurchaseButton.interactable = info.Item.Quantity > 0;

                    // Spend one coupon
                    _player.Coupon--;
                    CouponsGui.UpdateHearts(_player.Coupon);

                    // The buy animation starts from the purchased slot's icon position.
                    PurchaseEffect(ItemSlots[slotNum].SlotImage.transform.position, slotNum);

                    TCM_ShopEvent.Trigger(TCM_ShopEventTypes.Purchase, _shopInventory, info.Item, _player.Coupon);

                    // Deselect
                    GuiMenu.Deselect();
                    DeselectItem();
                }
            }
        }

        public virtual void PurchaseEffect(Vector3 imagePosition, int slotNum)
        {

            // Moves the shared animation object onto the slot and sets the item icon on the first
            // Image from GetComponentsInChildren, which includes the object itself. It then fires
            // Buy on the Animator found on the object or one of its parents.
            BuyingAnimationObject.transform.position = imagePosition;
            BuyingAnimationObject.GetComponentsInChildren<Image>()[0].sprite = ItemSlots[slotNum].Item.Icon;
            BuyingAnimationObject.GetComponentInParent<Animator>().SetTrigger ("Buy");

        }

        public virtual void SelectItem(int slotNum)
        {
            if (!_isSetup)
                return;

            if (ItemSlots.Length > slotNum)
            {
                ItemSlotInfo info = ItemSlots[slotNum];

                if (info.Item != null)
                {
                    // Stops any earlier blackboard typing so that two coroutines never write the
                    // same texts.
                    if (blackboardTyping != null) StopCoroutine(blackboardTyping);

                    // Title first, then description; AnimateBlackboardText reads them by index 0
                    // and 1.
                    string[] texts = { info.Item.ItemName, info.Item.Description };
                    if (BlackboardScrollDelay > 0)
                    {
                        blackboardTyping = StartCoroutine(AnimateBlackboardText(texts));
                    }
                    else
                    {
                        BlackboardTitle.text = info.Item.ItemName;
                        BlackboardDesc.text = info.Item.Description;
                    }
                                        
                    // Set the icon
                    TCM_UpgradeItem upgradeItem = (TCM_UpgradeItem)info.Item;
                    // The cast above requires the inventory entry to be a TCM_UpgradeItem; any
                    // other item type throws InvalidCastException.
                    BlackboardImage.sprite = upgradeItem.BlackboardIcon;
                    BlackboardImage.enabled = true;
                }
            }
        }

        public virtual void DeselectItem()
        {
            if (!_isSetup)
                return;

            // Stops typing before clearing, otherwise the coroutine would keep refilling the
            // texts.
            if (blackboardTyping != null) StopCoroutine(blackboardTyping);
            BlackboardTitle.text = "";
            BlackboardDesc.text = "";
            BlackboardImage.enabled = false;                                   
        }

        protected virtual IEnumerator AnimateBlackboardText(string[] texts)
        {
            // The blackboard sound plays once per selection, then the title types in, followed by
            // the description.
            BlackBoardSound.Play();
            BlackboardTitle.text = "";
            BlackboardDesc.text = "";

            yield return new WaitForSecondsRealtime(BlackboardScrollDelay);

            string title = texts[0];
            // Remove(i + 1) keeps the first i+1 characters, so for "Latte" the steps show L, La,
            // Lat, Latt and then the full word once i+1 equals the length.
            for (int i = 0; i < title.Length; i++)
            {
                string currText = title;
                if (i + 1 < title.Length)
                {
                    currText = title.Remove(i + 1);
                }

                BlackboardTitle.text = currText;
                yield return new WaitForSecondsRealtime(BlackboardScrollDelay);
            }

            // Sets the full title even for an empty string, where the loop never runs.
            BlackboardTitle.text = title;
            yield return new WaitForSecondsRealtime(BlackboardScrollDelay);

            string description = texts[1];
            for (int i = 0; i < description.Length; i++)
            {
                string currText = description;
                if (i + 1 < description.Length)
                {
                    currText = description.Remove(i + 1);
                }

                BlackboardDesc.text = currText;
                yield return new WaitForSecondsRealtime(BlackboardScrollDelay);
            }

            BlackboardDesc.text = description;
        }

        protected virtual IEnumerator AnimateDialogueText(string dialogueText)
        {
            DialogueText.text = "";
            // The first wait comes before any character, so a 40-character line takes 41 waits of
            // DialogueScrollDelay real seconds.
            yield return new WaitForSecondsRealtime(DialogueScrollDelay);

            for (int i = 0; i < dialogueText.Length; i++)
            {
                string currText = dialogueText;
                if (i + 1 < dialogueText.Length)
                {
                    currText = dialogueText.Remove(i + 1);
                }

                DialogueText.text = currText;
                yield return new WaitForSecondsRealtime(DialogueScrollDelay);
            }

            DialogueText.text = dialogueText;
        }
    }
}
