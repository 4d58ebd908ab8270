using Xunit;

namespace DeliveryMobile.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewInstallAsksRegionThenShowsMenu()
        {
            using var app = new AppRun();
            string screen = app.Device.Screen();
            Assert.Contains("Выберите регион", screen);
            screen = app.Send("tap \"Санкт-Петербург\"");
            screen = app.Send("wait 3");
            Assert.Contains("== TabHostForm ==", screen);
            Assert.Contains("ПИЦЦА", screen);
            Assert.Equal("Санкт-Петербург", AppSettings.Region);
        }
    }
}
