// The craft and cooking part of the game scene: the tab buttons, the craft categories, the recipe view with its craft, multiplier,
// cancel and skip buttons, and the cooking menu opened at a pot with its dishes and cook button, as the editor hooks them.
using GameCook;
using GameItems;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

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
            CraftUIButton(tabs, "Craft", () => face.SetActiveTab(craftTab), () => craft.CreatSlots());
            CraftUIButton(tabs, "Cooking", () => face.SetActiveTab(cookingTab));
            GameObject categories = Child(craftTab, "Categories");
            foreach (ItemTypes type in new[] { ItemTypes.None, ItemTypes.Weapon, ItemTypes.WeaponRange, ItemTypes.Armour, ItemTypes.Supply,
                ItemTypes.Consumable, ItemTypes.Constructions, ItemTypes.ThrowAble })
                CraftUIButton(categories, type == ItemTypes.None ? "All" : type.ToString(), () => craft.CreatSlots((int)type));

            CraftUIButton(craftTab.transform.Find("craftButton").gameObject, null, craft.CraftItem);
            CraftUIButton(craftTab, "MultiplierUp", () => craft.AddMultiplier(1));
            CraftUIButton(craftTab, "MultiplierDown", () => craft.AddMultiplier(-1));
            CraftUIButton(indicator.gameObject, "Cancel", craft.Cancel);
            CraftUIButton(indicator.gameObject, "SkipForGold", craft.SkipForGold);

            // Cooking: the button shown near a pot opens the cooking menu; a dish is chosen and cooked there.
            var cooking = cookingTab.GetComponent<CookingSystem>();
            Set(cooking, "_dishes", new[] { (int)AllItems.FreshWater, (int)AllItems.RoastedMeat });
            face.cookingButton.SetActive(false);
            CraftUIButton(face.cookingButton, null, () => face.SetActivePanel(face.PlayerCanvas), () => face.SetActiveTab(cookingTab));
            CraftUIButton(cookingTab, "Cook", cooking.Cook);
        }

        /// <summary>A button on the parent's new child of that name (or on the parent itself for no name) calling the handlers in order.</summary>
        static void CraftUIButton(GameObject parent, string name, params UnityAction[] calls)
        {
            GameObject go = name == null ? parent : Child(parent, name);
            Button button = go.GetComponent<Button>() ?? go.AddComponent<Button>();
            foreach (UnityAction call in calls) button.onClick.AddListener(call);
            if (name != null) Child(go, "Text").AddComponent<Text>().text = name;
        }
    }
}
