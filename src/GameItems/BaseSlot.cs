/*
 * Base for inventory-style UI slots. The slot's content lives in the inherited items array, kept
 * at exactly one Item, and this class drives the icon, count text, timer text, background colour
 * and lock overlay that show it. Every InitializeSlot overload reduces the array to that single
 * Item. SetEmpty and SetLockState restyle the icon. ChangeActive moves the highlight between slots
 * through a reference the caller owns. Subclasses must supply SetActive.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace GameItems
{
    public abstract class BaseSlot : DB_Core, Slot
    {
        /// <summary>
        /// Icon tints applied by SetLockState: the lock colour when state is true, the unlock
        /// colour otherwise.
        /// </summary>
        [SerializeField] public Color _imageLockColor;
        [SerializeField] public Color _imageUnlockColor;
        public Image image;
        /// <summary>
        /// Overlay toggled by SetLockState; when it is unassigned, only the icon tint changes.
        /// </summary>
        [SerializeField] private Image _blockedState;
        public Image backGround;

        public Text countText;
        [SerializeField] private Text _timer;
        public Text Timer
        {
            get { return _timer; }
        }

        public bool updateInventory;

        /// <summary>
        /// Background colours that ChangeActive swaps between the old and new highlighted slot.
        /// </summary>
        public Color activeColor;
        public Color inactiveColor;

        private bool _isLock;
        private bool _isShouldBeLocked;

        public bool isEmpty;
        public bool isInactive;

        /// <summary>
        /// The base version only logs an error and changes nothing.
        /// </summary>
        public virtual void OnlyIcon(bool state)
        {
            Debug.LogError("OnlyIcon");
        }

        public bool IsLock
        {
            get { return _isLock; }
            set { _isLock = value; }
        }

        public bool IsShouldBeLocked
        {
            get { return _isShouldBeLocked; }
            set { _isShouldBeLocked = value; }
        }

        public int StackKey { get; set; }

        public abstract void SetActive();

        /// <summary>
        /// Forces the slot to hold exactly one Item. A null array gets a new one, an array of any
        /// other length is replaced by a fresh single Item, and a reused entry has handlerId reset
        /// to 0. The id is written only when it differs. Only data changes here; no text or sprite
        /// is refreshed.
        /// </summary>
        public virtual void InitializeSlot(int id, int count)
        {
            if (items == null)
            {
                items = new[] {new Item {id = id, count = count}};
            }
            else
            {
                if (items.Length != 1)
                {
                    items = new[] {new Item()};
                }

                items[0].handlerId = 0;
                items[0].count = count;
                if (items[0].id == id)
                {
                    return;
                }

                items[0].id = id;
            }
        }

        /// <summary>
        /// Stores the lock flags and stack key first, then delegates to the two-argument overload.
        /// That overload is virtual, so a subclass override of it also runs.
        /// </summary>
        public virtual void InitializeSlot(int id, int count, bool isLock, int stackKey, bool shouldBeLocked = false)
        {
            IsLock = isLock;
            StackKey = stackKey;
            IsShouldBeLocked = shouldBeLocked;

            InitializeSlot(id, count);
        }

        /// <summary>
        /// Resolves the name to an id through BalanceManager.NameToId, then uses the two-argument
        /// overload.
        /// </summary>
        public void InitializeSlot(string name, int count)
        {
            InitializeSlot(BalanceManager.NameToId(name), count);
        }

        /// <summary>
        /// activeSlot is the caller's record of the highlighted slot. Passing it by ref lets this
        /// method move the highlight and update that record in one call. If it already points here,
        /// nothing happens; if it is null, only this slot is coloured.
        /// </summary>
        public void ChangeActive(ref BaseSlot activeSlot)
        {
            if (activeSlot == this) return;

            if (activeSlot != null)
            {
                activeSlot.backGround.color = inactiveColor;
            }

            activeSlot = this;
            activeSlot.backGround.color = activeColor;
        }
        

        /// <summary>
        /// Same one-Item rule as the two-argument overload, but keeps the given handlerId. When the
        /// array already exists, it also shows and writes the count text, and reloads the sprite
        /// only if the id changed. A freshly created array gets no UI update.
        /// </summary>
        public virtual void InitializeSlot(int id, int count, int handlerId)
        {
            if (items == null)
            {
                items = new[] {new Item {id = id, count = count, handlerId = handlerId}};
            }
            else
            {
                if (items.Length != 1)
                {
                    items = new[] {new Item()};
                }

                items[0].count = count;
                items[0].handlerId = handlerId;
                SetActiveCountText(true);
                countText.text = count.ToString();
                if (items[0].id == id)
                {
                    return;
                }

                items[0].id = id;
                image.sprite = GetItemSprite(items[0].id);
            }
        }

        /// <summary>
        /// Skips the write when the count text is missing or hidden, so text set while hidden is
        /// lost.
        /// </summary>
        public void SetCountText(string text)
        {
            if (countText != null && countText.enabled)
            {
                countText.text = text;
            }
        }

        public void Despawn()
        {
            SmartPool.Instance.Despawn(gameObject);
        }

        /// <summary>
        /// Toggles both the GameObject and the Text component, so visibility and the enabled check
        /// in SetCountText stay in step.
        /// </summary>
        public void SetActiveCountText(bool state)
        {
            if (countText != null)
            {
                countText.gameObject.SetActive(state);
                countText.enabled = state;
            }
        }

        /// <summary>
        /// The first item's id is zeroed whatever state is passed. When empty, the count text hides
        /// and the icon turns transparent; when filled, the count shows and the icon is plain
        /// white. The timer text is hidden in both cases.
        /// </summary>
        public virtual void SetEmpty(bool state)
        {
            if (items != null && items.Length > 0)
            {
                items[0].id = 0;
            }
            isEmpty = state;
            SetActiveCountText(!state);
            SetActiveTimerText(false);
            image.color = (!state) ? Color.white : Color.clear;
        }

        /// <summary>
        /// Requires a Button on the same GameObject.
        /// </summary>
        public void SetInteractive(bool state)
        {
            GetComponent<Button>().interactable = state;
        }

        public void SetActiveTimerText(bool state)
        {
            if (Timer != null)
            {
                Timer.gameObject.SetActive(state);
                Timer.enabled = state;
            }
        }

        public void SetTimer(string timer)
        {
            if (Timer != null)
            {
                Timer.text = timer;
            }
        }

        /// <summary>
        /// Needs at least one item when the overlay is assigned, because it reads items[0].id.
        /// Items named RupertCoconut, or whose name contains Chest, always show the overlay; others
        /// show it only when IsShouldBeLocked is set. The icon tint follows state independently of
        /// the overlay.
        /// </summary>
        public virtual void SetLockState(bool state)
        {
            if (_blockedState != null)
            {
                var itemName = BalanceManager.IdToName(items[0].id);
                if (itemName == "RupertCoconut" || itemName.Contains("Chest"))
                {
                    _blockedState.enabled = true;
                }
                else
                {
                    _blockedState.enabled = IsShouldBeLocked;
                }
            }

            image.color = !state ? _imageUnlockColor : _imageLockColor;
        }

        /// <summary>
        /// Clears the flag and applies the unlocked tint; the overlay rule in SetLockState still
        /// applies.
        /// </summary>
        public virtual void ResetLockState()
        {
            IsLock = false;
            SetLockState(false);
        }
    }
}
