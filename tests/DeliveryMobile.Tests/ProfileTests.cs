/*
 * Walks the profile screen through the phone step, the card-number step for an unknown phone and
 * the details form, checking both the screen and the fake server's JSON store. Store fetches that
 * store as a JsonObject from the server's services. Customer finds a record in its Customers array
 * by phone and throws if none matches. Each test creates its own AppRun, picks a region and opens
 * the profile from the "more" tab.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class ProfileTests
    {
        static JsonObject Store(AppRun app) => (JsonObject)app.Server.Services.GetService(typeof(JsonObject));
        static JsonNode Customer(AppRun app, string phone) => Store(app)["Customers"].AsArray().First(c => (string)c["Phone"] == phone);

        // phone step, the customer loaded by phone, name / email checks, sex picker, save updates the server and closes
        [Fact]
        public void ProfileLoadsChecksAndSaves()
        {
            using var app = new AppRun();
            // An incomplete phone is refused with a toast before any lookup.
            Assert.Contains("toast \"Введите номер телефона\"", app.Send("tap \"Москва и область\"", "tab more", "tap btnProfile", "type ePhone +7903", "tap btnSave"));
            // A number typed with a leading 8 is shown normalised to +7, and the server's customer
            // for it fills the name and sex fields.
            var s = app.Send("type ePhone 89031112233", "tap btnSave");
            Assert.Contains("ePhone EditText \"+79031112233\"", s);
            Assert.Contains("eName EditText \"Иван Петров\"", s);
            Assert.Contains("eSex EditText \"Мужской\"", s);
            // A blank name is refused first; with a name given, an email without a domain is
            // refused next.
            Assert.Contains("toast \"Введите имя\"", app.Send("type eName  ", "tap btnSave"));
            Assert.Contains("toast \"Введите email\"", app.Send("type eName Иван Сидоров", "type eEmail ivan@", "tap btnSave"));
            // The sex picker lists the female option at index 2, and that index is what the server
            // stores as Sex.
            Assert.Contains("lvPicker[2]: text1 TextView \"Женский\"", app.Send("type eEmail ivan@example.ru", "tap eSex"));
            Assert.Contains("eSex EditText \"Женский\"", app.Send("item lvPicker 2"));
            // Saving closes the form back to the menu group and unsubscribes from news; the server
            // record, AppSettings and the phone on the push token all take the new values.
            s = app.Send("tap btnSave");
            Assert.Contains("== MenuActivityGroup ==", s);
            Assert.DoesNotContain("ProfileForm", s);
            Assert.Contains("firebase unsubscribe news", s);
            var c = Customer(app, "+79031112233");
            Assert.Equal(("Иван Сидоров", "ivan@example.ru", 2), ((string)c["Name"], (string)c["Email"], (int)c["Sex"]));
            Assert.Equal(("Иван Сидоров", "+79031112233", Guid.Parse((string)c["Id"])), (AppSettings.OwnerName, AppSettings.OwnerPhone, AppSettings.BonusSystem.CustomerId));
            Assert.Contains(Store(app)["PushTokens"].AsArray(), t => (string)t["Phone"] == "+79031112233");
            Assert.Contains("eName EditText \"Иван Сидоров\"", app.Send("tap btnProfile"));
        }

        // card-number step of a new phone: another phone's card and an unknown card offer a new customer, empty card makes one; a card-only customer takes the phone
        [Fact]
        public void CardStepForNewPhone()
        {
            using var app = new AppRun();
            // An unknown phone leads to a card-number step with a "next" button and no name field
            // yet.
            var s = app.Send("tap \"Москва и область\"", "tab more", "tap btnProfile", "type ePhone +79990001122", "tap btnSave");
            Assert.Contains("btnSave Button \"ДАЛЕЕ\"", s);
            Assert.DoesNotContain("eName", s);
            // A card held by another phone's customer and a card that is unknown each raise a
            // question; answering "no" stays on the card step.
            Assert.Contains("Пользователь с таким № карты уже есть", app.Send("type eCardNumber 1000200030", "tap btnSave"));
            Assert.Contains("Пользователь с таким № карты не найден", app.Send("tap \"Нет\"", "type eCardNumber 12345", "tap btnSave"));
            // An empty card number moves on to a new customer's form without the card field.
            s = app.Send("tap \"Нет\"", "type eCardNumber", "tap btnSave");
            Assert.Contains("eName EditText hint \"Имя\"", s);
            Assert.DoesNotContain("eCardNumber", s);
            // Saving a new customer asks for the notification permission; granting it subscribes
            // to news and sets the promo flag true on the server.
            Assert.Contains("permission request", app.Send("type eName Пётр", "tap btnSave"));
            Assert.Contains("firebase subscribe news", app.Send("grant"));
            Assert.Equal(("Пётр", true), ((string)Customer(app, "+79990001122")["Name"], (bool)Customer(app, "+79990001122")["ShouldReceivePromoActionsInfo"]));
            // Clearing the owner sends the profile back to its phone step.
            app.Device.Run(() => { AppSettings.OwnerPhone = null; AppSettings.BonusSystem.CustomerId = Guid.Empty; });
            // A card whose customer has no phone goes straight to the save form, and saving gives
            // the new phone to that existing customer id instead of creating one.
            s = app.Send("tap btnProfile", "type ePhone +79990003344", "tap btnSave", "type eCardNumber 5000600070", "tap btnSave");
            Assert.Contains("btnSave Button \"СОХРАНИТЬ\"", s);
            Assert.Contains("== MenuActivityGroup ==", app.Send("type eName Карта", "tap btnSave"));
            Assert.Equal("00000000-0000-0000-000a-000000000003", (string)Customer(app, "+79990003344")["Id"]);
        }
    }
}
