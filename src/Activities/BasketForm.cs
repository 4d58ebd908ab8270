/*
 * Adds a product to the locally stored basket, merging it into an existing line when the product
 * id and the chosen modifier amounts match. Without a modifier list it uses the product's defaults
 * from ProductForm. It refreshes the terminal price, then loads, edits and saves the whole basket
 * list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DeliveryMobile
{
    public static class BasketForm
    {
        #region Methods

        // товар в корзину: позиции с одинаковым выбором модификаторов складываются
        public static async Task AddBasketAsync(Product product, int count, List<ModifierEx> modifierList = null)
        {
            modifierList = modifierList ?? await ProductForm.GetModifierExListAsync(product.Id);
            product.PriceByTerminalUpdate();

            // The choice is compared as the serialized text of each modifier's AmountList, so two
            // lines merge only when that serialized text is identical.
            var choice = UtilShared.Serialized(modifierList.ConvertAll(m => m.AmountList));
            var basketList = DatabaseHelper.GetBasketList();
            var basket = basketList.Find(b => b.ProductId == product.Id && UtilShared.Serialized(b.ModifierList?.ConvertAll(m => m.AmountList)) == choice);
            if (basket == null)
            {
                // A new line keeps the terminal price current at this moment. An existing line
                // keeps its old price, and only its Count grows.
                basket = new Basket { ProductId = product.Id, ProductCode = product.Code, Name = product.Name, Price = product.PriceByTerminalCalc, ModifierList = modifierList };
                basketList.Add(basket);
            }
            basket.Count += count;
            DatabaseHelper.SaveBasketList(basketList);
        }

        #endregion
    }
}
