/*
 * List adapter for messages. It inflates list_cell_message rows, or reuses recycled ones, and
 * fills in title, body and date. Taps and long taps are turned into the message's Guid through the
 * position stored on the row view. It holds the caller's list itself rather than a copy.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class MessageListAdapter : BaseAdapter<Message>
    {
        #region Events

        public delegate void eOnItemClick(Guid id);
        public event eOnItemClick OnItemClick;
        public event eOnItemClick OnLongItemClick;

        #endregion
        #region Fields

        private readonly List<Message> items;
        private readonly Activity context;

        #endregion
        #region Methods

        public MessageListAdapter(Activity context, List<Message> items) : base()
        {
            this.context = context;
            this.items = items;
        }

        /// <summary>
        /// The item id is simply the row position.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override Message this[int position] => items[position];

        public override int Count => items.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.list_cell_message, null);
                Util.SetTextFont(true, "font1", view.FindViewById<TextView>(Resource.Id.lblTitle));
                Util.SetTextFont(view.FindViewById<TextView>(Resource.Id.lblText), view.FindViewById<TextView>(Resource.Id.lblDate));
                // Handlers are attached only when a row is first inflated. Recycled rows keep
                // them, so the item is looked up from the view at click time instead of capturing
                // position.
                view.Click += (sender, e) => OnItemClick?.Invoke(ItemId(sender));
                view.LongClick += (sender, e) => OnLongItemClick?.Invoke(ItemId(sender));
            }

            Message item = items[position];
            // The current position is stored on every bind, so a recycled row reports its new
            // item.
            Overload.SetIdentity(view, position);
            Overload.SetText(view.FindViewById<TextView>(Resource.Id.lblTitle), item.Title);
            Overload.SetText(view.FindViewById<TextView>(Resource.Id.lblText), item.Body);
            // Day.month.year with 24-hour time.
            Overload.SetText(view.FindViewById<TextView>(Resource.Id.lblDate), item.Date.ToString("dd.MM.yyyy HH:mm"));

            return view;
        }

        private Guid ItemId(object view)
        {
            // Reads back the position stored by SetIdentity and returns that message's id.
            return items[Convert.ToInt16(Overload.GetIdentity(view as View))].Id;
        }

        #endregion
    }
}
