/*
 * Shop variant of BaseSlot that sells its first item at a fixed price. BuyThis checks the wallet,
 * reports the transaction, adds the item to the inventory and only then deducts the price;
 * otherwise it shows a not-enough-money error. SetActive does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameItems
{
    public class ShopSlot : BaseSlot
    {
        public Image itemImage;
        public Text priceText;

        public int price;

        public override void SetActive()
        {
        }

        public void BuyThis()
        {
            if (Wallet.CanBuy(price))
            {
                SA.Analytics.Google.Manager.Client.SendTransactionHit(items[0].id.ToString(), "items", price.ToString(), 0f, 0f, 0f);
                InventoryDB.inventoryDB.AddItem(items[0].id, items[0].count, ItemSource.Null);
                Wallet.Buy((price));
            }
            else
            {
                ErrorDialog.Instance.SetError(ErrorDialog.ErrorType.NotEnoughtMoney);
            }
        }
    }
}
