/*
 * Adapter that turns a list of marketing actions into card cells for an Android list. The
 * constructor fixes the card height and a bottom margin taken from the hosting tab bar. GetView
 * reuses inflated cells through a ViewHolder stored in the view's Tag, and LoadImage draws a
 * cached local photo with Picasso, cropped, resized and rounded. Each cell shows an optional
 * period line, a name and an optional description, with a separator above every card except the
 * first and extra padding below the last.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;
using Java.Lang;

using Square.Picasso;

namespace DeliveryMobile
{
	public class ActionListAdapter : BaseAdapter<MarketingAction>
	{
		private List<MarketingAction> items;
		private readonly Activity context;

		private readonly int imageWidth;
		private readonly int imageHeight;
		/// <summary>
		/// Pixel height applied to each card and its selector overlay when a cell is inflated.
		/// </summary>
		private readonly int cardHeight;
		/// <summary>
		/// Measured height of the tab widget in the parent activity's TabHost, or 0 when there is
		/// none; it becomes the bottom margin of the last cell's padding view.
		/// </summary>
		private readonly int tabWidgetHeight;
		/// <summary>
		/// Image sizes default to -1, which LoadImage replaces with dimension resources. Card
		/// height is 128 dp without an image height, otherwise the image height plus 16 dp; e.g.
		/// 300 px at density 2 gives 332 px.
		/// </summary>
		public ActionListAdapter(Activity context, List<MarketingAction> items, int imageWidth = -1, int imageHeight = -1)
		{
			this.context = context;
			this.items = items;

			this.imageWidth = imageWidth;
			this.imageHeight = imageHeight;

			float dp = context.Resources.DisplayMetrics.Density;
			cardHeight = imageHeight == -1 ? (int)(128 * dp) : imageHeight + (int)(16 * dp);

			// вычисляем высоту меню
			tabWidgetHeight = context?.Parent?.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? 0;
		}

		/// <summary>
		/// Ids are the positions themselves, so they change whenever items are reordered.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}

        public override MarketingAction this[int position]
		{
			get { return items[position]; }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override void NotifyDataSetChanged()
		{
			base.NotifyDataSetChanged();
		}

        #region === ViewHolder ===

        /// <summary>
        /// Caches a cell's child views; it extends Java.Lang.Object so it can be stored in the
        /// Android view's Tag.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
		{
            public RelativeLayout vCard;

            public ImageView imgPhoto;
            public TextView lblDate;
            public TextView lblName;
            public TextView lblDescription;
            public TextView lblSelector;

            public TextView vPaddingBottom;
            public TextView separator;
        }

        #endregion

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            MarketingAction action;

            // New cells are inflated and fully set up here, while recycled cells reuse the holder
            // from Tag. Layout sizes, fonts and the bottom margin are therefore set only once per
            // view.
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.ActionCell, null);
                holder = new ViewHolder();

                holder.vCard = convertView.FindViewById<RelativeLayout>(Resource.Id.vCard);

                holder.imgPhoto = convertView.FindViewById<ImageView>(Resource.Id.imgPhoto);
                holder.imgPhoto.SetScaleType(ImageView.ScaleType.CenterCrop);

                holder.lblDate = convertView.FindViewById<TextView>(Resource.Id.lblDate);
                Util.SetTextFont(holder.lblDate);
                holder.lblDate.SetTextColor(AppColor.DescriptionText);

                holder.lblName = convertView.FindViewById<TextView>(Resource.Id.lblName);
                Util.SetTextFont(true, "font1", holder.lblName);

                holder.lblDescription = convertView.FindViewById<TextView>(Resource.Id.lblDescription);
                Util.SetTextFont(holder.lblDescription);

                holder.lblSelector = convertView.FindViewById<TextView>(Resource.Id.lblSelector);
                holder.vPaddingBottom = convertView.FindViewById<TextView>(Resource.Id.vPaddingBottom);
                holder.separator = convertView.FindViewById<TextView>(Resource.Id.separator);

                holder.vCard.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, cardHeight);
                holder.lblSelector.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, cardHeight);

                holder.lblSelector.RequestLayout();

                holder.imgPhoto.RequestLayout();
                holder.vCard.RequestLayout();
                holder.lblSelector.RequestLayout();

                LinearLayout.LayoutParams p = (LinearLayout.LayoutParams)holder.vPaddingBottom.LayoutParameters;
                p.BottomMargin = tabWidgetHeight;
                holder.vPaddingBottom.LayoutParameters = p;

                convertView.Tag = holder;
            }
            else holder = (ViewHolder)convertView.Tag;

            // Every part below is rewritten on each call, because a recycled view still shows the
            // previous item's data.
            action = items[position];

            // идентификаторы
            holder.vCard.Visibility = ViewStates.Visible;
            Overload.SetIdentity(holder.vCard, action.Id);

            // фотка
            holder.imgPhoto.Tag = action.Name;
            // A cached photo file is drawn through LoadImage; a missing file shows the app icon
            // fit-centered, and an action without an image gets its bitmap cleared.
            if (action.IsImageExist)
            {
                string fileName = DatabaseHelper.GetPhotoFileName(action.Id, action.ImageId, 0);

                if (DatabaseHelper.CheckPhoto(fileName))
                {
                    LoadImage(holder.imgPhoto, fileName, imageWidth, imageHeight);
                }
                else
                {
                    // LoadImage sets CenterCrop again when this view is later recycled for an item
                    // that has a photo.
                    holder.imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                    holder.imgPhoto.SetImageResource(Resource.Drawable.icon);
                }
            }
            else holder.imgPhoto.SetImageBitmap(null);

            // обновляю даты
            string strDate = string.Empty;
            if (action.PeriodFrom != null) strDate += action.PeriodFrom.Value.ToString("dd.MM.yyyy");
            // Produces from - to when both ends exist and just the one present date otherwise; an
            // empty string hides the label.
            if (action.PeriodTo != null) strDate = string.Format("{0}{1}", UtilShared.IsNotNull(strDate) ? strDate + " - " : string.Empty, action.PeriodTo.Value.ToString("dd.MM.yyyy"));

            Overload.SetVisible(holder.lblDate, UtilShared.IsNotNull(strDate), true);
            Overload.SetText(holder.lblDate, strDate);

            // With a description, the name is capped at two lines and the description is
            // ellipsized. Without one, the name itself is ellipsized and the description view is
            // removed from the layout.
            if (!string.IsNullOrEmpty(action.Description))
            {
                // 2 строки - название
                holder.lblName.SetMaxLines(2);
                Overload.SetText(holder.lblName, action.Name);

                holder.lblDescription.Visibility = ViewStates.Visible;
                Overload.EllipsizedText(holder.lblDescription, action.Description);
            }
            else
            {
                // Описания нет
                Overload.EllipsizedText(holder.lblName, action.Name);

                holder.lblDescription.Visibility = ViewStates.Gone;
            }

            // The extra bottom padding, sized in the constructor, shows only under the last card;
            // the separator shows above all cards but the first.
            Overload.SetVisible(holder.vPaddingBottom, position == items.Count - 1, true);

            // вывод раздела
            Overload.SetVisible(holder.separator, position > 0, true);

            return convertView;
        }

        /// <summary>
        /// Width and height of -1 are replaced by the ActionImageWidth and ActionImageHeight
        /// dimensions. Picasso loads the local file, center-crops it to that size and applies
        /// RoundTransform with 15 and all; a null view is ignored.
        /// </summary>
        public static void LoadImage(ImageView imageView, string fileName, int width = -1, int height = -1)
        {
            if (imageView == null) return;

            if (width == -1) width = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.ActionImageWidth);
            if (height == -1) height = (int)imageView.Context.Resources.GetDimension(Resource.Dimension.ActionImageHeight);

            imageView.SetScaleType(ImageView.ScaleType.CenterCrop);

            Square.Picasso.Picasso.Get().
                Load(new Java.IO.File(fileName)).
                CenterCrop().
                Resize(width, height).
                Transform(new RoundTransform(15, "all")).
                Into(imageView);
        }
    }
}
