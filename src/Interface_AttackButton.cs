/*
 * Shows the equipped weapon's icon and durability on the attack button and forwards clicks to
 * EventManager.OnAttackStart. Durability updates arrive through
 * EquipSystem.onWeaponDurabilityChanged while the component is enabled. A lazily found static
 * instance lets other code call SetInfo and Disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class Interface_AttackButton : MonoBehaviour
{
    public Image weaponDurability;
    public Image weaponSlotImage;

    private static Interface_AttackButton _instance;
    public static Interface_AttackButton instance
    {
        get
        {
            return _instance ?? (_instance = FindObjectOfType<Interface_AttackButton>());
        }
    }

    void Awake()
    {
        _instance = this;
    }

    void OnEnable()
    {
        EquipSystem.onWeaponDurabilityChanged += SetDurability;
    }

    void OnDisable()
    {
        EquipSystem.onWeaponDurabilityChanged -= SetDurability;
    }

    public void AttackButtonClick()
    {
        GameEvents.EventManager.Instance.OnAttackStart();
    }

    /// <summary>
    /// A durability of 0 or less hides the weapon icon and empties the bar instead of showing an
    /// empty fill.
    /// </summary>
    public void SetDurability(float durability01)
    {
        if (durability01 > 0)
        {
            weaponDurability.fillAmount = durability01;
        }
        else
        {
            Disable();
        }
    }

    public void SetInfo(float fillPercents, Sprite sprite)
    {
        weaponSlotImage.color = Color.white;
        weaponSlotImage.sprite = sprite;
        weaponDurability.fillAmount = fillPercents;
    }

    public void Disable()
    {
        weaponSlotImage.color = Color.clear;
        weaponDurability.fillAmount = 0;
    }
}
