// The inventory's part of the game scene: the bag button, category toggles, cells, item panel, context menu, quick-use bar,
// chest window, pickup icon and use button, as the editor hooks them.
using System;
using GameItems;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using ContextMenu = GameItems.ContextMenu;

namespace Host
{
    public static partial class Scenes
    {
        // The chest item is placed like the other constructions and holds its own stacks.
        const int InventoryChestId = 50;

        /// <summary>The icon shown over a pickup in reach, the chest, and a stick for SimpleInstantiateScript to drop where it stands.</summary>
        static void InventoryPrefabs()
        {
            Engine.MakePrefab("PickupIcon", go => go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null), IconPath.PickupIcon.ToString());
            Engine.MakePrefab("Chest", go =>
            {
                go.AddComponent<BoxCollider>();
                go.AddComponent<PlaceItem>().items = new[] { new Item { id = InventoryChestId, count = 1 } };
                go.AddComponent<DB_Chest>().capacity = 20;
            }, "Items/Chest");
            Engine.MakePrefab(AllItems.Stick.ToString(), go =>
            {
                go.AddComponent<BoxCollider>().isTrigger = true;
                go.AddComponent<Rigidbody>().isKinematic = true;
                go.AddComponent<DB_Core>().items = new[] { new Item { id = (int)AllItems.Stick, count = 1 } };
            }, "Pickups/" + AllItems.Stick);
        }

