/// <summary>
/// The equipment slot an item goes to (ItemData.equip, the key of EquipSystem.equipedItems and
/// EquipSlot.Equip). None is the slot of items that are not worn. The values are those of the
/// item DB's equip column (the ItemTypes numbers of the three equippable kinds).
/// </summary>
public enum EquipReference
{
    None = 0,
    Supply = 1,
    Armour = 2,
    Weapon = 3
}
