/*
 * Contracts for usable world objects, slot markers and object parts that PlaceItem.Place places.
 */
using UnityEngine;

namespace GameItems
{
    public interface IInteractable
    {
        bool DontDestroyOnUse { get; }
        bool canInteract { get; }
        GameObject icon { get; set; }
        Renderer render { get; }
        float interactTime { get; }
        void SpawnIcon();
        void DespawnIcon();
        void Use();
    }

    /// <summary>
    /// Marks inventory, craft and shop slots.
    /// </summary>
    public interface Slot
    {
    }

    public interface PlaceAble
    {
        /// <summary>
        /// isFromSave comes through from PlaceItem.Place, which raises itemPlaced only when it is
        /// false.
        /// </summary>
        void Place(bool isFromSave);
    }
}
