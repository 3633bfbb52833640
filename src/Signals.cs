using Zenject;

// Signals the game fires for the quest system: an action name, then its values as strings.

/// <summary>Player actions: Fire("Sleep", "1"), Fire("Tame", sourceId), Fire("PlaceItem", itemId)…</summary>
public class PlayerSignal : Signal<PlayerSignal, string, string> { }

/// <summary>Inventory: Fire("GetItem", itemId, count), Fire("EquipItem", itemId, "")…</summary>
public class InventorySignal : Signal<InventorySignal, string, string, string> { }

/// <summary>Crafting: Fire("CompleteCraft", itemId, count)…</summary>
public class CraftSignal : Signal<CraftSignal, string, string, string> { }

/// <summary>Attacks: Fire("Attack", targetSourceId, weaponItemId).</summary>
public class AttackSignal : Signal<AttackSignal, string, string, string> { }
