/*
 * Handles taps on interactable objects and collection of spawned pickups. OnClick raycasts from
 * the tap and starts a pickup progress effect whose callback calls Use on the first hit object
 * that can interact, or, if none qualifies, one with zero time and no callback. SpawnPickupable
 * takes an item from the pool, merges its count into a pending entry with the same first item id,
 * and for items that can't be interacted with schedules a delayed pickup that plays an icon
 * effect, despawns the item and uses every pending entry.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameItems;

/// <summary>
/// Класс отвечает за сбор предметов.
/// </summary>
public class InteractionController : MonoBehaviour
{
    public static InteractionController instance;
    public Action<DB_Core> ItemPickuped;

    private List<DB_Core> itemsToAdd = new List<DB_Core>();
    
    
    private const float pickupPause = 2;
    private void Awake () {
        instance = this;
    }

    public static void OnClick(Vector3 pos) {
        bool haveInteractable = false;
        // Physics.RaycastAll returns hits in no guaranteed order, so the first qualifying hit is
        // not necessarily the nearest.
        foreach (RaycastHit hit in Physics.RaycastAll(SettingsController.Instance.GetNPCamera().ScreenPointToRay(pos), PickupTrigger.instance.InteractRange)) {
            var interactables = hit.collider.GetComponents<IInteractable>();
            // Falls back to parents when the collider itself has no interactable component.
            if (interactables.Length == 0) interactables = hit.collider.GetComponentsInParent<IInteractable>();
            if (interactables == null) {
                return;
            }

            var firstInteractable = interactables.FirstOrDefault(
                i => i.canInteract);

            if (firstInteractable == null) continue;

            var interactable = (MonoBehaviour)firstInteractable;
            if (interactable == null) continue;

            var args = new PuckupProgressArgs
            {
                WorldPosition = hit.point,
                Time = firstInteractable.interactTime,
                Callback = () => firstInteractable.Use()
            };


            RootMotion.Singleton<EffectController>.instance
                .CreateEffect(Effect2DType.PickupProgress, args);
            haveInteractable = true;
            break;
        }

        if (!haveInteractable)
        {
            var args = new PuckupProgressArgs
            {
                WorldPosition = Vector3.zero,
                Time = 0,
                Callback = null
            };

            RootMotion.Singleton<EffectController>.instance
                .CreateEffect(Effect2DType.PickupProgress, args);
        }
    }

    public void SpawnPickupable(GameObject prefab, Vector3 position, Quaternion rot)
    {
        var item = SmartPool.Instance.Spawn(prefab, position, rot);
        var dbItem = item.GetComponentInParent<DB_Core>();
        // A pooled copy may hold a count merged in earlier: it starts again with the prefab's items.
        dbItem.items = prefab.GetComponent<DB_Core>().items.Select(i => i.CreateCopy()).ToArray();
        // Only the first item of each entry is compared and merged; two spawns of 3 wood leave one
        // pending entry with 6, and the second copy is not added.
        var fItem = itemsToAdd.FirstOrDefault(x => x.items != null && x.items[0].id == dbItem.items[0].id);

        if(fItem == null)
        {
            itemsToAdd.Add(dbItem);
        }
        else
        {
            fItem.items[0].count += dbItem.items[0].count;
        }

        if (dbItem != null &&
            !dbItem.canInteract)
        {
            // Each non-interactable spawn schedules its own delay; whichever finishes first uses
            // all pending entries and clears the list, so later ones find it empty.
            StartCoroutine(DelayedPickup(dbItem));
        }
    }

    private IEnumerator DelayedPickup(DB_Core item) {
        yield return new WaitForSeconds(pickupPause);
        if (ItemPickuped != null) {
            ItemPickuped(item);
        }

        var args = new Effect2DMoveIconArgs();
        args.ViewportPosition = SettingsController.Instance.GetNPCamera().WorldToViewportPoint(item.transform.position);
        args.Icon = DB_Core.GetItemSprite(((AllItems)item.items[0].id).ToString());
           
        RootMotion.Singleton<EffectController>.instance.CreateEffect(Effect2DType.MoveIcon, args);

        item.Despawn();

        foreach (var itemToAdd in itemsToAdd)
        {
            itemToAdd.Use();
        }

        itemsToAdd.Clear();
    }
}
