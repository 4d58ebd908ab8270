/*
 * Builds the pages of a ViewPager from a list of MarketingAction items. Each page is inflated from
 * list_cell_action, with the item id stored as a string tag on the clickable text view and the
 * layout. The photo view is sized to the page and filled from a locally cached small image through
 * GroupListCell.LoadImage, or cleared when there is no image. A tap on a page's text view parses
 * the tag back into a Guid and raises OnItemClick. Each page takes the fraction of the pager's
 * width given by scale.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Square.Picasso;

namespace DeliveryMobile
{
    public class ActionPageAdapter : PagerAdapter
    {
        readonly Context context;
        readonly List<MarketingAction> actionList;
        public delegate void eOnItemClick(Guid id);
        public event eOnItemClick OnItemClick;
        public int ViewPhotoWidth { get; }
        public int ViewPhotoHeight { get; }
        /// <summary>
        /// Fraction of the ViewPager width each page occupies, returned by GetPageWidth; for
        /// example 0.8 makes a page 80% as wide as the pager, so part of the next page shows.
        /// </summary>
        readonly float scale;

        public ActionPageAdapter(Context context, List<MarketingAction> actionList, int viewPhotoWidth, int viewPhotoHeight, float scale)
        {
            this.context = context;
            this.actionList = actionList;
            this.ViewPhotoWidth = viewPhotoWidth;
            this.ViewPhotoHeight = viewPhotoHeight;
            this.scale = scale;
        }

        public override int Count
        {
            get
            {
                // A null list is treated as empty, so the pager shows zero pages instead of
                // failing.
                if (actionList == null)
                    return 0;
                return actionList.Count;
            }
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            // A position past the end returns null and adds nothing to the container.
            if (actionList == null || actionList.Count <= position)
                return null;

            MarketingAction item = actionList[position];

            var view = LayoutInflater.From(context).Inflate(Resource.Layout.list_cell_action, container, false);

            TextView textView = view.FindViewById<TextView>(Resource.Id.textView);
            // OnClick turns this tag back into a Guid, so it must stay the id's string form.
            textView.Tag = item.Id.ToString();
            LinearLayout layout = view.FindViewById<LinearLayout>(Resource.Id.Layout);
            layout.Tag = item.Id.ToString();
            TextView lblName = view.FindViewById<TextView>(Resource.Id.lblName);
            Util.SetTextFont(lblName);
            lblName.Text = item.Name;
            ImageView imgPhoto = view.FindViewById<ImageView>(Resource.Id.imgPhoto);
            imgPhoto.Tag = item.SmallImageId.ToString();
            // Width fills the page and height is fixed to ViewPhotoHeight pixels, so every page
            // photo has the same height.
            imgPhoto.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewPhotoHeight);
            imgPhoto.RequestLayout();

            // Removing before adding keeps exactly one OnClick handler on this view.
            textView.Click -= OnClick;
            textView.Click += OnClick;

            // A photo is shown only when the item flags an image and the cached file exists;
            // otherwise the view is cleared. The radius 15 and "all" round every corner.
            if (item.IsImageExist)
            {
                string fileName = DatabaseHelper.GetPhotoFileName(item.Id, item.SmallImageId, 0);
                if (DatabaseHelper.CheckPhoto(fileName))
                {
                    GroupListCell.LoadImage(imgPhoto, fileName, ViewPhotoWidth, ViewPhotoHeight, 15, "all");
                }
                else
                    imgPhoto.SetImageBitmap(null);
            }
            else
                imgPhoto.SetImageBitmap(null);

            // The returned view is the page key, which IsViewFromObject matches by reference.
            container.JavaCast<ViewPager>().AddView(view);
            return view;
        }

        //Remove an item.
        [Obsolete]
        public override void DestroyItem(View container, int position, Java.Lang.Object @object)
        {
            container.JavaCast<ViewPager>().RemoveView(@object as View);
        }

        //Note: if we don't override this method, the scaling will not work.
        public override float GetPageWidth(int position)
        {
            return scale;
        }

        //This method's conpairison is necessary, if we don't the items wont appear on the screen.
        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return view == @object;
        }

        /// <summary>
        /// Reloads a page photo once its file may exist; a missing file shows the action_noimage
        /// placeholder rather than a blank image.
        /// </summary>
        public static void ReloadImage(ImageView imgPhoto, string fileName, int viewPhotoWidth, int viewPhotoHeight)
        {
            if (DatabaseHelper.CheckPhoto(fileName))
            {
                GroupListCell.LoadImage(imgPhoto, fileName, viewPhotoWidth, viewPhotoHeight, 15, "all");
            }
            else
                imgPhoto.SetImageResource(Resource.Drawable.action_noimage);
        }

        void OnClick(object sender, EventArgs e)
        {
            // The sender is the page's text view, whose tag InstantiateItem set to the item id.
            OnItemClick?.Invoke(new Guid(((Android.Views.View)sender).Tag.ToString()));
        }
    }
}
