/*
 * Persists app settings in a private Android shared-preferences store named "settings". Most
 * values are serialized to JSON through Get and Set, and the owner and bonus fields are encrypted
 * through GetSecure and SetSecure. Every property reads or writes the store on each access, so no
 * setting value is held in memory. Region, department and the active terminal list are linked:
 * UpdateRegion and UpdateDepartmentAsync change the saved selection and then rebuild
 * TerminalIdActiveList from DatabaseHelper's terminal table. The server configuration is saved
 * here and pushed into AppConfig.External, and the client revisions kept here decide whether
 * downloaded data must be refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    public static class AppSettings
    {
        #region Хранилище

        /// <summary>
        /// The store is fetched from the application context on every access. Writes go through
        /// Edit().Apply(), which updates memory at once and writes to disk asynchronously.
        /// </summary>
        static ISharedPreferences Preferences => Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);

        /// <summary>
        /// A missing key yields null, which both Get and GetSecure treat as "not set".
        /// </summary>
        static string GetString(string key) => Preferences.GetString(key, null);
        static void SetString(string key, string value) => Preferences.Edit().PutString(key, value).Apply();

        /// <summary>
        /// A missing key or malformed JSON returns defaultValue instead of throwing. For example,
        /// an absent "CityId" reads as Guid.Empty. Exceptions other than JsonException still
        /// propagate.
        /// </summary>
        static T Get<T>(string key, T defaultValue = default)
        {
            string json = GetString(key);
            if (json == null) return defaultValue;
            try { return JsonConvert.DeserializeObject<T>(json) ?? defaultValue; }
            catch (JsonException) { return defaultValue; }
        }

        /// <summary>
        /// Every value, strings included, is stored as JSON, so a string is saved with surrounding
        /// quotes. It must therefore be read back through Get, not GetString.
        /// </summary>
        static void Set(string key, object value) => SetString(key, JsonConvert.SerializeObject(value));

        #endregion

        #region Шифрование

        /// <summary>
        /// The 32-byte SHA-256 hash of a fixed string serves as the AES key. It is the same on
        /// every run, which is what lets values written earlier still decrypt.
        /// </summary>
        static readonly byte[] cryptKey = SHA256.HashData(Encoding.UTF8.GetBytes("DeliveryMobile.melvanor.dmcloudbeta"));

        /// <summary>
        /// Encrypt and Decrypt both build their Aes here, so they share the same key and IV. Mode
        /// and padding are left at the library defaults (CBC, PKCS7).
        /// </summary>
        static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = cryptKey;
            aes.IV = new byte[16];
            return aes;
        }

        /// <summary>
        /// Null passes through unchanged, so SetSecure with a null value stores null. Otherwise the
        /// UTF-8 bytes are encrypted in one TransformFinalBlock call and returned as Base64.
        /// </summary>
        internal static string Encrypt(string text)
        {
            if (text == null) return null;
            using var aes = CreateAes();
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
        }

        // null, если строка не зашифрована этим ключом
        internal static string Decrypt(string text)
        {
            // A null input makes FromBase64String throw ArgumentNullException, which lands in the
            // catch below. As a result, GetSecure on a missing key returns null rather than
            // throwing.
            try
            {
                using var aes = CreateAes();
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentNullException)
            {
                return null;
            }
        }

        static string GetSecure(string key) => Decrypt(GetString(key));
        /// <summary>
        /// The value is stored as value.ToString() encrypted, so Guid and bool values come back as
        /// text and are parsed by the BonusSystem getters.
        /// </summary>
        static void SetSecure(string key, object value) => SetString(key, Encrypt(value?.ToString()));

        /// <summary>
        /// These must match the keys used by the secure properties below, or the migration would
        /// skip them.
        /// </summary>
        static readonly string[] secureKeys = { "OwnerName", "OwnerPhone", "BonusCustomerId", "BonusShouldReceivePromoActionsInfo" };

        // Для версий ниже 1.229: значения владельца и бонусного счета хранились открыто
        public static void SharedPreferencesBonusAndOwnerEncrypt()
        {
            // A value is encrypted only when it exists and does not already decrypt. Running the
            // method again therefore never double-encrypts.
            foreach (string key in secureKeys)
            {
                string value = GetString(key);
                if (value != null && Decrypt(value) == null) SetString(key, Encrypt(value));
            }
        }

        #endregion

        #region Владелец и бонусная система

        /// <summary>
        /// A stored value that fails to decrypt reads as null, the same as an absent one.
        /// </summary>
        public static string OwnerName { get => GetSecure("OwnerName"); set => SetSecure("OwnerName", value); }
        public static string OwnerPhone { get => GetSecure("OwnerPhone"); set => SetSecure("OwnerPhone", value); }

        public static class BonusSystem
        {
            public static Guid CustomerId
            {
                // Missing, undecryptable or non-GUID text all read as Guid.Empty, which IsActive
                // treats as not signed in.
                get => Guid.TryParse(GetSecure("BonusCustomerId"), out Guid id) ? id : Guid.Empty;
                set => SetSecure("BonusCustomerId", value);
            }

            public static bool ShouldReceivePromoActionsInfo
            {
                // SetSecure stores "True" or "False", which bool.TryParse accepts
                // case-insensitively. Anything else reads as false.
                get => bool.TryParse(GetSecure("BonusShouldReceivePromoActionsInfo"), out bool value) && value;
                set => SetSecure("BonusShouldReceivePromoActionsInfo", value);
            }

            // клиент авторизован в бонусной системе
            public static bool IsActive => CustomerId != Guid.Empty && UtilShared.IsNotNull(OwnerPhone);
        }

        // кэш токена доступа к серверу доставки; null - нет или истек
        public static class Delivery
        {
            /// <summary>
            /// The expiry is compared with local time. Before any token is saved, the expiry reads
            /// as DateTime.MinValue, so the token is null.
            /// </summary>
            public static string AccessToken => DateTime.Now < Get<DateTime>("AccessTokenExpire") ? Get<string>("AccessToken") : null;

            /// <summary>
            /// The expiry is the local time of the call plus expiresInSeconds. For example, 3600
            /// gives an expiry one hour from now, after which AccessToken returns null.
            /// </summary>
            public static void UpdateCashAccessToken(string accessToken, string refreshToken, long expiresInSeconds)
            {
                Set("AccessToken", accessToken);
                Set("AccessTokenExpire", DateTime.Now.AddSeconds(expiresInSeconds));
            }
        }

        public static bool RequestPermissionsPostNotificationsNative { get => Get<bool>("RequestPermissionsPostNotificationsNative"); set => Set("RequestPermissionsPostNotificationsNative", value); }

        #endregion

        #region Регион, город, подразделение, рестораны

        /// <summary>
        /// Region, CityId and DepartmentIdActive have private setters. They change only through
        /// UpdateRegion, UpdateCity and UpdateDepartmentAsync.
        /// </summary>
        public static string Region { get => Get<string>("Region"); private set => Set("Region", value); }
        public static Guid CityId { get => Get<Guid>("CityId"); private set => Set("CityId", value); }
        public static Guid DepartmentIdActive { get => Get<Guid>("DepartmentIdActive"); private set => Set("DepartmentIdActive", value); }
        public static bool IsRegionMulty { get => Get<bool>("IsRegionMulty"); set => Set("IsRegionMulty", value); }
        public static bool IsCityMulty { get => Get<bool>("IsCityMulty"); set => Set("IsCityMulty", value); }
        public static bool IsDepartmentMulty { get => Get<bool>("IsDepartmentMulty"); set => Set("IsDepartmentMulty", value); }
        public static string OrganizationPhone { get => Get<string>("OrganizationPhone"); set => Set("OrganizationPhone", value); }

        // рестораны выбранного региона и подразделения; null - не выбраны
        public static List<Guid> TerminalIdActiveList => Get<List<Guid>>("TerminalIdActiveList");

        // region == null - применить сохраненный регион заново (обновились города или рестораны)
        public static Task UpdateRegion(string region = null)
        {
            // With no argument, the saved region is written back unchanged. The city check and the
            // terminal list rebuild still run again.
            region ??= Region;
            Region = region;
            if (UtilShared.IsNotNull(region))
            {
                // The city changes only if the region has stored cities and none of them is the
                // saved CityId; the first stored city of the region then becomes active.
                // GetCityList returns an empty list, not null, when nothing is stored.
                var cityList = DatabaseHelper.GetCityList()?.Where(x => x.Region == region).ToList();
                if (cityList != null && cityList.Count > 0 && !cityList.Any(x => x.Id == CityId))
                    UpdateCity(cityList[0].Id, cityList[0].Name, cityList[0].Alias);
            }
            // This runs even when the region is empty, in which case the active terminal list is
            // stored as null.
            UpdateTerminalIdActiveList();
            // All work above is synchronous; the returned task is already completed.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the id is persisted; name and alias are not stored by this method.
        /// </summary>
        public static void UpdateCity(Guid id, string name, string alias)
        {
            CityId = id;
        }

        public static Task UpdateDepartmentAsync(Guid departmentId)
        {
            DepartmentIdActive = departmentId;
            UpdateTerminalIdActiveList();
            return Task.CompletedTask;
        }

        static void UpdateTerminalIdActiveList()
        {
            string region = Region;
            Guid departmentId = DepartmentIdActive;
            // All terminals of the region are taken (Guid.Empty means every city) and filtered by
            // the active department. A terminal with an empty DepartmentId matches any department,
            // and an empty active department keeps every terminal. For example, department D keeps
            // terminals of D or Guid.Empty and drops those of other departments.
            var idList = UtilShared.IsNull(region) ? null : DatabaseHelper.GetTerminalList(region, Guid.Empty)?
                .Where(t => departmentId == Guid.Empty || t.DepartmentId == Guid.Empty || t.DepartmentId == departmentId)
                .Select(t => t.Id).ToList();
            // An empty result is stored as null, so readers see null both when nothing is selected
            // and when no terminal matches. In that case Product.PriceByTerminalUpdate considers
            // every terminal price.
            Set("TerminalIdActiveList", idList?.Count > 0 ? idList : null);
        }

        #endregion

        #region Ревизии и настройки сервера

        public static Dictionary<RevisionType, long> RevisionClient { get => Get<Dictionary<RevisionType, long>>("RevisionClient"); set => Set("RevisionClient", value); }

        /// <summary>
        /// The passed dictionary replaces the stored one wholesale, so any type missing from it is
        /// dropped from storage. Null starts a new dictionary holding only this entry.
        /// </summary>
        public static void Update(Dictionary<RevisionType, long> revision, RevisionType type, long value)
        {
            revision ??= new Dictionary<RevisionType, long>();
            revision[type] = value;
            RevisionClient = revision;
        }

        // данные устарели, если ревизия сервера отличается от загруженной
        public static bool IsNeedUpdate(Dictionary<RevisionType, long> revision, RevisionType type)
        {
            // With no client revision recorded for the type, an update is always needed. Otherwise
            // it is needed only if the server config exists, lists the type and holds a different
            // value. For example, client 5 and server 7 give true, while a server without the type
            // gives false.
            if (revision == null || !revision.TryGetValue(type, out long client)) return true;
            return AppConfig.External?.Revision != null && AppConfig.External.Revision.TryGetValue(type, out long server) && server != client;
        }

        public static DateTime ConfigExternalLastUpdate { get => Get<DateTime>("ConfigExternalLastUpdate"); set => Set("ConfigExternalLastUpdate", value); }

        public static void UpdateConfigExternal(ConfigExternal config)
        {
            // The config is saved first, then the time is stamped and the in-memory
            // AppConfig.External is replaced, so later reads see the new config without loading it
            // again.
            Set("ConfigExternal", config);
            ConfigExternalLastUpdate = DateTime.Now;
            AppConfig.External = config;
        }

        /// <summary>
        /// Returns null when nothing was saved or the JSON cannot be read. AppConfig.External calls
        /// this lazily.
        /// </summary>
        public static ConfigExternal LoadConfigExternal() => Get<ConfigExternal>("ConfigExternal");

        #endregion

        #region Банковские карты

        public static string CardOnlineRebillIdLast => Get<string>("CardOnlineRebillIdLast");
        public static string CardOnlinePanLast => Get<string>("CardOnlinePanLast");
        public static string CardOnlineBankLast => Get<string>("CardOnlineBankLast");

        /// <summary>
        /// A fresh list is deserialized on every read, so changes to it persist only when written
        /// back with Set.
        /// </summary>
        static List<BankCard> BankCardList => Get<List<BankCard>>("BankCardList") ?? new List<BankCard>();

        public static void SaveBankCard(BankCard bankCard)
        {
            var list = BankCardList;
            // Any card with the same Id is removed first, so the saved card replaces it and moves
            // to the end of the list.
            list.RemoveAll(x => x.Id == bankCard.Id);
            list.Add(bankCard);
            Set("BankCardList", list);
        }

        public static void SetBankCardDefault(Guid bankCardId) => Set("BankCardIdDefault", bankCardId);

        #endregion

        #region Заказ

        public static OrderTypeEnum OrderTypeActive { get => Get<OrderTypeEnum>("OrderTypeActive"); set => Set("OrderTypeActive", value); }
        public static string OrderComment { get => Get<string>("OrderComment"); set => Set("OrderComment", value); }
        public static string PromoCode { get => Get<string>("PromoCode"); set => Set("PromoCode", value); }
        public static Guid AddressId { get => Get<Guid>("AddressId"); set => Set("AddressId", value); }
        public static string AddressName { get => Get<string>("AddressName"); set => Set("AddressName", value); }
        public static bool ArchiveIsload { get => Get<bool>("ArchiveIsload"); set => Set("ArchiveIsload", value); }

        #endregion

        #region Состояние приложения

        public static bool DbIsInit { get => Get<bool>("DbIsInit"); set => Set("DbIsInit", value); }
        public static bool StartAppWithoutInternet { get => Get<bool>("StartAppWithoutInternet"); set => Set("StartAppWithoutInternet", value); }
        public static bool IsRefreshImage { get => Get<bool>("IsRefreshImage"); set => Set("IsRefreshImage", value); }
        public static int ImageSizeFull { get => Get<int>("ImageSizeFull"); set => Set("ImageSizeFull", value); }
        public static int ImageSizeSmall { get => Get<int>("ImageSizeSmall"); set => Set("ImageSizeSmall", value); }
        public static string Version { get => Get<string>("Version"); set => Set("Version", value); }

        // версия предыдущего запуска (0 - новая установка); текущая сохраняется для следующего
        public static int VersionCode
        {
            get
            {
                // Reading has a side effect: it returns the code stored by the previous read and
                // stores the installed one. A second read in the same run therefore returns the
                // current code. For example, after an upgrade from 100 to 105, the first read
                // returns 100 and the next returns 105.
                int previous = Get<int>("VersionCode");
                var context = Application.Context;
                Set("VersionCode", context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode);
                return previous;
            }
        }

        #endregion
    }
}
