/*
 * Product card opened from a list: the product is picked by position from a serialized list kept
 * in shared settings, and its modifiers are loaded with default amounts. Each tap on a modifier
 * item changes the amounts and redraws the modifiers, weight, price and validation message. The
 * basket button shows only when ValidateModifiers passes and the product is available. Pressing it
 * adds one unit through BasketForm, raises the basket-change event, returns Ok and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

using Newtonsoft.Json;

namespace DeliveryMobile
{
    [Activity(Label = "Блюдо", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProductPageForm : Activity
    {
        #region Fields

        private Product product;
        private List<ModifierEx> modifierExList;
        private LinearLayout vContent;
        private TextView lblWeight, lblPrice, lblMessage;
        private Button btnBasket;

        #endregion
        #region Methods

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ProductPageForm);
            Util.UtilContext = this;

            try
            {
                // A missing list, bad JSON or an out-of-range position all leave product null, so
                // the form closes. The position defaults to 0.
                product = JsonConvert.DeserializeObject<List<Product>>(Util.GetSharedValue("paramProductList") ?? string.Empty)?[Intent.GetIntExtra("paramPosition", 0)];
            }
            catch
            {
                product = null;
            }
            FindViewById<ImageButton>(Resource.Id.btnClose).Click += (sender, e) => Finish();
            if (product == null)
            {
                Finish();
                return;
            }
            // The price shown and added to the basket is the terminal price refreshed here.
            product.PriceByTerminalUpdate();

            var lblName = FindViewById<TextView>(Resource.Id.lblName);
            var lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);
            vContent = FindViewById<LinearLayout>(Resource.Id.vContent);
            lblWeight = FindViewById<TextView>(Resource.Id.lblWeight);
            lblPrice = FindViewById<TextView>(Resource.Id.lblPrice);
            lblMessage = FindViewById<TextView>(Resource.Id.lblMessage);
            btnBasket = FindViewById<Button>(Resource.Id.btnBasket);
            Util.SetTextFont("font1", 16, true, lblName);
            Util.SetTextFont(15, lblDescription, lblWeight, lblPrice, lblMessage);
            Util.SetTextColor(AppColor.DescriptionText, lblDescription);

            Overload.SetText(lblName, product.Name);
            Overload.SetText(lblDescription, product.Description);
            Overload.SetVisible(lblDescription, UtilShared.IsNotNull(product.Description));
            Overload.SetText(btnBasket, "В корзину".ToUpper());

            // выбор модификаторов: сначала количество по умолчанию
            modifierExList = await ProductForm.GetModifierExListAsync(product.Id);
            UpdateModifiers();
            btnBasket.SetAlphaOnClick(BasketClick);
        }

        private void UpdateModifiers()
        {
            // The whole area is rebuilt on every change: a header for each modifier, then a button
            // for each of its items.
            vContent.RemoveAllViews();
            foreach (var modifierEx in modifierExList)
            {
                var lblModifier = new TextView(this);
                Overload.SetText(lblModifier, modifierEx.Modifier.Name);
                Util.SetTextFont("font1", 15, true, lblModifier);
                vContent.AddView(lblModifier);
                foreach (var item in modifierEx.Modifier.ItemList ?? new List<ModifierItem>())
                {
                    // Every item has a key here, because AmountList was built from this same
                    // ItemList.
                    int amount = modifierEx.AmountList[item.Id];
                    var btnItem = new Button(this);
                    // The label is the item name, then " +price" when the item is priced, then " ×
                    // amount" when it is selected.
                    Overload.SetText(btnItem, item.Name + (item.Price > 0 ? " +" + UtilShared.ToCurrencyStr(item.Price, true) : null) + (amount > 0 ? " × " + amount : null));
                    Util.SetTextFont(15, btnItem);
                    btnItem.SetAlphaOnClick(() => ItemClick(modifierEx, item));
                    vContent.AddView(btnItem);
                }
            }

            var weight = product.WeightWith(modifierExList.Sum(m => m.Weight));
            Overload.SetText(lblWeight, weight);
            Overload.SetVisible(lblWeight, !product.WeightHidden && UtilShared.IsNotNull(weight));
            // Price is (terminal price + sum of modifier sums) × WeightScale. Example: 300 + 50
            // with a scale of 1 shows 350.
            Overload.SetText(lblPrice, UtilShared.ToCurrencyStr((product.PriceByTerminalCalc + modifierExList.Sum(m => m.Sum)) * product.WeightScale, true));

            // в корзину - только при верном выборе модификаторов
            var validateResult = ProductForm.ValidateModifiers(modifierExList);
            Overload.SetText(lblMessage, validateResult.Item2);
            Overload.SetVisible(lblMessage, !validateResult.Item1);
            Overload.SetVisible(btnBasket, validateResult.Item1 && !product.Unavailable);
        }

        // позиция добавляется в пределах MaxAmount позиции и группы, иначе сбрасывается; в группе из одной - заменяет выбранную
        private void ItemClick(ModifierEx modifierEx, ModifierItem item)
        {
            int amount = modifierEx.AmountList[item.Id];
            var modifier = modifierEx.Modifier;
            // For a single-choice modifier, tapping an unselected item clears the others first.
            // The group total then reads 0, so the tapped item becomes 1. Tapping the selected
            // item finds the group full and resets it to 0.
            if (modifier.MaxAmount == 1 && amount == 0)
                foreach (var id in modifierEx.AmountList.Keys.ToList())
                    modifierEx.AmountList[id] = 0;
            // Example: with a group limit of 3 and items at 2 and 1, tapping either item resets
            // that item to 0. An item whose own MaxAmount is 2, already at 2, also resets.
            bool isFull = (item.MaxAmount > 0 && amount >= item.MaxAmount) || (modifier.MaxAmount > 0 && modifierEx.Amount >= modifier.MaxAmount);
            modifierEx.AmountList[item.Id] = isFull ? 0 : amount + 1;
            UpdateModifiers();
        }

        /// <summary>
        /// Save errors are caught here. The toast shows the inner exception's message or a default
        /// text, and the form stays open.
        /// </summary>
        private async void BasketClick()
        {
            try
            {
                await BasketForm.AddBasketAsync(product, 1, modifierExList);
            }
            catch (Exception ex)
            {
                Util.ToastShow(ex?.InnerException?.Message ?? "Не удалось добавить товар в корзину", ToastLength.Short, this);
                return;
            }

            // The event, toast and Ok result are issued only after the basket has been saved.
            Overload.RaiseEventChangeBasket(this, product, false);
            Util.ToastShow(string.Format("{0} добавлен в корзину", product.Name), ToastLength.Short, this);
            SetResult(Result.Ok);
            Finish();
        }

        #endregion
    }
}
