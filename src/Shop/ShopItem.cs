using GALMEZA.Services.InApp;
using UnityEngine;
using UnityEngine.UI;

namespace Shop
{
    /// <summary>A cell of the real-money list: the pack's title and the gold it gives; its button buys it.</summary>
    public class ShopItem : MonoBehaviour
    {
        [SerializeField] private Text _title;
        [SerializeField] private Text _value;

        private IProductModel _model;

        public void Init(IProductModel model)
        {
            _model = model;
            UpdateView();
        }

        public void UpdateView()
        {
            UM_InAppProduct product = ((InAppProductModel)_model).Product;
            _title.text = GALMEZA.Utils.RemoveBracketsInText(product.Title);
            _value.text = InAppHelper.GetValue(product).ToString();
        }

        public void Buy()
        {
            InAppController.Instance.ShopManager.GetStrategy(_model).Purchase(_model);
        }
    }
}
