/*
 * Static wrapper over FirebaseMessaging that reads the device push token and changes topic
 * subscriptions.
 */
using Firebase.Messaging;

using System.Threading.Tasks;

using Android.Gms.Extensions;

namespace DeliveryMobile
{
    public static class FirebaseHelper
    {

        #region Methods: Public

        /// <summary>
        /// Returns null instead of throwing when messaging is unavailable or the token request
        /// fails, so callers only need a null check.
        /// </summary>
        public static async Task<string> GetTokenAsync()
        {
            try
            {
                if (FirebaseMessaging.Instance == null) { return null; }
                return (await FirebaseMessaging.Instance.GetToken()).ToString();
            }
            catch
            {
                return null;
            }
        }

        public static void SubscribeToTopic(string topic)
        {
            FirebaseMessaging.Instance.SubscribeToTopic(topic);
        }

        public static void UnsubscribeFromTopic(string topic)
        {
            FirebaseMessaging.Instance.UnsubscribeFromTopic(topic);
        }

        #endregion

    }
}
