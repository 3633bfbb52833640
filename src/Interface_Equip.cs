/*
 * Mirrors the equipped items onto the character doll's equip slots and shows a second set of stat
 * bars on the equipment screen. Refresh empties every slot and refills it from
 * EquipSystem.equipedItems; it runs on player start, after a doll change and after a slot unequip.
 * Each slot gets its item id, its count and the matching wear image from the man or woman doll,
 * chosen by PlayerStats.IsMan. Unequipping is requested through EventManager.OnUnequip, and the
 * bars follow the same EventManager events as the HUD, subscribed in OnEnable and removed in
 * OnDisable.
 */
using System.Collections.Generic;
using System.Linq;
using GameItems;
using PG.CharacterDoll;
using UnityEngine;
using UnityEngine.UI;

public class Interface_Equip : MonoBehaviour
{
    public EquipSlot[] slots;
    private static Interface_Equip _instance;

    [SerializeField] private Sprite[] _wearSprites;
    /// <summary>
    /// Item types this screen treats as equippable, exposed through ItemsCanEquipped.
    /// </summary>
    public List<ItemTypes> _itemsCanEquipped = new List<ItemTypes>()
    {
        ItemTypes.Weapon,
        ItemTypes.Armour,
        ItemTypes.Supply
    };

    private string spriteSheetPath;

    [SerializeField]
    private CharacterDoll WomanDoll;
    
    [SerializeField]
    private CharacterDoll ManDoll;

    public EquipSlot weapon;

    [SerializeField]
    private GameObject statsRoot;

    /// <summary>
    /// Stat bars for the equipment screen, filled by the same events as the HUD bars.
    /// </summary>
    [SerializeField]
    private Image hpImage;

    [SerializeField]
    private Image armorHpImage;

    [SerializeField]
    private Image armorImage;

    [SerializeField]
    private Image eatImage;

    [SerializeField]
    private Image temperatureImage;

    [SerializeField]
    private Image beastHungerImage;

    [SerializeField]
    private Image beastHealthImage;

    [SerializeField]
    private Image waterImage;

