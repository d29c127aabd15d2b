/*
 * Notebook menu whose pages open as their levels are completed. On enable it reads level progress,
 * marks each page unlocked if its scene's level is complete, hides every page and shows the first
 * unlocked one. Each frame, horizontal movement input beyond a dead zone simulates clicks on the
 * flip buttons at a repeat rate, and the Cancel button simulates a click on the return button.
 * Page flips search cyclically past locked pages.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;
using UnityEngine.EventSystems;

namespace SyviNo
{
    public class TCM_NotebookMenu : MonoBehaviour
    {
        [System.Serializable]
        public class PageInfo
        {
            /// <summary>
            /// Page object shown while this page is selected.
            /// </summary>
            public GameObject GO;
            [MMReadOnly]
            public bool Unlocked;
            /// <summary>
            /// Matched against LevelData.SceneName to decide unlocking.
            /// </summary>
            public string SceneName;
        }
        
        public PageInfo[] Pages;
        public Button FlipLeftButton;
        public Button FlipRightButton;
        public Button ReturnButton;

        /// <summary>
        /// Dead zone: stick values within plus or minus this on an axis count as neutral.
        /// </summary>
        public float InputTolerance = 0.2f;
        /// <summary>
        /// Minimum unscaled seconds between repeated flips while the stick is held.
        /// </summary>
        public float InputDuration = 0.1f;
        protected Vector2 _input = Vector2.zero;

        /// <summary>
        /// -1 means no page is shown.
        /// </summary>
        protected int _pageIndex;
        
        /// <summary>
        /// While true, flips are ignored and the repeat timer is held at the current time.
        /// </summary>
        protected bool _pauseSelection;

        protected float _inputTimer;

        protected TCM_ProgressManager.LevelData[] _levelProgress;
        
        protected virtual void Start()
        {
        }

        // When this menu becomes active
        protected virtual void OnEnable()
        {
            Initialization();
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void Update()
        {
            // A fresh pointer event is built each frame to feed the simulated clicks.
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            
            if (_pauseSelection)
            {
                // Keeping the timer current means the first flip after unpausing still waits
                // InputDuration.
                _inputTimer = Time.realtimeSinceStartup;
            }
            else if (Pages.Length > 0)
            {
                _input = InputManager.Instance.PrimaryMovement;

                // Holding the stick flips once per InputDuration; at 0.1 that is up to ten flips
                // per second.
                if (Time.realtimeSinceStartup - _inputTimer > InputDuration)
                {
                    _input = InputManager.Instance.PrimaryMovement;
                    _inputTimer = Time.realtimeSinceStartup;
                    if (_input.x > InputTolerance)
                    {
                        ButtonClick(FlipRightButton, pointerData);
                    }
                    else if (_input.x < -InputTolerance)
                    {
                        ButtonClick(FlipLeftButton, pointerData);
                    }
                }

                // Back inside the dead zone on both axes, the timer drops to zero so the next push
                // flips immediately.
                if (_input.x < InputTolerance && _input.x > -InputTolerance && _input.y < InputTolerance && _input.y > -InputTolerance)
                {
                    _inputTimer = 0f;
                }
            }

            if (ReturnButton)
            {
                // Uses the legacy input manager's "Cancel" button.
                if (Input.GetButtonDown("Cancel"))
                {
                    ButtonClick(ReturnButton, pointerData);
                }
            }
        }

        protected virtual void Initialization()
        {
            _levelProgress = MMSingleton<TCM_ProgressManager>.Instance.GetLevelProgress();
            // Starting from -1 makes the following right flip search from index 0.
            _pageIndex = -1;

            _pauseSelection = false;

            _inputTimer = 0f;

            foreach (PageInfo page in Pages)
            {
                page.Unlocked = CheckPageUnlocked(page);
            }
            
            CloseAllPages();
            // Shows the first unlocked page, or none if every page is locked.
            FlipPageRight();
        }

        /// <summary>
        /// Walks from pageID in the given direction, wrapping around, and stops at the first
        /// unlocked page; returns -1 when no page is unlocked, and pageID unchanged for direction
        /// zero. With four pages where only 0 and 2 are unlocked, flipping right from 2 checks 3,
        /// then wraps to 0. If the current page is the only unlocked one, the loop wraps back to
        /// it.
        /// </summary>
        protected virtual int GetNextPage(int pageID, float direction)
        {
            int newPageIndex = pageID;
            
            // Check that page is unlocked
            bool hasUnlockedPages = false;
            foreach (PageInfo page in Pages)
            {
                if (page.Unlocked)
                {
                    hasUnlockedPages = true;
                    break;
                }
            }

            if (!hasUnlockedPages)
            {
                return -1;
            }
            
            if (direction > 0)
            {
                for (int i = 0; i < Pages.Length; i++)
                {
                    newPageIndex++;
                    if (newPageIndex >= Pages.Length)
                    {
                        newPageIndex = 0;
                    }

                    if (Pages[newPageIndex].Unlocked)
                    {
                        break;
                    }
                }
            }
            else if (direction < 0)
            {
                // From -1 the first decrement gives -2, which wraps to the last page.
                for (int i = 0; i < Pages.Length; i++)
                {
                    newPageIndex--;
                    if (newPageIndex < 0)
                    {
                        newPageIndex = Pages.Length - 1;
                    }

                    if (Pages[newPageIndex].Unlocked)
                    {
                        break;
                    }
                }
            }

            return newPageIndex;
        }

        protected virtual void CloseAllPages()
        {
            // Close all pages
            foreach (PageInfo page in Pages)
            {
                if (page.GO)
                {
                    page.GO.SetActive(false);
                }
            }
        }

        protected virtual bool CheckPageUnlocked(PageInfo page)
        {
            // The first progress entry with a matching scene decides; the page opens only when
            // that level is complete, and a page without a matching entry stays locked.
            foreach (TCM_ProgressManager.LevelData data in _levelProgress)
            {
                if (page.SceneName == data.SceneName)
                {
                    return data.LevelComplete;
                }
            }

            return false;
        }

        public virtual void FlipPageRight()
        {
            // Determine the next page to display
            int newPageIndex = GetNextPage(_pageIndex, 1f);

            // Update pages
            UpdatePage(newPageIndex);
        }

        public virtual void FlipPageLeft()
        {
            // Determine the next page to display
            int newPageIndex = GetNextPage(_pageIndex, -1f);

            // Update pages
            UpdatePage(newPageIndex);
        }

        /// <summary>
        /// Hides the previously shown page, shows the new one and records it; -1 on either side is
        /// skipped.
        /// </summary>
        protected virtual void UpdatePage(int index)
        {
            // Close the old page
            if(_pageIndex != -1)
            {
                Pages[_pageIndex].GO.SetActive(false);
            }

            // Activate the new page
            if(index != -1)
            {
                Pages[index].GO.SetActive(true);
            }

            _pageIndex = index;
        }

        /// <summary>
        /// Drives the button's pointer-click handler, then sends a submit to any EventTrigger on it
        /// so its handlers run as well.
        /// </summary>
        protected virtual void ButtonClick(Button button, PointerEventData eventData)
        {
            if (button)
            {
                // Simulate clicking
                button.OnPointerClick(eventData);
                
                // Simulate event trigger button item
                EventTrigger eventTrigger = button.GetComponent<EventTrigger>();
                if (eventTrigger)
                {
                    eventTrigger.OnSubmit(eventData);
                }
            }
        }
    }
}
