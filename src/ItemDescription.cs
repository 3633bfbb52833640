/*
 * Fills and shows one item-info panel, either for an inventory item or for one of four player
 * stats, and turns its action buttons into calls on the game's event, inventory and placement
 * systems. SetDescription and SetValuesDescription both call ResetAll first, which hides every
 * button and stat line and restores each stat label to its localized prefix; then they switch on
 * only what applies. The shown item id, stat name and inventory slot are kept in fields, so later
 * button handlers act on whatever was shown last. Most handlers finish with DisableAndClear, which
 * hides the panel and zeroes the stored id.
 */
using GameEvents;
using PG.Language;
using UnityEngine;
using UnityEngine.UI;
using DevToDev;

using VallaRo.Libraries;
using VallaRo.Storage;

public class ItemDescription : MonoBehaviour
{
    /// <summary>
    /// Raised by CloseDescription only; DisableAndClear, DeleteStack and Refresh hide the panel
    /// without raising it.
    /// </summary>
    public static event System.Action onDesctiprionClose;

    static ItemDescription _instance;
    /// <summary>
    /// Returns the instance set in Awake, or searches the loaded scene on first use before that; it
    /// stays null if no such object exists.
    /// </summary>
    public static ItemDescription Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ItemDescription>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Notifies listeners first, then hides the panel; the stored id, stat name and slot are left
    /// as they were.
    /// </summary>
    public void CloseDescription()
    {
        if (onDesctiprionClose != null)
        {
            onDesctiprionClose();
        }
        panel.SetActive(false);
    }

    [SerializeField]
    Sprite[] _statsImages;

    [SerializeField]
    GameObject panel;

    [SerializeField]
    Image item;

    [SerializeField]
    Text name;

    [SerializeField]
    Text description;

    [SerializeField]
    Text _iconDescription;

    [SerializeField]
    GameObject _eatButton;

    [SerializeField]
    GameObject _placeButton;

    [SerializeField]
    GameObject _equipButton;

    [SerializeField]
    GameObject _refreshButton;

    [SerializeField]
    GameObject _feedButton;

    [SerializeField]
    GameObject _fastUsageButton;

    [SerializeField]
    GameObject _deleteButton;

    /// <summary>
    /// Each stat line holds its localized label from ResetAll, and SetDescription appends the value
    /// to that label.
    /// </summary>
    [SerializeField]
    Text _waterScore;

    [SerializeField]
    Text _healthScore;
    
    [SerializeField]
    Text _eatScore;
    
    [SerializeField]
    Text _durabilityScore;
    
    [SerializeField]
    Text _damageScore;
    
    [SerializeField]
    Text _rangeScore;
    
    [SerializeField]
    Text _armorBonus;

    [SerializeField]
    Text _healthBonus;
    
    [SerializeField]
    Text _runspeedBonus;
    
    [SerializeField]
    Text _madnessRegen;
    
    [SerializeField]
    Text _refreshText;

    /// <summary>
    /// Item id from the last SetDescription call; the action handlers pass it on, and
    /// DisableAndClear sets it back to 0.
    /// </summary>
    int _activeID;

    GameItems.ItemData _tempData;

    /// <summary>
    /// Last non-null slot passed to SetDescription; DeleteStack removes from it. A call without a
    /// slot keeps the previous one.
    /// </summary>
    InventorySlot _chosenSlot;



    #region  refresh
    /// <summary>
    /// Stat name from the last SetValuesDescription call, read by the Refresh purchase callback.
    /// </summary>
    string _activeValue;
    #endregion

