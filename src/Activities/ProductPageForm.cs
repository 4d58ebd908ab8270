using System;
using System.Collections.Generic;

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

        #endregion
        #region Methods

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ProductPageForm);
            Util.UtilContext = this;

            try
            {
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
            product.PriceByTerminalUpdate();
            product.ModifierDefaultSumByTerminalUpdate();

            var lblName = FindViewById<TextView>(Resource.Id.lblName);
            var lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);
            var lblWeight = FindViewById<TextView>(Resource.Id.lblWeight);
            var lblPrice = FindViewById<TextView>(Resource.Id.lblPrice);
            var lblMessage = FindViewById<TextView>(Resource.Id.lblMessage);
            var btnBasket = FindViewById<Button>(Resource.Id.btnBasket);
            Util.SetTextFont("font1", 16, true, lblName);
            Util.SetTextFont(15, lblDescription, lblWeight, lblPrice, lblMessage);
            Util.SetTextColor(AppColor.DescriptionText, lblDescription);

            Overload.SetText(lblName, product.Name);
            Overload.SetText(lblDescription, product.Description);
            Overload.SetVisible(lblDescription, UtilShared.IsNotNull(product.Description));
            Overload.SetText(lblWeight, product.WeightWithModifier);
            Overload.SetVisible(lblWeight, !product.WeightHidden && UtilShared.IsNotNull(product.WeightWithModifier));
            Overload.SetText(lblPrice, UtilShared.ToCurrencyStr((product.PriceByTerminalCalc + product.ModifierDefaultSumByTerminalCalc) * product.WeightScale, true));
            Overload.SetText(btnBasket, "В корзину".ToUpper());

            // в корзину сразу - только без выбора модификаторов
            var validateResult = ProductForm.ValidateModifiers(await ProductForm.GetModifierExListAsync(product.Id));
            Overload.SetText(lblMessage, validateResult.Item2);
            Overload.SetVisible(lblMessage, !validateResult.Item1);
            Overload.SetVisible(btnBasket, validateResult.Item1 && !product.WithModifierSwitcher && !product.Unavailable);
            btnBasket.SetAlphaOnClick(BasketClick);
        }

        private async void BasketClick()
        {
            try
            {
                await BasketForm.AddBasketAsync(product, 1);
            }
            catch (Exception ex)
            {
                Util.ToastShow(ex?.InnerException?.Message ?? "Не удалось добавить товар в корзину", ToastLength.Short, this);
                return;
            }

            Overload.RaiseEventChangeBasket(this, product, false);
            Util.ToastShow(string.Format("{0} добавлен в корзину", product.Name), ToastLength.Short, this);
            SetResult(Result.Ok);
            Finish();
        }

        #endregion
    }
}
