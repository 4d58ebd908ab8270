/*
 * Shows one order's number, status and sum from a serialized History passed in the intent. When a
 * serialized Message with a Url is also passed, it opens a link dialog. The status comes from the
 * orderStatus extra when present, else from the archive record, else it is derived from the
 * orderState integer. Back returns to the hosting ChildActivityGroup when there is one, otherwise
 * the form finishes.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

using Newtonsoft.Json;

namespace DeliveryMobile
{
    [Activity(Label = "Заказ", ScreenOrientation = ScreenOrientation.Portrait)]
    public class HistoryForm : Activity
    {
        #region Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.HistoryForm);
            // Inside an activity group the shared Util context is the group, otherwise it is this
            // form.
            Util.UtilContext = Parent ?? this;

            History history = null;
            Message message = null;
            // A missing extra is passed as an empty string. If parsing the history throws, the
            // message is never parsed, and both stay null.
            try
            {
                history = JsonConvert.DeserializeObject<History>(Intent.GetStringExtra("paramHistory") ?? string.Empty);
                message = JsonConvert.DeserializeObject<Message>(Intent.GetStringExtra("paramMessage") ?? string.Empty);
            }
            catch { }

            // статус из сообщения новее статуса архива
            var state = (ApiDeliveryWorker.State)Intent.GetIntExtra("orderState", 0);
            var status = Intent.GetStringExtra("orderStatus");
            if (UtilShared.IsNull(status))
                status = history?.Status ?? History.GetStatus(state, history?.IsSelfService ?? false);
            // With no number, the header falls back to plain "Заказ".
            var number = history?.Number ?? history?.OrderInfo?.Number;

            var btnBack = FindViewById<Button>(Resource.Id.btnBack);
            var lblNumber = FindViewById<TextView>(Resource.Id.lblNumber);
            var lblStatus = FindViewById<TextView>(Resource.Id.lblStatus);
            var lblSum = FindViewById<TextView>(Resource.Id.lblSum);
            Util.SetTextFont(true, "font1", btnBack);
            Util.SetTextFont(15, lblNumber, lblStatus, lblSum);
            Overload.SetText(btnBack, UtilShared.ToUpper("Заказ"));
            Overload.SetText(lblNumber, UtilShared.IsNull(number) ? "Заказ" : string.Format("Заказ № {0}", number));
            Overload.SetText(lblStatus, string.Format("Статус: {0}", status));
            Overload.SetText(lblSum, string.Format("Сумма: {0}", UtilShared.ToCurrencyStr(history?.Sum ?? 0, true)));
            // The sum is shown only when an archive record exists; otherwise it would read as
            // zero.
            Overload.SetVisible(lblSum, history != null);
            btnBack.Click += (sender, e) => OnBackPressed();

            if (message != null && UtilShared.IsNotNull(message.Url))
                MessageListForm.ShowUrlDialog(Parent ?? this, message);
        }

        public override void OnBackPressed()
        {
            if (Parent is ChildActivityGroup group) group.OnBackPressed();
            else Finish();
        }

        #endregion
    }
}
