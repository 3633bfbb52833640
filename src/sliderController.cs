/*
 * While enabled, listens for slot-chosen events and caches the chosen object's Slot component;
 * OnValueChanged is empty.
 */
using UnityEngine;
using GameItems;

public class SliderController : MonoBehaviour
{
    private Slot _chosenSlot;

    private void OnEnable()
    {
        GameEvents.EventManager.Instance.onSlotChosen += SlotValuesAccept;
    }

    private void OnDisable()
    {
        GameEvents.EventManager.Instance.onSlotChosen -= SlotValuesAccept;
    }

    void SlotValuesAccept(GameObject slot)
    {
        // Becomes null if the chosen object has no Slot.
        _chosenSlot = slot.GetComponent<Slot>();
    }

    void OnValueChanged()
    {

    }
}
