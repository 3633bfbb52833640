/*
 * Finds the interactable objects within a radius around the player every frame, shows an icon for
 * each one, and lets the player pick up the one nearest the front of the list by holding the use
 * input. Update rebuilds the icon list from a physics overlap, spawns or despawns icons as objects
 * enter or leave, moves the nearest icon to index 0 and greys out every other icon. Use starts the
 * Pickup coroutine on icons[0], which fills that icon's progress over interactTime and calls Use
 * on the object only if it is still first when the timer ends.
 */
using GameItems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PickupTrigger : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently woken instance is the one other code reaches.
    /// </summary>
    public static PickupTrigger instance;

    //This collider follows the player. Interactable objects within its radius can be picked up.
    public SphereCollider spCollider;
    public float InteractRange
    {
        get
        {
            return interactRange;
        }
        set
        {
            // Writes the field and the collider radius together, because FindInteractables reads
            // the radius, not the field.
            spCollider.radius = interactRange = value;
        }
    }
    [SerializeField]
    private float interactRange = 2.5f;
    [SerializeField]
    const float defaultRange = 2.5f;
    public static event Action<Collider> pickupTriggerEnter;
    public static event Action OnIconAdded = delegate { };

    [SerializeField]
    private Collider[] dirty;
    private static readonly Color normalColor = Color.white;
    private static readonly Color inactiveColor = Color.gray - Color.black / 3f;
    private string _pickupObjectName = string.Empty;
    
    [SerializeField]
    public List<IInteractable> icons = new List<IInteractable>();
    private List<IInteractable> interactables = new List<IInteractable>();

   

    private IEnumerator pickup = null;

    public void AddIcon(IInteractable pi)
    {
        // Adds a callback icon at full value; "_Value" of 1.05 is also the value Pickup restores
        // after its progress fill.
        icons.Add(pi);
        SetIconColor();

        pi.icon.GetComponent<Renderer>().material.SetFloat("_Value", 1.05f);
        OnIconAdded();
    }
    public void RemoveExtras()
    {
        // Nulls go first so the next predicate can read canInteract without failing on a null
        // entry.
        icons.RemoveAll(x => x == null);
        icons.RemoveAll(x => x.canInteract == false || (x.icon != null && !x.icon.activeInHierarchy));
        icons.RemoveAll(x => x.canInteract == false || (x.icon != null && !x.icon.activeInHierarchy));
        SetIconColor();
    }

    public void RemoveIcon(IInteractable inter)
    {
        icons.Remove(inter);

        RemoveExtras();
    }

    private void Awake()
    {
        instance = this;

        if (!spCollider)
        {
            spCollider = GetComponent<SphereCollider>();
        }
    }

    private void OnEnable()
    {
        // Paired with OnDisable so a disabled trigger does not react to the use input.
        UserControl.onUse += this.Use;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (pickupTriggerEnter != null) pickupTriggerEnter(other);
    }

    private void OnDisable()
    {
        UserControl.onUse -= this.Use;
    }

    void Update()
    {
        // Runs before the sort and colouring so both work on this frame's set of objects.
        FindInteractables();
        

        if (InterfaceController.Instance)
        {
            InterfaceController.Instance._playerControls.use.SetActive(!(icons.Count == 0));
        }

        QuasiIconsSort();

       
        SetIconColor();
    }

    void FindInteractables()
    {
        // Copied into a new list, so the Clear below does not also empty this snapshot.
        var previous = interactables.Where(x => x != null).ToList();

        dirty = Physics.OverlapSphere(transform.position, spCollider.radius);

        interactables.Clear();
        // An object can be found by its own components and again through its parent, so duplicates
        // are expected here.
        foreach (var item in dirty.Select(x => x.GetComponents<IInteractable>()).ToList())
        {
            interactables.AddRange(item);
        }
        interactables.AddRange(dirty.Select(x => x.GetComponentInParent<IInteractable>()).ToArray());
        // Objects with interactTime of zero are dropped, because Pickup divides by that value.
        interactables = this.interactables.Where(x => x != null && x.canInteract && x.interactTime != 0).ToList();

        for (int i = 0; i < interactables.Count; i++)
        {
            if (interactables.Where(x => x == interactables[i]).Count() > 1)
            {
                interactables.Remove(interactables[i]);
            }
        }

        //update icons
        for (int i = 0; i < previous.Count; i++)
        {
            // Objects that left the radius or stopped being interactable lose their icon.
            if (!interactables.Contains(previous[i]))
            {
                if (previous[i] != null)
                {
                    previous[i].DespawnIcon();
                }
            }
        }
        for (int i = 0; i < interactables.Count; i++)
        {
            // The event only fires for newly found objects that are not flagged DontDestroyOnUse.
            if (!previous.Contains(interactables[i]))
            {
                interactables[i].SpawnIcon();
                
                if ((OnIconAdded != null) && (!interactables[i].DontDestroyOnUse))
                {
                    OnIconAdded();
                }
            }
        }
        // Shares the list object rather than copying it, so later sorting and removal on icons
        // also change interactables.
        icons = interactables;
    }

    void SetIconColor()
    {
        
        for (int i = 0; i < icons.Count; i++)
        {
            if (icons[i].icon == null)
            {
                continue;
            }
            if (icons[i].render != null)
            {
                // Only the icon at index 0, the nearest after sorting, is drawn in colour; the
                // rest are greyscale.
                icons[i].render.material.SetFloat("_UseGrayScale", i == 0 ? 0 : 1);
                icons[i].render.material.SetFloat("_Value", 1.05f);
            }
        }
    }

    /// <summary>
    /// Function moves the closest icon to the front, since it will allow it to find another icon in case closest one is activated 
    /// and then found icon becomes closest one and player doesnt cover that
    /// </summary>
    public void QuasiIconsSort()
    {
        if (icons.Count <= 1)
        {
            return;
        }
        // For example, distances 3, 1 and 2 give ind 1, and the swap makes the order 1, 3, 2.
        float lowestMagn = float.MaxValue;
        int ind = default(int);
        for (int i = 0; i != icons.Count; i++)
        {
            if (!icons[i].icon)
            {
                continue;
            }
            float magn = (spCollider.transform.position - icons[i].icon.transform.position).magnitude;
            if (magn < lowestMagn)
            {
                ind = i;
                lowestMagn = magn;
            }
        }
        // If the nearest icon is already first, ind stays 0 and nothing is swapped.
        if (ind != default(int))
        {
            IInteractable tmp = icons[ind];
            icons[ind] = icons[0];
            icons[0] = tmp;
        }
    }


    void Use()
    {
        if (PlacingItemSystem.Instance && PlacingItemSystem.Instance.PlacingItem != null)
        {
            TipsController.instance.SetTip("Finish Placing First");
            return;
        }
        if (icons.Count == 0)
        {
            return;
        }
        // Pressing use again restarts the pickup from zero instead of running two timers at once.
        if (pickup != null)
            StopCoroutine(pickup);
        pickup = Pickup();
        StartCoroutine(pickup);
        RemoveExtras();
    }

    IEnumerator Pickup()
    {
        RemoveExtras();
        float timer = 0;
        IInteractable inter = icons[0];
        Renderer iconRender = inter.icon.GetComponent<Renderer>();

        MonoBehaviour iconObject = icons[0] as MonoBehaviour;

        if (iconObject != null)
        {
            _pickupObjectName = iconObject.gameObject.name;
        }

        InteractableBase iconDBCore = iconObject.GetComponentInParent<InteractableBase>();

        MySingleton.Instance.Analytics.SendEvent("Interface", string.Concat("Collect Begin", _pickupObjectName), "Collect", 1);

        // If another icon becomes first, for example because the player moved closer to it, the
        // pickup stops early.
        while (timer < inter.interactTime)
        {
            if (icons.Count == 0 || icons[0] != inter)
            {
                MySingleton.Instance.Analytics.SendEvent("Interface", string.Concat("Collect Break", _pickupObjectName), "Collect", 1);
                break;
            }

            timer += Time.deltaTime;
            // With interactTime 2 and timer 0.5 the shader gets 0.25, so the icon fills from 0 to
            // 1.
            iconRender.material.SetFloat("_Value", timer / inter.interactTime);
            yield return null;
        }

        iconRender.material.SetFloat("_Value", 1.05f);

        // The check is repeated because the loop also ends on a break, and only an uninterrupted
        // hold uses the object.
        if (icons.Count != 0 && icons[0] == inter)
        {
            MySingleton.Instance.Analytics.SendEvent("Interface", string.Concat("Collect Complete", _pickupObjectName), "Collect", 1);

            if (iconDBCore != null && !iconDBCore.DontDestroyOnUse)
            {
                DestroyImmediate(inter.icon);
            }

            inter.Use();
        }
    }

    void SetRange(bool state)
    {
        // Passing true shrinks the radius to 0.01, which nearly stops anything being found;
        // passing false restores 2.5.
        InteractRange = state == false ? defaultRange : 0.01f;
    }
}