    public static Interface_Equip Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<Interface_Equip>();
            }
            return _instance;
        }
    }


    void Awake()
    {
        _instance = this;
    }

    bool _isMan
    {
        get
        {
            return true;
        }
    }

    Sprite[] itemsSprites
    {
        get
        {
            // The sheet name follows the player's gender. The result is cached in _wearSprites and
            // reused once it is non-empty (the editor leaves an unassigned array empty, not null).
            spriteSheetPath = PlayerStats.instance.IsMan ? "WearIconsMan" : "WearIconsWoman";
            return _wearSprites != null && _wearSprites.Length > 0 ? _wearSprites : (_wearSprites = Resources.LoadAll<Sprite>(spriteSheetPath));
        }
    }

    /// <summary>
    /// Shows only the chosen doll and refills the slots. The wear images still come from the doll
    /// picked by PlayerStats.IsMan, not from this argument.
    /// </summary>
    public void ChangeDoll(bool isMan)
    {
        ManDoll.gameObject.SetActive(isMan);
        WomanDoll.gameObject.SetActive(!isMan);
        Refresh();
    }

    /// <summary>
    /// The tattoo is enabled and tinted on the doll selected by PlayerStats.IsMan.
    /// </summary>
    public void ChangeDollTattoo(Color color)
    {
        Image img = GetDollDecorationImage(DollDecorations.Tattoo);
        img.gameObject.SetActive(true);
        img.color = color;
    }

    public List<ItemTypes> ItemsCanEquipped
    {
        get
        {
            return _itemsCanEquipped;
        }
    }

    /// <summary>
    /// Fills the first slot whose Equip matches; with no such slot, nothing happens.
    /// </summary>
    private void SetActive(EquipReference equip, int id, int equipCount)
    {
        ItemData item = BalanceManager.GetItemData(id);

        EquipSlot slot = slots.FirstOrDefault(obj => obj.Equip == equip);
        if (slot != null)
        {
            slot.InitializeSlot(id, equipCount, GetWearImage(equip));
        }
    }

    void OnEnable()
    {
        PlayerStats.playerStart += Refresh;

        GameEvents.EventManager.Instance.updateInterfaceEat += UpdateInterfaceEat;
        GameEvents.EventManager.Instance.updateInterfaceHealth += UpdateInterfaceHealth;
        GameEvents.EventManager.Instance.updateInterfaceArmorHealth += UpdateInterfaceArmorHealth;
        GameEvents.EventManager.Instance.updateInterfaceMadness += UpdateInterfaceMadness;
        GameEvents.EventManager.Instance.updateInterfaceWater += UpdateInterfaceWater;
        GameEvents.EventManager.Instance.updateInterfaceBeastHunger += UpdateInterfaceBeastHunger;
        GameEvents.EventManager.Instance.updateInterfaceBeastHealth += UpdateInterfaceBeastHealth;
        GameEvents.EventManager.Instance.updateInterfaceArmorIcon += UpdateInterfaceArmorIcon;
        // Sets the armor icon at once: full when max health is above PlayerStats.baseMaxHealth,
        // empty otherwise. This step is skipped before PlayerStats exists.
        if (PlayerStats.instance != null)
            UpdateInterfaceArmorIcon(PlayerStats.instance.Health.MaxValue > PlayerStats.baseMaxHealth);
    }

    void OnDisable()
    {
        PlayerStats.playerStart -= Refresh;

        GameEvents.EventManager.Instance.updateInterfaceEat -= UpdateInterfaceEat;
        GameEvents.EventManager.Instance.updateInterfaceHealth -= UpdateInterfaceHealth;
        GameEvents.EventManager.Instance.updateInterfaceArmorHealth -= UpdateInterfaceArmorHealth;
        GameEvents.EventManager.Instance.updateInterfaceMadness -= UpdateInterfaceMadness;
        GameEvents.EventManager.Instance.updateInterfaceWater -= UpdateInterfaceWater;
        GameEvents.EventManager.Instance.updateInterfaceBeastHunger -= UpdateInterfaceBeastHunger;
        GameEvents.EventManager.Instance.updateInterfaceBeastHealth -= UpdateInterfaceBeastHealth;
        GameEvents.EventManager.Instance.updateInterfaceArmorIcon -= UpdateInterfaceArmorIcon;        
    }

    void UpdateInterfaceEat(object sender, GameEvents.FloatValue fillValue)
    {
        eatImage.fillAmount = fillValue.val;
    }

    void UpdateInterfaceHealth(object sender, GameEvents.FloatValue fillValue)
    {
        hpImage.fillAmount = fillValue.val;
    }

    void UpdateInterfaceArmorHealth(object sender, GameEvents.FloatValue fillValue)
    {
        armorHpImage.fillAmount = fillValue.val;
    }

    /// <summary>
    /// OnEnable wires this to updateInterfaceMadness, so the madness value fills temperatureImage.
    /// </summary>
    void UpdateInterfaceMadness(object sender, GameEvents.FloatValue fillValue)
    {
        temperatureImage.fillAmount = fillValue.val;
    }

    void UpdateInterfaceWater(object sender, GameEvents.FloatValue fillValue)
    {
        waterImage.fillAmount = fillValue.val;
    }

    void UpdateInterfaceBeastHunger(object sender, GameEvents.FloatValue fillValue)
    {
        beastHungerImage.fillAmount = fillValue.val;
    }

    void UpdateInterfaceBeastHealth(object sender, GameEvents.FloatValue fillValue)
    {
        beastHealthImage.fillAmount = fillValue.val;
    }

    void UpdateInterfaceArmorIcon(bool value)
    {
        armorImage.fillAmount = value ? 1 : 0;
    }

    /// <summary>
    /// Every slot is emptied first, so an item no longer in equipedItems does not stay visible.
    /// </summary>
    public void Refresh()
    {
        foreach (EquipSlot slot in slots)
        {
            slot.SetEmpty(true);
        }
        // The keys are copied so the loop keeps working if the dictionary is changed while it
        // runs.
        var keys = new List<EquipReference>(EquipSystem.Instance.equipedItems.Keys);
        foreach (var key in keys)
        {
            var value = EquipSystem.Instance.equipedItems[key];
            RefreshSlot(key, value);
        }
    }

    /// <summary>
    /// A Supply item with nothing left unlocked is unequipped instead of shown: count 3 with
    /// LockCount 3 gives 0 and triggers OnUnequip. Items in other slots always show with their
    /// equip count.
    /// </summary>
    public void RefreshSlot(EquipReference equip, int id)
    {
        var invRecord = InventoryDB.inventoryDB.GetRecord(id);
        var item = BalanceManager.GetItemData(id);
        if (equip == EquipReference.Supply && invRecord.count - invRecord.LockCount <= 0)
            Unequip(item);
        else
            SetActive(equip, id, EquipSystem.Instance.GetEquipCount(item));
    }

    /// <summary>
    /// Returns the id of the first item in the matching slot, or 0 when there is no such slot or it
    /// holds nothing.
    /// </summary>
    public int GetEquipedItemID(EquipReference equip)
    {
        EquipSlot slot = slots.FirstOrDefault(obj => obj.Equip == equip);
        if (slot != null && slot.items != null && slot.items.Length > 0)
        {
            return slot.items[0].id;
        }
        return 0;
    }

    /// <summary>
    /// Returns the wear sprite whose name equals DB_Core.IdToName(id), or null if none matches.
    /// </summary>
    public Sprite GetWearSprite(int id)
    {
        return itemsSprites.FirstOrDefault(x => x.name == DB_Core.IdToName(id));
    }

    public Image GetWearImage(EquipReference equip)
    {
        return PlayerStats.instance.IsMan ? ManDoll.GetWearImage(equip) : WomanDoll.GetWearImage(equip);
    }

    public Image GetDollDecorationImage(DollDecorations dec)
    {
        return PlayerStats.instance.IsMan ? ManDoll.GetDecorationImage(dec) : WomanDoll.GetDecorationImage(dec);
    }

    public void Unequip(ItemData item)
    {
        GameEvents.EventManager.Instance.OnUnequip(item);
    }

    /// <summary>
    /// An empty slot is ignored; otherwise its first item is unequipped and the slots are rebuilt.
    /// </summary>
    public void Unequip(EquipSlot slot)
    {
        if (slot.items.Length != 0)
        {
            GameEvents.EventManager.Instance.OnUnequip(BalanceManager.GetItemData(slot.items[0].id));
            Refresh();
        }
    }

    /// <summary>
    /// Shows or hides every slot object at once.
    /// </summary>
    [EditorCall]
    public void UpdateBodyView(bool isEquip)
    {
        GameObjectExtension.SetActiveAll(
                slots.Select(e => e.gameObject)
                .ToArray()
            ,isEquip
         );
    }
}
