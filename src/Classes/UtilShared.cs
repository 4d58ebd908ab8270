/*
 * Platform-independent helpers. String checks treat whitespace as empty, and formatting and JSON
 * serialization live alongside them. Decimals are shown as roubles and cut to a number of
 * decimals, and times are rounded to minute steps. Store update settings are looked up in
 * AppConfig.External by store type.
 */
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    public static class UtilShared
    {
        #region Строки

        public static bool IsNull(string text) => string.IsNullOrWhiteSpace(text);
        public static bool IsNotNull(string text) => !string.IsNullOrWhiteSpace(text);

        /// <summary>
        /// Uses the current culture, so results can differ between locales; a null text stays null.
        /// </summary>
        public static string ToUpper(string text, bool isTrim = false) => (isTrim ? text?.Trim() : text)?.ToUpper(CultureInfo.CurrentCulture);

        public static string ToFormat(string format, params object[] args)
        {
            // A malformed format, such as a stray brace or an index beyond args, gives back the
            // format unchanged instead of throwing; a null format gives an empty string.
            try { return string.Format(format ?? string.Empty, args); }
            catch (FormatException) { return format; }
        }

        public static string Serialized(object value) => JsonConvert.SerializeObject(value);

        #endregion

        #region Числа и время

        /// <summary>
        /// A space groups thousands and a comma separates decimals: 1234567.5 becomes "1 234
        /// 567,5".
        /// </summary>
        static readonly NumberFormatInfo currencyFormat = new NumberFormatInfo { NumberGroupSeparator = " ", NumberDecimalSeparator = "," };

        /// <summary>
        /// Up to two decimals with trailing zeros dropped: 12.00 gives "12" and 12.349 gives
        /// "12,35". With isSymbol a space and the rouble sign follow.
        /// </summary>
        public static string ToCurrencyStr(decimal value, bool isSymbol = false) => value.ToString("#,0.##", currencyFormat) + (isSymbol ? " ₽" : string.Empty);

        public static decimal RoundFloor(decimal value, int decimals)
        {
            // Negative decimals count as 0. Flooring goes toward negative infinity: 2.679 with 2
            // gives 2.67, and -2.671 gives -2.68.
            decimal factor = (decimal)Math.Pow(10, Math.Max(0, decimals));
            return Math.Floor(value * factor) / factor;
        }

        // step > 0 - вверх до кратного step минут, step < 0 - вниз
        public static DateTime RoundToMinute(DateTime dt, int step)
        {
            int abs = Math.Abs(step);
            if (abs == 0) return dt;
            // Seconds and anything smaller are dropped first. Example: 12:07:30 with step 5 gives
            // rest 2 and rounds up to 12:10; with step -5 it goes down to 12:05.
            var minute = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, dt.Kind);
            int rest = minute.Minute % abs;
            // Only an exact multiple with no seconds stays as it is: 12:10:00 stays, but 12:10:30
            // goes up to 12:15.
            if (step > 0) return rest == 0 && minute == dt ? dt : minute.AddMinutes(abs - rest);
            return minute.AddMinutes(-rest);
        }

        public static DateTime RoundTo5Minute(DateTime dt) => RoundToMinute(dt, 5);

        #endregion

        #region Обновление приложения

        /// <summary>
        /// Takes the first entry for the store. A missing config, list or entry gives null, which
        /// the getters below turn into a null link or build 0.
        /// </summary>
        static AppStoreUpdate GetUpdate(AppStoreType appStore) => AppConfig.External?.UpdateList?.FirstOrDefault(x => x.Store == appStore);

        public static string GetUpdateLink(AppStoreType appStore) => GetUpdate(appStore)?.Link;
        public static int GetUpdateMinBuild(AppStoreType appStore) => GetUpdate(appStore)?.MinBuild ?? 0;
        public static int GetUpdateMinBuildRecommended(AppStoreType appStore) => GetUpdate(appStore)?.MinBuildRecommended ?? 0;

        #endregion
    }
}
