using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameItems
{
    /// <summary>
    /// An object that holds items: a pickup or drop source in the world, a chest, or a UI slot.
    /// </summary>
    public class DB_Core : InteractableBase
    {
        private const string ICONS_PATH = "Icons/";

        /// <summary>
        /// Raised with id and count for every item the player gets from a drop.
        /// </summary>
        public static event Action<int, int> gotDrop;

        public Item[] items;

        public bool isPickupAble;

        private GameObject _pointer;

        public DB_Core()
        {
        }

        public DB_Core(params int[] ids)
        {
            items = ids.Select(id => new Item { id = id }).ToArray();
        }

        /// <summary>
        /// Pickups can be tapped; other holders give their items through GetDrop.
        /// </summary>
        public override bool canInteract
        {
            get { return isPickupAble; }
        }

        /// <summary>
        /// A placed chest stays and is opened again: its object keeps the icon after use.
        /// </summary>
        public override bool DontDestroyOnUse
        {
            get { return GetComponent<PlaceAble>() != null; }
        }

        /// <summary>
        /// The use button is held this long (seconds) to pick the object up or open it.
        /// </summary>
        public override float interactTime
        {
            get { return 1f; }
        }

        /// <summary>
        /// The icon shown over the object while the player is in reach.
        /// </summary>
        public override string path
        {
            get { return IconPath.PickupIcon.ToString(); }
        }

        public static Sprite GetItemSprite(int id)
        {
            return GetItemSprite(IdToName(id));
        }

        public static Sprite GetItemSprite(string name)
        {
            return Resources.Load<Sprite>(ICONS_PATH + name);
        }

        public static string IdToName(int id)
        {
            return BalanceManager.IdToName(id);
        }

        public void Init(bool pickupAble)
        {
            isPickupAble = pickupAble;
        }

        /// <summary>
        /// Picking up: the items go to the inventory, and the object leaves the world (a world
        /// source is recorded so that it respawns, a workbench takes its crafts along).
        /// </summary>
        public override void Use()
        {
            GetDrop(transform.position);

            var source = GetComponent<EnvironmentItemSource>();
            if (source != null)
            {
                source.DestroyedToLocationManager();
            }

            var workBench = GetComponent<GameWorkbench>();
            if (workBench != null)
            {
                CraftManager.instance.RemoveWorkBench(workBench.WbStates);
            }

            Despawn();
        }

        /// <summary>
        /// Rolls each item against its rate (0 = always), adds what dropped to the inventory and
        /// shows it flying to the bag from pos (none for Vector3.zero).
        /// </summary>
        public virtual void GetDrop(Vector3 pos, ItemSource source = ItemSource.Null)
        {
            CheckAdditionalDrop();
            var dropped = new List<Item>();
            foreach (var item in items)
            {
                if (item.count == 0)
                {
                    continue;
                }

                if (item.rate > 0 && UnityEngine.Random.value > item.rate)
                {
                    continue;
                }

                var same = dropped.FirstOrDefault(x => x.id == item.id);
                if (same == null)
                {
                    dropped.Add(item.CreateCopy());
                }
                else
                {
                    same.count += item.count;
                }
            }

            if (dropped.Count == 0)
            {
                return;
            }

            foreach (var item in dropped)
            {
                ItemsLogManager.instance.AddLog(item.id, item.count);
                GotDrop(item.id, item.count);
            }

            SingletonMonoBehaviour<Rating.RatingController>.Instance.ApplyValue(Rating.RatingType.RESOURCE, dropped.Sum(it => it.count));

            InventoryDB.inventoryDB.AddItems<InventoryDB_Record>(dropped.ToArray(), source);

            if (pos != Vector3.zero)
            {
                PickupEffect(dropped[0].id, pos);
            }
        }

        /// <summary>
        /// A holder added at run time without a drop table (no balance entry) drops nothing.
        /// </summary>
        public void CheckAdditionalDrop()
        {
            if (items == null)
            {
                items = new Item[0];
            }
        }

        public void GotDrop(int id, int count)
        {
            if (gotDrop != null)
            {
                gotDrop(id, count);
            }
        }

        public void PickupEffect(int id, Vector3 pos)
        {
            if (SettingsController.Instance.GetNPCamera() == null)
            {
                return;
            }

            EffectController.instance.CreateEffect(Effect2DType.MoveIcon, new Effect2DMoveIconArgs
            {
                ViewportPosition = SettingsController.Instance.GetNPCamera().WorldToViewportPoint(pos),
                Icon = GetItemSprite(id)
            });
        }

        /// <summary>
        /// Returns the object to the pool; an object already despawned is left alone.
        /// </summary>
        public void Despawn()
        {
            if (gameObject.activeSelf)
            {
                SmartPool.Instance.Despawn(gameObject);
            }
        }

        /// <summary>
        /// Keeps the tutorial's pointer shown over this item.
        /// </summary>
        public void SetPointer(GameObject pointer)
        {
            _pointer = pointer;
        }

        public void DespawnPointer()
        {
            if (_pointer == null)
            {
                return;
            }

            SmartPool.Instance.Despawn(_pointer);
            _pointer = null;
        }
    }
}
