using UnityEngine;

namespace GameItems
{
    /// <summary>
    /// The chest window, opened and closed by DB_Chest.Use (EventManager.onChestOpen): the open chest's stacks and the
    /// inventory's (but the taming rod), both as cells of InventoryDB.prefabChestInventory. A tap on a cell moves its
    /// whole stack to the other side.
    /// </summary>
    public class ChestPanel : MonoBehaviour
    {
        public static ChestPanel Instance;

        [SerializeField] private GameObject _panel;
        [SerializeField] private Transform _chestRoot;
        [SerializeField] private Transform _inventoryRoot;

        private DB_Chest _chest;

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            GameEvents.EventManager.Instance.onChestOpen += Open;
        }

        private void OnDisable()
        {
            GameEvents.EventManager.Instance.onChestOpen -= Open;
        }

        private void Open(GameObject chest)
        {
            _chest = chest ? chest.GetComponent<DB_Chest>() : null;
            _panel.SetActive(_chest != null);
            if (_chest)
                Refresh();
        }

        private void Refresh()
        {
            InventoryDB inventory = InventoryDB.Instance;
            inventory.CreatingSlotsChest<ChestSlot>(InventoryDB.inventoryDB, DB_Chest.chestTableName, inventory.prefabChestInventory, _chestRoot, 0, _chest);
            inventory.CreatingSlots<ChestSlot>(InventoryDB.inventoryDB, InventoryDB.inventoryTableName, inventory.prefabChestInventory, _inventoryRoot, 0, true);
        }

        public void Move(BaseSlot slot)
        {
            Item item = slot.items[0];
            DataService db = InventoryDB.inventoryDB;
            if (item.handlerId == _chest.chestId)
            {
                db.AddItemToChest(item.id, -item.count, _chest.chestId);
                db.AddItem(item.id, item.count);
            }
            else
            {
                db.AddItemToChest(item.id, item.count, _chest.chestId);
                db.RemoveItemFromStack(slot, item.count);
            }

            Refresh();
        }

        /// <summary>
        /// The close button: using the chest again closes it.
        /// </summary>
        public void Close()
        {
            _chest.Use();
        }
    }
}