    /// <summary>
    /// Shows the item with the given id and builds its stat lines and buttons from the type list.
    /// With craft set, only the picture, name and description are filled, and the method returns
    /// before any stat, button or setup event. isAvailable chooses between the action label and
    /// BLOCKED on every button it turns on.
    /// </summary>
    public void SetDescription(GameItems.ItemTypes[] types, int id, InventorySlot invSlot, bool craft = false, bool isAvailable = true)
    {
        // Balance data is fetched once and reused for every stat value below.
        _tempData = BalanceManager.GetItemData(id);
        var typeItem = _tempData._typeItem;
        _activeID = id;

        // Uses Unity's object bool test, so a null or destroyed slot leaves _chosenSlot unchanged.
        if (invSlot)
        {
            _chosenSlot = invSlot;
        }

        panel.SetActive(true);

        item.sprite = GameItems.DB_Core.GetItemSprite(id);
        name.text = Localization.GetItemName(GameItems.DB_Core.IdToName(id));
        description.text = Localization.GetDescriptionLane(typeItem);

        _iconDescription.text = string.Empty;

        // Must run before the appends below. It puts each label back to its plain prefix; without
        // it, the previous item's values would pile up after the new ones.
        ResetAll();

        if (craft)
        {
            return;
        }

        // Types are tested independently, so an item with several types gets the lines and buttons
        // of each, and a shared button such as Equip is simply switched on again. With an empty
        // type array, no type button and no quick-slot button appears.
        foreach (var item in types)
        {
            if (item == GameItems.ItemTypes.Weapon)
            {

                _damageScore.gameObject.SetActive(true);
                _rangeScore.gameObject.SetActive(true);
                _durabilityScore.gameObject.SetActive(true);

                _rangeScore.text += _tempData.attackRange;

                // The taming rod's shown durability comes from the live TamingRod maximum, cast to
                // int, instead of its balance entry.
                var durability = id != TamingRod.TAMING_ROD_ID ? _tempData.durability : (int)TamingRod.Instance.Durability.MaxValue;

                _durabilityScore.text += durability;
                _damageScore.text += _tempData.damageScores;

                _equipButton.SetActive(true);
                var switchable = _equipButton.GetOrAddComponent<SwappableButton>();

                switchable.SwapAll(isAvailable, "EQUIP", "BLOCKED");

            }

            if (item == GameItems.ItemTypes.Armour)
            {
                _durabilityScore.gameObject.SetActive(true);
                _armorBonus.gameObject.SetActive(true);
                _healthBonus.gameObject.SetActive(true);
                _runspeedBonus.gameObject.SetActive(true);

                _durabilityScore.text += _tempData.durability;
                _armorBonus.text += _tempData.damageReduce + " %";
                _healthBonus.text += _tempData.bonusHp;
                // Run speed is shown as a row of plus or minus signs built by GetRunspeedBonus.
                _runspeedBonus.text += GetRunspeedBonus(_tempData.runSpeed);

                _equipButton.SetActive(true);
                var switchable = _equipButton.GetOrAddComponent<SwappableButton>();

                switchable.SwapAll(isAvailable, "EQUIP", "BLOCKED");
            }

            if (item == GameItems.ItemTypes.Supply)
            {
				_equipButton.SetActive(true);

				var switchable = _equipButton.GetOrAddComponent<SwappableButton>();

                switchable.SwapAll(isAvailable, "EQUIP", "BLOCKED");
            }

            if (item == GameItems.ItemTypes.Consumable)
            {
                _eatScore.gameObject.SetActive(true);
                _waterScore.gameObject.SetActive(true);
                _healthScore.gameObject.SetActive(true);
                _madnessRegen.gameObject.SetActive(true);

                _eatScore.text += _tempData.eatScores;
                _waterScore.text += _tempData.waterScores;
                _healthScore.text += _tempData.healthScores;
                _madnessRegen.text += _tempData.MadnessRegen;

                _eatButton.SetActive(true);

                var switchable = _eatButton.GetOrAddComponent<SwappableButton>();

                switchable.SwapAll(isAvailable, "EAT", "BLOCKED");

                // Feed appears only while the player has a tamed beast, and never for Relagzin.
                if (PlayerStats.instance.TamedBeast != null)
                {
                    if (id != (int)GameItems.AllItems.Relagzin)
                    {
                        _feedButton.SetActive(true);

                        switchable = _feedButton.GetOrAddComponent<SwappableButton>();

                        switchable.SwapAll(isAvailable, "FEED", "BLOCKED");
                    }
                }
            }

            if (item == GameItems.ItemTypes.Constructions)
            {
                _placeButton.SetActive(true);

                var switchable = _placeButton.GetOrAddComponent<SwappableButton>();

                switchable.SwapAll(isAvailable, "PLACE", "BLOCKED");

            }

            if (item == GameItems.ItemTypes.ThrowAble)
            {
                _placeButton.SetActive(true);

                var switchable = _placeButton.GetOrAddComponent<SwappableButton>();

                switchable.SwapAll(isAvailable, "PLACE", "BLOCKED");
            }

            // Offered only when the item is not already in a fast slot.
            if (!FSManager.Instance.InFastSlots(id))
            {
                _fastUsageButton.SetActive(true);

                var switchable = _fastUsageButton.GetOrAddComponent<SwappableButton>();

                switchable.SwapAll(isAvailable, "QUICK SLOT", "BLOCKED");

            }
        }

        // The taming rod never gets a Delete button; every other non-craft item does.
        if (id != TamingRod.TAMING_ROD_ID)
        {
            _deleteButton.SetActive(true);
        }

        // Raised only on the non-craft path, after all lines and buttons are set.
        EventManager.Instance.RaiseOnSetupItemDescription(id);
    }

