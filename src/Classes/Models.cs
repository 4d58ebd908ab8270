/*
 * Defines the enums, server settings and data models that AppSettings and DatabaseHelper serialize
 * to JSON. AppConfig holds the server configuration in memory and loads the saved copy lazily
 * through AppSettings.LoadConfigExternal. Most classes only carry properties. The logic sits in a
 * few members: ModifierEx sums the price and weight of chosen modifiers, Product computes its
 * displayed weight and its price for the active terminals, and History maps server order statuses
 * to app states and display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeliveryMobile
{
    #region === ПЕРЕЧИСЛЕНИЯ ===

    /// <summary>
    /// None also means no type chosen, and GetProductExListByGroup then skips its order-type
    /// filter.
    /// </summary>
    public enum OrderTypeEnum { None, Delivery, SelfService, SelfInside }

    /// <summary>
    /// Keys of the client and server revision dictionaries compared by AppSettings.IsNeedUpdate.
    /// </summary>
    public enum RevisionType { CityList, Nomenclature, TerminalList, ActionList, OrganizationInfo, DeliveryIntervalList }

    public enum AppStoreType { Undefined, GooglePlay, AppGallery, RuStore }

    public enum AppProcessStatusType { None, Processing, Success, Error }

    public enum MaxWidth { Default, FullWidth, WrapWidth }

    public enum BankCardTypeEnum { Undefined, Visa, MasterCard, Mir }

    #endregion

    #region === НАСТРОЙКИ С СЕРВЕРА ===

    /// <summary>
    /// AppSettings.UpdateConfigExternal sets External after saving a new config.
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// Null until a config is set or loaded.
        /// </summary>
        static ConfigExternal external;

        // сохраненный конфиг подхватывается при первом обращении
        public static ConfigExternal External
        {
            // If nothing was saved, LoadConfigExternal returns null, and the getter tries again on
            // each access until a config is set.
            get => external ??= AppSettings.LoadConfigExternal();
            set => external = value;
        }
    }

    public class AppStoreUpdate
    {
        public AppStoreType Store { get; set; }
        public string Link { get; set; }
        public int MinBuild { get; set; }
        public int MinBuildRecommended { get; set; }
    }

    /// <summary>
    /// Properties absent from the saved JSON keep their defaults: null, false or 0.
    /// </summary>
    public class ConfigExternal
    {
        // ревизии данных на сервере
        public Dictionary<RevisionType, long> Revision { get; set; }
        public int ConfigDownloadGap { get; set; }

        // вкладки и профиль
        public List<string> TabList { get; set; }
        public string ProfileList { get; set; }
        /// <summary>
        /// Splits the comma-separated ProfileList, trimming entries and dropping empty ones. For
        /// example, "name, phone,,email" gives name, phone and email, and null gives an empty list.
        /// </summary>
        public List<string> GetProfileList() => ProfileList?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() ?? new List<string>();
        public bool UserPartsRequiredEmail { get; set; }
        public bool UserPartsRequiredSex { get; set; }
        public bool UserPartsRequiredBirthday { get; set; }
        public bool UserPartsRequiredCardNumber { get; set; }
        public bool UserPushNotificationDefault { get; set; }
        public int BonusDecimalPlaces { get; set; }

        // меню
        public bool GroupNameHidden { get; set; }
        public MaxWidth GroupNameMaxWidth { get; set; }
        public bool ButtonProductListToBasketHidden { get; set; }
        public bool ProductInStopListVisible { get; set; }
        public bool MarketingActionAvailable { get; set; }
        public bool FreeProductAddBasketAuto { get; set; }
        public bool OrderTypeRequired { get; set; }
        public bool RegionSelectAfterStart { get; set; }
        public string SelfServiceInsideText { get; set; }

        // метрика и сервисы
        public bool FirebaseAnalitycs { get; set; }
        public string AppsFlyerDevKey { get; set; }
        public string GoogleMapsApiKey { get; set; }
        public bool MetricaEventListStartApp { get; set; }
        public bool MetricaEventListInitApp { get; set; }
        public bool MetricaEventListGroupSelect { get; set; }
        public bool MetricaEventListLoginUser { get; set; }

        // задачи сервера
        public bool IsLockAppTask { get; set; }
        public string LockAppText { get; set; }
        public bool IsDeleteAllPhotoTask { get; set; }
        public bool IsDeleteAllAddressTask { get; set; }
        public bool IsUpdateNomenclatureTask { get; set; }

        // обновление и заставка
        public string UpdateNotification { get; set; }
        public List<AppStoreUpdate> UpdateList { get; set; }
        public string SplashScreenUrl { get; set; }
        public string SplashScreenWelcome { get; set; }
    }

    #endregion

    #region === ГОРОДА И ОРГАНИЗАЦИЯ ===

    /// <summary>
    /// Region links a city to its region, and AppSettings.UpdateRegion filters cities by it.
    /// </summary>
    public class City
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Region { get; set; }
    }

    public class Department
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class StopListItem
    {
        public Guid ProductId { get; set; }
        public decimal Balance { get; set; }
    }

    /// <summary>
    /// A DepartmentId of Guid.Empty makes the terminal count for every department when AppSettings
    /// builds the active list. A null StopList is treated as empty.
    /// </summary>
    public class DeliveryTerminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Region { get; set; }
        public Guid CityId { get; set; }
        public Guid DepartmentId { get; set; }
        public List<string> PhoneList { get; set; }
        public bool IsBookProhibited { get; set; }
        public int BookTableGapMinInMinute { get; set; }
        public int BookTableGapMaxInMinute { get; set; }
        public List<StopListItem> StopList { get; set; }
    }

    public class OrganizationInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public List<string> PhoneList { get; set; }
        public List<string> PhoneOriginalList { get; set; }
    }

    public class DeliveryInterval
    {
        public Guid TerminalId { get; set; }
        public int DayOfWeek { get; set; }
        public string TimeFrom { get; set; }
        public string TimeTo { get; set; }
    }

    public class MarketingAction
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ImageId { get; set; }
        public int SmallImageId { get; set; }
        /// <summary>
        /// An image exists only for a positive id; zero means none. Group, News and Product follow
        /// the same rule.
        /// </summary>
        public bool IsImageExist => ImageId > 0;
        public DateTime? PeriodFrom { get; set; }
        public DateTime? PeriodTo { get; set; }
    }

    public class News
    {
        public string Name { get; set; }
        public string Date { get; set; }
        public string Description { get; set; }
        public long ImageId { get; set; }
        public bool IsImageExist => ImageId > 0;
    }

    #endregion

    #region === МЕНЮ ===

    public class Group
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int ImageId { get; set; }
        public bool IsImageExist => ImageId > 0;
        public bool IsActionList { get; set; }
        /// <summary>
        /// Turns on the per-category nutrition footer rows built by
        /// DatabaseHelper.GetProductExListByGroup.
        /// </summary>
        public bool IsFooterByCategory { get; set; }
    }

    /// <summary>
    /// Per-terminal price; Product.PriceByTerminalUpdate takes the lowest among the active
    /// terminals.
    /// </summary>
    public class TerminalPrice
    {
        public Guid TerminalId { get; set; }
        public decimal Price { get; set; }
    }

    public class ProhibitedTerminal
    {
        public Guid TerminalId { get; set; }
    }

    public class ModifierItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public double Weight { get; set; }
        public int DefaultAmount { get; set; }
        public int MaxAmount { get; set; }
    }

    // группа модификаторов: выбрать от MinAmount до MaxAmount штук
    public class Modifier
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int MinAmount { get; set; }
        public int MaxAmount { get; set; }
        public List<ModifierItem> ItemList { get; set; }
    }

    // выбор модификаторов в карточке товара: количество по Id позиции
    public class ModifierEx
    {
        public Modifier Modifier { get; set; }
        /// <summary>
        /// Starts empty, so Amount, Sum and Weight are all 0 until items are chosen.
        /// </summary>
        public Dictionary<Guid, int> AmountList { get; set; } = new Dictionary<Guid, int>();
        public int Amount => AmountList.Values.Sum();
        /// <summary>
        /// Ids missing from AmountList count as 0. For example, items priced 50 and 30 with amounts
        /// 2 and 0 give 100. A null Modifier or item list gives 0.
        /// </summary>
        public decimal Sum => Modifier?.ItemList?.Sum(i => i.Price * AmountList.GetValueOrDefault(i.Id)) ?? 0;
        public double Weight => Modifier?.ItemList?.Sum(i => i.Weight * AmountList.GetValueOrDefault(i.Id)) ?? 0;
    }

    public class Product
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid GroupId { get; set; }
        public string ParentGroupName { get; set; }
        public decimal Price { get; set; }
        public List<TerminalPrice> PriceList { get; set; }
        public double Weight { get; set; }
        public string MeasureUnit { get; set; }
        public bool WeightHidden { get; set; }
        /// <summary>
        /// Defaults to 1 when the JSON omits it.
        /// </summary>
        public decimal WeightScale { get; set; } = 1;
        public int ImageId { get; set; }
        public bool IsImageExist => ImageId > 0;
        public int StickerImageId { get; set; }
        public bool IsStickerImageExist => StickerImageId > 0;
        public double EnergyFullAmount { get; set; }
        public double FiberFullAmount { get; set; }
        public double FatFullAmount { get; set; }
        public double CarbohydrateFullAmount { get; set; }
        /// <summary>
        /// Defaults to true when the JSON omits it.
        /// </summary>
        public bool IsIncludedInMenu { get; set; } = true;
        public List<ProhibitedTerminal> ProhibitedToSaleOn { get; set; }
        /// <summary>
        /// Null, empty or only None means the product passes the order-type filter for any type.
        /// </summary>
        public List<OrderTypeEnum> OrderTypeTagList { get; set; }
        public bool WithModifierSwitcher { get; set; }
        public bool OpenCardBeforeBasket { get; set; }
        public List<Modifier> ModifierList { get; set; }
        /// <summary>
        /// Footer rows built for category totals set this to true.
        /// </summary>
        public bool Unavailable { get; set; }
        /// <summary>
        /// Filled by PriceByTerminalUpdate and stays 0 until that method is called.
        /// </summary>
        public decimal PriceByTerminalCalc { get; set; }
        public decimal ModifierDefaultSumByTerminalCalc { get; set; }

        public string Key => Id.ToString();

        // вес с модификаторами по умолчанию, например "350 г"
        public string WeightWithModifier => WeightWith(ModifierList?.SelectMany(m => m.ItemList ?? new List<ModifierItem>()).Sum(i => i.Weight * i.DefaultAmount) ?? 0);
        /// <summary>
        /// Formats at most two decimals and trims the trailing space left by a null or empty unit.
        /// For example, weight 300 plus 50 with unit "г" gives "350 г", and 12.5 with no unit gives
        /// "12.5".
        /// </summary>
        public string WeightWith(double modifierWeight) => string.Format("{0:0.##} {1}", Weight + modifierWeight, MeasureUnit).Trim();

        // цена в ресторанах выбранного региона: наименьшая из указанных, иначе базовая
        public void PriceByTerminalUpdate()
        {
            // A null active list means no selection, so every terminal price counts.
            var terminalIdList = AppSettings.TerminalIdActiveList;
            var prices = PriceList?.Where(p => terminalIdList == null || terminalIdList.Contains(p.TerminalId)).Select(p => p.Price).ToList();
            // The lowest matching terminal price is used, otherwise the base Price. For example,
            // prices 250 and 230 in active terminals give 230, and no match gives Price.
            PriceByTerminalCalc = prices != null && prices.Any() ? prices.Min() : Price;
        }

        public void ModifierDefaultSumByTerminalUpdate()
        {
            // Sums price times default amount over every modifier item. For example, one item at
            // 40 with default amount 2 gives 80.
            ModifierDefaultSumByTerminalCalc = ModifierList?.SelectMany(m => m.ItemList ?? new List<ModifierItem>()).Sum(i => i.Price * i.DefaultAmount) ?? 0;
        }
    }

    public class ProductEx
    {
        /// <summary>
        /// Footer rows wrap a synthetic, unavailable Product.
        /// </summary>
        public enum ItemType { Product, FooterByCategory }

        public ProductEx() { }
        public ProductEx(Product product, ItemType kind = ItemType.Product)
        {
            Product = product;
            Kind = kind;
        }

        public Product Product { get; set; }
        public Group Group { get; set; }
        public ItemType Kind { get; set; }
        /// <summary>
        /// Set only on the first product of a named category, marking where that category's header
        /// goes.
        /// </summary>
        public bool IsFirstInGroup { get; set; }
    }

    // позиция корзины
    public class Basket
    {
        /// <summary>
        /// A new Id is generated on construction, but an Id present in loaded JSON overwrites it.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid ProductId { get; set; }
        public string ProductCode { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int Count { get; set; }
        public List<ModifierEx> ModifierList { get; set; }
    }

    // результат расчета лояльности корзины
    public class OrderLoyality
    {
        public DateTime Date { get; set; }
        public ApiDeliveryWorker.CheckinAndCheckCreateOrderResult Response { get; set; }
    }

    #endregion

    #region === КЛИЕНТ ===

    /// <summary>
    /// Saved into the encrypted address table by DatabaseHelper.SaveAddressList.
    /// </summary>
    public class Address
    {
        public Guid Id { get; set; }
        public string CityAlias { get; set; }
        public string Street { get; set; }
        public string Home { get; set; }
        public string Housing { get; set; }
        public string Apartment { get; set; }
        public string Entrance { get; set; }
        public string Floor { get; set; }
        public string Doorphone { get; set; }
        public string Comment { get; set; }
    }

    public class BankCard
    {
        public Guid Id { get; set; }
        public string Pan { get; set; }
        public BankCardTypeEnum Type { get; set; }
        public string OnlinePayType { get; set; }
        public string Token { get; set; }
    }

    public class Message
    {
        /// <summary>
        /// AddMessageAsync replaces a stored message with the same Id.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Type { get; set; }
        public DateTime Date { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string Url { get; set; }
        public Guid? OrderId { get; set; }
        public ApiDeliveryWorker.State OrderState { get; set; }
        public string OrderStatus { get; set; }
    }

    public class OrderInfo
    {
        public string Number { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Saved into the encrypted history table, and GetHistoryList sorts by Date.
    /// </summary>
    public class History
    {
        public Guid Id { get; set; }
        public string Number { get; set; }
        public DateTime Date { get; set; }
        public decimal Sum { get; set; }
        public bool IsSelfService { get; set; }
        public ApiDeliveryWorker.State State { get; set; }
        public string Status { get; set; }
        public OrderInfo OrderInfo { get; set; }
        public object OrderRequest { get; set; }

        // статус заказа на сервере -> состояние в приложении
        public static ApiDeliveryWorker.State GetState(string status) => status switch
        {
            "WaitCooking" or "ReadyForCooking" => ApiDeliveryWorker.State.Accepted,
            "CookingStarted" => ApiDeliveryWorker.State.Cooking,
            "CookingCompleted" or "Waiting" => ApiDeliveryWorker.State.Ready,
            "OnWay" => ApiDeliveryWorker.State.OnWay,
            "Delivered" => ApiDeliveryWorker.State.Delivered,
            "Closed" => ApiDeliveryWorker.State.Closed,
            "Cancelled" => ApiDeliveryWorker.State.Cancelled,
            _ => ApiDeliveryWorker.State.New
        };

        /// <summary>
        /// GetState maps unknown or null status text to New, which this method shows as "Новый".
        /// The wording for Ready and Delivered depends on isSelfService. For example, Ready gives
        /// "Готов к выдаче" for pickup and "Ожидает курьера" for delivery.
        /// </summary>
        public static string GetStatus(ApiDeliveryWorker.State state, bool isSelfService) => state switch
        {
            ApiDeliveryWorker.State.Fail => "Не отправлен",
            ApiDeliveryWorker.State.Accepted => "Принят",
            ApiDeliveryWorker.State.Cooking => "Готовится",
            ApiDeliveryWorker.State.Ready => isSelfService ? "Готов к выдаче" : "Ожидает курьера",
            ApiDeliveryWorker.State.OnWay => "В пути",
            ApiDeliveryWorker.State.Delivered => isSelfService ? "Выдан" : "Доставлен",
            ApiDeliveryWorker.State.Closed => "Выполнен",
            ApiDeliveryWorker.State.Cancelled => "Отменен",
            _ => "Новый"
        };
    }

    #endregion
}
