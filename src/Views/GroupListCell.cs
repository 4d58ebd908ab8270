/*
 * Shows a group as a card holding a rounded photo and an optional caption, and raises OnItemClick
 * with the group id when the card is tapped. UpdateCell binds a Group: it sizes the card, tags it
 * with the id, and stores the size and rounding in a ViewHolder on the image view so ReloadImage
 * can load the photo again later with the same settings. The static LoadImage, also used by
 * ActionPageAdapter, loads a local file with Picasso, resizes, center-crops and rounds it. Its
 * success and error callbacks set the scale type and background, and can show or hide the caption
 * after UpdateCell has already set it.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Square.Picasso;

namespace DeliveryMobile
{
    public class GroupListCell : LinearLayout
    {
        readonly Activity context;
        public delegate void eOnItemClick(Guid id);
        public event eOnItemClick OnItemClick;

        public GroupListCell(Activity context) : base(context)
        {
            this.context = context;
            // The layout is inflated once here, so UpdateCell can bind the same cell to different
            // groups.
            this.AddView(LayoutInflater.From(context).Inflate(Resource.Layout.list_cell_group, null));
        }

        public void UpdateCell(Group group, int viewPhotoWidth, int viewPhotoHeight, int marginLeft, int marginRight)
        {
            this.SetGravity(GravityFlags.CenterHorizontal);
            var layoutParams = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            this.LayoutParameters = layoutParams;
            this.RequestLayout();

            var layout = FindViewById<RelativeLayout>(Resource.Id.rlParent);
            // The card has the caller's photo size and side margins in pixels; the cell itself
            // wraps around it.
            layoutParams = new LinearLayout.LayoutParams(viewPhotoWidth, viewPhotoHeight);
            layoutParams.SetMargins(marginLeft, 0, marginRight, 0);
            layout.LayoutParameters = layoutParams;
            layout.RequestLayout();
            // vCard_Click parses this tag back into a Guid.
            layout.Tag = group.Id.ToString();

            // Removing before adding keeps a single click handler when the cell is bound again.
            layout.Click -= vCard_Click;
            layout.Click += vCard_Click;

            var lblName = FindViewById<TextView>(Resource.Id.lblName);
            var imgPhoto = FindViewById<ImageView>(Resource.Id.imgPhoto);
            // The image tag holds the size and rounding that ReloadImage reads; round 15 and "all"
            // match the LoadImage call below.
            imgPhoto.Tag = new ViewHolder { id = group.Id, viewPhotoWidth = viewPhotoWidth, viewPhotoHeight = viewPhotoHeight, marginLeft = marginLeft, marginRight = marginRight, round = 15, roundType = "all" };

            bool isPhoto = false; // наличие фото
            if (group.IsImageExist)
            {
                string fileName = DatabaseHelper.GetPhotoFileName(group.Id, group.ImageId, 0);
                if (DatabaseHelper.CheckPhoto(fileName))
                {
                    LoadImage(imgPhoto, fileName, viewPhotoWidth, viewPhotoHeight, 15, "all", lblName);
                    isPhoto = true;
                }
                else
                {
                    // A flagged image whose file is not cached yet shows the logo fitted whole,
                    // and isPhoto stays false so the caption is shown.
                    imgPhoto.SetScaleType(ImageView.ScaleType.FitCenter);
                    imgPhoto.SetImageResource(Resource.Drawable.logo);
                }
            }

            // The caption is hidden only when the config hides group names and the photo file was
            // found. For example, GroupNameHidden true with a cached photo gives isPhoto true, so
            // every test is false and the else branch hides it.
            if (!AppConfig.External.GroupNameHidden || !group.IsImageExist || !isPhoto)
            {
                // надпись под фото, по центру и в самом низу
                var layoutParamsName = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                // Each rule is added by reading the label's current RelativeLayout parameters,
                // changing them and assigning them back, so the label sits at the photo's bottom
                // edge and is centered.
                layoutParamsName.AddRule(LayoutRules.AlignBottom, imgPhoto.Id);
                lblName.LayoutParameters = layoutParamsName;

                layoutParamsName = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                layoutParamsName.AddRule(LayoutRules.CenterHorizontal);
                lblName.LayoutParameters = layoutParamsName;

                // FullWidth stretches the caption across the card and WrapWidth sizes it to its
                // text; any other value keeps the width from the layout.
                if (AppConfig.External.GroupNameMaxWidth.Equals(MaxWidth.FullWidth))
                {
                    layoutParamsName = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                    layoutParamsName.Width = LayoutParams.MatchParent;
                    lblName.LayoutParameters = layoutParamsName;
                }
                else if (AppConfig.External.GroupNameMaxWidth.Equals(MaxWidth.WrapWidth))
                {
                    layoutParamsName = (RelativeLayout.LayoutParams)lblName.LayoutParameters;
                    layoutParamsName.Width = LayoutParams.WrapContent;
                    lblName.LayoutParameters = layoutParamsName;
                }
                lblName.RequestLayout();

                Util.SetTextFont("font1", 11, true, lblName);
                lblName.Gravity = GravityFlags.CenterHorizontal;
                // A null name leaves the caption empty; otherwise the name is upper-cased through
                // UtilShared.ToUpper.
                lblName.Text = group.Name == null ? null : UtilShared.ToUpper(group.Name, true);

                // 10 dp converted to pixels for the corner radius; at density 2.0 this gives 20
                // px.
                float px = 10 * Resources.DisplayMetrics.Density;
                {
                    PaintDrawable shape = new PaintDrawable(AppColor.ListItemCaptionBG);
                    shape.SetCornerRadius(px);

                    lblName.Background = shape;
                }
                lblName.SetVisible(true);
                lblName.RequestLayout();
            }
            else
            {
                lblName.SetHidden(true);
            }
        }

        void vCard_Click(object sender, EventArgs e)
        {
            OnItemClick?.Invoke(new Guid(((View)sender).Tag.ToString()));
        }

        public static void LoadImage(ImageView imageView, string fileName, int width, int height, float round, string roundType, TextView lblName = null)
        {
            // A null image view makes the call do nothing.
            if (imageView == null)
                return;

            // Fallback for a failed load: the logo is fitted on the action_noimage background, and
            // the caption is forced visible so the card still shows a name.
            Action<Java.Lang.Exception> onError = (exception) =>
            {
                imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                imageView.SetBackgroundResource(Resource.Drawable.action_noimage);
                imageView.SetImage(Resource.Drawable.logo);
                lblName?.SetVisible(true);
            };

            try
            {
                // The file is resized to width by height, center-cropped, then rounded by
                // RoundTransform with the given radius and corner type.
                Picasso.Get().Load(new Java.IO.File(fileName)).Resize(width, height).CenterCrop().Transform(new RoundTransform(round, roundType)).Into(imageView,
                    () =>
                    {
                        imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                        imageView.SetBackgroundResource(Android.Resource.Color.Transparent);
                        // On success the caption is visible only when the config does not hide
                        // group names.
                        lblName?.SetVisible(!AppConfig.External.GroupNameHidden);
                    },
                    onError);
            }
            catch
            {
                // An exception thrown while the request is built or started goes to the same
                // fallback, with no exception passed.
                onError(null);
            }
        }

        /// <summary>
        /// Reloads the photo with the size and rounding that UpdateCell stored, for example once
        /// the file has been saved. It returns silently if there is no image view or the cell has
        /// not been bound yet.
        /// </summary>
        public void ReloadImage(string fileName)
        {
            ImageView imgPhoto = FindViewById<ImageView>(Resource.Id.imgPhoto);
            if (imgPhoto == null)
                return;

            ViewHolder viewHolder = (ViewHolder)imgPhoto.Tag;
            if (viewHolder == null)
                return;

            LoadImage(imgPhoto, fileName, viewHolder.viewPhotoWidth, viewHolder.viewPhotoHeight, viewHolder.round, viewHolder.roundType, FindViewById<TextView>(Resource.Id.lblName));
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored as an Android view Tag; UpdateCell
        /// sets it and ReloadImage reads it back.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public Guid id;
            public int viewPhotoWidth;
            public int viewPhotoHeight;
            public int marginLeft;
            public int marginRight;
            public float round;
            public string roundType;
        }
    }

}
