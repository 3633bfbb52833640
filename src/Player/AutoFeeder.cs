/*
 * Feeds the player's tamed beast automatically while an auto-feeder item is in the inventory. The
 * constructor starts an endless coroutine on the owner. Every five seconds it checks the beast's
 * hunger and, at or below the threshold, raises a feeding event for the first suitable consumable.
 * When no food fits, it logs a helper call instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Player {
    public class AutoFeeder {

        private const float CHECK_TIME = 5f;
        
        /// <summary>
        /// Compared with BeastHunger.Percents: 0.25 triggers feeding and 0.35 does not.
        /// </summary>
        private const float HUNGER_THRESHOLD = 0.3f;
        
        private EnvironmentObject _owner = null;
        private bool _isFeeded = false;
        private readonly GameItems.AllItems AUTO_FEEDER_ID = GameItems.AllItems.AutoFeed;
        /// <summary>
        /// Items that are never used for automatic feeding.
        /// </summary>
        private List<int> _ignoredItems = new List<int> {(int) GameItems.AllItems.Relagzin};

        public AutoFeeder(EnvironmentObject owner) {
            _owner = owner;
            // The coroutine runs on the owner, so it stops when the owner's GameObject is disabled
            // or destroyed.
            _owner.StartCoroutine(FeedBeast());
        }

        private IEnumerator FeedBeast() {
            while (true) {
                yield return new WaitForSeconds(CHECK_TIME);
                if (PlayerStats.instance != null && PlayerStats.instance.TamedBeast != null) {
                    if (!IsFeederInInventory()) {
                        Debug.Log("<color=cyan>Doesn't have feeder in inventory</color>");
                        continue;
                    }
                    
                    var beastHunger = PlayerStats.instance.BeastHunger.Percents;
                    if (beastHunger <= HUNGER_THRESHOLD) {
                        _isFeeded = false;
                        var items = BalanceManager.GetInventoryItems(GameItems.ItemTypes.Consumable);
                        if (items != null && items.Count > 0) {
                            for (int i = 0; i < items.Count; i++) {
                                // Takes the first item in list order that has nonzero eat and
                                // health scores and is not ignored.
                                if (items[i].eatScores != 0 && items[i].healthScores != 0 && !_ignoredItems.Contains(items[i].id)) {
                                    GameEvents.EventManager.Instance.OnFeeding(items[i].id);
                                    Debug.Log("<color=green>feed animal</color>");
                                    _isFeeded = true;
                                    break;
                                }
                            }
                            if (!_isFeeded) {
                                ShowHelper();
                            }
                        } else {
                            ShowHelper();
                        }
                    }
                }
            }
        }
        
        private void ShowHelper() {
            Debug.Log("<color=red>Call helper</color>");
        }
        
        private bool IsFeederInInventory() {
            var records = InventoryDB.inventoryDB.GetTableData();
            if (records != null) {
                // A missing table, a missing record or a zero count all mean no feeder.
                var record = records.Find(rec => rec.id == (int) AUTO_FEEDER_ID);
                if (record != null) {
                    return record.count > 0;
                }
            }
            return false;
        }
    }    
}
