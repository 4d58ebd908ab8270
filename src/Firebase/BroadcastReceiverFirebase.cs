/*
 * Receives the raw push broadcast, rebuilds a Message from its extras through
 * MyFirebaseMessagingService.GetMessageExtras, stores it and raises the app's message update
 * event. GoAsync keeps the broadcast alive past OnReceive. SaveMessage calls Finish in finally,
 * including for null extras and save errors. Errors are reported instead of rethrown.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;

using Firebase.Messaging;

namespace DeliveryMobile
{
    [BroadcastReceiver(Exported = true, Permission = "com.google.android.c2dm.permission.SEND"), IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class BroadcastReceiverFirebase : BroadcastReceiver
    {

        #region Methods: Public

        public override void OnReceive(Context context, Intent intent)
        {
            this.SaveMessage(intent.Extras, this.GoAsync());
        }

        #endregion
        #region Methods: Private

        private async void SaveMessage(Bundle extras, PendingResult pendingResult)
        {
            try
            {
                if (extras == null) { return; }
                var message = MyFirebaseMessagingService.GetMessageExtras(extras);
                if (message != null)
                {
                    await DatabaseHelper.AddMessageAsync(message);
                    AppDelegate.Sender?.RaiseEventMessageUpdate();
                }
            }
            catch (Exception exception)
            {
                ApiDeliveryWorker.SendError("Ошибка сохранения push-уведомления", new[] { "SaveMessage", exception.Message });
            }
            finally
            {
                pendingResult.Finish();
            }
        }

        #endregion

    }

}
