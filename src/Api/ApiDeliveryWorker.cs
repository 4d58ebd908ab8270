/*
 * Wraps the delivery and bonus servers in static calls that nearly all go through SendAsync.
 * SendAsync fetches a bearer token first if none is held, sends a GET when there is no body and a
 * JSON POST when there is one, retries once after a 401 with a freshly forced token, and turns any
 * failure into null. The token is read from AppSettings.Delivery when that is reachable, otherwise
 * from a static field, and SaveToken writes both. The nested classes are the JSON shapes
 * Newtonsoft fills. Image downloads bypass SendAsync and carry no token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeliveryMobile;
using Newtonsoft.Json;

// клиент сервера доставки и бонусного сервера
public static class ApiDeliveryWorker
{
    #region === ОБЩЕЕ ===

    public static string ApiUrl { get; set; } = "http://127.0.0.1:5080/";

    /// <summary>
    /// One client is shared by every request. When the 20-second timeout elapses the call throws,
    /// so SendAsync returns null and DownloadImageAsync returns false.
    /// </summary>
    static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
    /// <summary>
    /// In-memory copy of the token, read only when reading AppSettings.Delivery throws.
    /// </summary>
    static string accessToken;

    // токен хранится в настройках (AppSettings.Delivery), без контекста приложения - в памяти
    static string AccessToken
    {
        // Whatever AppSettings returns wins, null included; the field is used only when the
        // settings access itself throws.
        get { try { return AppSettings.Delivery.AccessToken; } catch { return accessToken; } }
    }

    /// <summary>
    /// When the token request fails, it is called with a null token and 0, so the field is cleared.
    /// </summary>
    static void SaveToken(string token, int expiresIn)
    {
        accessToken = token;
        // The field is assigned first, so the in-memory token stays current even if this settings
        // write throws and is swallowed.
        try { AppSettings.Delivery.UpdateCashAccessToken(token, null, expiresIn); } catch { }
    }

    public enum State { New, Fail, Accepted, Cooking, Ready, OnWay, Delivered, Closed, Cancelled }

    /// <summary>
    /// With no enum converter set here, a numeric value in the JSON maps by position: 0 is None, 1
    /// is Error.
    /// </summary>
    public enum ErrorCode { None, Error }

    /// <summary>
    /// Fields absent from the JSON keep their defaults: ErrorCode None, DisplayMessage null,
    /// Revision 0.
    /// </summary>
    public class DeliveryResponse
    {
        public ErrorCode ErrorCode { get; set; }
        public string DisplayMessage { get; set; }
        public long Revision { get; set; }
    }

    // запрос к серверу: GET без тела, POST с телом; null при любой ошибке
    static async Task<T> SendAsync<T>(string path, object body = null, CancellationToken cancellationToken = default, bool isRetry = true) where T : class
    {
        try
        {
            // The token is fetched lazily before the first call. The token endpoint is excluded so
            // that fetching a token does not recurse. If the fetch fails, the request still goes
            // out without an Authorization header.
            if (AccessToken == null && path != "api/token")
                await GetTokenAsync(true);
            // Any non-null body makes a POST, so calls that need parameters post them as JSON;
            // there is no GET with a query string.
            using var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, ApiUrl.TrimEnd('/') + "/" + path);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // Read again because the fetch above may have just stored a token.
            var token = AccessToken;
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using var response = await client.SendAsync(request, cancellationToken);
            // Only one retry: the repeat passes isRetry false, so a second 401 falls through to
            // the null below instead of looping. The token request itself is sent with isRetry
            // false.
            if (response.StatusCode == HttpStatusCode.Unauthorized && isRetry && await GetTokenAsync(true) != null)
                return await SendAsync<T>(path, body, cancellationToken, false);
            // Callers cannot tell an HTTP error from a network failure or bad JSON, because each
            // of them gives null.
            if (!response.IsSuccessStatusCode)
                return null;
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }
        catch
        {
            // Cancellation is caught here too, so a cancelled BookTableAsync completes with null
            // instead of throwing.
            return null;
        }
    }

    public class GetTokenResponse : DeliveryResponse
    {
        public string AccessToken { get; set; }
        public int ExpiresIn { get; set; }
    }

    /// <summary>
    /// With isForce false, a held token is returned without a request. Otherwise the machine name
    /// is posted as DeviceId, and the result is saved even when it is null, so the next SendAsync
    /// tries again.
    /// </summary>
    public static async Task<string> GetTokenAsync(bool isForce)
    {
        if (!isForce && AccessToken != null)
            return AccessToken;
        var response = await SendAsync<GetTokenResponse>("api/token", new { DeviceId = Environment.MachineName }, isRetry: false);
        SaveToken(response?.AccessToken, response?.ExpiresIn ?? 0);
        return response?.AccessToken;
    }

    public static void SendError(string message, string[] details)
    {
        // Fire and forget: the task is discarded, and since SendAsync never throws, a failed
        // report is silently lost. Date is local time.
        _ = SendAsync<DeliveryResponse>("api/error", new { Message = message, Details = details, Date = DateTime.Now });
    }

    // картинка (kind: product, group, action, sticker, splashScreen, news) в файл fileName
    public static async Task<bool> DownloadImageAsync(string kind, string id, int imageId, string fileName)
    {
        try
        {
            // Example: kind "product", id "42", imageId 3 gives ".../api/image/product/42/3".
            // GetByteArrayAsync throws on a non-success status, which lands in the catch and
            // returns false.
            var bytes = await client.GetByteArrayAsync(string.Format("{0}/api/image/{1}/{2}/{3}", ApiUrl.TrimEnd('/'), kind, id, imageId));
            // fileName needs a directory part. Missing folders are created; an existing file is
            // overwritten below.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            await File.WriteAllBytesAsync(fileName, bytes);
            return true;
        }
        catch
        {
            return false;
        }
    }

    #endregion

    #region === СПРАВОЧНИКИ ===

    /// <summary>
    /// The reference-data calls below are GETs with no body. Null means any failure, while an empty
    /// list is a real answer from the server.
    /// </summary>
    public static Task<ConfigExternal> GetConfigAsync() => SendAsync<ConfigExternal>("api/config");

    public class GetCityListResponse : DeliveryResponse
    {
        public List<City> CityList { get; set; }
    }

    public static Task<GetCityListResponse> GetCityListAsync() => SendAsync<GetCityListResponse>("api/cities");

    public class Nomenclature
    {
        public List<Department> DepartmentList { get; set; }
        public List<Group> GroupList { get; set; }
        public List<Product> ProductList { get; set; }
    }

    public class GetNomenclatureResponse : DeliveryResponse
    {
        public Nomenclature Nomenclature { get; set; }
    }

    public static Task<GetNomenclatureResponse> GetNomenclatureAsync() => SendAsync<GetNomenclatureResponse>("api/nomenclature");

    public class GetTerminalListResponse : DeliveryResponse
    {
        public List<DeliveryTerminal> TerminalList { get; set; }
    }

    public static Task<GetTerminalListResponse> GetTerminalListAsync() => SendAsync<GetTerminalListResponse>("api/terminals");

    public class GetActionListResponse : DeliveryResponse
    {
        public List<MarketingAction> ActionList { get; set; }
    }

    public static Task<GetActionListResponse> GetActionListAsync() => SendAsync<GetActionListResponse>("api/actions");

    public class GetOrganizationInfoResponse : DeliveryResponse
    {
        public OrganizationInfo OrganizationInfo { get; set; }
    }

    public static Task<GetOrganizationInfoResponse> GetOrganizationInfoAsync() => SendAsync<GetOrganizationInfoResponse>("api/organization");

    public class GetDeliveryIntervalListListResponse : DeliveryResponse
    {
        public List<DeliveryInterval> DeliveryIntervalList { get; set; }
    }

    public static Task<GetDeliveryIntervalListListResponse> GetDeliveryIntervalListAsync() => SendAsync<GetDeliveryIntervalListListResponse>("api/deliveryintervals");

    #endregion

    #region === БРОНЬ СТОЛА ===

    public static Task<DeliveryResponse> BookTableAsync(string name, string phone, Guid terminalId, DateTime date, int person, string table, string comment, CancellationToken token)
    {
        // Newtonsoft writes the DateTime in ISO format. Cancelling the token gives null, not an
        // exception.
        return SendAsync<DeliveryResponse>("api/booktable", new { Name = name, Phone = phone, TerminalId = terminalId, Date = date, Person = person, Table = table, Comment = comment }, token);
    }

    #endregion

    #region === ЛОЯЛЬНОСТЬ ===

    /// <summary>
    /// The gifts sit at CheckinResult.LoyaltyResult.ProgramResults[].FreeProducts[].ProductCodes,
    /// and any level may be null when the server omits it, so each step needs a null check.
    /// </summary>
    public class CheckinAndCheckCreateOrderResult : DeliveryResponse
    {
        public CheckinResultInfo CheckinResult { get; set; }

        public class CheckinResultInfo
        {
            public LoyaltyResultInfo LoyaltyResult { get; set; }
        }

        public class LoyaltyResultInfo
        {
            public List<ProgramResult> ProgramResults { get; set; }
        }

        public class ProgramResult
        {
            public string Name { get; set; }
            public List<FreeProductGroup> FreeProducts { get; set; }
        }

        public class FreeProductGroup
        {
            public List<string> ProductCodes { get; set; }
        }
    }

    #endregion

    #region === БОНУСНЫЙ СЕРВЕР ===

    public static class Bonus
    {
        /// <summary>
        /// Like ErrorCode above, numeric JSON values map by member position, starting at NONE = 0.
        /// </summary>
        public enum CustomersUpdateResponseErrorCode { NONE, PHONE_INVALID, CUSTOMER_NOT_FOUND, CARD_BUSY, REFERRER_NOT_FOUND }

        public static class Customer
        {
            public enum SexType { NoSex, Male, Women }
        }

        public class GuestCardInfo
        {
            public string Number { get; set; }
            public string Track { get; set; }
        }

        public class WalletBalance
        {
            public string Name { get; set; }
            public decimal Balance { get; set; }
        }

        /// <summary>
        /// Unlike the delivery responses, this does not derive from DeliveryResponse, so it carries
        /// no ErrorCode.
        /// </summary>
        public class GetCustomerResponse
        {
            public Guid? Id { get; set; }
            public string Phone { get; set; }
            public string Name { get; set; }
            public string Email { get; set; }
            public Customer.SexType Sex { get; set; }
            public DateTime? Birthday { get; set; }
            public bool ShouldReceivePromoActionsInfo { get; set; }
            public GuestCardInfo Card { get; set; }
            public decimal Balance { get; set; }
            public string BonusRankName { get; set; }
            public decimal BonusRankPercent { get; set; }
            public Guid? ReferrerId { get; set; }
            public List<WalletBalance> WalletBalanceList { get; set; }
        }

        public class CustomersUpdateResponse
        {
            public Guid CustomerId { get; set; }
            public CustomersUpdateResponseErrorCode ErrorCode { get; set; }
            public string DisplayMessage { get; set; }
            public List<WalletBalance> WalletBalanceList { get; set; }
        }

        public static class ApiBonus
        {
            // клиент по номеру карты, иначе по Id, иначе по телефону; не найден: Id == null
            public static Task<GetCustomerResponse> GetCustomer(string phone, Guid? customerId, string cardNumber)
            {
                // Always a POST, because the anonymous body object is never null even when all
                // three arguments are null.
                return SendAsync<GetCustomerResponse>("api/bonus/customer", new { Phone = phone, CustomerId = customerId, CardNumber = cardNumber });
            }

            // создать или изменить клиента; null в полях - оставить как есть
            public static Task<CustomersUpdateResponse> CustomersUpdate(Guid idempotenceKey, Guid? customerId, string phone, string name, string email, DateTime? birthday,
                Customer.SexType? sex, bool shouldReceivePromoActionsInfo, string cardNumber, bool isCardRemove, bool isLogin, string cardTrack, string referrerCode)
            {
                // The three bool flags are not nullable, so they are always sent with a value,
                // unlike the nullable fields that may be null.
                return SendAsync<CustomersUpdateResponse>("api/bonus/customers/update", new
                {
                    IdempotenceKey = idempotenceKey, CustomerId = customerId, Phone = phone, Name = name, Email = email, Birthday = birthday, Sex = sex,
                    ShouldReceivePromoActionsInfo = shouldReceivePromoActionsInfo, CardNumber = cardNumber, IsCardRemove = isCardRemove, IsLogin = isLogin,
                    CardTrack = cardTrack, ReferrerCode = referrerCode
                });
            }

            // расчет лояльности корзины: подарки программ, порог суммы которых достигнут
            public static Task<CheckinAndCheckCreateOrderResult> CalculateCheckinAsync(Guid? customerId, string phone, List<Basket> basketList)
            {
                return SendAsync<CheckinAndCheckCreateOrderResult>("api/bonus/checkin", new { CustomerId = customerId, Phone = phone, BasketList = basketList });
            }
        }
    }

    #endregion

    #region === СЕРВЕР ДОСТАВКИ: ЗАКАЗЫ И PUSH ===

    public static class Delivery
    {
        public class GetOrderArchiveResponse : DeliveryResponse
        {
            public List<History> HistoryList { get; set; }
        }

        public static class ApiDelivery
        {
            // архив заказов клиента, State и Status заполнены по статусу сервера
            public static async Task<GetOrderArchiveResponse> GetOrderArchiveAsync(Guid? customerId, string phone)
            {
                // Post-processing runs only when both the response and its list are non-null;
                // otherwise the response, or null, is returned unchanged.
                var response = await SendAsync<GetOrderArchiveResponse>("api/orders/archive", new { CustomerId = customerId, Phone = phone });
                response?.HistoryList?.ForEach(h =>
                {
                    // State is set before Status because Status is derived from it. A missing
                    // OrderInfo passes a null status to GetState.
                    h.State = History.GetState(h.OrderInfo?.Status);
                    h.Status = History.GetStatus(h.State, h.IsSelfService);
                });
                return response;
            }

            public static Task<DeliveryResponse> UpdatePushTokenAsync(string pushToken, string phone, Guid? customerId)
            {
                return SendAsync<DeliveryResponse>("api/pushtoken", new { Token = pushToken, Phone = phone, CustomerId = customerId });
            }
        }
    }

    #endregion
}
