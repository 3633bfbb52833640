/*
 * Builds the in-game shop UI from two sources. At Start it spawns a ShopSlot for every balance
 * entry of type Shop or CapacityBonus into a category container, plus a second copy in the sale
 * container when the entry is discounted. It then waits, if needed, for InAppController and the
 * chosen purchase strategy to finish initialising, and after that instantiates a ShopItem per
 * available real-money product. The file also defines the ShopSlot component those resource slots
 * use: it prices an entry, applies its discount, and on purchase rolls and grants its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Shop;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShopManager : MonoBehaviour
{
    public GameObject resourcesPrefab;
    public Transform resContainer;
    public GameObject shopPrefab;
    [SerializeField] private GameObject _productPrefab;
    public GameObject goldContentPrefab;
    public Transform weaponContainer;
    public Transform armorContainer;
    public Transform constructionContainer;
    public Transform foodContainer;
    public Transform otherContainer;
    public Transform saleContrainer;
    public GameObject saleProduct;

    public Transform container;

    private ShopController _shopController;

    /// <summary>
    /// Balance ids handled by PurchaseDefault; only the keys are read, as a membership test.
    /// </summary>
    private Dictionary<int, string> _idToPurchase = new Dictionary<int, string>
    {
        { 3001, "Explorer\'s set"},
        { 5004, "Cane hut"},
        { 4100, "Relagzin"},
        { 7102, "Hanging Bag" }
    };

    /// <summary>
    /// Strategy of the first real-currency product, used to tell its own completion event apart
    /// from those of other strategies.
    /// </summary>
    private IShopStrategy _inAppShop;

    [SerializeField] private GameObject _freeCoinsBtn;

    /// <summary>
    /// Reports the billing client's connection state.
    /// </summary>
    public static bool isConected { get { return UM_InAppPurchaseManager.Client.IsConnected; } }

    private CurrencyType _inAppCurrencyType = CurrencyType.Real;

    /// <summary>
    /// Products whose type matches _inAppCurrencyType, filled by InitInApps; Start clears the list
    /// first.
    /// </summary>
    private List<IProductModel> _inAppModels = new List<IProductModel>();

    public UnityEngine.UI.Text errorText;

    private List<ShopItem> _products = new List<ShopItem>();

    /// <summary>
    /// Resource slots are built synchronously. In-app products are built now if the controller is
    /// ready, otherwise once OnInitialized fires. UpdateFreeCoinsBtn refreshes only the ShopItems
    /// that exist at this point.
    /// </summary>
    void Start()
    {
        CreateResourcesSlots();

        _inAppModels.Clear();

        if (InAppController.Instance.IsInitialized)
        {
            InitInApps();
        }
        else
        {
            InAppController.Instance.OnInitialized += OnInAppControllerInitialized;
        }

        UpdateFreeCoinsBtn();
    }

    private void OnInAppControllerInitialized()
    {
        // Unsubscribes first so the handler runs once.
        InAppController.Instance.OnInitialized -= OnInAppControllerInitialized;

        InitInApps();
    }

    /// <summary>
    /// Collects the real-currency products and picks the strategy of the first one; when there are
    /// none, nothing else happens. If that strategy is not yet ready, InitProducts waits for its
    /// completion event.
    /// </summary>
    private void InitInApps()
    {
        _shopController = InAppController.Instance.ShopManager;

        foreach (var model in _shopController.Products)
        {
            if (ShopController.CompareModelType(model, _inAppCurrencyType))
            {
                _inAppModels.Add(model);
            }
        }

        if (_inAppModels.Count == 0)
        {
            return;
        }

        _inAppShop = _shopController.GetStrategy(_inAppModels.First());

        if (_inAppShop.IsInitialized)
        {
            InitProducts();
        }
        else
        {
            InAppController.Instance.ShopManager.OnStrategyInitializeComplete += ShopManagerOnStrategyInitializeComplete;
        }
    }

    /// <summary>
    /// Removes the completion handler in case the strategy never reported; removing a handler that
    /// is not subscribed has no effect.
    /// </summary>
    void OnDestroy()
    {
        InAppController.Instance.ShopManager.OnStrategyInitializeComplete -= ShopManagerOnStrategyInitializeComplete;
    }

    /// <summary>
    /// Ignores events from other strategies. Once its own strategy reports, it stops listening
    /// whether or not initialisation succeeded, so a failed strategy leaves no in-app products.
    /// </summary>
    private void ShopManagerOnStrategyInitializeComplete(IShopStrategy strategy, bool isSuccess)
    {
        if (strategy != _inAppShop)
            return;

        InAppController.Instance.ShopManager.OnStrategyInitializeComplete -= ShopManagerOnStrategyInitializeComplete;

        if (isSuccess && strategy == _inAppShop)
        {
            InitProducts();
        }
    }

    /// <summary>
    /// Both a prefab and the resource container must be assigned. AddType picks the container: 0
    /// other, 1 resources, 2 armor, 3 weapon, 4 food, 5 construction; any other value gets no
    /// category slot.
    /// </summary>
    private void CreateResourcesSlots()
    {
        if (!resourcesPrefab) return;
        if (!resContainer) return;

        GameObject newObj;
        ShopSlot item;
        var needPurchaseDefault = false;
        foreach (BalanceManager.ShopResource x in BalanceManager.ShopBalance.Where(x => x.Type == "Shop" || x.Type == "CapacityBonus"))
        {
            switch (x.AddType)
            {
                case 0:
                    newObj = SmartPool.Instance.Spawn(resourcesPrefab, otherContainer, Vector3.one);
                    item = newObj.GetComponent<ShopSlot>();
                    item.Init(x);

                    if (needPurchaseDefault)
                    {
                        PurchaseDefault(x, item);
                    }

                    break;
                case 1:
                    newObj = SmartPool.Instance.Spawn(resourcesPrefab, resContainer, Vector3.one);
                    item = newObj.GetComponent<ShopSlot>();
                    item.Init(x);

                    if (needPurchaseDefault)
                    {
                        PurchaseDefault(x, item);
                    }

                    break;
                
                case 2:
                    newObj = SmartPool.Instance.Spawn(resourcesPrefab, armorContainer, Vector3.one);
                    item = newObj.GetComponent<ShopSlot>();
                    item.Init(x);

                    if (needPurchaseDefault)
                    {
                        PurchaseDefault(x, item);
                    }

                    break;
                case 3:
                    newObj = SmartPool.Instance.Spawn(resourcesPrefab, weaponContainer, Vector3.one);
                    item = newObj.GetComponent<ShopSlot>();
                    item.Init(x);

                    if (needPurchaseDefault)
                    {
                        PurchaseDefault(x, item);
                    }

                    break;
                case 4:
                    newObj = SmartPool.Instance.Spawn(resourcesPrefab, foodContainer, Vector3.one);
                    item = newObj.GetComponent<ShopSlot>();
                    item.Init(x);

                    if (needPurchaseDefault)
                    {
                        PurchaseDefault(x, item);
                    }

                    break;
                case 5:
                    newObj = SmartPool.Instance.Spawn(resourcesPrefab, constructionContainer, Vector3.one);
                    item = newObj.GetComponent<ShopSlot>();
                    item.Init(x);

                    if (needPurchaseDefault)
                    {
                        PurchaseDefault(x, item);
                    }

                    break;
            }

            // Reads the first file, so every entry needs at least one. A discounted entry appears
            // twice, in its category and in the sale container; for example, AddType 3 with
            // discount 10 spawns one weapon slot and one sale slot.
            if (x.files[0].Discount > 0)
            {
                newObj = SmartPool.Instance.Spawn(resourcesPrefab, saleContrainer, Vector3.one);
                item = newObj.GetComponent<ShopSlot>();
                item.Init(x);
            }
        }
    }

    /// <summary>
    /// Entries not in _idToPurchase are skipped. CapacityBonus entries go through BuyItem, which
    /// parses the type and raises capacity. Other types go through BuyItemFree, which grants the
    /// drop without GotDrop notifications. Neither path spends coins.
    /// </summary>
    private void PurchaseDefault(BalanceManager.ShopResource source, ShopSlot slot) {
        if (!_idToPurchase.ContainsKey(source.Id)) {
            return;
        }

        if (source.Type == "CapacityBonus") {
            slot.BuyItem();
            return;
        }

        slot.BuyItemFree();
    }

    /// <summary>
    /// Unsubscribes from OnServiceConnected so it handles one connection result, then builds
    /// products only on success.
    /// </summary>
    void OnBillingConnectFinishedAction(UM_BillingConnectionResult result)
    {
        UM_InAppPurchaseManager.Client.OnServiceConnected -= OnBillingConnectFinishedAction;
        Debug.Log(result.isSuccess ? "Connected" : "Failed to connect");

        if(result.isSuccess)
        {
            InitProducts();
        }
    }
    /// <summary>
    /// Skips products that are unavailable, that are discount products, or that have an active
    /// discount. Each created item is tracked in _products.
    /// </summary>
    private void InitProducts()
    {
        Debug.Log("Initialize in apps");
        if (!_productPrefab) return;
        
        foreach (var product in _inAppModels)
        {
            if (!product.IsAvailable) continue;
            if (product.IsDiscountProduct || _shopController.IsDiscountActive(product.ID)) continue;
            
            var p = Instantiate(_productPrefab, container.position, Quaternion.identity);
            var rect = p.transform;

            // SetParent keeps the world position, so the instance stays at the container's
            // position; scale and rotation are then reset.
            rect.SetParent(container);
            rect.localScale = Vector3.one;
            rect.rotation = Quaternion.identity;

            var item = p.GetComponent<ShopItem>();
            item.Init(product);
            _products.Add(item);
        }
    }

    /// <summary>
    /// Calls UpdateView on the tracked items, then shows the free-coins button if it is assigned.
    /// </summary>
    private void UpdateFreeCoinsBtn()
    {
        foreach (var item in _products)
        {
            item.UpdateView();
        }

        if (_freeCoinsBtn)
        {
            _freeCoinsBtn.SetActive(true);
        }
    }
}

/// <summary>
/// Resource slot spawned by ShopManager. Init copies price, name and items from a balance entry.
/// BuyThis confirms and pays. BuyItem and BuyItemFree report analytics and dispatch on the item
/// source.
/// </summary>
public class ShopSlot : GameItems.DB_Core
{
    private GameObject prefab;
    public Text Name;
    public Text CostText;
    public Text Count;
    public Image Icon;

    [SerializeField] private Text _discountText;
    [SerializeField] private Text _discountPrice;
    [SerializeField] private GameObject _discountObj;
    [SerializeField] private GameObject _imageRibbon;
    [SerializeField] private Image _oldCostLine;

    /// <summary>
    /// Percentage taken from the first file of the entry.
    /// </summary>
    private int discount;

    private float _premiumReduce;
    private int _cost;
    private string _name;
    private BalanceManager.ShopResource _model;

    /// <summary>
    /// Guards OnEnable so that UpdateName is not called before Init has set _model.
    /// </summary>
    private bool _initialized = false;
    /// <summary>
    /// Culture code the Name text was last built for.
    /// </summary>
    private string _actualLanguage;

    /// <summary>
    /// Re-reads the name when re-enabled, in case the language changed while the slot was hidden.
    /// </summary>
    private void OnEnable()
    {
        if (_initialized)
        {
            UpdateName(_model);
        }
    }

    /// <summary>
    /// Localized text for the entry's key, falling back to the raw balance name when the lookup is
    /// null or empty.
    /// </summary>
    string GetName(BalanceManager.ShopResource source)
    {
        var items = BalanceManager.ToItems(source.files);
        var itemName = Localization.GetValueWithinCategory(source.LocalizationKey);
        if (string.IsNullOrEmpty(itemName))
        {
            itemName = source.Name;
        }
        return itemName;
    }

    /// <summary>
    /// Cheap when the language is unchanged: it compares culture codes and returns early.
    /// </summary>
    public void UpdateName(BalanceManager.ShopResource source)
    {
        if (_actualLanguage == Localization.GetCultureCode())
        {
            return;
        }

        _actualLanguage = Localization.GetCultureCode();
        Name.text = GetName(source);
    }

    /// <summary>
    /// CostText keeps the undiscounted price. The discounted price goes to _discountPrice and
    /// becomes _cost, which is what BuyThis checks and SpendPayment charges.
    /// </summary>
    public void Init(BalanceManager.ShopResource model)
    {
        _model = model;
        _name = GALMEZA.Utils.RemoveBracketsInText(model.Name);
        _actualLanguage = Localization.GetCultureCode();
        Name.text = GetName(model);

        _cost = _model.HP;
        _premiumReduce = _model.PremiumReduce;

        CostText.text = _cost.ToString();
        items = BalanceManager.ToItems(_model.files);

        discount = model.files[0].Discount;
        
        if (discount > 0)
        {
            _discountObj.SetActive(true);
            _imageRibbon.SetActive(true);

            // Example: cost 250 with discount 20 gives 250 / 100 * 20 = 50 after rounding, so
            // _cost becomes 200.
            _cost -= Mathf.RoundToInt(((float)_cost / 100) * discount);

            _discountPrice.text = _cost.ToString();
            _discountText.text = discount.ToString() + " %";
            _oldCostLine.enabled = true;
        }

        // Bundles of several items show the entry's own sprite with count x1; a single item shows
        // its own sprite and count.
        if (items.Length > 1)
        {
            Icon.sprite = GetItemSprite(_model.Name);
            Count.text = "x" + 1;
        }
        else
        {
            Icon.sprite = GetItemSprite(items[0].id);
            Count.text = "x" + items[0].count;
        }

        _initialized = true;
    }

    /// <summary>
    /// Refuses single-purchase entries that are already owned and entries that cannot be afforded,
    /// then asks for confirmation. Only the confirm callback grants items, charges _cost and closes
    /// the dialog.
    /// </summary>
    public void BuyThis()
    {
        if (_model.IsSinglePurchase && SaveController.instance.InApps.IsPurchased(_model.Id))
        {
            Debug.Log("<color=red>You already owned it!</color>");
            return;
        }

        if (!Wallet.CanBuy(_cost))
        {
            ErrorDialog.Instance.SetError(
                ErrorDialog.ErrorType.NotEnoughtMoney);
            return;
        }

        ErrorDialog.Instance.SetError(
            ErrorDialog.ErrorType.ShopSure,
            delegate
            {
                BuyItem();
                SpendPayment();
                ErrorDialog.Instance.SetActive(false);
            });
    }
    
    /// <summary>
    /// Shop and FreeShopPurchase grant items through GetDrop; CapacityBonus raises capacity by the
    /// first item's count; any other source does nothing.
    /// </summary>
    public void BuyItem(BalanceManager.ShopResource shopRes, GameItems.ItemSource source)
    {
        switch (source)
        {
            case GameItems.ItemSource.Shop:
                GetDrop(Vector3.zero, GameItems.ItemSource.Shop);
                break;
            case GameItems.ItemSource.FreeShopPurchase:
                GetDrop(Vector3.zero, GameItems.ItemSource.FreeShopPurchase);
                break;
            case GameItems.ItemSource.CapacityBonus:
                PlayerStats.instance.IncreaseCapacityBonus(items[0].count);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Enum.Parse maps the entry's Type text to an ItemSource member and throws if no member has
    /// that name.
    /// </summary>
    public void BuyItem()
    {
        MySingleton.Instance.Analytics.SendEvent("InnerShop", "Buy " + items[0].id.ToString() + items[0].count,
            "label");

        GameEvents.EventManager.Instance.OnShopItemBuy(_model.Id);
        DevToDev.Analytics.InAppPurchase(_name, _model.Type, 1, _cost, "coins");

        BuyItem(_model, (GameItems.ItemSource) Enum.Parse(typeof (GameItems.ItemSource), _model.Type));
    }

    /// <summary>
    /// Same reporting as BuyItem, but it always uses FreeShopPurchase and never spends coins.
    /// </summary>
    public void BuyItemFree()
    {
        MySingleton.Instance.Analytics.SendEvent("InnerShop", "Buy " + items[0].id.ToString() + items[0].count,
            "label");

        GameEvents.EventManager.Instance.OnShopItemBuy(_model.Id);
        DevToDev.Analytics.InAppPurchase(_name, _model.Type, 1, _cost, "coins");

        BuyItem(_model, GameItems.ItemSource.FreeShopPurchase);
    }

    public void SpendPayment()
    {
        Wallet.Buy(_cost);
    }

    /// <summary>
    /// Each item with a non-zero count is kept when Random.value is at most its rate, so rate 1
    /// always passes. Kept items with the same id merge: the first is added as a copy and later
    /// ones add their counts to it. Example: passing rolls for id 5 with counts 2 and 3 give one
    /// entry of 5.
    /// </summary>
    public override void GetDrop(Vector3 pos, GameItems.ItemSource source = GameItems.ItemSource.Null)
    {
        CheckAdditionalDrop();
        List<Item> itemList = new List<Item>();
        foreach (var item in items)
        {
            if (item.count == 0)
            {
                continue;
            }

            float dropChance = UnityEngine.Random.value;
            if (dropChance > item.rate)
            {
                continue;
            }
            
            var resultItem = itemList.FirstOrDefault(x => x.id == item.id);
            if (resultItem == null)
            {
                itemList.Add(item.CreateCopy());
            }
            else
            {
                resultItem.count += item.count;
            }
        }

        // Every kept item is logged; GotDrop is skipped for free purchases.
        foreach (var item in itemList)
        {
            ItemsLogManager.instance.AddLog(item.id, item.count);
            if (source != GameItems.ItemSource.FreeShopPurchase)
            {
                GotDrop(item.id, item.count);
            }
        }

        var sum = itemList.Sum(it => it.count);
        SingletonMonoBehaviour<Rating.RatingController>.Instance.ApplyValue(Rating.RatingType.RESOURCE, sum);

        InventoryDB.inventoryDB.AddItems<GameItems.InventoryDB_Record>(itemList.ToArray(), source);

        // Both purchase paths pass Vector3.zero, so no pickup effect plays from them.
        if (pos != Vector3.zero && itemList.Count > 0)
        {
            PickupEffect(itemList[0].id, pos);
        }
    }
}
