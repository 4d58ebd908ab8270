/*
 * A modal 24-hour time picker hosted in a DialogFragment, used the same way as
 * PopupOrderDateDialog. The caller passes captions and a date-time to the constructor, attaches
 * OnOk or OnClear, and calls Show. OnCreateView seeds the picker from a rounded copy of the
 * date-time and wires the three buttons, each of which dismisses the dialog. The window overrides
 * mirror the date dialog but reach Dialog and Window through null-conditional calls.
 * TimeChangedListener, declared alongside, turns TimePicker's Java callback into a .NET event.
 */
using System;

using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace DeliveryMobile
{
    public class PopupOrderTimeDialog : DialogFragment
    {
            public delegate void eOnOk(System.DateTime dateTime);

            public delegate void eOnClear();

            public event eOnOk OnOk;

            public event eOnClear OnClear;

            string cancelText;
            string clearText;
            System.DateTime dateTime;

            public PopupOrderTimeDialog(string cancelText, string clearText, System.DateTime dateTime)
            {
                this.cancelText = cancelText;
                this.clearText = clearText;
                this.dateTime = dateTime;
            }

            public void Show(Activity context)
            {
                // If context or its FragmentManager is null, the null-conditional chain passes a
                // null transaction to Show instead of throwing at this line.
                Show(context?.FragmentManager?.BeginTransaction(), string.Empty);
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                base.OnCreateView(inflater, container, savedInstanceState);

                var rootView = inflater.Inflate(Resource.Layout.PopupOrderTimeDialog, container, false);
                var timePicker = rootView.FindViewById<TimePicker>(Resource.Id.popup_ordertime_dialog_timepicker);
                var cancelButton = rootView.FindViewById<Button>(Resource.Id.popup_ordertime_dialog_button_cancel);
                var okButton = rootView.FindViewById<Button>(Resource.Id.popup_ordertime_dialog_button_ok);
                var clearButton = rootView.FindViewById<Button>(Resource.Id.popup_ordertime_dialog_button_clear);

                // Visibility is decided once, here, so OnClear needs a subscriber before Show for
                // the Clear button to appear.
                Overload.SetVisible(clearButton, UtilShared.IsNotNull(clearText) && OnClear != null, true);

                // This shows hours 0–23 instead of an AM/PM clock.
                timePicker.SetIs24HourView(Java.Lang.Boolean.True);

                Util.SetTextFont(okButton, cancelButton, clearButton);

                cancelButton.Text = cancelText.ToUpper();
                clearButton.Text = clearText?.ToUpper();
                // The picker starts at UtilShared.RoundTo5Minute(dateTime) rather than at dateTime
                // itself, so its initial hour and minute can differ from the stored value.
                var roundDateTime = UtilShared.RoundTo5Minute(dateTime);
                timePicker.CurrentHour = Integer.ValueOf(roundDateTime.Hour);
                timePicker.CurrentMinute = Integer.ValueOf(roundDateTime.Minute);

                okButton.Click += (sender, e) =>
                {
                    // The date comes from the constructor's dateTime, and hour and minute come
                    // from the picker. For example, a stored time of 23:10 with the picker moved
                    // to 09:45 gives 09:45 on that same day. CurrentHour and CurrentMinute are
                    // Java Integer objects and are cast to int here.
                    var dt = dateTime.Date.AddHours((int)timePicker.CurrentHour).AddMinutes((int)timePicker.CurrentMinute);
                    OnOk?.Invoke(dt);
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
                // The title feature is requested before base.OnActivityCreated sets the dialog
                // content, as Android requires. Each ?. skips its step when there is no Dialog or
                // Window.
                Dialog?.Window?.RequestFeature(WindowFeatures.NoTitle);
                Dialog?.SetCanceledOnTouchOutside(true);
                Dialog?.Window?.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
                base.OnActivityCreated(savedInstanceState);
            }

            public override void OnStart()
            {
                base.OnStart();
                Dialog?.Window?.SetLayout(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                SetStyle(DialogFragmentStyle.Normal, Resource.Style.Theme_ModalProductDialog);
            }
       }

       /// <summary>
       /// Bridges TimePicker.IOnTimeChangedListener to a .NET event. Deriving from Java.Lang.Object
       /// lets an instance be handed to Java code as the listener.
       /// </summary>
       public class TimeChangedListener : Java.Lang.Object, TimePicker.IOnTimeChangedListener
       { 
            public event eTimeChanged TimeChanged;

            public delegate void eTimeChanged(TimePicker view, int hourOfDay, int minute);

            public void OnTimeChanged(TimePicker view, int hourOfDay, int minute)
            {
                // With no subscriber the callback does nothing. Otherwise every handler receives
                // the picker and the new 24-hour hour and minute.
                TimeChanged?.Invoke(view, hourOfDay, minute);
            }
       }
}
