/*
 * Popup menu for an inventory item. SetActive moves its canvas above the chosen item and shows
 * only the buttons that fit the item's types; choosing the same id again closes it. The button
 * handlers act on the remembered activeID through EventManager or other systems. Most handlers
 * then close the menu with DisableAndClear, which resets activeID to 0.
 */
using UnityEngine;
using GameItems;
using GALMEZA.Patterns;

namespace GameItems
{
    public class ContextMenu : MonoBehaviour
    {
        static ContextMenu _instance;

        public static event IntHandler onChooseItem;
                
        [SerializeField]
        GameObject _eatButton;
        [SerializeField]
        GameObject _placeButton;
        [SerializeField]
        GameObject _equipButton;
        [SerializeField]
        GameObject _throwButton;
        [SerializeField]
        GameObject _feedButton;
        [SerializeField]
        GameObject _fastUsageButton;

        int activeID = 0;

        public static ContextMenu Instance
        {
            get
            {
                // Falls back to searching the scene when Awake has not yet stored an instance.
                return _instance ?? FindObjectOfType<ContextMenu>();
            }
        }

        Canvas _canvas;
        protected Canvas canvas
        {
            get
            {
                if (_canvas == null)
                    _canvas = GetComponent<Canvas>();

                return _canvas;
            }
        }

        void Awake()
        {
            _instance = this;
        }

        void OnChooseItem(int id)
        {
            if (onChooseItem != null)
                onChooseItem(id);
        }

        public void SetActive(Transform trans, ItemTypes[] types, int id)
        {
            // Clicking the item that is already open closes the menu instead.
            if (id == activeID)
            {
                DisableAndClear();
                return;
            }
            OnChooseItem(id);

            Debug.Log("ContextMenu SetActive " + id);
            activeID = id;

            transform.SetParent(trans);
            // Placed 100 units above the origin of the item's transform.
            transform.localPosition = Vector3.zero + Vector3.up * 100;
            transform.localScale = Vector3.one;
            canvas.enabled = true;

            // Buttons are switched off first, so only those set by the types below are shown.
            _eatButton.SetActive(false);
            _placeButton.SetActive(false);
            _equipButton.SetActive(false);

            _feedButton.SetActive(false);
          
            _fastUsageButton.SetActive(false);

            foreach(var type in types)
            {
              
                if (Interface_Equip.Instance.ItemsCanEquipped.Contains(type))
                    _equipButton.SetActive(true);

                if (type == ItemTypes.Consumable)
                {
                    _eatButton.SetActive(true);

                    // Feeding is offered only when a tamed beast exists, and never for the item
                    // named "Relagzin".
                    if(PlayerStats.instance.TamedBeast != null && id != BalanceManager.NameToId("Relagzin"))
                        _feedButton.SetActive(true);
                }

                if (type == ItemTypes.Constructions)
                    _placeButton.SetActive(true);

                // Throwable items also use the place button.
                if (type == ItemTypes.ThrowAble)
                    _placeButton.SetActive(true);

                // This does not depend on the type, so it gives the same result on each pass; with
                // an empty types array no button is shown.
                if (!Singleton<FSManager>.Instance.InFastSlots(id))
                    _fastUsageButton.SetActive(true);

            }
        }

        public void DisableAndClear()
        {
            activeID = 0;
            transform.SetParent(null);
            canvas.enabled = false;
        }

        public void Eat()
        {
            Debug.Log(activeID);
            GameEvents.EventManager.Instance.OnEat(activeID);
            DisableAndClear();
        }

        public void Feeding()
        {
            Debug.Log(activeID);
            GameEvents.EventManager.Instance.OnFeeding(activeID);
            DisableAndClear();
        }

        public void Place()
        {
            MySingleton.Instance.Analytics.SendEvent("System", "Place " + DB_Core.IdToName(activeID), "Objects Use", 1);

            GameEvents.EventManager.Instance.RaiseOnItemSelectedToPlace(activeID);
            PlacingItemSystem.Instance.Place(activeID);
            DisableAndClear();
        }

        public void Equip()
        {
            MySingleton.Instance.Analytics.SendEvent("System", "Equip " + DB_Core.IdToName(activeID), "Objects Use", 1);
            GameEvents.EventManager.Instance.OnEquip(activeID);
            DisableAndClear();
        }

        public void SetFastUsageSlot()
        {
            var item = InventoryDB.inventoryDB.GetRecord(activeID);
            // Only unlocked units go to the fast slot, e.g. 10 held with 4 locked gives 6.
            GameEvents.EventManager.Instance.AddFastSlot(activeID, item.count - item.LockCount);

            // The menu stays open here; only the fast usage button is hidden.
            _fastUsageButton.SetActive(false);
        }
    }
}
