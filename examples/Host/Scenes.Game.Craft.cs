// The craft and cooking part of the game scene: the tab buttons, the craft categories, the recipe view with its craft, multiplier,
// cancel and skip buttons, and the cooking menu opened at a pot with its dishes and cook button, as the editor hooks them.
using GameCook;
using GameItems;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void GameCraft()
        {
            var face = At<InterfaceController>("GameUI");
            var craft = At<CraftManager>("GameUI");
            var inventory = At<InventoryDB>("GameUI/PlayerCanvas/InventoryTab");
            GameObject craftTab = face.PlayerTabs[1], cookingTab = face.PlayerTabs[2];

            // The craft tab: the recipe view lies in the tab, its manager on the canvas.
            foreach (string part in new[] { "nameRes", "icon", "recepieRoot", "craftIndicator", "craftButton", "multiplierText", "craftTimeText" })
                face.transform.Find(part).SetParent(craftTab.transform, false);
            Transform indicator = craftTab.transform.Find("craftIndicator");
            face.transform.Find("craftFill").SetParent(indicator, false);
            face.transform.Find("craftTextTime").SetParent(indicator, false);
            foreach (GameObject prefab in new[] { inventory.prefabSlotCraft, inventory.prefabRecepieSlot })
            {
                var slot = prefab.GetComponent<BaseSlot>();
                slot.activeColor = Color.yellow;
                slot.inactiveColor = Color.white;
            }
            inventory.prefabSlotCraft.GetComponent<CraftSlot>().badColor = Color.red;
            inventory.prefabRecepieSlot.GetComponent<RecepieSlot>().badColor = Color.red;

            // Tabs of the player's menu and the craft categories (0 = all, else an ItemTypes value).
            GameObject tabs = Child(face.PlayerCanvas, "Tabs");
            MakeButton(tabs, "Craft", "Craft", () => face.SetActiveTab(craftTab), () => craft.CreatSlots());
            MakeButton(tabs, "Cooking", "Cooking", () => face.SetActiveTab(cookingTab));
            GameObject categories = Child(craftTab, "Categories");
            foreach (ItemTypes type in new[] { ItemTypes.None, ItemTypes.Weapon, ItemTypes.WeaponRange, ItemTypes.Armour, ItemTypes.Supply,
                ItemTypes.Consumable, ItemTypes.Constructions, ItemTypes.ThrowAble })
            {
                string name = type == ItemTypes.None ? "All" : type.ToString();
                MakeButton(categories, name, name, () => craft.CreatSlots((int)type));
            }

            // The multiplier lies on the craft button, hidden with it while a craft runs (recepieRoot, hidden too, holds only the recipe's cells: RecepieSlots empties it).
            GameObject craftButton = craftTab.transform.Find("craftButton").gameObject;
            Hook(craftButton, craft.CraftItem);
            craftTab.transform.Find("multiplierText").SetParent(craftButton.transform, false);
            MakeButton(craftButton, "MultiplierUp", "MultiplierUp", () => craft.AddMultiplier(1));
            MakeButton(craftButton, "MultiplierDown", "MultiplierDown", () => craft.AddMultiplier(-1));
            MakeButton(indicator.gameObject, "Cancel", "Cancel", craft.Cancel);
            MakeButton(indicator.gameObject, "SkipForGold", "SkipForGold", craft.SkipForGold);

            // Cooking: the button shown near a pot opens the cooking menu; a dish is chosen and cooked there.
            var cooking = cookingTab.GetComponent<CookingSystem>();
            Set(cooking, "_dishes", new[] { (int)AllItems.FreshWater, (int)AllItems.RoastedMeat });
            face.cookingButton.SetActive(false);
            Hook(face.cookingButton, () => face.SetActivePanel(face.PlayerCanvas), () => face.SetActiveTab(cookingTab));
            MakeButton(cookingTab, "Cook", "Cook", cooking.Cook);
        }
    }
}
