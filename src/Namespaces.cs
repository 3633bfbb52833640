// Namespaces that `using` lines in src name but that hold none of the game's types here. A C#
// namespace exists only while it holds a type, so each gets an empty internal marker class.

namespace PG.Reusable { internal static class NamespaceMarker { } }                 // LocationManager_v2, PlayerStats
namespace PG.Language { internal static class NamespaceMarker { } }                 // ItemDescription, LevelLoader, LoadSlot
namespace PG.Utils { internal static class NamespaceMarker { } }                    // LoadSlot
namespace PG.Analytics { internal static class NamespaceMarker { } }                // LoadSlot
namespace VallaRo.Libraries { internal static class NamespaceMarker { } }           // ItemDescription
namespace Libraries { internal static class NamespaceMarker { } }                   // LoadSlot
namespace ExplorersAdventure.Actions { internal static class NamespaceMarker { } }  // LoadSlot
namespace ExplorersAdventure.Managers { internal static class NamespaceMarker { } } // LoadSlot
namespace GameItems.EquipmentEnums { internal static class NamespaceMarker { } }    // BelongingsStackManager
namespace GameItems.Recipes { internal static class NamespaceMarker { } }           // InventoryDB
namespace Core.Utils { internal static class NamespaceMarker { } }                  // PlayerAnimator
namespace Core.Extentions { internal static class NamespaceMarker { } }             // DayTime
namespace Game.Characters.Player { internal static class NamespaceMarker { } }      // SimpleFollow
