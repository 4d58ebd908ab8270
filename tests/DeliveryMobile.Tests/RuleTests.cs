/*
 * Checks rules of the app's helpers directly rather than through screens: order status mapping,
 * downloading again on a changed revision, and the local data store. Store fetches the fake
 * server's JSON store so a test can edit what the server sends next. Ivan holds the customer id
 * used for the archive download. The theory feeds each server status to History.GetState and the
 * resulting state to History.GetStatus, where the self-service flag changes the text for ready and
 * delivered orders.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class RuleTests
    {
        const string Ivan = "00000000-0000-0000-000a-000000000002";

        static JsonObject Store(AppRun app) => (JsonObject)app.Server.Services.GetService(typeof(JsonObject));

        // Rule: History.GetState / GetStatus (server order status -> state -> text, self-service wording)
        [Theory]
        [InlineData("WaitCooking", false, ApiDeliveryWorker.State.Accepted, "Принят")]
        [InlineData("CookingStarted", true, ApiDeliveryWorker.State.Cooking, "Готовится")]
        [InlineData("Waiting", true, ApiDeliveryWorker.State.Ready, "Готов к выдаче")]
        [InlineData("CookingCompleted", false, ApiDeliveryWorker.State.Ready, "Ожидает курьера")]
        [InlineData("Delivered", true, ApiDeliveryWorker.State.Delivered, "Выдан")]
        [InlineData("Delivered", false, ApiDeliveryWorker.State.Delivered, "Доставлен")]
        [InlineData("Cancelled", false, ApiDeliveryWorker.State.Cancelled, "Отменен")]
        [InlineData("Unconfirmed", false, ApiDeliveryWorker.State.New, "Новый")]
        public void OrderStateAndStatus(string serverStatus, bool isSelfService, ApiDeliveryWorker.State state, string status)
        {
            Assert.Equal(state, History.GetState(serverStatus));
            Assert.Equal(status, History.GetStatus(state, isSelfService));
        }

        // Rule: AppSettings.IsNeedUpdate: data is downloaded again only when the server revision of its type changed
        [Fact]
        public void ServerRevisionChangeReloadsMenu()
        {
            // With boot: false the config can be edited before the first start; ConfigDownloadGap
            // set to 0 lets each later Boot ask the server again.
            using var app = new AppRun(boot: false);
            Store(app)["Config"]["ConfigDownloadGap"] = 0;
            app.Boot();
            Assert.Contains("ПИЦЦА", app.Send("tap \"Москва и область\""));
            // Changing only the data, with the same revision, leaves the stored menu as it was.
            Store(app)["Groups"][0]["Name"] = "Пицца 30 см";
            Assert.DoesNotContain("ПИЦЦА 30 СМ", app.Boot());
            // Raising the Nomenclature revision makes the next boot reload the groups and keep 7
            // as the client revision.
            Store(app)["Revision"]["Nomenclature"] = 7;
            Assert.Contains("ПИЦЦА 30 СМ", app.Boot());
            Assert.Equal(7, AppSettings.RevisionClient[RevisionType.Nomenclature]);
        }

        // Rule: DatabaseHelper keeps the order archive encrypted and messages by id; a removed store is noticed and rebuilt
        [Fact]
        public void StoreRoundTripAndRemovedStore()
        {
            using var app = new AppRun();
            app.Send("tap \"Москва и область\"");
            app.Device.Run(() =>
            {
                AppSettings.OwnerPhone = "+79031112233";
                AppSettings.BonusSystem.CustomerId = Guid.Parse(Ivan);
                AppDelegate.Sender.DownloadArchiveAsync();
            });
            var history = DatabaseHelper.GetHistoryList(true);
            // The archive lists orders newest first: 1031 before 1024.
            Assert.Equal(new[] { "1031", "1024" }, history.Select(h => h.Number));
            Assert.Equal((ApiDeliveryWorker.State.Cooking, "Готовится"), (history[0].State, history[0].Status));
            Assert.Equal(1080, DatabaseHelper.GetHistoryAsync(history[1].Id).Result.Sum);
            // The history file must not hold the plain order number, since the archive is written
            // encrypted.
            Assert.DoesNotContain("1024", File.ReadAllText(Path.Combine(app.DataDir, "db", "history.json")));
            var message = new Message { Title = "a", Date = DateTime.Now.AddHours(-1) };
            DatabaseHelper.AddMessageAsync(message).Wait();
            // Adding the same Message object again replaces its entry instead of adding one, so
            // the list ends with "c" and "b", newest date first.
            message.Title = "b";
            DatabaseHelper.AddMessageAsync(message).Wait();
            DatabaseHelper.AddMessageAsync(new Message { Title = "c", Date = DateTime.Now }).Wait();
            Assert.Equal(new[] { "c", "b" }, DatabaseHelper.GetMessageListAsync().Result.Select(m => m.Title));
            Assert.True(DatabaseHelper.CheckDatabase().Result);
            // With the db folder removed, CheckDatabase reports false; one boot rebuilds the store
            // and the menu.
            Directory.Delete(Path.Combine(app.DataDir, "db"), true);
            Assert.False(DatabaseHelper.CheckDatabase().Result);
            Assert.Contains("ПИЦЦА", app.Boot());
            Assert.True(DatabaseHelper.CheckDatabase().Result);
        }
    }
}
