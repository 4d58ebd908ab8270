using System.Threading.Tasks;

namespace DeliveryMobile
{
    public static class BasketForm
    {
        #region Methods

        // товар в корзину: одинаковые позиции складываются
        public static async Task AddBasketAsync(Product product, int count)
        {
            var modifierList = await ProductForm.GetModifierExListAsync(product.Id);
            product.PriceByTerminalUpdate();

            var basketList = DatabaseHelper.GetBasketList();
            var basket = basketList.Find(b => b.ProductId == product.Id);
            if (basket == null)
            {
                basket = new Basket { ProductId = product.Id, ProductCode = product.Code, Name = product.Name, Price = product.PriceByTerminalCalc, ModifierList = modifierList };
                basketList.Add(basket);
            }
            basket.Count += count;
            DatabaseHelper.SaveBasketList(basketList);
        }

        #endregion
    }
}
