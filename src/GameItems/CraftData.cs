using System;

namespace Craft
{
    /// <summary>
    /// Workbench kinds; a craft record's item_group names the one it needs (0 = none).
    /// </summary>
    public enum WorkbenchType
    {
        None,
        Wood,
        Stone,
        Smithy,
        Eat
    }

    /// <summary>
    /// One workbench a placed object provides: its kind and level.
    /// </summary>
    [Serializable]
    public class WorkbenchState
    {
        public WorkbenchType Type;
        public int Level;
    }

    /// <summary>
    /// The running craft, saved as XML: item id, progress (0..1) and multiplier.
    /// </summary>
    [Serializable]
    public class CraftSaveData
    {
        public int ID;
        public float snapshotCraftTime;
        public int Count;
    }

    /// <summary>
    /// An item named by the craft server.
    /// </summary>
    [Serializable]
    public class ItemDataInfo
    {
        public int itemId;
    }
}
