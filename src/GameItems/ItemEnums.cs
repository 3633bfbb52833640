namespace GameItems
{
    public delegate void IntHandler(int value);

    /// <summary>
    /// Item categories. The ints are the category filters of the inventory and craft tabs
    /// (0 = all) and the itemType column of the item DB.
    /// </summary>
    public enum ItemTypes
    {
        None = 0,
        Supply = 1,
        Armour = 2,
        Armor = Armour,
        Weapon = 3,
        Consumable = 4,
        Constructions = 5,
        ThrowAble = 6,
        WeaponRange = 7
    }

    /// <summary>
    /// Value = item id in the item DB, name = the item's name (its _typeItem).
    /// </summary>
    public enum AllItems
    {
        Antibiotic = 1,
        AutoFeed = 2,
        Axe1 = 3,
        BadWater = 4,
        Banana = 5,
        BandageBeast = 6,
        Bed = 7,
        Bucket = 8,
        CaneFishingRod = 9,
        Chips = 10,
        CookingFire = 11,
        FoodCon = 12,
        FoodHerbalistic = 13,
        FreshWater = 14,
        HealBeast = 15,
        MakeshiftBoneAxe = 16,
        MakeshiftBoneBow = 17,
        MakeshiftBoneKnife = 18,
        MakeshiftBoneMace = 19,
        MakeshiftBoneMachete = 20,
        MakeshiftBonePickaxe = 21,
        MakeshiftBoneSpear = 22,
        MakeshiftStoneAxe = 23,
        MakeshiftStoneKnife = 24,
        MakeshiftStoneMachete = 25,
        MakeshiftStonePickaxe = 26,
        MakeshiftStoneSpear = 27,
        MakeshiftWoodenArrows = 28,
        MakeshiftWoodenBow = 29,
        MakeshiftWoodenMace = 30,
        Meat = 31,
        MedKit = 32,
        Mushroom = 33,
        OldCookedBeef = 34,
        RawBeef = 35,
        RawMeet = 36,
        RoastedMeat = 37,
        SharpStone = 38,
        Smithy = 39,
        WoodenWall = 40,
        Stick = 41,
        WoodenRoof = 42,
        StoneCutter = 43,
        StopWatch = 44,
        Tent = 45,
        Tree = 46,
        Water = 47,
        WorkTable = 48,
        TamingRod = 125,
        Relagzin = 155
    }

    /// <summary>
    /// Where added items come from; the shop's names are ShopResource.Type strings.
    /// </summary>
    public enum ItemSource
    {
        Null,
        Shop,
        FreeShopPurchase,
        CapacityBonus
    }

    /// <summary>
    /// Kind of a world object and of the damage a weapon deals best; names are Resource.Type strings.
    /// </summary>
    public enum DamageType
    {
        Null,
        None,
        Animal,
        Tree,
        Rock,
        Bush,
        Nest,
        Construction
    }

    /// <summary>
    /// Interaction icon prefabs; the name is the Resources path.
    /// </summary>
    public enum IconPath
    {
        SleepIcon,
        PickupIcon
    }
}