    /// <summary>
    /// Shows one of the four player stats with its current value text and a Refresh button. A value
    /// other than Health, Calm, Thirst or Hunger still opens the panel and the Refresh button, but
    /// the name, description, picture and icon text keep whatever was shown before.
    /// </summary>
    public void SetValuesDescription(string value)
    {
        
        ResetAll();

        // Stored so that Refresh knows which stat to refill.
        _activeValue = value;
        _refreshButton.gameObject.SetActive(true);

        switch (value)
        {
            case "Health":
                name.text = Localization.GetTabName(value);
                description.text = Localization.GetDescriptionLane(value);
                item.sprite = _statsImages[0];
                _iconDescription.text = PlayerStats.instance.GetStatsShowing(value);

                break;
            case "Calm":
                name.text = Localization.GetTabName(value);
                description.text = Localization.GetDescriptionLane(value);
				item.sprite = _statsImages[1];
                _iconDescription.text = PlayerStats.instance.GetStatsShowing(value);
                break;

            case "Thirst":
                name.text = Localization.GetTabName(value);
                description.text = Localization.GetDescriptionLane(value);
                item.sprite = _statsImages[2];
                _iconDescription.text = PlayerStats.instance.GetStatsShowing(value);
                break;

            case "Hunger":
                name.text = Localization.GetTabName(value);
                description.text = Localization.GetDescriptionLane(value);
                item.sprite = _statsImages[3];
                _iconDescription.text = PlayerStats.instance.GetStatsShowing(value);
                break;

        }

        panel.SetActive(true);
    }

    /// <summary>
    /// Hides every action button and stat line and puts each stat label back to its localized
    /// prefix. The picture, name, description and icon text are not touched; callers set them.
    /// </summary>
    void ResetAll()
    {
        _eatButton.SetActive(false);
        _placeButton.SetActive(false);
        _equipButton.SetActive(false);
        _feedButton.SetActive(false);
        _fastUsageButton.SetActive(false);
        _refreshButton.gameObject.SetActive(false);
        _deleteButton.SetActive(false);
        

        _waterScore.text = Localization.GetDescriptionLane("WaterScore");
        _healthScore.text = Localization.GetDescriptionLane("HealthScore");
        _eatScore.text = Localization.GetDescriptionLane("EatScore");
        _durabilityScore.text = Localization.GetDescriptionLane("Durability");
        _damageScore.text = Localization.GetDescriptionLane("DamageScore");
        _rangeScore.text = Localization.GetDescriptionLane("RangeScore");
        _armorBonus.text = Localization.GetDescriptionLane("ArmorBonus");
        _healthBonus.text = Localization.GetDescriptionLane("HealthBonus");
        _runspeedBonus.text = Localization.GetDescriptionLane("RunspeedBonus");
        _madnessRegen.text = Localization.GetDescriptionLane("MadnessRegen");

        _waterScore.gameObject.SetActive(false);
        _healthScore.gameObject.SetActive(false);
        _eatScore.gameObject.SetActive(false);
        _durabilityScore.gameObject.SetActive(false);
        _damageScore.gameObject.SetActive(false);
        _rangeScore.gameObject.SetActive(false);
        _armorBonus.gameObject.SetActive(false);
        _healthBonus.gameObject.SetActive(false);
        _runspeedBonus.gameObject.SetActive(false);
        _madnessRegen.gameObject.SetActive(false);

    }

    /// <summary>
    /// Hides the panel and forgets the item id without raising onDesctiprionClose.
    /// </summary>
    public void DisableAndClear()
    {
        _activeID = 0;

        panel.SetActive(false);
    }

