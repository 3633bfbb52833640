using System;
using System.Collections.Generic;
using System.Linq;

namespace Shop
{
    public enum CurrencyType
    {
        Real
    }

    /// <summary>Something the shop sells, in one currency.</summary>
    public interface IProductModel
    {
        string ID { get; }
        CurrencyType Currency { get; }
        /// <summary>The store knows the product and can sell it now.</summary>
        bool IsAvailable { get; }
        /// <summary>A cheaper copy of another product, sold while its sale lasts.</summary>
        bool IsDiscountProduct { get; }
    }

    /// <summary>How products of one currency are sold (the store's billing for real money).</summary>
    public interface IShopStrategy
    {
        bool IsInitialized { get; }
        void Purchase(IProductModel product);
    }

    /// <summary>
    /// The products the game sells and the strategy that sells each; OnStrategyInitializeComplete tells when a
    /// strategy is ready (or failed), since the store connects in the background.
    /// </summary>
    public class ShopController
    {
        public event Action<IShopStrategy, bool> OnStrategyInitializeComplete;

        private readonly List<IProductModel> _products = new List<IProductModel>();
        private readonly InAppShopStrategy _inAppStrategy = new InAppShopStrategy();

        public IEnumerable<IProductModel> Products { get { return _products; } }

        public ShopController(IEnumerable<InAppProductModel> inAppProducts)
        {
            foreach (var product in inAppProducts)
            {
                product.Strategy = _inAppStrategy;
                _products.Add(product);
            }
            _inAppStrategy.OnInitializeComplete += (strategy, isSuccess) =>
            {
                if (OnStrategyInitializeComplete != null)
                    OnStrategyInitializeComplete(strategy, isSuccess);
            };
        }

        public void Initialize()
        {
            _inAppStrategy.Initialize();
        }

        public static bool CompareModelType(IProductModel model, CurrencyType currency)
        {
            return model.Currency == currency;
        }

        public IShopStrategy GetStrategy(IProductModel model)
        {
            return model.Currency == CurrencyType.Real ? _inAppStrategy : null;
        }

        /// <summary>A discounted copy of the product is on sale now.</summary>
        public bool IsDiscountActive(string id)
        {
            return _products.OfType<InAppProductModel>().Any(p => p.DiscountOf == id && p.IsAvailable);
        }
    }
}
