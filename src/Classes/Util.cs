/*
 * Android helpers built around a fallback context: several methods accept any sender or an
 * optional context and use UtilContext when that isn't a Context, and UtilContext in turn falls
 * back to the application context. On that base sit colour parsing and brightness, font and size
 * settings for groups of text views, toasts, keyboard and clipboard, network and installer checks,
 * vibration, and dialling one of several phone numbers. A locked in-memory dictionary passes
 * string values between screens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace DeliveryMobile
{
    public static class Util
    {
        #region Контекст

        static Context utilContext;
        /// <summary>
        /// Reads fall back to Application.Context while nothing has been assigned; assigning null
        /// restores that fallback.
        /// </summary>
        public static Context UtilContext { get => utilContext ?? Application.Context; set => utilContext = value; }

        /// <summary>
        /// Lets callers pass whatever sender they hold; anything that isn't a Context, including
        /// null, gives UtilContext.
        /// </summary>
        static Context ToContext(object sender) => sender as Context ?? UtilContext;

        #endregion

        #region Цвета

        public static Color ColorFromHex(string hex)
        {
            string s = (hex ?? string.Empty).TrimStart('#');
            // Six hex digits get an opaque alpha prefix, and eight are taken as AARRGGBB. Example:
            // "#336699" becomes ff336699, while "#80336699" stays half transparent.
            if (s.Length == 6) s = "ff" + s;
            // A null, empty or unparsable string gives opaque black.
            uint argb = uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v) ? v : 0xff000000;
            // The unchecked cast keeps the bit pattern, so colours with alpha 0x80 or more become
            // negative ints, which is how Android stores ARGB values.
            return new Color(unchecked((int)argb));
        }

        /// <summary>
        /// Weighted brightness scaled to 0..1, with alpha ignored; above 0.5 counts as light.
        /// Example: yellow (255,255,0) gives 0.886 and is light; pure blue gives 0.114 and is dark.
        /// </summary>
        public static bool IsLight(Color color) => (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255 > 0.5;

        public static void SetTextColor(Color color, params TextView[] views)
        {
            foreach (var view in views) view?.SetTextColor(color);
        }

        public static int ResourceCheckButtonOn => Resource.Drawable.check_button_on;
        public static int ResourceCheckButtonOff => Resource.Drawable.check_button_off;

        #endregion

        #region Шрифты

        const string FontDefault = "sans-serif";

        static void SetFont(string font, float size, bool isBold, TextView[] views)
        {
            var style = isBold ? TypefaceStyle.Bold : TypefaceStyle.Normal;
            foreach (var view in views)
            {
                if (view == null) continue;
                // A size of 0 or less keeps the current text size. Sizes are in sp, so they follow
                // the user's font scale.
                if (size > 0) view.SetTextSize(ComplexUnitType.Sp, size);
                // The style is passed as well as the typeface made with it, so Android synthesises
                // bold when the family has no bold face. A null font means sans-serif.
                view.SetTypeface(Typeface.Create(font ?? FontDefault, style), style);
            }
        }

        /// <summary>
        /// Every overload only fills in defaults for SetFont: no font means sans-serif, size 0
        /// keeps the size, and bold is false except in the SetTextFontBold pair.
        /// </summary>
        public static void SetTextFont(params TextView[] views) => SetFont(null, 0, false, views);
        public static void SetTextFont(bool isBold, params TextView[] views) => SetFont(null, 0, isBold, views);
        public static void SetTextFont(bool isBold, string font, params TextView[] views) => SetFont(font, 0, isBold, views);
        public static void SetTextFont(string font, bool isBold, params TextView[] views) => SetFont(font, 0, isBold, views);
        public static void SetTextFont(float size, params TextView[] views) => SetFont(null, size, false, views);
        public static void SetTextFont(float size, bool isBold, params TextView[] views) => SetFont(null, size, isBold, views);
        public static void SetTextFont(string font, float size, bool isBold, params TextView[] views) => SetFont(font, size, isBold, views);
        public static void SetTextFontBold(params TextView[] views) => SetFont(null, 0, true, views);
        public static void SetTextFontBold(float size, params TextView[] views) => SetFont(null, size, true, views);

        #endregion

        #region Сообщения и клавиатура

        public static void ToastShow(string text, ToastLength length, Context context = null)
        {
            Toast.MakeText(context ?? UtilContext, text, length).Show();
        }

        public static void HideKeyboard(Activity activity)
        {
            var imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            // The window token of the focused view, or of the root view when nothing has focus,
            // tells the input method which window's keyboard to hide.
            imm?.HideSoftInputFromWindow((activity.CurrentFocus ?? activity.Window.DecorView).WindowToken, HideSoftInputFlags.None);
        }

        public static void SetClipboard(string text, Context context)
        {
            var clipboard = (ClipboardManager)ToContext(context).GetSystemService(Context.ClipboardService);
            // A null text is stored as an empty string; "text" is only the clip's label.
            if (clipboard != null) clipboard.PrimaryClip = ClipData.NewPlainText("text", text ?? string.Empty);
        }

        #endregion

        #region Устройство

        public static bool IsOnline(object sender)
        {
            var manager = (ConnectivityManager)ToContext(sender).GetSystemService(Context.ConnectivityService);
            // False when the service or the active network is missing, as well as when that
            // network is not connected.
            return manager?.ActiveNetworkInfo?.IsConnected == true;
        }

        public static AppStoreType GetAppStore(object sender)
        {
            var context = ToContext(sender);
            // Maps the installer package to a store. A sideloaded app (null installer) or any
            // other store gives Undefined.
            return context.PackageManager.GetInstallerPackageName(context.PackageName) switch
            {
                "com.android.vending" => AppStoreType.GooglePlay,
                "com.huawei.appmarket" => AppStoreType.AppGallery,
                "ru.vk.store" => AppStoreType.RuStore,
                _ => AppStoreType.Undefined
            };
        }

        static void Vibrate(Context context, long milliseconds, int amplitude)
        {
            var vibrator = (Vibrator)ToContext(context).GetSystemService(Context.VibratorService);
            // One-shot effect; VibrationEffect needs API 26 or later.
            vibrator?.Vibrate(VibrationEffect.CreateOneShot(milliseconds, amplitude));
        }

        /// <summary>
        /// Light is 20 ms at the device's default strength; heavy is 60 ms at the full amplitude of
        /// 255.
        /// </summary>
        public static void VibrateLight(Context context) => Vibrate(context, 20, VibrationEffect.DefaultAmplitude);
        public static void VibrateHeavy(Context context) => Vibrate(context, 60, 255);

        public static void AnimationScale(View view, int percent)
        {
            if (view == null) return;
            // Percent becomes a scale factor on both axes: 100 is normal size, 95 shrinks to 0.95.
            view.ScaleX = percent / 100f;
            view.ScaleY = percent / 100f;
        }

        #endregion

        #region Телефоны

        public static void OpenPhoneList(IEnumerable<string> phones, IEnumerable<string> originalPhones, Activity activity)
        {
            // Blank and whitespace entries are removed from both lists before any index is used;
            // phoneList is what the user sees.
            var phoneList = phones?.Where(UtilShared.IsNotNull).ToList() ?? new List<string>();
            var originalList = originalPhones?.Where(UtilShared.IsNotNull).ToList() ?? new List<string>();
            void dial(int index)
            {
                // The dialled number comes from originalList when it has that index, else from the
                // shown list. Example: with phones [A, B] and originals [a], index 0 dials a and
                // index 1 dials B.
                string phone = index < originalList.Count ? originalList[index] : phoneList[index];
                // ActionDial only opens the dialer with the number filled in and doesn't place the
                // call, so no call permission is needed.
                activity.StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + phone)));
            }
            // With no number a toast is shown, with one it is dialled directly, and with more a
            // picker hands the chosen index to dial.
            if (phoneList.Count == 0)
            {
                ToastShow("Номер телефона не указан", ToastLength.Short, activity);
                return;
            }
            if (phoneList.Count == 1)
            {
                dial(0);
                return;
            }
            var popup = new PopupMenuListDialog("Позвонить", phoneList, -1);
            popup.OnButtonClick += dial;
            popup.Show(activity);
        }

        #endregion

        #region Передача данных между формами

        /// <summary>
        /// Process-wide and in memory only, so values vanish when the process ends. The lock lets
        /// any thread read and write.
        /// </summary>
        static readonly Dictionary<string, string> sharedValues = new Dictionary<string, string>();

        public static void SetSharedValue(string key, string value)
        {
            // An existing key is overwritten; a null key throws from Dictionary.
            lock (sharedValues) sharedValues[key] = value;
        }

        public static string GetSharedValue(string key)
        {
            // A missing key gives null, the same as a stored null.
            lock (sharedValues) return sharedValues.TryGetValue(key, out string value) ? value : null;
        }

        #endregion
    }
}
