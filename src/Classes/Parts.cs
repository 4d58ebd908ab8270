/*
 * Independent app services that share no state. The Firebase push token is sent to the delivery
 * API, analytics events are written to the Android log, and the maps key is held once Maps.Init
 * has set it (null before). A Picasso transformation gives images rounded corners, and a
 * window-insets listener reports the bottom system-bar inset to subscribers.
 */
using System;
using System.Threading.Tasks;

using Android.Content;
using Android.Graphics;
using Android.Util;

namespace DeliveryMobile
{
    #region FirebaseShared

    public static class FirebaseShared
    {
        public static async Task UpdatePushToken(Context context)
        {
            var token = await FirebaseHelper.GetTokenAsync();
            // A null, empty or whitespace token ends the call without contacting the API.
            if (UtilShared.IsNull(token)) return;
            // The customer id goes with the token only while the bonus system is active; otherwise
            // null is sent in its place.
            await ApiDeliveryWorker.Delivery.ApiDelivery.UpdatePushTokenAsync(token, AppSettings.OwnerPhone, AppSettings.BonusSystem.IsActive ? AppSettings.BonusSystem.CustomerId : null);
        }
    }

    #endregion
    #region Metrica

    public static class Metrica
    {
        const string Tag = "Metrica";

        /// <summary>
        /// Events are only logged under the Metrica tag; nothing else is done with them.
        /// </summary>
        public static void Init(Context context) => Log.Info(Tag, "Init " + context?.PackageName);
        public static void EventStartApp() => Log.Info(Tag, "StartApp");
        public static void EventInitApp() => Log.Info(Tag, "InitApp");
        public static void EventLoginUser(string phone) => Log.Info(Tag, "LoginUser " + phone);
        public static void EventGroupSelect(string phone, string name, string code) => Log.Info(Tag, string.Format("GroupSelect {0} {1} {2}", phone, name, code));
    }

    #endregion
    #region Maps

    public static class Maps
    {
        public static string ApiKey { get; private set; }

        public static void Init(string key) => ApiKey = key;
    }

    #endregion
    #region RoundTransform

    public class RoundTransform : Java.Lang.Object, Square.Picasso.ITransformation
    {
        readonly float radius;
        readonly string roundType;

        public RoundTransform(float radius, string roundType)
        {
            this.radius = radius;
            this.roundType = roundType;
        }

        /// <summary>
        /// Picasso caches transformed images under this key, so it has to change whenever the
        /// output would. Example: radius 8 with type "top" gives round_8_top.
        /// </summary>
        public string Key => string.Format("round_{0}_{1}", radius, roundType);

        public Bitmap Transform(Bitmap source)
        {
            // скругленный прямоугольник, залитый исходным изображением
            var output = Bitmap.CreateBitmap(source.Width, source.Height, Bitmap.Config.Argb8888);
            var paint = new Paint { AntiAlias = true };
            // With a shader the size of the output and Clamp tiling, the source is painted exactly
            // once across the rounded rectangle, and the corners outside it stay transparent.
            paint.SetShader(new BitmapShader(source, Shader.TileMode.Clamp, Shader.TileMode.Clamp));
            new Canvas(output).DrawRoundRect(new RectF(0, 0, source.Width, source.Height), radius, radius, paint);
            // Picasso requires recycling the source when a new bitmap is returned; the source must
            // not be used after this.
            source.Recycle();
            return output;
        }
    }

    #endregion
}

namespace DeliveryMobile.Fragment
{
    public class SimpleOnApplyWindowInsetsListener : Java.Lang.Object, AndroidX.Core.View.IOnApplyWindowInsetsListener
    {
        public event Action<int> OnUpdate;

        public AndroidX.Core.View.WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, AndroidX.Core.View.WindowInsetsCompat insets)
        {
            // Passes subscribers the bottom system-bar inset in pixels, for example the navigation
            // bar height. The insets are returned unchanged, so child views still receive them.
            OnUpdate?.Invoke(insets.GetInsets(AndroidX.Core.View.WindowInsetsCompat.Type.SystemBars()).Bottom);
            return insets;
        }
    }
}
