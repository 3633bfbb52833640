/*
 * Builds the shop once, on the first read of Instance: Initialize parses the JSON product list
 * from Resources, wraps its products in a ShopController, sets IsInitialized and raises
 * OnInitialized, then starts the store connection, whose result comes later through ShopManager's
 * OnStrategyInitializeComplete. A missing or unreadable product asset makes that first read throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Shop
{
    /// <summary>
    /// The game's in-app shop: made on first use from the product list in Resources/Shop/InAppProducts, then the
    /// store's billing connects (ShopManager's OnStrategyInitializeComplete tells when).
    /// </summary>
    public class InAppController
    {
        private const string PRODUCTS_PATH = "Shop/InAppProducts";

        private static InAppController _instance;

        public static InAppController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new InAppController();
                    _instance.Initialize();
                }
                return _instance;
            }
        }

        public event Action OnInitialized;

        public bool IsInitialized { get; private set; }

        public ShopController ShopManager { get; private set; }

        [Serializable]
        private class ProductList
        {
            public List<InAppProductModel> Products = new List<InAppProductModel>();
        }

        private void Initialize()
        {
            var list = JsonUtility.FromJson<ProductList>(Resources.Load<TextAsset>(PRODUCTS_PATH).text);
            ShopManager = new ShopController(list.Products);
            IsInitialized = true;
            if (OnInitialized != null)
                OnInitialized();

            // Runs last, so every product already points at its strategy when the connection
            // result arrives.
            ShopManager.Initialize();
        }
    }
}
