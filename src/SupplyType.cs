/// <summary>
/// The kind of ammunition a supply item is (compared with ItemData.SupplyType).
/// </summary>
public enum SupplyType
{
    None = 0,
    Arrow,
    Hook
}
