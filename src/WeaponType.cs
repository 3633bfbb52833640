/// <summary>
/// What the held weapon does on attack (PlayerAttack.SetAction). The melee names are the parts of
/// the item names that EquipSystem looks for; any other weapon is Melee.
/// </summary>
public enum WeaponType
{
    Null = 0,
    Melee,
    Axe,
    Pickaxe,
    Knife,
    Machete,
    Spear,
    Mace,
    Bow,
    Torch,
    Fishing,
    Bucket,
    tameRod
}
