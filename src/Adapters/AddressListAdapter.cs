/*
 * Binds a list of Address items to list rows inflated from list_cell_address, reusing a recycled
 * row when one is passed in. Each row gets a one-line main address, an optional line with
 * entrance, floor and doorphone, and an optional comment. The main and porch lines are built by
 * joining only the non-empty fields. Two separator views are shown or hidden from the row's
 * position, so the first and last rows look different from the rest.
 */
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class AddressListAdapter : BaseAdapter<Address>
    {
        readonly List<Address> items;
        readonly Activity context;

        public AddressListAdapter(Activity context, List<Address> items)
            : base()
        {
            this.context = context;
            this.items = items;
        }

        /// <summary>
        /// The id is simply the row position, so it changes whenever items are inserted or removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Address this[int position]
        {
            // Indexes the list directly; a position outside the list throws.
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

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];

            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.list_cell_address, null);

            TextView lblMain = view.FindViewById<TextView>(Resource.Id.lblMain);
            TextView lblPorch = view.FindViewById<TextView>(Resource.Id.lblPorch);
            TextView lblComment = view.FindViewById<TextView>(Resource.Id.lblComment);

            Util.SetTextFont(true, "font1", lblMain);
            Util.SetTextFont(lblPorch, lblComment);

            // Housing and Apartment are added only when non-empty; for example CityAlias "A",
            // Street "B", Home "5", Housing "2" and no Apartment give "A, B, 5 к2".
            lblMain.Text = item.CityAlias + ", " + item.Street + ", " + item.Home + (!string.IsNullOrEmpty(item.Housing) ? " к" + item.Housing : string.Empty) + (!string.IsNullOrEmpty(item.Apartment) ? ", " + item.Apartment : string.Empty);

            // The porch line is shown when at least one of the three fields has text, and each
            // present field is appended in the order entrance, floor, doorphone.
            if (!string.IsNullOrEmpty(item.Entrance) || !string.IsNullOrEmpty(item.Floor) || !string.IsNullOrEmpty(item.Doorphone))
            {
                lblPorch.Visibility = ViewStates.Visible;
                lblPorch.Text = (!string.IsNullOrEmpty(item.Entrance) ? "Подъезд: " + item.Entrance : string.Empty) +
                    (!string.IsNullOrEmpty(item.Floor) ? " / Этаж: " + item.Floor : string.Empty) +
                    (!string.IsNullOrEmpty(item.Doorphone) ? " / Домофон: " + item.Doorphone : string.Empty);
            }
            else
                lblPorch.Visibility = ViewStates.Gone;

            // Rows without a comment collapse the comment line with Gone, so it takes no space.
            if (!string.IsNullOrEmpty(item.Comment))
            {
                lblComment.Visibility = ViewStates.Visible;
                lblComment.Text = !string.IsNullOrEmpty(item.Comment) ? item.Comment : string.Empty;
            }
            else
                lblComment.Visibility = ViewStates.Gone;

            var viewTopCell = view.FindViewById<TextView>(Resource.Id.viewTopCell);
            // Depends on items.Count, so only the current last row shows viewTopCell.
            viewTopCell.SetVisible(position == items.Count - 1);
            var viewWhiteCell = view.FindViewById<TextView>(Resource.Id.viewWhiteCell);
            // Every row except the first shows viewWhiteCell.
            viewWhiteCell.SetVisible(position > 0);

            return view;
        }

    }

}
