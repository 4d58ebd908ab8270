/*
 * Shows the product catalogue as a list of cards, each with photo, sticker, name, description,
 * weight, order-type tag and a price button. The same inflated layout also serves per-category
 * footer rows that show daily nutrition totals, so each bind must undo what the other row kind
 * turned on. Views found in a row are kept in a holder stored in the row's tag and reused when
 * Android recycles the row. Clicks on the price button and the feedback icon carry the row
 * position in the view's tag. Handlers map that position back to the list and raise the basket or
 * feedback event. The static image helpers are also used by other adapters.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeliveryMobile
{
    public class ProductListAdapter : BaseAdapter<ProductEx>
    {
        /// <summary>
        /// Holds every view of one inflated row so later binds skip the FindViewById lookups; it
        /// derives from Java.Lang.Object because that is the type View.Tag stores.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public RelativeLayout vCard;           // форма карточки
            public TextView lblCategory, lblUnavailable;   
            public TextView lblName, lblDescription, lblWeight, lblOrderTypeTag;
            public Button btnPrice;                  // цена товара
            public ImageView imgPhoto, imgFeedback, imgSticker;   // изображение, обратная связь
            public LinearLayout vSticker, vCardFooterByCategory;
            public TextView lblFooterTitle, lblFooterKkalTitle, lblFooterKkal, lblFooterBelkiTitle, lblFooterBelki, lblFooterJiryTitle, lblFooterJiry, lblFooterUglevodyTitle, lblFooterUglevody; // Шапка категории
            public TextView lblSelector, vPaddingBottom;
            public TextView separator;             // разделитель между товарами
        }

        /// <summary>
        /// Raised from the price button with the bound product and its row position.
        /// </summary>
        public delegate void eOnBasketClick(Product product, int position);
        public event eOnBasketClick OnBasketClick; // событие нажатия на кнопку в корзину
        /// <summary>
        /// Raised from the feedback icon with the bound product and its row position.
        /// </summary>
        public delegate void eOnFeedbackClick(Product product, int position);
        public event eOnFeedbackClick OnFeedbackClick; // событие нажатия на кнопку обратной связи

        private readonly List<ProductEx> items;      
        /// <summary>
        /// -1 means "use the dimension resource defaults" when the photo is loaded.
        /// </summary>
        private readonly int imageWidth = -1;
        private readonly int imageHeight = -1;
        /// <summary>
        /// Card and selector height in pixels, computed once in the constructor.
        /// </summary>
        private readonly int cardHeight = -1;
        private readonly bool isPageGroupVisible;
        /// <summary>
        /// True when the config hides the basket button or the tab list has no "menu" tab; it
        /// disables the price button.
        /// </summary>
        private readonly bool isHideBasketButton;
        private readonly bool isShowFeedback;
        private readonly float density;
        private readonly string selfServiceInsideText;
        /// <summary>
        /// Pixel height of the enclosing tab bar, used as the bottom margin of the last row; stays
        /// 0 when no tab host is found.
        /// </summary>
        private readonly int tabWidgetHeight;

        /// <summary>
        /// The activity is only read here for display density and its parent chain; it is not kept.
        /// </summary>
        public ProductListAdapter(Activity context, List<ProductEx> items, bool isPageGroupVisible = false, bool isShowFeedback = false, int imageWidth = -1, int imageHeight = -1) : base()
        {
            this.items = items;
            this.imageWidth = imageWidth;
            this.imageHeight = imageHeight;
            this.isPageGroupVisible = isPageGroupVisible;
            this.isShowFeedback = isShowFeedback;
            density = context.Resources.DisplayMetrics.Density;
            // Without an explicit image height a card is 128dp; otherwise it is the image height
            // plus 16dp. At density 2 that gives 256px, or 232px for imageHeight 200.
            if (imageHeight == -1)
                this.cardHeight = (int)(128f * density);
            else
                this.cardHeight = imageHeight + (int)(16f * density);

            var external = AppConfig.External;
            this.isHideBasketButton = external.ButtonProductListToBasketHidden || !external.TabList.Any(t => t == "menu");

            selfServiceInsideText = AppConfig.External.SelfServiceInsideText;
            tabWidgetHeight = 0;
            // Walks up the parent activities until a TabHostForm is found; if the chain ends first
            // the constructor returns with tabWidgetHeight still 0, after all other fields are
            // set.
            if (context.Parent != null)
            {
                Activity tabHostForm = context.Parent;
                while (!(tabHostForm is TabHostForm))
                {
                    tabHostForm = tabHostForm.Parent;
                    if (tabHostForm == null)
                        return;
                }
                // MeasuredHeight is 0 until the tab widget has been measured, and a missing tab
                // host or widget also yields 0.
                tabWidgetHeight = tabHostForm.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? 0;
            }
        }

        /// <summary>
        /// The row id is the index, so ids are not stable across changes to the list.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override ProductEx this[int position]
        {
            get { return items[position]; }
        }

        public override int Count { get => items.Count; }
        public override void NotifyDataSetChanged() => base.NotifyDataSetChanged();
        /// <summary>
        /// Returns the adapter's own list, so changes made through it show up after
        /// NotifyDataSetChanged.
        /// </summary>
        public List<ProductEx> GetSource() => items;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder v = null;
            // Only a freshly inflated row is set up here: fonts, handlers, button sizing and
            // layout params. Recycled rows take their holder from the tag and keep that setup.
            if (convertView == null)
            {
                v = new ViewHolder();
                convertView = ((LayoutInflater)parent.Context.GetSystemService("layout_inflater")).Inflate(Resource.Layout.customcatalog, null);
                v.vCard = convertView.FindViewById<RelativeLayout>(Resource.Id.vCard);
                v.lblCategory = convertView.FindViewById<TextView>(Resource.Id.lblCategory);
                v.imgPhoto = convertView.FindViewById<ImageView>(Resource.Id.imgPhoto);
                v.vSticker = convertView.FindViewById<LinearLayout>(Resource.Id.vSticker);
                v.imgSticker = convertView.FindViewById<ImageView>(Resource.Id.imgSticker);
                v.lblName = convertView.FindViewById<TextView>(Resource.Id.lblName);  Util.SetTextFont(true, "font1", v.lblName);
                v.lblDescription = convertView.FindViewById<TextView>(Resource.Id.lblDescription); v.lblDescription.SetTextColor(AppColor.DescriptionText);
                v.lblWeight = convertView.FindViewById<TextView>(Resource.Id.lblWeight);
                v.lblOrderTypeTag = convertView.FindViewById<TextView>(Resource.Id.lblOrderTypeTag);  Util.SetTextFontBold(v.lblOrderTypeTag);
                v.btnPrice = convertView.FindViewById<Button>(Resource.Id.btnPrice);
                // Removing before adding keeps exactly one BasketClick subscription on the button.
                v.btnPrice.Click -= BasketClick;
                v.btnPrice.Click += BasketClick;
                v.lblUnavailable = convertView.FindViewById<TextView>(Resource.Id.lblUnavailable);    v.lblUnavailable.SetText("Нет в наличии".ToUpper());  Util.SetTextFontBold(v.lblUnavailable);
                v.imgFeedback = convertView.FindViewById<ImageView>(Resource.Id.imgFeedback);       v.imgFeedback.SetVisible(isShowFeedback, true);
                // The feedback handler is wired only when feedback is enabled, matching the icon's
                // visibility set just above.
                if (isShowFeedback)
                {
                    v.imgFeedback.Click -= FeedbackClick;
                    v.imgFeedback.Click += FeedbackClick;
                }
                v.lblSelector = convertView.FindViewById<TextView>(Resource.Id.lblSelector);

                v.vCardFooterByCategory = convertView.FindViewById<LinearLayout>(Resource.Id.vCardFooterByCategory);            // Шапка категории
                v.lblFooterTitle = convertView.FindViewById<TextView>(Resource.Id.lblFooterTitle);
                v.lblFooterKkalTitle = convertView.FindViewById<TextView>(Resource.Id.lblFooterKkalTitle);
                v.lblFooterKkal = convertView.FindViewById<TextView>(Resource.Id.lblFooterKkal);
                v.lblFooterBelkiTitle = convertView.FindViewById<TextView>(Resource.Id.lblFooterBelkiTitle);
                v.lblFooterBelki = convertView.FindViewById<TextView>(Resource.Id.lblFooterBelki);
                v.lblFooterJiryTitle = convertView.FindViewById<TextView>(Resource.Id.lblFooterJiryTitle);
                v.lblFooterJiry = convertView.FindViewById<TextView>(Resource.Id.lblFooterJiry);
                v.lblFooterUglevodyTitle = convertView.FindViewById<TextView>(Resource.Id.lblFooterUglevodyTitle);
                v.lblFooterUglevody = convertView.FindViewById<TextView>(Resource.Id.lblFooterUglevody);
                v.vPaddingBottom = convertView.FindViewById<TextView>(Resource.Id.vPaddingBottom);
                v.separator = convertView.FindViewById<TextView>(Resource.Id.separator);

                Util.SetTextFont("font1", true, v.lblCategory);
                Util.SetTextFont(true, v.btnPrice);                     // Шрифт кнопки перенесён из макета
                Util.SetTextFont(false, v.lblWeight);
                Util.SetTextFont(v.lblDescription);
                Util.SetTextFont(v.lblFooterTitle, v.lblFooterKkalTitle, v.lblFooterKkal, v.lblFooterBelkiTitle, v.lblFooterBelki, v.lblFooterJiryTitle, 
                    v.lblFooterJiry, v.lblFooterUglevodyTitle, v.lblFooterUglevody);

                v.btnPrice.SetVisible(true, false);

                // A disabled price button loses its 12dp side padding and its minimum width
                // shrinks by the same 12dp; at density 3 that is 36px less.
                if (v.btnPrice.IsVisible())
                {
                    v.btnPrice.SetEnabled(!this.isHideBasketButton);
                    // A disabled button shows the price in the price colour instead of the button
                    // style.
                    if (this.isHideBasketButton)
                        v.btnPrice.SetTextColor(AppColor.Price);
                    int padding = v.btnPrice.IsEnabled() ? (int)(12 * density) : 0;
                    int paddingCenter = (int)((v.btnPrice.IsEnabled() ? 10 : 10) * density);
                    if (!v.btnPrice.IsEnabled())
                    {
                        var toMinWidth = (int)(v.btnPrice.MinWidth - (12 * density));
                        v.btnPrice.SetMinWidth(toMinWidth);
                        v.btnPrice.SetMinimumWidth(toMinWidth);
                    }
                    v.btnPrice.SetPadding(padding, paddingCenter, padding, paddingCenter);
                    v.lblWeight.SetVisible(true, true);
                }
                else
                {
                    v.lblUnavailable.SetHidden(true);
                    v.lblWeight.SetHidden(true);
                    v.lblOrderTypeTag.SetHidden(true);
                }

                // Aligns the sticker box to the right edge of the photo inside the card.
                RelativeLayout.LayoutParams toLayoutParams = (RelativeLayout.LayoutParams)v.vSticker.LayoutParameters;
                toLayoutParams.AddRule(LayoutRules.AlignRight, v.imgPhoto.Id);
                v.vSticker.LayoutParameters = toLayoutParams;
                // The card and the selector overlay both get the computed card height so they
                // cover the same area.
                v.vCard.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, cardHeight);
                v.lblSelector.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, cardHeight);
                v.lblSelector.RequestLayout();

                v.imgPhoto.RequestLayout();
                v.vCard.RequestLayout();
                v.lblSelector.RequestLayout();

                // Storing the holder in the tag lets the else branch recover it for recycled rows.
                convertView.Tag = v;
            }
            else
            {
                v = (ViewHolder)convertView.Tag;
            }

            ProductEx productItem = items[position];

            // A category footer row hides the card and the category header and shows the nutrition
            // totals. The product branch hides the footer again, since either kind of row may be
            // recycled into the other.
            if(productItem.Kind == ProductEx.ItemType.FooterByCategory)       // Шапка категории
            {
                v.vCard.SetHidden(true);
                v.lblCategory.SetHidden(true);
                v.vCardFooterByCategory.SetVisible(true, true);
                Util.SetTextFontBold(13, v.lblFooterTitle);
                Util.SetTextFont(15, v.lblFooterKkal, v.lblFooterBelki, v.lblFooterJiry, v.lblFooterUglevody);
                Util.SetTextFont(11, v.lblFooterKkalTitle, v.lblFooterBelkiTitle, v.lblFooterJiryTitle, v.lblFooterUglevodyTitle);
                Util.SetTextColor(AppColor.ProductListFooterByCategoryFoodText, 
                    v.lblFooterTitle, v.lblFooterKkal, v.lblFooterKkalTitle, v.lblFooterBelki, v.lblFooterBelkiTitle, v.lblFooterJiry, 
                    v.lblFooterJiryTitle, v.lblFooterUglevody, v.lblFooterUglevodyTitle);
                v.lblFooterTitle.SetText("За день");
                v.lblFooterKkalTitle.SetText("кКал");
                v.lblFooterBelkiTitle.SetText("Белки");
                v.lblFooterJiryTitle.SetText("Жиры");
                v.lblFooterUglevodyTitle.SetText("Углеводы");
                // Each total is formatted with one decimal, trailing zeros and the separator are
                // trimmed, and a comma becomes a point. For example 12.0 becomes "12", 12.5 (or
                // "12,5") becomes "12.5", and a zero total shows "-".
                v.lblFooterKkal.SetText(productItem.Product.EnergyFullAmount.Equals(0) ? "-" : productItem.Product.EnergyFullAmount.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                v.lblFooterBelki.SetText(productItem.Product.FiberFullAmount.Equals(0) ? "-" : productItem.Product.FiberFullAmount.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                v.lblFooterJiry.SetText(productItem.Product.FatFullAmount.Equals(0) ? "-" : productItem.Product.FatFullAmount.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));
                v.lblFooterUglevody.SetText(productItem.Product.CarbohydrateFullAmount.Equals(0) ? "-" : productItem.Product.CarbohydrateFullAmount.ToString("0.0").TrimEnd('0').TrimEnd(',').TrimEnd('.').Replace(',', '.'));

                v.separator.SetHidden(true);
            }
            else
            {
                v.vCard.Visibility = ViewStates.Visible;
                v.vCardFooterByCategory.Visibility = ViewStates.Gone;
                v.vCard.SetIdentity(productItem.Product.Key);
                // The row position is stored on the button so BasketClick can find the product.
                v.btnPrice.Tag = position;
                v.btnPrice.SetText(productItem.Product.WithModifierSwitcher || productItem.Product.OpenCardBeforeBasket ? "Выбрать".ToUpper() : "В корзину".ToUpper());
                // Отсутствующий товар и обратная связь
                v.vCard.Alpha = productItem.Product.Unavailable ? 0.7f : 1f;
                v.lblUnavailable.SetVisible(productItem.Product.Unavailable, true);
                if (this.isShowFeedback)
                {
                    v.imgFeedback.SetVisible(!productItem.Product.Unavailable, false);
                    // The position tag on the icon is what FeedbackClick reads back.
                    v.imgFeedback.Tag = position;
                }
                // The selector overlay shows only while the unavailable label is hidden.
                v.lblSelector.SetVisible(!v.lblUnavailable.IsVisible(), true);
                v.imgPhoto.Tag = productItem.Product.Name;
                if (productItem.Product.IsImageExist)                   // проверка наличия изображения у товара
                {
                    // The product photo file name is built from product id and image id with size
                    // argument 0. It is loaded only if that file is already in the cache;
                    // otherwise the placeholder is shown centred.
                    string fileName = DatabaseHelper.GetPhotoFileName(productItem.Product.Id, productItem.Product.ImageId, 0);
                    if (DatabaseHelper.CheckPhoto(fileName))            // проверка наличия файла в кэше
                        LoadImage(v.imgPhoto, fileName, imageWidth, imageHeight);
                    else
                    {
                        v.imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                        v.imgPhoto.SetImageResource(GetListPhotoEmptyDrawable());
                    }
                }
                else
                {
                    v.imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                    v.imgPhoto.SetImageResource(GetListPhotoEmptyDrawable());
                }

                // The sticker view shows only when the product has a sticker image. A sticker not
                // yet cached clears the bitmap so a recycled row shows no stale sticker.
                v.imgSticker.SetVisible(productItem.Product.IsStickerImageExist, true);
                if (productItem.Product.IsStickerImageExist)            // проверка наличия стикер-картинки у товара
                {
                    string fileName = DatabaseHelper.GetPhotoFileName("stickerList", productItem.Product.StickerImageId, 0);
                    if (DatabaseHelper.CheckPhoto(fileName))            // проверка наличия файла в кэше
                        LoadSticker(v.imgSticker, fileName);
                    else
                        v.imgSticker.SetImageBitmap(null);
                }
                v.lblName.Text = productItem.Product.Name;
                if (!string.IsNullOrEmpty(productItem.Product.Description))
                {
                    v.lblDescription.Visibility = ViewStates.Visible;
                    v.lblDescription.EllipsizedText(productItem.Product.Description);
                }
                else v.lblDescription.Visibility = ViewStates.Gone;

                // Only the first product of a group shows the upper-cased group name as a category
                // header.
                if (productItem.IsFirstInGroup)
                {
                    v.lblCategory.Visibility = ViewStates.Visible;
                    v.lblCategory.Text = productItem.Product.ParentGroupName;
                    v.lblCategory.Text = v.lblCategory.Text?.ToUpper();
                    if ("left".ToLower() == "center")
                        v.lblCategory.Gravity = GravityFlags.Center;
                    else
                        if ("center".ToLower() == "right")
                        v.lblCategory.Gravity = GravityFlags.Right;
                    else
                        v.lblCategory.Gravity = GravityFlags.Left;
                }
                else
                {
                    v.lblCategory.Visibility = ViewStates.Gone;
                }

                v.btnPrice.SetVisible(!productItem.Product.Unavailable, false);
                // The shown price is base price plus default modifier sum, times the weight scale;
                // (100 + 20) × 1.5 gives 180 before currency formatting.
                string toStrPrice = UtilShared.ToCurrencyStr((productItem.Product.PriceByTerminalCalc + productItem.Product.ModifierDefaultSumByTerminalCalc) * productItem.Product.WeightScale, true);
                v.btnPrice.SetText(string.Empty + toStrPrice);
                // When several order types are tagged, Delivery wins over SelfService, which wins
                // over SelfInside; the SelfInside text comes from configuration.
                if (productItem.Product.OrderTypeTagList?.Any(x => x != OrderTypeEnum.None) == true)
                {
                    if (productItem.Product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.Delivery) == true)
                        v.lblOrderTypeTag.SetText("Доставка".ToUpper());
                    else if (productItem.Product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.SelfService) == true)
                        v.lblOrderTypeTag.SetText("С собой".ToUpper());
                    else if (productItem.Product.OrderTypeTagList?.Any(x => x == OrderTypeEnum.SelfInside) == true)
                        v.lblOrderTypeTag.SetText(this.selfServiceInsideText.ToUpper());

                    v.lblOrderTypeTag.SetVisible(true, true);
                }
                else
                {
                    v.lblOrderTypeTag.SetHidden(true);
                }

                // Weight is hidden when an order-type tag is shown or the weight text is empty. It
                // is also hidden when the text is "0" or starts with "0 ", so "0 шт" is hidden but
                // "0.5 кг" is shown.
                if (v.lblOrderTypeTag.IsVisible() || string.IsNullOrEmpty(productItem.Product.WeightWithModifier) || productItem.Product.WeightWithModifier.Length < 1
                    || (productItem.Product.WeightWithModifier[0] == '0' && (productItem.Product.WeightWithModifier.Length == 1 || productItem.Product.WeightWithModifier[1] == ' ')))    // Не выводить строку 0шт
                {
                    v.lblWeight.SetHidden(true);
                }
                else
                {
                    // A product flagged WeightHidden keeps its weight label hidden even when the
                    // text would qualify.
                    v.lblWeight.SetVisible(!productItem.Product.WeightHidden, true);
                    v.lblWeight.Text = productItem.Product.WeightWithModifier;
                }

                // Разделитель и грязный хак
                v.separator.SetVisible(!productItem.IsFirstInGroup && position > 0, true);    // Первый товар категории не нуждается в линейке
            }

            // Only the last row shows the bottom spacer. Its bottom margin is set to the tab bar
            // height measured in the constructor, which lifts the last card above the tab bar.
            if (position == items.Count - 1)
            {
                var toLParams = (LinearLayout.LayoutParams)v.vPaddingBottom.LayoutParameters;
                toLParams.BottomMargin = this.tabWidgetHeight;
                v.vPaddingBottom.LayoutParameters = toLParams;
                v.vPaddingBottom.SetVisible(true, true);
            }
            else
            {
                v.vPaddingBottom.SetHidden(true);
            }

            return convertView;
        }

        /// <summary>
        /// One shared placeholder drawable for missing list photos, also used by the news adapter.
        /// </summary>
        public static int GetListPhotoEmptyDrawable()
        {
            return Resource.Drawable.no_photo;
        }

        /// <summary>
        /// Missing sizes fall back to the image_largest width and image_large height dimensions.
        /// Picasso then loads the file, crops it to fill that size and rounds all corners with
        /// radius 15.
        /// </summary>
        public static void LoadImage(ImageView imageView, string fileName, int width = -1, int height = -1)
        {
            if (imageView == null)
                return;
            if (width == -1)
                width = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.image_largest);
            if (height == -1)
                height = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.image_large);
            imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
            Square.Picasso.Picasso.Get()
                .Load(new Java.IO.File(fileName))
                .CenterCrop()
                .Resize(width, height)
                .Transform(new RoundTransform(15f, "all"))
                .Into(imageView);
        }

        /// <summary>
        /// A sticker is loaded only into a view that is attached to a parent, cropped to 60 by 60
        /// pixels.
        /// </summary>
        public static void LoadSticker(ImageView imageView, string fileName)
        {
            if (imageView?.Parent == null)
                return;
            Square.Picasso.Picasso.Get()
                .Load(new Java.IO.File(fileName))
                .CenterCrop()
                .Resize(60, 60)
                .Into(imageView);
        }

        /// <summary>
        /// The position comes from the tag set in GetView on a Button or LinearLayout sender; any
        /// other sender leaves -1 and nothing is raised.
        /// </summary>
        private void BasketClick(object sender, EventArgs e)
        {
            int position = -1;
            if (sender is Button)
                position = Convert.ToInt16((sender as Button).Tag);
            else if (sender is LinearLayout)
                position = Convert.ToInt16((sender as LinearLayout).Tag);
            if (position == -1)
                return;

            ProductEx product = items[position];
            OnBasketClick?.Invoke(product.Product, position);
        }

        /// <summary>
        /// The icon's tag holds the row position set in GetView; the product at that index is
        /// passed to OnFeedbackClick.
        /// </summary>
        private void FeedbackClick(object sender, EventArgs e)
        {
            int position = -1;
            position = Convert.ToInt16((sender as ImageView).Tag);
            if (position == -1)
                return;

            ProductEx product = items[position];
            OnFeedbackClick?.Invoke(product.Product, position);
        }
    }
}
