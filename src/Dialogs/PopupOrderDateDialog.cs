/*
 * A modal date picker hosted in a DialogFragment. The caller passes button captions and an initial
 * date-time to the constructor, may set MinDate and MaxDate, subscribes to OnOk or OnClear, and
 * then calls Show. OnCreateView inflates the layout, applies the limits and wires the three
 * buttons. Every button dismisses the dialog, with OK and Clear raising their event first. The
 * other overrides set the theme, drop the title, make the window background transparent and size
 * the window to its content.
 */
using System;

using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class PopupOrderDateDialog : DialogFragment
    {
        public delegate void eOnOk(System.DateTime dateTime);

        public delegate void eOnClear();

        public event eOnOk OnOk;

        public event eOnClear OnClear;

        string cancelText;
        string clearText;
        /// <summary>
        /// MinValue and MaxValue mean no limit, and only values moved off these defaults are passed
        /// to the picker. Set them before Show, because they are read when the view is built.
        /// </summary>
        System.DateTime minDate = System.DateTime.MinValue;
        System.DateTime maxDate = System.DateTime.MaxValue;
        System.DateTime dateTime;

        public System.DateTime MinDate
        {
            get { return minDate; }
            set { minDate = value; }
        }
        public System.DateTime MaxDate
        {
            get { return maxDate; }
            set { maxDate = value; }
        }

        /// <summary>
        /// cancelText must be non-null, because OnCreateView upper-cases it without a null check.
        /// clearText may be null.
        /// </summary>
        public PopupOrderDateDialog(string cancelText, string clearText, System.DateTime dateTime)
        {
            this.cancelText = cancelText;
            this.clearText = clearText;
            this.dateTime = dateTime;
        }

        public void Show(Activity context)
        {
            Show(context.FragmentManager.BeginTransaction(), string.Empty);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var rootView = inflater.Inflate(Resource.Layout.PopupOrderDateDialog, container, false);
            var datePicker = rootView.FindViewById<DatePicker>(Resource.Id.popup_orderdate_dialog_datepicker);
            var cancelButton = rootView.FindViewById<Button>(Resource.Id.popup_orderdate_dialog_button_cancel);
            var okButton = rootView.FindViewById<Button>(Resource.Id.popup_orderdate_dialog_button_ok);
            var clearButton = rootView.FindViewById<Button>(Resource.Id.popup_orderdate_dialog_button_clear);

            // Visibility is decided once, when the view is built. OnClear must therefore already
            // have a subscriber when the dialog is shown, or Clear stays hidden even if a handler
            // is attached later.
            Overload.SetVisible(clearButton, UtilShared.IsNotNull(clearText) && OnClear != null, true);

            Util.SetTextFont(okButton, cancelButton, clearButton);

            cancelButton.Text = cancelText.ToUpper();
            clearButton.Text = clearText?.ToUpper();

            datePicker.DateTime = dateTime;
            if (minDate > System.DateTime.MinValue)
            {
                // DatePicker limits are milliseconds since the Unix epoch. They are computed as
                // the TimeSpan from DateTime.UnixEpoch, and Convert.ToInt64 rounds the resulting
                // double.
                datePicker.MinDate = System.Convert.ToInt64((minDate - System.DateTime.UnixEpoch).TotalMilliseconds);
            }
            if (maxDate < System.DateTime.MaxValue)
            {
                datePicker.MaxDate = System.Convert.ToInt64((maxDate - System.DateTime.UnixEpoch).TotalMilliseconds);
            }

            okButton.Click += (sender, e) =>
            {
                // Only the day comes from the picker, while hour and minute are copied from the
                // constructor's dateTime. For example, an original time of 14:35 and a newly
                // picked day give that day at 14:35, with seconds dropped.
                OnOk?.Invoke(datePicker.DateTime.Date.AddHours(dateTime.Hour).AddMinutes(dateTime.Minute));
                Dismiss();
            };

            cancelButton.Click += (sender, e) =>
            {
                Dismiss();
            };

            clearButton.Click += (sender, e) =>
            {
                OnClear?.Invoke();
                Dismiss();
            };

            return rootView;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // The title feature is requested before base.OnActivityCreated, which puts the
            // inflated view into the dialog. Android rejects RequestFeature once content has been
            // added.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
            // This runs after base.OnStart has shown the dialog, replacing the window size from
            // the theme with wrap-content in both directions.
            Dialog.Window.SetLayout(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // SetStyle has to run in OnCreate, before the Dialog object exists, or the theme is
            // not applied to it.
            SetStyle(DialogFragmentStyle.Normal, Resource.Style.Theme_ModalProductDialog);
        }
    }
}