        static partial void GameInventory()
        {
            var face = At<InterfaceController>("GameUI");
            var inventory = At<InventoryDB>("GameUI/PlayerCanvas/InventoryTab");
            var equip = At<Interface_Equip>("GameUI/PlayerCanvas/InventoryTab");

            // The bag opens the inventory (it marks new pickups); the close button goes back to the game. The tab is chosen
            // first, so that the inventory, enabled with it, redraws its cells when the player's panel opens.
            GameObject bag = face.bagTransform.gameObject;
            var bagView = bag.AddComponent<BagView>();
            Parts(bagView, "mark");
            bagView.transform.Find("mark").gameObject.SetActive(false);
            Hook(bag, () => face.SetActiveTab(face.InventroyTab), () => face.SetActivePanel(face.PlayerCanvas),
                () => face.OnSetActiveInterfacePanel(face.InventroyTab));
            MakeButton(face.PlayerCanvas, "Close", "Close", () => face.SetActivePanel(face.gameCanvas));

            // Category toggles: cell i shows the items of filter i (0 = all, else an ItemTypes value).
            GameObject categories = Child(inventory.gameObject, "Categories");
            var group = categories.AddComponent<ToggleGroup>();
            var toggles = new Toggle[(int)ItemTypes.WeaponRange + 1];
            for (int i = 0; i < toggles.Length; i++)
            {
                int filter = i;
                toggles[i] = Child(categories, i == 0 ? "All" : ((ItemTypes)i).ToString()).AddComponent<Toggle>();
                toggles[i].isOn = i == 0;
                toggles[i].group = group;
                toggles[i].onValueChanged.AddListener(on => { if (on) inventory.CreatingInventorySlots(filter); });
            }
            Set(inventory, "_categoryTogglesGroup", group);
            Set(inventory, "_categoryToggles", toggles);
            foreach (GameObject prefab in new[] { inventory.prefabSlotInventory, inventory.prefabChestInventory })
                InventorySlotColors(prefab.GetComponent<BaseSlot>());

            // Quick-use cells on the game screen and their twins in the inventory; an empty cell takes no taps.
            foreach (string root in new[] { "GameUI/GameCanvas/FastSlot", "GameUI/PlayerCanvas/InventoryTab/FastSlot" })
                for (int i = 0; i < 4; i++)
                {
                    var fast = At<FastUsageSlot>(root + i);
                    InventorySlotColors(fast);
                    Hook(fast.gameObject, fast.SetActive).interactable = false;
                }
            // FSManager listens while the game screen is hidden (it sits on GameUI); its bar button is on the game screen.
            face.transform.Find("_openFastUsage").SetParent(face.gameCanvas.transform, false);

            // The item panel and the context menu.
            var description = At<ItemDescription>("GameUI/PlayerCanvas/ItemDescription");
            Hook(description, "_eatButton", description.Eat);
            Hook(description, "_feedButton", description.Feeding);
            Hook(description, "_placeButton", description.Place);
            Hook(description, "_equipButton", description.Equip);
            Hook(description, "_fastUsageButton", description.SetFastUsageSlot);
            Hook(description, "_deleteButton", description.DeleteStack);
            Hook(description, "_refreshButton", description.Refresh);
            // The panel holds the item's picture, texts and buttons: hidden until a cell or a stat is chosen (SetDescription shows it).
            Transform itemPanel = description.transform.Find("panel");
            while (description.transform.childCount > 1) description.transform.GetChild(1).SetParent(itemPanel, false);
            itemPanel.gameObject.SetActive(false);
            Set(description, "_statsImages", new[] { Resources.Load<Sprite>("Health"), Resources.Load<Sprite>("Calm"), Resources.Load<Sprite>("Thirst"), Resources.Load<Sprite>("Hunger") });
            foreach (var stat in new[] { Tuple.Create("hpImage", "Health"), Tuple.Create("temperatureImage", "Calm"), Tuple.Create("waterImage", "Thirst"), Tuple.Create("eatImage", "Hunger") })
                equip.transform.Find(stat.Item1).gameObject.AddComponent<Button>().onClick.AddListener(() => description.SetValuesDescription(stat.Item2));
            var menu = At<ContextMenu>("GameUI/PlayerCanvas/ContextMenu");
            menu.GetComponent<Canvas>().enabled = false;
            menu.transform.Find("_throwButton").gameObject.SetActive(false);
            Hook(menu, "_eatButton", menu.Eat);
            Hook(menu, "_feedButton", menu.Feeding);
            Hook(menu, "_placeButton", menu.Place);
            Hook(menu, "_equipButton", menu.Equip);
            Hook(menu, "_fastUsageButton", menu.SetFastUsageSlot);

            // The chest window: the open chest's stacks and the inventory's, a tap on a cell moves its stack.
            var chest = Child(face.gameObject, "Chest").AddComponent<ChestPanel>();
            Parts(chest, "_panel");
            GameObject panel = chest.transform.Find("_panel").gameObject;
            panel.SetActive(false);
            Set(chest, "_chestRoot", Child(panel, "ChestSlots").transform);
            Set(chest, "_inventoryRoot", Child(panel, "InventorySlots").transform);
            MakeButton(panel, "Close", "Close", chest.Close);

            // The gift box that shows items one by one (ExclusiveAddingItems.Scripting has no caller).
            var gift = Child(face.gameObject, "GiftBox").AddComponent<ExclusiveAddingItems>();
            Parts(gift, "actionText", "root", "acceptButton", "bg");
            gift.transform.Find("root").gameObject.SetActive(false);
            gift.transform.Find("bg").gameObject.AddComponent<Image>();
            Set(gift, "prefab", inventory.prefabSlotInventory);

            // Pickups: the use button starts the one nearest, shown by its icon; a stick lies within reach of the start.
            At<SphereCollider>("Player/PickupTrigger").radius = 2.5f;
            face._playerControls.use.AddComponent<Button>().onClick.AddListener(() => UserControl.Instance.Use());
            var stick = new GameObject("Stick", typeof(BoxCollider)).AddComponent<DB_Core>();
            stick.transform.position = new Vector3(2f, 10f, 0f);
            stick.items = new[] { new Item { id = (int)AllItems.Stick, count = 1 } };
            stick.Init(true);
        }

        static void InventorySlotColors(BaseSlot slot)
        {
            slot.activeColor = Color.yellow;
            slot.inactiveColor = slot._imageUnlockColor = Color.white;
            slot._imageLockColor = Color.gray;
        }
    }
}
