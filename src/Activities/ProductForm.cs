/*
 * Helpers shared by the product page and the basket. One builds each modifier's editable item
 * amounts from the stored product; the other checks each modifier's selected total against its
 * limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DeliveryMobile
{
    public static class ProductForm
    {
        #region Methods

        // модификаторы товара с количеством по умолчанию
        public static async Task<List<ModifierEx>> GetModifierExListAsync(Guid productId)
        {
            var product = await Task.Run(() => DatabaseHelper.GetProduct(productId));
            // Amounts start at each item's DefaultAmount, keyed by item id. An unknown product or
            // one without modifiers yields an empty list, never null.
            return product?.ModifierList?.Select(m => new ModifierEx
            {
                Modifier = m,
                AmountList = (m.ItemList ?? new List<ModifierItem>()).ToDictionary(i => i.Id, i => i.DefaultAmount)
            }).ToList() ?? new List<ModifierEx>();
        }

        // обязательные модификаторы: от MinAmount до MaxAmount
        public static (bool, string) ValidateModifiers(List<ModifierEx> modifierExList)
        {
            // Finds the first modifier whose total is below MinAmount, or above MaxAmount when
            // MaxAmount > 0; a MaxAmount of 0 means no upper limit. Example: MinAmount 1 with a
            // total of 0 returns false and "Необходимо выбрать: " plus the modifier name. A null
            // list passes.
            var modifierEx = modifierExList?.FirstOrDefault(m => m.Amount < m.Modifier.MinAmount || (m.Modifier.MaxAmount > 0 && m.Amount > m.Modifier.MaxAmount));
            return modifierEx == null ? (true, null) : (false, string.Format("Необходимо выбрать: {0}", modifierEx.Modifier.Name));
        }

        #endregion
    }
}