    /// <summary>
    /// Refills the shown stat for 100 coins. Affordability is checked before the confirmation
    /// dialog, but coins are taken only inside the confirm callback, after the stat is set. If
    /// _activeValue is not one of the four stats, the callback returns before charging, logging or
    /// closing anything.
    /// </summary>
    public void Refresh()
    {
        if (Wallet.CanBuy(100))
        {
            ErrorDialog.Instance.SetError(ErrorDialog.ErrorType.ShopSure, delegate 
            {
                switch (_activeValue)
                {
                    case "Health":
                    PlayerStats.instance.Health.CurrentValue = PlayerStats.instance.Health.MaxValue;
                    break;
                    case "Calm":
                    PlayerStats.instance.Madness.CurrentValue = PlayerStats.instance.Madness.MaxValue;
                    break;
                    case "Thirst":
                    PlayerStats.instance.Water.CurrentValue = PlayerStats.instance.Water.MaxValue;
                    break;
                    case "Hunger":
                    PlayerStats.instance.Eat.CurrentValue = PlayerStats.instance.Eat.MaxValue;
                    break;
                    default:
                    return;
                }

                // Analytics payload: the refilled stat and the player's current level.
                var prms = new CustomEventParams();
                prms.AddParam("stat", _activeValue);
                prms.AddParam("level", PlayerStats.GetCurrentLevel());

                DevToDev.Analytics.CustomEvent("Refresh for coins", prms);

                DisableAndClear();

                Wallet.Buy(100);

                ErrorDialog.Instance.SetActive(false);
            });
        }
        else
        {
            ErrorDialog.Instance.SetError(ErrorDialog.ErrorType.NotEnoughtMoney);
        }
    }

    /// <summary>
    /// Turns a speed change into one sign for each full 0.1 and drops the remainder. For example,
    /// 0.35 gives 3.5, which truncates to 3, so the result is "+++"; -0.25 gives "--"; 0 gives an
    /// empty string.
    /// </summary>
    public string GetRunspeedBonus(float runSpeed)
    {
        int symbolCount = (int)(Mathf.Abs(runSpeed) / 0.1f);
        string result = string.Empty;
        var symb = runSpeed > 0 ? "+" : "-";
        for (int i = 0; i != symbolCount; i++)
        {
            result += symb;
        }
        return result;
    }

    public void Eat()
    {
        Debug.Log(_activeID);
        EventManager.Instance.OnEat(_activeID);
        DisableAndClear();
    }

    /// <summary>
    /// Asks for confirmation first; only on confirm is the stack removed from _chosenSlot and the
    /// panel and dialog closed.
    /// </summary>
    public void DeleteStack()
    {
        ErrorDialog.Instance.SetError(ErrorDialog.ErrorType.DeleteStack,
                                       delegate
                                       {
                                           InventoryDB.inventoryDB.RemoveItemFromStack(_chosenSlot);
                                           panel.SetActive(false);

                                           ErrorDialog.Instance.SetActive(false);
                                       });
    }

    public void Feeding()
    {
		Debug.Log(_activeID);
        EventManager.Instance.OnFeeding(_activeID);
        DisableAndClear();
    }

    /// <summary>
    /// Logs the use, announces the selected id, starts placement for it and then closes the panel.
    /// </summary>
    public void Place()
    {
        MySingleton.Instance.Analytics.SendEvent("System", "Place " + GameItems.DB_Core.IdToName(_activeID), "Objects Use", 1);
        EventManager.Instance.RaiseOnItemSelectedToPlace(_activeID);
        PlacingItemSystem.Instance.Place(_activeID);
        DisableAndClear();
    }

    public void Equip()
    {
        MySingleton.Instance.Analytics.SendEvent("System", "Equip " + GameItems.DB_Core.IdToName(_activeID), "Objects Use", 1);

        EventManager.Instance.OnEquip(_activeID);

        DisableAndClear();
    }

    /// <summary>
    /// The fast slot gets the held count minus the locked count; for example, 10 held with 3 locked
    /// passes 7.
    /// </summary>
    public void SetFastUsageSlot()
    {
        var record = InventoryDB.inventoryDB.GetRecord(_activeID);
        EventManager.Instance.AddFastSlot( _activeID, record.count - record.LockCount);
        _fastUsageButton.SetActive(false);
        DisableAndClear();
    }

    /// <summary>
    /// Sets the instance as soon as the object wakes, so Instance skips the scene search.
    /// </summary>
    void Awake()
    {
        _instance = this;
    }
}
