using System;
using GALMEZA.Services.InApp;
using UnityEngine;

namespace Shop
{
    /// <summary>A real-money product of the game's list (Resources/Shop/InAppProducts): a pack of gold the store sells.</summary>
    [Serializable]
    public class InAppProductModel : IProductModel
    {
        public string Id;
        public string Title;
        /// <summary>The product this one is a discounted copy of; empty for a regular product.</summary>
        public string DiscountOf;

        [NonSerialized] internal IShopStrategy Strategy;

        public string ID { get { return Id; } }
        public CurrencyType Currency { get { return CurrencyType.Real; } }
        public bool IsAvailable { get { return Strategy != null && Strategy.IsInitialized; } }
        public bool IsDiscountProduct { get { return !string.IsNullOrEmpty(DiscountOf); } }
        public UM_InAppProduct Product { get { return new UM_InAppProduct { id = Id, Title = Title }; } }
    }

    /// <summary>Sells real-money products through the store's billing; a paid pack adds its amount of gold.</summary>
    public class InAppShopStrategy : IShopStrategy
    {
        public event Action<IShopStrategy, bool> OnInitializeComplete;

        public bool IsInitialized { get; private set; }

        public void Initialize()
        {
            UM_InAppPurchaseManager.Client.OnServiceConnected += OnServiceConnected;
            UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnPurchaseFinished;
            UM_InAppPurchaseManager.Client.Connect();
        }

        private void OnServiceConnected(UM_BillingConnectionResult result)
        {
            UM_InAppPurchaseManager.Client.OnServiceConnected -= OnServiceConnected;
            IsInitialized = result.isSuccess;
            if (OnInitializeComplete != null)
                OnInitializeComplete(this, result.isSuccess);
        }

        public void Purchase(IProductModel product)
        {
            UM_InAppPurchaseManager.Client.Purchase(((InAppProductModel)product).Product);
        }

        private void OnPurchaseFinished(UM_PurchaseResult result)
        {
            if (!result.isSuccess)
            {
                Debug.Log("Purchase failed: " + result.product.id);
                return;
            }

            Wallet.AddCurrency(Wallet.GOLD, InAppHelper.GetValue(result.product));
        }
    }
}
