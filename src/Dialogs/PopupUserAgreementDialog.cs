/*
 * Shows a centered dialog with a bold title, a message and one accept button whose label is
 * upper-cased. Tapping the button dismisses the dialog and then raises OnAccept. A touch outside
 * the dialog closes it without raising OnAccept.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class PopupUserAgreementDialog : DialogFragment
    {
        string title;
        string message;
        string accept;
        public delegate void eOnAccept();
        public event eOnAccept OnAccept;

        /// <summary>
        /// accept must not be null, because OnCreateView calls ToUpper on it.
        /// </summary>
        public PopupUserAgreementDialog(string title, string message, string accept)
        {
            this.title = title;
            this.message = message;
            this.accept = accept;
        }

        public void Show(Activity context)
        {
            Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.dialog_popup_user_agreement, container, false);

            var lblTitle = view.FindViewById<TextView>(Resource.Id.lblTitle);
            var lblText = view.FindViewById<TextView>(Resource.Id.lblText);
            var btnOk = view.FindViewById<Button>(Resource.Id.btnOk);

            Util.SetTextFontBold(lblTitle);
            Util.SetTextFont(lblText, btnOk);

            lblTitle.Text = title;
            lblText.Text = message;
            btnOk.Text = accept.ToUpper();

            btnOk.Click += (sender, e) =>
            {
                Dismiss();
                // With no subscriber, accepting only closes the dialog.
                OnAccept?.Invoke();
            };

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Comes before base.OnActivityCreated, which sets the dialog content, so the no-title
            // feature can still be requested.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.Window.SetGravity(GravityFlags.Center);
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent));
            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Applied after the dialog is shown in base.OnStart; both dimensions wrap the content,
            // leaving the dialog centered at its natural size.
            Dialog.Window.SetLayout(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        }
    }
}
