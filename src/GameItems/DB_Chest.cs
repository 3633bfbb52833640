/*
 * Runs a placeable chest object that shares its contents through the chest records of
 * InventoryDB.inventoryDB. While enabled it listens for chest refresh events and adopts the item
 * list of any chest with the same id. Use toggles it open or closed and, on opening, announces
 * itself and rebuilds its item list. Placement gives it either a fresh unused id, registered with
 * its capacity, or an id read back from saved text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameItems
{
    public class DB_Chest : DB_Core, PlaceAble
    {
        public static string inventoryTableName = "InventoryDB_Record";
        public static string chestTableName = "ChestDB_Record";
        public static string chestInfoTableName = "ChestInfo_Record";
        public SQLite4Unity3d.SQLiteConnection _connection;
        public static DataService inventoryDB;


        public List<Item> itemsListChest;
        
        
        public int capacity;

        private GameObject tempSlot;

        public bool isOpen;

        public int chestId = 1;

        public DB_Chest() : base(new int[0])
        {
        }


        private void OnEnable()
        {
            GameEvents.EventManager.Instance.onChestRefresh += ChestRefresh;
        }

        private void OnDisable()
        {   
            GameEvents.EventManager.Instance.onChestRefresh -= ChestRefresh;
        }

        /// <summary>
        /// Takes the other chest's list reference, so both instances share one list afterwards.
        /// </summary>
        private void ChestRefresh(DB_Chest db_ch)
        {
            if (db_ch.chestId == chestId)
                itemsListChest = db_ch.itemsListChest;
        }


        public override void Use()
        {
            if (!isOpen)
            {
                // The open event gets this object and the close event gets null; isOpen flips only
                // after the event is raised.
                GameEvents.EventManager.Instance.OnChestOpen(gameObject);
                ReFillItemsList();
            }
            else
            {
                GameEvents.EventManager.Instance.OnChestOpen(null);
            }

            isOpen = !isOpen;
        }

        public void PlaceChest(string chestInfo = null)
        {
            // A new chest starts from its instance id and counts up past every id already in the
            // chest info table, then registers itself. From saved text the id is parsed, and text
            // that fails to parse leaves chestId at 0.
            if (chestInfo == null)
            {
                chestId = GetInstanceID();
                while (CheckChestIdExist(chestId))
                {
                    chestId++;
                }

                InventoryDB.inventoryDB.AddChestDB(chestId, capacity);
            }
            else
            {
                int.TryParse(chestInfo, out chestId);
            }


            isPickupAble = true;
            EnableTriggers();
        }

        /// <summary>
        /// Makes every box collider on the chest solid by clearing isTrigger.
        /// GetComponentsInChildren also returns the root's own collider, so it may be listed twice,
        /// which has no extra effect.
        /// </summary>
        public new void EnableTriggers()
        {
            
            var boxies = new List<BoxCollider>();
            var boxy = GetComponent<BoxCollider>();
            if (boxy != null)
            {
                boxies.Add(boxy);
            }

            foreach (var subBoxy in GetComponentsInChildren<BoxCollider>())
            {
                boxies.Add(subBoxy);
            }
            
            foreach (var collider in boxies)
            {
                collider.isTrigger = false;
            }
        }


        /// <summary>
        /// Rebuilds the list from this chest's positive-count records. Each record's total is split
        /// by the stack manager into stacks, and every stack becomes one Item tagged with this
        /// chest's id.
        /// </summary>
        public void ReFillItemsList()
        {
            itemsListChest = new List<Item>();

            foreach (ChestDB_Record chest in InventoryDB.inventoryDB.GetTableDataChest(chestTableName))
            {
                if (chest.handlerId != chestId)
                    continue;
                if (chest.count <= 0)
                    continue;

                ItemData itemData = BalanceManager.GetItemData(chest.id);

                Item tempItem = new Item();
                tempItem.id = chest.id;
                tempItem.handlerId = chestId;
                tempItem.count = chest.count;

                foreach (InventoryStack itemStack in GALMEZA.Patterns.Singleton<BelongingsStackManager>.Instance.GetStackAllocation(chest.id, chest.count, false))
                {
                    tempItem = new Item();
                    tempItem.handlerId = chestId;
                    tempItem.id = itemStack.ItemID;
                    tempItem.count = itemStack.StackCount;
                    itemsListChest.Add(tempItem);
                }

                tempItem = null;
            }
        }


        private bool CheckChestIdExist(int chestId)
        {
            foreach (ChestInfo_Record chest in InventoryDB.inventoryDB.GetTable<ChestInfo_Record>())
            {
                if (chestId == chest.id)
                {
                	return true;
                }
            }

            return false;
        }

        #region PlaceAble

        /// <summary>
        /// Ignores the flag and always places as a new chest with a fresh id.
        /// </summary>
        public void Place(bool isFromSave)
        {
            PlaceChest();
        }

        /// <summary>
        /// Passes the saved id text, so a null idInfo also places a new chest.
        /// </summary>
        public void Place(bool isFromSave = false, string idInfo = null)
        {
            PlaceChest(idInfo);
        }

        #endregion
    }
}
