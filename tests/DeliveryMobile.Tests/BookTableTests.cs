using System.Text.Json.Nodes;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class BookTableTests
    {
        // checks, restaurant chooser, nearest time, server refusal with the dialer, booking stored
        [Fact]
        public void BookTableFromMoreTab()
        {
            using var app = new AppRun();
            app.Send("tap \"Москва и область\"", "tab more");
            // btnBook is tapped while the form is still empty, and the first check the test
            // expects to fail is the recipient name.
            string screen = app.Send("tap \"Забронировать стол\"", "tap btnBook");
            Assert.Contains("toast \"Необходимо ввести имя получателя\"", screen);
            screen = app.Send("type eName Пётр", "tap btnTerminal");
            Assert.Contains("Button \"Ресторан в Химках, Химки, Ленинградское ш., 5\"", screen);
            screen = app.Send("tap \"Ресторан на Тверской\"");
            Assert.Contains("lblTerminalName TextView \"Москва, ул. Тверская, 12\"", screen);

            screen = app.Send("tap btnBook");
            Assert.Contains("Ближайшее доступное время - ", screen);
            // After OK the btnTime row holds the chosen time in quotes, taken as the second piece
            // of a split on the quote mark, and it must equal the time the dialog announced.
            string time = app.Send("tap \"OK\"").Split('\n').Single(l => l.StartsWith("btnTime ")).Split('"')[1];
            Assert.Contains("Ближайшее доступное время - " + time, screen);

            // A date one day ahead keeps the chosen time in the future, whatever the clock reads
            // when the test runs.
            var at = DateTime.Now.AddDays(1);
            app.Send("tap btnDate", "date " + at.ToString("yyyy-MM-dd"), "tap popup_orderdate_dialog_button_ok");
            app.Send("tap btnTime", "time " + at.ToString("HH:mm"), "tap popup_ordertime_dialog_button_ok");
            // With a name but no phone, the booking comes back with a message asking for name and
            // phone, and a call button whose dial intent the next line checks.
            screen = app.Send("tap btnBook");
            Assert.Contains("lblMessage TextView \"Укажите имя и телефон для связи\"", screen);
            Assert.Contains("intent android.intent.action.DIAL tel:+74951112233", app.Send("tap \"Позвонить\""));

            // The phone typed with spaces and a dash is expected to be stored as +79161112233. One
            // btnPlus tap brings the guest count to 2, which both the thank-you text and the
            // stored booking show.
            screen = app.Send("type ePhone +7 916 111-22-33", "tap btnPlus", "tap btnBook");
            Assert.Contains($"Спасибо! Ваша заявка на бронь стола принята: Ресторан на Тверской, {at:dd.MM HH:mm}, гостей: 2", screen);
            // The test server exposes its data as a JsonObject service, and this booking must be
            // the only entry in Bookings.
            var booking = ((JsonObject)app.Server.Services.GetService(typeof(JsonObject)))["Bookings"].AsArray().Single();
            Assert.Equal(("Пётр", "+79161112233", 2), ((string)booking["Name"], (string)booking["Phone"], (int)booking["Person"]));
            Assert.Contains("== MenuActivityGroup ==", app.Send("tap \"OK\""));
            // leaving with Back lets the form go
            app.Send("tap \"Забронировать стол\"", "back");
            // self is a static field, and after Back the form is expected to have cleared it.
            Assert.Null(BookTableForm.self);

            // no clear text: the date and time dialogs open without the clear button
            screen = app.Device.Run(() => new PopupOrderDateDialog("Отмена", null, at).Show(app.Device.Top));
            Assert.Contains("popup_orderdate_dialog_button_cancel Button \"ОТМЕНА\"", screen);
            Assert.DoesNotContain("popup_orderdate_dialog_button_clear", screen);
            screen = app.Device.Run(() => new PopupOrderTimeDialog("Отмена", null, at).Show(app.Device.Top));
            Assert.Contains("popup_ordertime_dialog_button_cancel Button \"ОТМЕНА\"", screen);
            Assert.DoesNotContain("popup_ordertime_dialog_button_clear", screen);
        }

        // a region with one restaurant open to booking presets it and locks the chooser
        [Fact]
        public void OneRestaurantRegionPresetsIt()
        {
            using var app = new AppRun();
            string screen = app.Send("tap \"Санкт-Петербург\"", "tab more", "tap \"Забронировать стол\"");
            // In a region with one bookable restaurant, the chooser row renders disabled with that
            // address, and no detail label follows it.
            Assert.Contains("btnTerminal RelativeLayout disabled\nlblTerminalName TextView \"Санкт-Петербург, Невский пр., 40\"\n", screen);
            Assert.DoesNotContain("lblTerminalDetail", screen);
        }

        // Rule: rounding of booking times (step > 0 up, step < 0 down)
        [Theory]
        [InlineData("10:03:00", 5, "10:05:00")]
        [InlineData("10:05:00", 5, "10:05:00")]
        [InlineData("10:05:30", 5, "10:10:00")]
        [InlineData("23:58:00", 5, "1.00:00:00")]
        [InlineData("10:07:59", -5, "10:05:00")]
        public void RoundToMinute(string time, int step, string expected)
        {
            var day = new DateTime(2025, 3, 14);
            // A fixed day lets the 23:58 case roll over to the next midnight, written as
            // 1.00:00:00 added to the same day. Seconds past a multiple count as over it: 10:05:30
            // with step 5 gives 10:10, while 10:05:00 stays.
            var result = UtilShared.RoundToMinute(day + TimeSpan.Parse(time), step);
            Assert.Equal(day + TimeSpan.Parse(expected), result);
            // RoundTo5Minute must give the same result as RoundToMinute with step 5.
            if (step == 5) Assert.Equal(result, UtilShared.RoundTo5Minute(day + TimeSpan.Parse(time)));
        }
    }
}
