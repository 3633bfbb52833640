/*
 * Turns an in-app product into an integer amount by keeping only the digits of its id, then of its
 * title.
 */
using System.Linq;

namespace GALMEZA.Services.InApp
{
    public static class InAppHelper
    {
        public static int GetValue(UM_InAppProduct product)
        {
            var amount = product.id;
            // Digits anywhere in the id are joined, so "x1y2" gives 12.
            var value = int.Parse(new string(amount.Where(char.IsDigit).ToArray()));

            if (!string.IsNullOrEmpty(product.Title))
            {
                var title = Utils.RemoveBracketsInText(product.Title);
                int.TryParse(new string(title.Where(char.IsDigit).ToArray()), out value);
            }

            return value;
        }
    }
}
