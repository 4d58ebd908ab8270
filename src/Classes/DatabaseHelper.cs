/*
 * Stores app data as one JSON file per table under the app's files directory, reading and writing
 * whole files through Read, ReadList and Write. Every table read, write and delete takes the
 * lockDb monitor. Because that lock is reentrant, AddMessageAsync can hold it across a read and a
 * write. Address and history tables are written encrypted through AppSettings.Encrypt, and Read
 * tells plain text from encrypted text by its first character. Menu helpers build flattened,
 * category-grouped product lists, and the photo helpers keep images in a separate cache directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    public static class DatabaseHelper
    {
        #region Хранилище

        /// <summary>
        /// The same monitor guards all table files. AddMessageAsync re-enters it while calling
        /// ReadList and SaveMessageList.
        /// </summary>
        static readonly object lockDb = new object();
        static string RootDir => Util.UtilContext.FilesDir.AbsolutePath;
        static string DbDir => System.IO.Path.Combine(RootDir, "db");
        static string PhotoDir => System.IO.Path.Combine(RootDir, "cache");
        /// <summary>
        /// For example, table "city" maps to db/city.json under the app's files directory.
        /// </summary>
        static string TablePath(string table) => System.IO.Path.Combine(DbDir, table + ".json");

        // адреса и история хранятся зашифрованными (до версии 1.229 - открыто)
        static T Read<T>(string table) where T : class
        {
            lock (lockDb)
            {
                string path = TablePath(table);
                // A missing file yields null, which ReadList turns into an empty list.
                if (!File.Exists(path)) return null;
                string text = File.ReadAllText(path);
                // Plain JSON of a list or object begins with [ or {, and anything else is treated
                // as Base64 ciphertext, so both plain and encrypted files load. Text that does not
                // decrypt becomes null. So does the text null written by SaveOrderLoyality(null),
                // whose 3 decoded bytes are not a whole AES block.
                if (!text.StartsWith("[") && !text.StartsWith("{")) text = AppSettings.Decrypt(text);
                // Malformed JSON returns null instead of throwing.
                try { return text == null ? null : JsonConvert.DeserializeObject<T>(text); }
                catch (JsonException) { return null; }
            }
        }

        static List<T> ReadList<T>(string table) => Read<List<T>>(table) ?? new List<T>();

        /// <summary>
        /// Creates the db directory on demand, serializes the value, optionally encrypts the JSON
        /// text and overwrites the whole file. Only IOException becomes false; other exceptions
        /// propagate.
        /// </summary>
        static bool Write(string table, object value, bool isEncrypt = false)
        {
            lock (lockDb)
            {
                try
                {
                    Directory.CreateDirectory(DbDir);
                    string text = JsonConvert.SerializeObject(value);
                    File.WriteAllText(TablePath(table), isEncrypt ? AppSettings.Encrypt(text) : text);
                    return true;
                }
                catch (IOException) { return false; }
            }
        }

        static void Delete(string table)
        {
            // File.Delete does nothing when the file is absent, as long as the db directory
            // exists.
            lock (lockDb) File.Delete(TablePath(table));
        }

        // false, если хранилище удалено (или еще не создано)
        public static Task<bool> CheckDatabase() => Task.FromResult(Directory.Exists(DbDir));

        // Для версий ниже 1.229: зашифровать адреса и историю
        public static void AddressAndHistoryEncrypt()
        {
            // Each table is read (Read decrypts if needed) and rewritten through the Save methods,
            // which always encrypt. Missing tables are skipped rather than created, and running
            // the method again changes nothing visible.
            var addressList = Read<List<Address>>("address");
            if (addressList != null) SaveAddressList(addressList);
            var historyList = Read<List<History>>("history");
            if (historyList != null) SaveHistoryList(historyList);
        }

        #endregion

        #region Города, рестораны, организация

        /// <summary>
        /// The Save methods return false for a null list without touching the file, so the previous
        /// table stays.
        /// </summary>
        public static bool SaveCityList(List<City> cityList) => cityList != null && Write("city", cityList);
        public static List<City> GetCityList() => ReadList<City>("city");
        /// <summary>
        /// Runs the synchronous read on the thread pool.
        /// </summary>
        public static Task<List<City>> GetCityListAsync() => Task.Run(GetCityList);

        public static bool SaveTerminalList(List<DeliveryTerminal> terminalList) => terminalList != null && Write("terminal", terminalList);

        // cityId == Guid.Empty - все города региона
        public static List<DeliveryTerminal> GetTerminalList(string region, Guid cityId) => ReadList<DeliveryTerminal>("terminal")
            .Where(t => (UtilShared.IsNull(region) || t.Region == region) && (cityId == Guid.Empty || t.CityId == cityId)).ToList();

        /// <summary>
        /// A null id list takes stop-list items from every terminal. Items are flattened, so a
        /// product stopped in several terminals appears once per terminal.
        /// </summary>
        public static List<StopListItem> GetStopListByTerminal(List<Guid> terminalIdList) => ReadList<DeliveryTerminal>("terminal")
            .Where(t => terminalIdList == null || terminalIdList.Contains(t.Id)).SelectMany(t => t.StopList ?? new List<StopListItem>()).ToList();

        public static bool SaveOrganization(OrganizationInfo organization) => organization != null && Write("organization", organization);
        public static OrganizationInfo GetOrganization() => Read<OrganizationInfo>("organization");

        public static bool SaveDeliveryIntervalList(List<DeliveryInterval> intervalList) => intervalList != null && Write("deliveryinterval", intervalList);

        public static bool SaveActionList(List<MarketingAction> actionList) => actionList != null && Write("action", actionList);

        #endregion

        #region Меню

        /// <summary>
        /// A null list returns false without writing, the same as the synchronous save methods.
        /// </summary>
        public static Task<bool> SaveDepartmentListAsync(List<Department> departmentList) => Task.Run(() => departmentList != null && Write("department", departmentList));
        public static Task<bool> SaveGroupListAsync(List<Group> groupList) => Task.Run(() => groupList != null && Write("group", groupList));
        public static Task<bool> SaveProductAsync(List<Product> productList) => Task.Run(() => productList != null && Write("product", productList));

        public static List<Group> GetGroupList() => ReadList<Group>("group");
        /// <summary>
        /// Each lookup deserializes the whole product table and returns null when nothing matches.
        /// </summary>
        public static Product GetProduct(string code) => ReadList<Product>("product").FirstOrDefault(p => p.Code == code);
        public static Product GetProduct(Guid id) => ReadList<Product>("product").FirstOrDefault(p => p.Id == id);

        // товары группы по категориям: первый товар категории несет ее заголовок, за категорией - строка итогов (если группа их показывает)
        public static List<ProductEx> GetProductExListByGroup(Guid groupId, OrderTypeEnum orderType)
        {
            // The group is null for an unknown id, in which case no footers are added.
            var group = GetGroupList().FirstOrDefault(g => g.Id == groupId);
            var result = new List<ProductEx>();
            // A product passes when no order type is chosen, when it has no tags or only None
            // tags, or when its tags include the chosen type. For example, tags [Delivery] with
            // SelfService chosen are excluded, while [None] always pass. Products without a
            // category fall under the empty-string key, and groups follow the order in which
            // categories first appear.
            var categories = ReadList<Product>("product")
                .Where(p => p.GroupId == groupId && (orderType == OrderTypeEnum.None || p.OrderTypeTagList == null
                    || !p.OrderTypeTagList.Any(t => t != OrderTypeEnum.None) || p.OrderTypeTagList.Contains(orderType)))
                .GroupBy(p => p.ParentGroupName ?? string.Empty);
            foreach (var category in categories)
            {
                // Only the first product of a named category gets the header flag; products in the
                // empty-name category never do.
                result.AddRange(category.Select((p, i) => new ProductEx(p) { IsFirstInGroup = i == 0 && UtilShared.IsNotNull(category.Key) }));
                if (group?.IsFooterByCategory == true)
                {
                    // The footer is a synthetic, unavailable product with a new random Id that
                    // carries the category's summed nutrition values. For example, two products
                    // with energy 200 and 150 give a footer energy of 350.
                    var footer = new Product
                    {
                        Id = Guid.NewGuid(),
                        Name = category.Key,
                        ParentGroupName = category.Key,
                        Unavailable = true,
                        EnergyFullAmount = category.Sum(p => p.EnergyFullAmount),
                        FiberFullAmount = category.Sum(p => p.FiberFullAmount),
                        FatFullAmount = category.Sum(p => p.FatFullAmount),
                        CarbohydrateFullAmount = category.Sum(p => p.CarbohydrateFullAmount),
                    };
                    result.Add(new ProductEx(footer, ProductEx.ItemType.FooterByCategory));
                }
            }
            return result;
        }

        #endregion

        #region Корзина и лояльность

        public static List<Basket> GetBasketList() => ReadList<Basket>("basket");
        /// <summary>
        /// Null saves an empty list, so the table then reads as empty rather than missing.
        /// </summary>
        public static bool SaveBasketList(List<Basket> basketList) => Write("basket", basketList ?? new List<Basket>());
        public static void ClearBasket() => Delete("basket");

        public static void ClearRejectFreeProduct() => Delete("rejectfreeproduct");

        // isActual - только для непустой корзины
        public static OrderLoyality GetOrderLoyality(bool isActual)
        {
            // With isActual set, an empty or missing basket returns null even if a loyalty result
            // is saved.
            if (isActual && GetBasketList().Count == 0) return null;
            return Read<OrderLoyality>("orderloyality");
        }

        /// <summary>
        /// A null argument writes the text null, which Read later returns as null.
        /// </summary>
        public static bool SaveOrderLoyality(OrderLoyality orderLoyality) => Write("orderloyality", orderLoyality);

        #endregion

        #region Адреса, история, сообщения

        /// <summary>
        /// Always written encrypted; null saves an encrypted empty list.
        /// </summary>
        public static bool SaveAddressList(List<Address> addressList) => Write("address", addressList ?? new List<Address>(), true);

        public static bool SaveHistoryList(List<History> historyList) => Write("history", historyList ?? new List<History>(), true);

        public static List<History> GetHistoryList(bool isDescending)
        {
            var list = ReadList<History>("history");
            // A fresh list is sorted on each call. LINQ ordering is stable, so equal dates keep
            // their file order.
            return isDescending ? list.OrderByDescending(h => h.Date).ToList() : list.OrderBy(h => h.Date).ToList();
        }

        /// <summary>
        /// Returns null when no history entry has the id.
        /// </summary>
        public static Task<History> GetHistoryAsync(Guid id) => Task.Run(() => ReadList<History>("history").FirstOrDefault(h => h.Id == id));

        public static bool SaveMessageList(List<Message> messageList) => Write("message", messageList ?? new List<Message>());

        public static Task<List<Message>> GetMessageListAsync() => Task.Run(() => ReadList<Message>("message").OrderByDescending(m => m.Date).ToList());

        public static Task AddMessageAsync(Message message) => Task.Run(() =>
        {
            // Holding lockDb across the read and the write keeps concurrent additions from
            // overwriting each other. The inner Read and Write re-enter the same lock.
            lock (lockDb)
            {
                var list = ReadList<Message>("message");
                // A message with the same Id is replaced and moved to the front, so the stored
                // list is newest-first by insertion.
                list.RemoveAll(m => m.Id == message.Id);
                list.Insert(0, message);
                SaveMessageList(list);
            }
        });

        #endregion

        #region Фото

        /// <summary>
        /// For example, id 5, imageId 12 and size 300 give cache/5_12_300.jpg, while a size of 0 or
        /// less omits the suffix, giving 5_12.jpg.
        /// </summary>
        public static string GetPhotoFileName(object id, object imageId, int size = 0) =>
            System.IO.Path.Combine(PhotoDir, string.Format("{0}_{1}{2}.jpg", id, imageId, size > 0 ? "_" + size : string.Empty));

        public static bool CheckPhoto(string fileName) => File.Exists(fileName);

        public static Bitmap GetPhoto(string fileName, int width)
        {
            if (!CheckPhoto(fileName)) return null;
            var bitmap = BitmapFactory.DecodeFile(fileName);
            // Only images wider than width are scaled down, keeping the aspect ratio with integer
            // arithmetic. For example, 1200x800 at width 600 becomes 600x400, and narrower images
            // keep their size.
            if (bitmap != null && width > 0 && bitmap.Width > width)
                bitmap = Bitmap.CreateScaledBitmap(bitmap, width, bitmap.Height * width / bitmap.Width, true);
            return bitmap;
        }

        public static void DeleteAllPhoto()
        {
            // Deletes the cache directory recursively; it is not recreated here.
            if (Directory.Exists(PhotoDir)) Directory.Delete(PhotoDir, true);
        }

        #endregion
    }
}
