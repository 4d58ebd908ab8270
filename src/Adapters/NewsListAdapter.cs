/*
 * Binds a list of news items to rows of a list view, inflating the news row layout only when no
 * recycled row is supplied. Each row gets name, date and description text, a thumbnail loaded
 * through the product adapter's shared image helpers, and edge decorations that depend on where
 * the row sits in the list.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace DeliveryMobile
{
    public class NewsListAdapter : BaseAdapter<News>
    {
        private readonly List<News> items;
        private Activity context = null;

        public NewsListAdapter(Activity context, List<News> items) : base()
        {
            this.context = context;
            this.items = items;
        }

        /// <summary>
        /// The row id is just its index, so ids shift whenever the list order or length changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override News this[int position]
        {
            get { return items[position]; }
        }

        public override int Count { get => items.Count; }
        public override void NotifyDataSetChanged() => base.NotifyDataSetChanged();

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            News item = items[position];
            // A recycled row is reused as is; its views are looked up again on every call because
            // no holder is kept.
            View view = convertView;
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.news, null);

            TextView lblName = view.FindViewById<TextView>(Resource.Id.lblName);
            TextView lblDate = view.FindViewById<TextView>(Resource.Id.lblDate);
            TextView lblDescription = view.FindViewById<TextView>(Resource.Id.lblDescription);
            ImageView imgPhoto = view.FindViewById<ImageView>(Resource.Id.imgPhoto);

            // Clearing the bitmap first keeps a recycled row from showing the previous item's
            // photo while the new one loads or when there is none.
            imgPhoto.SetImageBitmap(null);
            imgPhoto.SetBackgroundResource(ProductListAdapter.GetListPhotoEmptyDrawable());
            if (item.IsImageExist)
            {
                // The small-size file name is built from the "news" folder and the item's image
                // id.
                string fileName = DatabaseHelper.GetPhotoFileName("news", (int)item.ImageId, AppSettings.ImageSizeSmall);
                ProductListAdapter.LoadImage(imgPhoto, fileName);
            }
            else
            {
                imgPhoto.SetBackgroundResource(ProductListAdapter.GetListPhotoEmptyDrawable());
            }

            Util.SetTextFont(false, "font1", lblName);
            Util.SetTextFont(lblDate, lblDescription);

            lblName.Text = item.Name;
            lblDate.Text = item.Date;
            lblDescription.Text = item.Description;

            // The bottom padding appears only on the last row and the separator on every row but
            // the first, so a five-item list pads row 4 and separates rows 1 to 4.
            view.FindViewById<TextView>(Resource.Id.vPaddingBottom).SetVisible(position == items.Count - 1, true);
            view.FindViewById<TextView>(Resource.Id.separator).SetVisible(position > 0, true);

            return view;
        }
    }
}
