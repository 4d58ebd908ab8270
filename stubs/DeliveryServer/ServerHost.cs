// Stand-in for the delivery server and the bonus (loyalty) server of DeliveryMobile: a minimal API answering every
// ApiDeliveryWorker call from data.json (seed) and from what earlier requests stored in memory (tokens, customers,
// bookings, push tokens, error reports, loyalty results). Property names are PascalCase as the client's Newtonsoft.Json.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace DeliveryServer
{
    public static class ServerHost
    {
        // starts without blocking; each start has its own store read fresh from data.json (also registered as JsonObject service)
        public static WebApplication Start(string url)
        {
            using var stream = typeof(ServerHost).Assembly.GetManifestResourceStream("data.json");
            var store = JsonNode.Parse(stream).AsObject();
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ApplicationName = typeof(ServerHost).Assembly.GetName().Name, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            app.Urls.Add(url);
            new Api(store).Map(app);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }
    }

    class Api
    {
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly string[] open = { "/api/token", "/api/image", "/api/error" };
        readonly JsonObject store;

        public Api(JsonObject store) => this.store = store;

        #region helpers

        JsonArray A(string name) => (store[name] ??= new JsonArray()).AsArray();
        static JsonArray Arr(JsonNode n) => n as JsonArray ?? new JsonArray();
        static JsonArray List(System.Collections.Generic.IEnumerable<JsonNode> items) => new JsonArray(items.ToArray());
        static string S(JsonNode n) => n == null ? null : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();
        static bool Eq(JsonNode a, object b) => S(a) != null && string.Equals(S(a), b is JsonNode n ? S(n) : b?.ToString(), StringComparison.OrdinalIgnoreCase);
        static decimal D(JsonNode n) => n == null ? 0 : decimal.Parse(S(n), CultureInfo.InvariantCulture);
        static bool B(JsonNode n) => n is JsonValue v && v.TryGetValue(out bool b) && b;
        static DateTime Dt(JsonNode n) => DateTime.Parse(S(n), CultureInfo.InvariantCulture);
        static bool Empty(string s) => string.IsNullOrWhiteSpace(s);
        static JsonNode Find(JsonArray arr, string key, JsonNode value) => value == null ? null : arr.FirstOrDefault(x => Eq(x[key], value));

        // телефон: только цифры, 8XXXXXXXXXX -> 7XXXXXXXXXX
        static string Phone(JsonNode n)
        {
            var d = new string((S(n) ?? "").Where(char.IsDigit).ToArray());
            return d.Length == 11 && d[0] == '8' ? "7" + d[1..] : d;
        }

        static string PhoneFormat(string phone)
        {
            var d = new string(phone.Where(char.IsDigit).ToArray());
            return d.Length != 11 ? phone : string.Format("{0} ({1}) {2}-{3}-{4}", d[0] == '7' ? "+7" : d[..1], d[1..4], d[4..7], d[7..9], d[9..]);
        }

        JsonObject Listed(string name, JsonNode value, string revision) =>
            new JsonObject { [name] = value, ["Revision"] = store["Revision"][revision].DeepClone(), ["ErrorCode"] = "None" };

        static JsonObject Resp(bool ok, string message) => new JsonObject { ["ErrorCode"] = ok ? "None" : "Error", ["DisplayMessage"] = message };

        string RegionOfCity(JsonNode cityId) => S(A("Regions").FirstOrDefault(r => Arr(r["Cities"]).Any(c => Eq(c["Id"], cityId)))?["Name"]);

        JsonNode CustomerBy(JsonObject r)
        {
            var customers = A("Customers");
            var phone = Phone(r["Phone"]);
            return Find(customers, "Id", r["CustomerId"]) ?? (phone.Length >= 11 ? customers.FirstOrDefault(x => Phone(x["Phone"]) == phone) : null);
        }

        #endregion

        public void Map(WebApplication app)
        {
            // доступ по токену, кроме выдачи токена, картинок и отчетов об ошибках
            app.Use(async (ctx, next) =>
            {
                var path = ctx.Request.Path.Value ?? string.Empty;
                if (!open.Any(path.StartsWith))
                {
                    var auth = ctx.Request.Headers.Authorization.ToString();
                    bool ok;
                    lock (store) ok = A("Tokens").Any(t => "Bearer " + S(t) == auth);
                    if (!ok)
                    {
                        ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        return;
                    }
                }
                await next(ctx);
            });

            Post(app, "/api/token", r => Token(r));
            app.MapGet("/api/config", () => Run(Config));
            app.MapGet("/api/cities", () => Run(() => Listed("CityList", List(A("Regions").SelectMany(g => Arr(g["Cities"]).Select(c =>
            {
                var city = c.DeepClone();
                city["Region"] = S(g["Name"]);
                return city;
            }))), "CityList")));
            app.MapGet("/api/nomenclature", () => Run(Nomenclature));
            app.MapGet("/api/terminals", () => Run(Terminals));
            app.MapGet("/api/actions", () => Run(() => Listed("ActionList", List(A("Actions").Where(a => a["PeriodTo"] == null || Dt(a["PeriodTo"]) >= DateTime.Today).Select(a => a.DeepClone())), "ActionList")));
            app.MapGet("/api/organization", () => Run(Organization));
            app.MapGet("/api/deliveryintervals", () => Run(() => Listed("DeliveryIntervalList", List(A("DeliveryIntervals").SelectMany(i => Arr(i["Days"]).Select(d =>
                (JsonNode)new JsonObject { ["TerminalId"] = S(i["TerminalId"]), ["DayOfWeek"] = (int)D(d), ["TimeFrom"] = S(i["TimeFrom"]), ["TimeTo"] = S(i["TimeTo"]) }))), "DeliveryIntervalList")));
            Post(app, "/api/booktable", r => BookTable(r));
            Post(app, "/api/bonus/customer", r => GetCustomer(r));
            Post(app, "/api/bonus/customers/update", r => CustomersUpdateOnce(r));
            Post(app, "/api/bonus/checkin", r => Checkin(r));
            Post(app, "/api/orders/archive", r => Archive(r));
            Post(app, "/api/pushtoken", r => PushToken(r));
            Post(app, "/api/error", r =>
            {
                A("Errors").Add(new JsonObject { ["Message"] = S(r["Message"]), ["Details"] = r["Details"]?.DeepClone(), ["Date"] = DateTime.Now.ToString("s") });
                return Resp(true, null);
            });
            app.MapGet("/api/image/{kind}/{id}/{imageId:int}", (string kind, string id, int imageId) =>
            {
                lock (store)
                    return ImageExists(kind, id, imageId) ? Results.File(Png(16, 16, (byte)(235 - imageId % 4 * 5)), "image/png") : Results.NotFound();
            });
        }

        void Post(WebApplication app, string path, Func<JsonObject, JsonNode> handler) => app.MapPost(path, async (HttpRequest request) =>
        {
            JsonObject body;
            try { body = await JsonNode.ParseAsync(request.Body) as JsonObject; } catch (JsonException) { body = null; }
            return Run(() => handler(body ?? new JsonObject()));
        });

        IResult Run(Func<JsonNode> handler)
        {
            lock (store)
                return Results.Text(handler().ToJsonString(json), "application/json", Encoding.UTF8);
        }

        #region delivery

        JsonNode Token(JsonObject r)
        {
            var token = Guid.NewGuid().ToString("N");
            A("Tokens").Add(token);
            return new JsonObject { ["AccessToken"] = token, ["ExpiresIn"] = 86400, ["DeviceId"] = S(r["DeviceId"]), ["ErrorCode"] = "None" };
        }

        JsonNode Config()
        {
            var config = store["Config"].DeepClone();
            config["Revision"] = store["Revision"].DeepClone();
            return config;
        }

        JsonNode Nomenclature()
        {
            var groups = A("Groups");
            return Listed("Nomenclature", new JsonObject
            {
                ["DepartmentList"] = A("Departments").DeepClone(),
                ["GroupList"] = groups.DeepClone(),
                ["ProductList"] = List(A("Products").Where(p => Find(groups, "Id", p["GroupId"]) != null).Select(p => p.DeepClone()))
            }, "Nomenclature");
        }

        JsonNode Terminals() => Listed("TerminalList", List(A("Terminals").Select(t =>
        {
            var terminal = t.DeepClone();
            terminal["Region"] = RegionOfCity(t["CityId"]);
            terminal["StopList"] = List(A("StopList").Where(s => Eq(s["TerminalId"], t["Id"])).Select(s => (JsonNode)new JsonObject { ["ProductId"] = S(s["ProductId"]), ["Balance"] = D(s["Balance"]) }));
            return terminal;
        })), "TerminalList");

        JsonNode Organization()
        {
            var organization = store["Organization"].DeepClone();
            var phones = Arr(organization["PhoneOriginalList"]).Select(S).ToList();
            organization["Phone"] = phones.FirstOrDefault();
            organization["PhoneList"] = List(phones.Select(p => (JsonNode)PhoneFormat(p)));
            return Listed("OrganizationInfo", organization, "OrganizationInfo");
        }

        JsonNode BookTable(JsonObject r)
        {
            var terminal = Find(A("Terminals"), "Id", r["TerminalId"]);
            if (terminal == null)
                return Resp(false, "Ресторан не найден");
            if (B(terminal["IsBookProhibited"]))
                return Resp(false, string.Format("{0} не принимает бронирование столов. Позвоните нам, мы поможем", S(terminal["Name"])));
            if (Empty(S(r["Name"])) || Phone(r["Phone"]).Length < 11)
                return Resp(false, "Укажите имя и телефон для связи");
            var person = (int)D(r["Person"]);
            if (person < 1 || person > 30)
                return Resp(false, "Количество гостей: от 1 до 30");
            DateTime date = Dt(r["Date"]), now = DateTime.Now;
            int gapMin = (int)D(terminal["BookTableGapMinInMinute"]), gapMax = (int)D(terminal["BookTableGapMaxInMinute"]);
            if (date < now.AddMinutes(gapMin - 5))
                return Resp(false, string.Format("Бронь принимается не позднее чем за {0} мин. до визита", gapMin));
            if (gapMax > 0 && date > now.AddMinutes(gapMax + 5))
                return Resp(false, string.Format("Бронь принимается не ранее чем за {0} ч. до визита", gapMax / 60));
            var busy = A("Bookings").Count(b => Eq(b["TerminalId"], terminal["Id"]) && Math.Abs((Dt(b["Date"]) - date).TotalHours) < 2);
            if (busy >= D(terminal["TableCount"]))
                return Resp(false, "На выбранное время нет свободных столов. Выберите другое время");
            A("Bookings").Add(new JsonObject
            {
                ["Id"] = Guid.NewGuid().ToString(), ["TerminalId"] = S(terminal["Id"]), ["Date"] = date.ToString("s"), ["Person"] = person,
                ["Name"] = S(r["Name"]).Trim(), ["Phone"] = "+" + Phone(r["Phone"]), ["Table"] = S(r["Table"]), ["Comment"] = S(r["Comment"])
            });
            return Resp(true, string.Format("Спасибо! Ваша заявка на бронь стола принята: {0}, {1:dd.MM HH:mm}, гостей: {2}", S(terminal["Name"]), date, person));
        }

        JsonNode Archive(JsonObject r)
        {
            var customer = CustomerBy(r);
            var orders = customer == null ? new JsonArray() : List(A("Orders").Where(o => Eq(o["CustomerId"], customer["Id"])).OrderByDescending(o => Dt(o["Date"])).Select(o => o.DeepClone()));
            return new JsonObject { ["HistoryList"] = orders, ["ErrorCode"] = "None" };
        }

        JsonNode PushToken(JsonObject r)
        {
            if (Empty(S(r["Token"])))
                return Resp(false, "Пустой токен");
            var row = Find(A("PushTokens"), "Token", r["Token"]);
            if (row == null)
                A("PushTokens").Add(row = new JsonObject { ["Token"] = S(r["Token"]) });
            row["Phone"] = Phone(r["Phone"]).Length >= 11 ? "+" + Phone(r["Phone"]) : null;
            row["CustomerId"] = S(r["CustomerId"]);
            return Resp(true, null);
        }

        bool ImageExists(string kind, string id, int imageId) => kind switch
        {
            "product" => A("Products").Any(p => Eq(p["Id"], id) && D(p["ImageId"]) == imageId),
            "sticker" => A("Products").Any(p => D(p["StickerImageId"]) == imageId),
            "group" => A("Groups").Any(g => Eq(g["Id"], id) && D(g["ImageId"]) == imageId),
            "action" => A("Actions").Any(a => Eq(a["Id"], id) && (D(a["ImageId"]) == imageId || D(a["SmallImageId"]) == imageId)),
            "splashScreen" => Eq(store["Organization"]["Id"], id),
            _ => imageId > 0
        };

        // пустая серая картинка PNG w x h
        static byte[] Png(int w, int h, byte gray)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < h; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w * 3; x++)
                    raw.WriteByte(gray);
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", BE(w).Concat(BE(h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static byte[] BE(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static void Chunk(Stream s, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            s.Write(BE(data.Length));
            s.Write(body);
            s.Write(BE((int)~crc));
        }

        #endregion

        #region bonus

        JsonNode GetCustomer(JsonObject r)
        {
            var card = S(r["CardNumber"])?.Trim();
            var customer = Empty(card) ? CustomerBy(r) : A("Customers").FirstOrDefault(x => Eq(x["Card"]?["Number"], card));
            if (customer == null)
                return new JsonObject { ["Id"] = null, ["Balance"] = 0 };
            var answer = customer.DeepClone();
            answer["Balance"] = Arr(customer["WalletBalanceList"]).Sum(w => D(w["Balance"]));
            return answer;
        }

        // повтор запроса с тем же IdempotenceKey получает тот же ответ
        JsonNode CustomersUpdateOnce(JsonObject r)
        {
            var done = Find(A("Idempotence"), "Key", r["IdempotenceKey"]);
            if (done != null)
                return done["Response"].DeepClone();
            var answer = CustomersUpdate(r);
            A("Idempotence").Add(new JsonObject { ["Key"] = S(r["IdempotenceKey"]), ["Response"] = answer.DeepClone() });
            return answer;
        }

        static JsonObject UpdateError(string code, string message) => new JsonObject { ["CustomerId"] = Guid.Empty.ToString(), ["ErrorCode"] = code, ["DisplayMessage"] = message };

        JsonNode CustomersUpdate(JsonObject r)
        {
            var customers = A("Customers");
            var phone = Phone(r["Phone"]);
            JsonNode customer;
            if (S(r["CustomerId"]) != null)
            {
                if ((customer = Find(customers, "Id", r["CustomerId"])) == null)
                    return UpdateError("CUSTOMER_NOT_FOUND", "Клиент не найден");
            }
            else if (phone.Length < 11)
                return UpdateError("PHONE_INVALID", "Неверный номер телефона");
            else
                customer = customers.FirstOrDefault(x => Phone(x["Phone"]) == phone);

            var card = S(r["CardNumber"])?.Trim();
            if (!Empty(card) && customers.Any(x => x != customer && Eq(x["Card"]?["Number"], card)))
                return UpdateError("CARD_BUSY", "Карта уже привязана к другому клиенту");
            JsonNode referrer = null;
            var code = S(r["ReferrerCode"])?.Trim();
            if (!Empty(code) && customer?["ReferrerId"] == null && (referrer = customers.FirstOrDefault(x => x != customer && Eq(x["ReferralCode"], code))) == null)
                return UpdateError("REFERRER_NOT_FOUND", "Реферальный код не найден");

            if (customer == null)
            {
                var id = Guid.NewGuid().ToString();
                customers.Add(customer = new JsonObject
                {
                    ["Id"] = id, ["Phone"] = "+" + phone, ["BonusRankName"] = "Базовый", ["BonusRankPercent"] = 3, ["ReferralCode"] = id[..6].ToUpper(),
                    ["WalletBalanceList"] = new JsonArray(new JsonObject { ["Name"] = "Бонусы", ["Balance"] = 0 })
                });
            }
            if (phone.Length >= 11 && Phone(customer["Phone"]).Length == 0)
                customer["Phone"] = "+" + phone;
            if (!Empty(S(r["Name"])))
                customer["Name"] = S(r["Name"]).Trim();
            if (S(r["Email"]) != null)
                customer["Email"] = S(r["Email"]).Trim();
            if (r["Birthday"] != null)
                customer["Birthday"] = r["Birthday"].DeepClone();
            if (r["Sex"] != null)
                customer["Sex"] = r["Sex"].DeepClone();
            customer["ShouldReceivePromoActionsInfo"] = B(r["ShouldReceivePromoActionsInfo"]);
            if (B(r["IsCardRemove"]))
                customer["Card"] = null;
            else if (!Empty(card))
                customer["Card"] = new JsonObject { ["Number"] = card, ["Track"] = S(r["CardTrack"]) ?? card };
            if (referrer != null)
                customer["ReferrerId"] = S(referrer["Id"]);

            return new JsonObject { ["CustomerId"] = S(customer["Id"]), ["ErrorCode"] = "NONE", ["WalletBalanceList"] = customer["WalletBalanceList"]?.DeepClone() };
        }

        // сумма корзины по ценам меню (+ выбранные модификаторы) -> подарки программ, чей порог достигнут
        JsonNode Checkin(JsonObject r)
        {
            decimal sum = 0;
            foreach (var item in Arr(r["BasketList"]))
            {
                var product = Find(A("Products"), "Id", item["ProductId"]) ?? Find(A("Products"), "Code", item["ProductCode"]);
                var price = product != null ? D(product["Price"]) : D(item["Price"]);
                foreach (var modifier in Arr(item["ModifierList"]))
                    foreach (var modifierItem in Arr(modifier["Modifier"]?["ItemList"]))
                        price += D(modifierItem["Price"]) * D(modifier["AmountList"]?[S(modifierItem["Id"])]);
                sum += price * D(item["Count"]);
            }
            var programs = List(A("LoyaltyPrograms").Where(p => sum >= D(p["MinSum"])).Select(p => (JsonNode)new JsonObject
            {
                ["Name"] = S(p["Name"]),
                ["FreeProducts"] = new JsonArray(new JsonObject { ["ProductCodes"] = p["FreeProductCodes"].DeepClone() })
            }));
            var answer = new JsonObject
            {
                ["ErrorCode"] = "None",
                ["CheckinResult"] = new JsonObject { ["LoyaltyResult"] = new JsonObject { ["ProgramResults"] = programs } }
            };
            A("Checkins").Add(new JsonObject { ["CustomerId"] = S(r["CustomerId"]), ["Phone"] = S(r["Phone"]), ["Date"] = DateTime.Now.ToString("s"), ["Result"] = answer.DeepClone() });
            return answer;
        }

        #endregion
    }
}
