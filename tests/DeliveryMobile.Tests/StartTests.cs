/*
 * Boots the app against a local fake server in several states to check the first start and each
 * stop in background loading: server down, refused token, locked config, required or recommended
 * update, and a menu that can't be stored. It also checks how an older install's settings and
 * history files are migrated, and that each public download method on StartForm writes what the
 * server holds. Store reads the server's JSON store so a test can change config, revisions and
 * lists between boots. Each AppRun has its own DataDir holding the shared_prefs and db files.
 */
using System.Text.Json.Nodes;
using Android.Widget;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class StartTests
    {
        static JsonObject Store(AppRun app) => (JsonObject)app.Server.Services.GetService(typeof(JsonObject));

        [Fact]
        public void NewInstallAsksRegionThenShowsMenu()
        {
            using var app = new AppRun();
            // FirstScreen is the splash captured while the menu was still loading.
            Assert.Contains("lblDescription TextView \"Загрузка меню\"", app.Device.FirstScreen);
            Assert.Contains("lblVersion TextView \"Версия 1.650\"", app.Device.FirstScreen);
            Assert.Contains("Выберите регион", app.Device.Screen());
            // Choosing a region loads the menu into the tab host and stores that region's
            // organization phone.
            string screen = app.Send("tap \"Санкт-Петербург\"", "wait 3");
            Assert.Contains("== TabHostForm ==", screen);
            Assert.Contains("ПИЦЦА", screen);
            Assert.Equal("Санкт-Петербург", AppSettings.Region);
            Assert.Equal("+74951234567", AppSettings.OrganizationPhone);
            // A second boot goes straight to the tabs, since the region is kept.
            Assert.Contains("== TabHostForm ==", app.Boot());
        }

        // LoadBackgroundDataAsync stops on a dead server, a locked config, a required / recommended update; welcome line
        [Fact]
        public void StartStopsOnServerDownLockAndUpdate()
        {
            // serverUp: false leaves no server to reach, so loading stops on the setup error with
            // a retry button.
            using var app = new AppRun(serverUp: false);
            string screen = app.Device.Screen();
            Assert.Contains("\"Запуск приложения\"", screen);
            Assert.Contains("Ошибка настройки приложения", screen);

            // a server that refuses the token too: the start still ends in the same stop
            using var refusing = WebApplication.Create();
            // Port 0 lets the system pick a free port; after StartAsync, Urls.First gives the
            // bound address used for ApiUrl.
            refusing.Urls.Add("http://127.0.0.1:0");
            refusing.Run(c => { c.Response.StatusCode = 401; return Task.CompletedTask; });
            refusing.StartAsync().Wait();
            ApiDeliveryWorker.ApiUrl = refusing.Urls.First() + "/";
            // A host answering 401 to every request ends in the same setup error as no server at
            // all.
            Assert.Contains("Ошибка настройки приложения", app.Send("tap \"Повторить\""));

            var config = Store(app)["Config"];
            // One above the app's own build: for a version ending in .650 this gives 651, so a
            // minimum of 651 puts the installed build below it.
            int build = int.Parse(AppSettings.Version.Split('.').Last()) + 1;
            config["ConfigDownloadGap"] = 0;
            config["IsLockAppTask"] = true;
            // Pointing back at the fake server lets the locked config be read.
            ApiDeliveryWorker.ApiUrl = app.Server.Urls.First() + "/";
            screen = app.Send("tap \"Повторить\"");
            Assert.Contains("\"Приложение временно недоступно. Попробуйте зайти позднее\"", screen);

            config["IsLockAppTask"] = false;
            // A recommended update offers "not now", which carries on to the region choice.
            config["UpdateList"][0]["MinBuildRecommended"] = build;
            screen = app.Send("tap \"Повторить\"");
            Assert.Contains("\"Обновление\"", screen);
            Assert.Contains("\"Не сейчас\"", screen);
            screen = app.Send("tap \"Не сейчас\"");
            Assert.Contains("Выберите регион", screen);

            // A required update hides "not now"; the owner name set here shows in the welcome line
            // on that stop.
            config["UpdateList"][0]["MinBuild"] = build;
            AppSettings.OwnerName = "Анна";
            screen = app.Boot();
            Assert.Contains("\"Обновление\"", screen);
            Assert.DoesNotContain("Не сейчас", screen);
            Assert.Equal("Добро пожаловать, Анна!", app.Device.Top.FindViewById<TextView>(Resource.Id.lblWelcome).Text);
            // The update button fires a VIEW intent to the store page.
            screen = app.Send("tap \"Обновить\"");
            Assert.Contains("intent android.intent.action.VIEW https://play.google.com/store/apps/details?id=com.melvanor.dm.dmcloudbeta", screen);

            // a new install whose menu can't be stored stops too
            using var fresh = new AppRun(boot: false);
            // A directory where group.json should be makes storing the menu fail on a new install,
            // which stops start-up too.
            Directory.CreateDirectory(Path.Combine(fresh.DataDir, "db", "group.json"));
            Assert.Contains("Ошибка обновления меню", fresh.Boot());
        }

        // CheckDatabaseRebuild from version code 1000 (all migrations)
        [Fact]
        public void OlderInstallIsMigrated()
        {
            using var app = new AppRun(boot: false);
            Directory.CreateDirectory(Path.Combine(app.DataDir, "shared_prefs"));
            Directory.CreateDirectory(Path.Combine(app.DataDir, "db"));
            // The settings written here stand for an install at version code 1000: a phone without
            // the +7 prefix, old revisions, and the last-card fields stored as JSON strings.
            File.WriteAllText(Path.Combine(app.DataDir, "shared_prefs", "settings.json"), new JObject
            {
                ["VersionCode"] = "1000", ["DbIsInit"] = "true", ["OwnerPhone"] = "9161234567",
                ["RevisionClient"] = "{\"CityList\":1,\"Nomenclature\":1,\"TerminalList\":1,\"ActionList\":1,\"OrganizationInfo\":1}",
                ["CardOnlineRebillIdLast"] = "\"rb-1\"", ["CardOnlinePanLast"] = "\"427600***1234\"", ["CardOnlineBankLast"] = "\"tinkoff\""
            }.ToString());
            File.WriteAllText(Path.Combine(app.DataDir, "db", "history.json"),
                "[{\"Number\":\"1\",\"Date\":\"2020-01-01T10:00:00\"},{\"Number\":\"2\",\"Date\":\"2020-01-02T10:00:00\",\"OrderInfo\":{\"Status\":\"Delivered\"}}]");
            Assert.Contains("Выберите регион", app.Boot());

            // The phone gains the +7 prefix, and the stored OwnerPhone no longer contains the bare
            // digits.
            Assert.Equal("+79161234567", AppSettings.OwnerPhone);
            var prefs = JObject.Parse(File.ReadAllText(Path.Combine(app.DataDir, "shared_prefs", "settings.json")));
            Assert.DoesNotContain("9161234567", (string)prefs["OwnerPhone"]);
            // The last-card fields become a single BankCardList entry, with the pan masked down to
            // its last four digits, and that entry's id becomes BankCardIdDefault.
            var card = JArray.Parse((string)prefs["BankCardList"]).Single();
            Assert.Equal(("****1234", "rb-1", "tinkoff"), ((string)card["Pan"], (string)card["Token"], (string)card["OnlinePayType"]));
            Assert.Equal("\"" + card["Id"] + "\"", (string)prefs["BankCardIdDefault"]);
            // The history file is no longer a plain JSON array.
            Assert.False(File.ReadAllText(Path.Combine(app.DataDir, "db", "history.json")).StartsWith("["));
            var history = DatabaseHelper.GetHistoryList(false);
            // The entry at 0 becomes Fail with the "not sent" text, and the one at 1 keeps
            // Delivered from its OrderInfo status.
            Assert.Equal(("Не отправлен", ApiDeliveryWorker.State.Fail), (history[0].Status, history[0].State));
            Assert.Equal(ApiDeliveryWorker.State.Delivered, history[1].State);
            // The migration ends with the menu reloaded, giving five groups.
            Assert.Equal(5, DatabaseHelper.GetGroupList().Count);
        }

        // the public Download…Async calls store what the server sent
        [Fact]
        public void DownloadCallsStoreWhatServerSent()
        {
            using var app = new AppRun();
            app.Send("tap \"Москва и область\"");
            Assert.Equal(3, AppSettings.TerminalIdActiveList.Count);
            var store = Store(app);
            // Revisions and server lists change before the calls, so each result can only come
            // from these downloads.
            store["Revision"]["DeliveryIntervalList"] = 7;
            store["Revision"]["TerminalList"] = 8;
            store["Terminals"].AsArray().RemoveAt(1);
            store["Organization"]["PhoneOriginalList"] = new JsonArray("+74950000000");
            // Each download returns true when the server data was fetched and stored.
            Assert.True(StartForm.DownloadDeliveryIntervalListAsync().Result);
            Assert.True(StartForm.DownloadTerminalListAsync().Result);
            Assert.True(StartForm.DownloadOrganizationInfoAsync().Result);
            Assert.True(StartForm.DownloadCityListAsync().Result && StartForm.DownloadActionListAsync().Result);

            var intervals = JArray.Parse(File.ReadAllText(Path.Combine(app.DataDir, "db", "deliveryinterval.json")));
            // All 21 server intervals are written to the file, and both changed revisions are
            // kept.
            Assert.Equal(21, intervals.Count);
            Assert.Equal(7, AppSettings.RevisionClient[RevisionType.DeliveryIntervalList]);
            Assert.Equal(8, AppSettings.RevisionClient[RevisionType.TerminalList]);
            // Removing one terminal leaves two in the region, and the active terminal id list
            // shrinks from three to two.
            Assert.Equal(new[] { "Ресторан на Тверской", "Ресторан на Арбате" }, DatabaseHelper.GetTerminalList("Москва и область", Guid.Empty).Select(t => t.Name));
            Assert.Equal(2, AppSettings.TerminalIdActiveList.Count);
            // The organization phone now comes from the changed PhoneOriginalList.
            Assert.Equal("+74950000000", AppSettings.OrganizationPhone);
            Assert.Equal(3, DatabaseHelper.GetCityList().Count);
            Assert.Equal(2, JArray.Parse(File.ReadAllText(Path.Combine(app.DataDir, "db", "action.json"))).Count);
        }
    }
}
