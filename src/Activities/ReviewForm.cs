/*
 * Displays a title and description taken from the paramTitle and paramDescription intent extras,
 * with a close button that finishes the form. Nothing is loaded or returned beyond what the caller
 * passes in.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace DeliveryMobile
{
    [Activity(Label = "Отзыв", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ReviewForm : Activity
    {
        #region Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ReviewForm);
            Util.UtilContext = this;

            var lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            var lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);
            Util.SetTextFont("font1", 16, true, lblTitle);
            Util.SetTextFont(15, lblDescription);
            Overload.SetText(lblTitle, Intent.GetStringExtra("paramTitle"));
            Overload.SetText(lblDescription, Intent.GetStringExtra("paramDescription"));
            FindViewById<ImageButton>(Resource.Id.btnClose).Click += (sender, e) => Finish();
        }

        #endregion
    }
}
