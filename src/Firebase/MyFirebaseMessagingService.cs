/*
 * Handles incoming push messages that carry a notification block. An auth confirmation code is
 * passed to the app through an event. Anything else becomes a system notification whose tap opens
 * TabHostForm with the message fields as string extras. Data values override the notification's
 * title and body, and other missing fields become empty strings. GetMessageExtras reverses this
 * for the broadcast receiver, rebuilding a Message with news type and the current time as
 * defaults. Failures are reported together with every data key and value.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;

using Firebase.Messaging;

using Newtonsoft.Json;


namespace DeliveryMobile
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {

        #region Methods: Public

        // Forwards a refreshed token to FirebaseShared.UpdatePushToken, skipped when no messaging
        // instance exists.
        public override async void OnNewToken(string token)
        {
            base.OnNewToken(token);
            if (FirebaseMessaging.Instance == null) { return; }
            await FirebaseShared.UpdatePushToken(this.ApplicationContext);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            SendNotification(message);
        }

        #endregion
        #region Methods: Private

        private void SendNotification(RemoteMessage message)
        {
            try
            {
                // Data-only messages without a notification block are dropped here.
                if ((message == null) || (message.GetNotification() == null)) { return; }
                String type = String.Empty;
                // TryGetValue leaves the out value null when the key is absent; the empty string
                // fallback keeps the ToLower call below from failing.
                if (!message.Data.TryGetValue("type", out type) || String.IsNullOrEmpty(type)) { type = String.Empty; }
                // Matched case-insensitively. Without a code the message is dropped, and either
                // way no notification is shown.
                if (type.ToLower() == "authconfirm")
                {
                    String smsCode = String.Empty;
                    if (!message.Data.TryGetValue("code", out smsCode) || String.IsNullOrEmpty(smsCode)) { return; }
                    AppDelegate.Sender?.RaiseEventReceiveAuthConfirmCode(smsCode);
                    return;
                }
                String title = String.Empty;
                if (!message.Data.TryGetValue("title", out title) || String.IsNullOrEmpty(title)) { title = message.GetNotification().Title; }
                String body = String.Empty;
                if (!message.Data.TryGetValue("body", out body) || String.IsNullOrEmpty(body)) { body = message.GetNotification().Body; }
                String date = String.Empty;
                if (!message.Data.TryGetValue("date", out date) || String.IsNullOrEmpty(date)) { date = String.Empty; }
                String orderId = String.Empty;
                if (!message.Data.TryGetValue("orderId", out orderId) || String.IsNullOrEmpty(orderId)) { orderId = String.Empty; }
                String id = String.Empty;
                if (!message.Data.TryGetValue("id", out id) || String.IsNullOrEmpty(id)) { id = String.Empty; }
                String orderState = String.Empty;
                if (!message.Data.TryGetValue("orderState", out orderState) || String.IsNullOrEmpty(orderState)) { orderState = String.Empty; }
                String orderStatus = String.Empty;
                if (!message.Data.TryGetValue("orderStatus", out orderStatus) || String.IsNullOrEmpty(orderStatus)) { orderStatus = String.Empty; }
                String url = String.Empty;
                if (!message.Data.TryGetValue("url", out url) || String.IsNullOrEmpty(url)) { url = String.Empty; }
                // The tag serves as the PendingIntent request code and the notification tag. Since
                // the id is always 0, a second message with the same tag replaces both the shown
                // notification and, through UpdateCurrent, the stored extras. A null tag uses
                // request code 0.
                String tag = message.GetNotification().Tag;
                // SingleTop with ClearTop reuses a running TabHostForm, which receives these
                // extras through OnNewIntent instead of a fresh launch.
                var intent = new Intent(this, typeof(TabHostForm))
                    .AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop)
                    .PutExtra("title", title)
                    .PutExtra("body", body)
                    .PutExtra("date", date)
                    .PutExtra("type", type)
                    .PutExtra("orderId", orderId)
                    .PutExtra("id", id)
                    .PutExtra("orderState", orderState)
                    .PutExtra("orderStatus", orderStatus)
                    .PutExtra("url", url);
                // Android 12 (S) and later require an explicit mutability flag on every
                // PendingIntent.
                PendingIntentFlags pendingFlags = (Build.VERSION.SdkInt >= BuildVersionCodes.S) ? (PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable) : PendingIntentFlags.UpdateCurrent;
                PendingIntent pendingIntent = PendingIntent.GetActivity(this, tag?.GetHashCode() ?? 0, intent, pendingFlags);
                // Android 8 (O) and later need a channel; recreating an existing channel with the
                // same id only updates it.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    String channelId = "default";
                    var channel = new NotificationChannel(channelId, "Уведомления", NotificationImportance.Default);
                    Android.App.NotificationManager manager = Android.App.NotificationManager.FromContext(this);
                    manager.CreateNotificationChannel(channel);
                    Android.App.Notification.Builder notificationBuilder = new Android.App.Notification.Builder(this, channelId);
                    notificationBuilder.SetSmallIcon(Resource.Drawable.ic_stat_);
                    notificationBuilder.SetContentTitle(title);
                    notificationBuilder.SetContentText(body);
                    notificationBuilder.SetAutoCancel(true);
                    notificationBuilder.SetContentIntent(pendingIntent);
                    // A named icon from the payload is looked up as a mipmap resource and replaces
                    // the default small icon.
                    if (!String.IsNullOrEmpty(message.GetNotification().Icon))
                    {
                        notificationBuilder.SetSmallIcon(Resources.GetIdentifier(message.GetNotification().Icon, "mipmap", PackageName));
                    }
                    manager.Notify(tag, 0, notificationBuilder.Build());
                }
                else
                {
                    // Before channels existed, the builder is created without a channel and can
                    // carry the default sound.
                    var notificationBuilder = GetNotificationBuilderObsolete(message);
                    notificationBuilder.SetSmallIcon(Resource.Drawable.ic_stat_);
                    notificationBuilder.SetContentTitle(title);
                    notificationBuilder.SetContentText(body);
                    notificationBuilder.SetAutoCancel(true);
                    notificationBuilder.SetContentIntent(pendingIntent);
                    if (!String.IsNullOrEmpty(message.GetNotification().Icon))
                    {
                        notificationBuilder.SetSmallIcon(Resources.GetIdentifier(message.GetNotification().Icon, "mipmap", PackageName));
                    }
                    Android.App.NotificationManager manager = Android.App.NotificationManager.FromContext(this);
                    manager.Notify(tag, 0, notificationBuilder.Build());
                }
            }
            catch (Exception exception)
            {
                // Builds one "key: value" line per data entry joined by newlines. For example,
                // data {type: order, id: x} gives "type: order\nid: x".
                String dataErrorInfo = String.Empty;
                int? dataCount = message?.Data?.Keys?.Count();
                if (dataCount > 0)
                {
                    for (int index = 0; index < message.Data.Keys.Count; index++)
                    {
                        dataErrorInfo += String.Format("{0}{1}: {2}", ((UtilShared.IsNotNull(dataErrorInfo)) ? "\n" : ""), message.Data.Keys.ToList()[index], message.Data.Values.ToList()[index]);
                    }
                }
                ApiDeliveryWorker.SendError("Ошибка обработки push-уведомления", new[] { "SendNotification", dataErrorInfo, exception.Message });
            }
        }

        // Sets the system default notification sound only when the payload's sound is "default",
        // ignoring case; any other sound name is ignored.
        [Obsolete]
        private Notification.Builder GetNotificationBuilderObsolete(RemoteMessage message)
        {
            Notification.Builder builder = new Notification.Builder(this);
            if (!String.IsNullOrEmpty(message.GetNotification().Sound) && (message.GetNotification().Sound.ToLower() == "default".ToLower()))
            {
                builder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
            }
            return builder;
        }

        // Starts from news type and the current time, then overrides them with extras that parse.
        // An unparseable date, orderId or id keeps the default, and OrderState falls back to the
        // enum default. For example, orderId "abc" leaves OrderId unset, and a missing type stays
        // "news".
        public static Message GetMessageExtras(Bundle extras)
        {
            if (extras == null) { return null; }
            var message = new Message()
            {
                Type = "news",
                Date = DateTime.Now,
                Title = extras.GetString("title"),
                Body = extras.GetString("body"),
                OrderState = Enum.TryParse(extras.GetString("orderState"), out ApiDeliveryWorker.State orderState) ? orderState : default,
                OrderStatus = extras.GetString("orderStatus"),
                Url = extras.GetString("url")
            };
            String type = extras.GetString("type");
            if (UtilShared.IsNotNull(type)) { message.Type = type; }
            String date = extras.GetString("date");
            if (UtilShared.IsNotNull(date) && DateTime.TryParse(date, out DateTime dateParse)) { message.Date = dateParse; }
            String orderId = extras.GetString("orderId");
            if (UtilShared.IsNotNull(orderId) && Guid.TryParse(orderId, out Guid orderIdParse)) { message.OrderId = orderIdParse; }
            String id = extras.GetString("id");
            if (UtilShared.IsNotNull(id) && Guid.TryParse(id, out Guid idParse)) { message.Id = idParse; }
            return message;
        }

        #endregion

    }
}
