/*
 * Drives the running app through text commands sent by AppRun to check the message list, push
 * handling and the notification permission banner. Start picks a region and opens the "more" tab.
 * It then, through Device.Run, sets the owner phone, bonus customer id and promo flag and asks for
 * the order archive, so every test here begins as a known customer. Customer reads the fake
 * server's JSON store, fetched from its service provider as a JsonObject, to check what the app
 * sent. Assertions match substrings of the screen dump that each Send returns. Some tests then
 * break the message store on disk to see how a failure surfaces.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// Returns the app still running, so the caller owns it and disposes it with using; promo
        /// defaults to off.
        /// </summary>
        static AppRun Start(string phone, string customerId, bool promo = false)
        {
            var app = new AppRun();
            app.Send("tap \"Москва и область\"", "tab more");
            // Guid.Parse throws FormatException on an id that isn't a GUID, failing the test
            // before any screen is checked.
            app.Device.Run(() =>
            {
                AppSettings.OwnerPhone = phone;
                AppSettings.BonusSystem.CustomerId = Guid.Parse(customerId);
                AppSettings.BonusSystem.ShouldReceivePromoActionsInfo = promo;
                AppDelegate.Sender.DownloadArchiveAsync();
            });
            return app;
        }

        /// <summary>
        /// First throws InvalidOperationException when no customer has that phone, so a missing
        /// server record fails at this call rather than at a later null.
        /// </summary>
        static JsonNode Customer(AppRun app, string phone) =>
            ((JsonObject)app.Server.Services.GetService(typeof(JsonObject)))["Customers"].AsArray().First(c => (string)c["Phone"] == phone);

        // notifications lists, link, copy / delete / delete all, refresh on push
        [Fact]
        public void NotificationsListLinkAndEdit()
        {
            using var app = Start("+79031112233", "00000000-0000-0000-000a-000000000002");
            // With nothing stored, the list shows its empty label instead of rows.
            Assert.Contains("lblEmptyList TextView \"Список пуст\"", app.Send("tap btnMessage"));
            // A push while the list is open shows up at once at index 0, dated with today's date
            // formatted as dd.MM.yyyy.
            var s = app.Send("push title=Акция body=\"Скидка 20%\" url=https://example.ru/a");
            Assert.Contains("lvMessage[0]: LinearLayout | lblDate TextView \"" + DateTime.Now.ToString("dd.MM.yyyy"), s);
            Assert.Contains("lblTitle TextView \"Акция\" | lblText TextView \"Скидка 20%\"", s);
            // Tapping a message that has a url asks first; only the "yes" answer fires a VIEW
            // intent with that url.
            Assert.Contains("Открыть ссылку?", app.Send("item lvMessage 0"));
            Assert.Contains("intent android.intent.action.VIEW https://example.ru/a", app.Send("tap \"Да\""));
            // A long press opens the item menu, and copying the text is confirmed with a toast.
            Assert.Contains("toast \"Скопировано\"", app.Send("holditem lvMessage 0", "tap \"Скопировать текст\""));
            // An order-type push is listed under the notification tab, which does not show the
            // promo message.
            s = app.Send("push title=Заказ body=\"Заказ доставлен\" type=order", "tap btnNotification");
            Assert.Contains("lblText TextView \"Заказ доставлен\"", s);
            Assert.DoesNotContain("Скидка", s);
            // "Delete all" on the notification tab empties it, yet the news tab still holds the
            // promo message, so it clears only the list on screen.
            Assert.Contains("Список пуст", app.Send("holditem lvMessage 0", "tap \"Удалить все\""));
            Assert.Contains("Скидка 20%", app.Send("tap btnNews"));
            // Deleting the last message one by one also leaves the database with no messages, so
            // the list and the store agree.
            Assert.Contains("Список пуст", app.Send("holditem lvMessage 0", "tap \"Удалить\""));
            Assert.Empty(DatabaseHelper.GetMessageListAsync().Result);
            // a store that can't be read is told, not shown as an empty list
            File.Delete(Path.Combine(app.DataDir, "db", "message.json"));
            File.CreateSymbolicLink(Path.Combine(app.DataDir, "db", "message.json"), Path.Combine(app.DataDir, "none"));
            Assert.Contains("toast \"Не удалось загрузить уведомления\"", app.Send("back", "tap btnMessage"));
        }

        // permission banner; deny hides it and turns promo pushes off on the server; granted in settings: no banner
        [Fact]
        public void PermissionBannerDenyAndGrant()
        {
            // Promo starts on so that denying the permission has a flag to turn off.
            using var app = Start("+79161234567", "00000000-0000-0000-000a-000000000001", true);
            // Without the permission, the list shows a banner with an enable button.
            Assert.Contains("btnPermission Button \"ВКЛЮЧИТЬ\"", app.Send("tap btnMessage"));
            Assert.Contains("permission request android.permission.POST_NOTIFICATIONS", app.Send("tap btnPermission"));
            // Denying hides the banner and clears the promo flag both in AppSettings and in the
            // server's customer record.
            Assert.DoesNotContain("vPermission", app.Send("deny"));
            Assert.False(AppSettings.BonusSystem.ShouldReceivePromoActionsInfo);
            Assert.False((bool)Customer(app, "+79161234567")["ShouldReceivePromoActionsInfo"]);
            // Turning promo back on brings the banner back; after a denial, its button opens the
            // app details settings page instead of the system prompt.
            app.Device.Run(() => AppSettings.BonusSystem.ShouldReceivePromoActionsInfo = true);
            Assert.Contains("APPLICATION_DETAILS_SETTINGS", app.Send("back", "tap btnMessage", "tap btnPermission"));
            // Once the permission is granted there, reopening the list shows no banner.
            Assert.DoesNotContain("vPermission", app.Send("grant", "back", "tap btnMessage"));
        }

        // a push is stored and notified, its tap opens the message, an order message its order; authconfirm raises the code; the token reaches the server
        [Fact]
        public void PushStoredNotifiedOpened()
        {
            using var app = Start("+79031112233", "00000000-0000-0000-000a-000000000002");
            // The token from FirebaseHelper must already be among the server's PushTokens,
            // registered during Start.
            string token = FirebaseHelper.GetTokenAsync().Result;
            Assert.Contains(((JsonObject)app.Server.Services.GetService(typeof(JsonObject)))["PushTokens"].AsArray(), t => (string)t["Token"] == token);
            string code = null;
            // The handler is attached before the push so that it catches the code.
            AppDelegate.Sender.OnReceiveAuthConfirmCode += c => code = c;
            // An authconfirm push only raises OnReceiveAuthConfirmCode with its code; no system
            // notification is posted.
            var s = app.Send("grant", "push type=authconfirm code=4321 title=Код body=4321");
            Assert.Equal("4321", code);
            Assert.DoesNotContain("notification", s);
            s = app.Send("tab menu", "push title=Новость body=\"Новое меню\" url=https://example.ru/m tag=news");
            // The notification id is taken from the dump so the older notification can be opened
            // later by id.
            var n = Regex.Match(s, "notification (\\d+) \"Новость\"");
            Assert.True(n.Success, s);
            // An order push is stored with type "order", its orderId and orderState 6 read as
            // State.Delivered.
            s = app.Send("push title=Заказ body=\"Заказ доставлен\" type=order orderState=6 orderId=00000000-0000-0000-000b-000000000001 tag=order");
            Assert.Contains("\"Заказ\" \"Заказ доставлен\"", s);
            Assert.Contains(DatabaseHelper.GetMessageListAsync().Result, m => m.Type == "order" && m.OrderState == ApiDeliveryWorker.State.Delivered
                && m.OrderId == Guid.Parse("00000000-0000-0000-000b-000000000001"));
            // the older notification opens its own message
            Assert.Contains("lblMessage TextView \"Новое меню\"", app.Send("open " + n.Groups[1].Value));
            // Declining the link prompt and then opening the notification tab shows the order
            // message.
            s = app.Send("tap \"Нет\"", "tap btnNotification");
            Assert.Contains("TabHost menu [more]", s);
            Assert.Contains("lblText TextView \"Заказ доставлен\"", s);
            // Tapping the order message opens HistoryForm for that order, with number and sum from
            // the archive downloaded in Start.
            s = app.Send("item lvMessage 0");
            Assert.Contains("== HistoryForm ==", s);
            Assert.Contains("lblNumber TextView \"Заказ № 1024\"", s);
            Assert.Contains("lblSum TextView \"Сумма: 1 080 ₽\"", s);

            // a store that can't be written loses the message but not the app
            string messageTable = Path.Combine(app.DataDir, "db", "message.json");
            // A directory put where message.json should be makes saving fail, yet the push is
            // still notified and the app keeps running.
            File.Delete(messageTable);
            Directory.CreateDirectory(messageTable);
            Assert.Matches("notification \\d+ \"Акция\"", app.Send("push title=Акция body=\"Скидка 20%\""));
        }
    }
}
