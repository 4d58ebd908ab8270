/*
 * Builds list adapters, a pager, a scroll view, a time picker and popup dialogs by hand inside
 * Device.Run on the current top activity. It then reads the rendered screen text to check each row
 * and each raised event. Every fact starts from an AppRun with the Moscow region chosen. Actions
 * fetches the promotions from the test server and can first download one photo, so that the
 * adapters' photo branch is exercised. Some checks change the data behind an adapter and call
 * NotifyDataSetChanged, so that reused rows rebind.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class ComponentTests
    {
        /// <summary>
        /// Every fact needs a region chosen before it builds views or calls the API.
        /// </summary>
        static AppRun Start()
        {
            var app = new AppRun();
            app.Send("tap \"Москва и область\"");
            return app;
        }

        /// <summary>
        /// Returns the server's promotion list. With withPhoto, the first promotion's image is
        /// downloaded under its size-0 file name, and the download must report success.
        /// </summary>
        static List<MarketingAction> Actions(bool withPhoto)
        {
            var list = ApiDeliveryWorker.GetActionListAsync().Result.ActionList;
            if (withPhoto)
                Assert.True(ApiDeliveryWorker.DownloadImageAsync("action", list[0].Id.ToString(), list[0].ImageId, DatabaseHelper.GetPhotoFileName(list[0].Id, list[0].ImageId, 0)).Result);
            return list;
        }

        // NewsListAdapter, AddressListAdapter, ActionListAdapter, ProductListAdapter rows from their own layouts
        [Fact]
        public void ListAdaptersRenderRows()
        {
            using var app = Start();
            var actions = Actions(true);
            // A null Description on the second promotion is expected to leave that row with only
            // the icon and the name, as the lvProduct[1] match shows.
            actions[1].Description = null;
            // News image 7 is downloaded under the small-size name. The first news row, which has
            // ImageId 7, therefore renders a bitmap, while the second, with no image, shows no
            // image view.
            Assert.True(ApiDeliveryWorker.DownloadImageAsync("news", "news", 7, DatabaseHelper.GetPhotoFileName("news", 7, AppSettings.ImageSizeSmall)).Result);
            ActionListAdapter actionAdapter = null;
            var s = app.Device.Run(() =>
            {
                var a = app.Device.Top;
                var box = new LinearLayout(a);
                // The ids name each list in the screen text, as in lvMessage[0].
                box.AddView(new ListView(a) { Id = Resource.Id.lvMessage, Adapter = new NewsListAdapter(a, new List<News> {
                    new News { Name = "Открытие", Date = "01.06.2025", Description = "Новый ресторан на Тверской", ImageId = 7 },
                    new News { Name = "Меню", Date = "02.06.2025", Description = "Летнее меню" } }) });
                // The first address fills every field, so housing, apartment, entrance, floor,
                // doorphone and comment all show. The second has only city, street and home, and
                // its row must end after lblMain.
                box.AddView(new ListView(a) { Id = Resource.Id.lvPicker, Adapter = new AddressListAdapter(a, new List<Address> {
                    new Address { CityAlias = "Москва", Street = "Ленина", Home = "5", Housing = "2", Apartment = "12", Entrance = "1", Floor = "3", Doorphone = "12К", Comment = "Код у охраны" },
                    new Address { CityAlias = "Химки", Street = "Мира", Home = "7" } }) });
                box.AddView(new ListView(a) { Id = Resource.Id.lvProduct, Adapter = actionAdapter = new ActionListAdapter(a, actions) });
                a.SetContentView(box);
            });
            // Each row is printed as label id, view type and quoted value, joined by " | ". A
            // trailing \n in an expectation pins that nothing follows.
            Assert.Contains("lvMessage[0]: imgPhoto ImageView [bitmap 240x200] | lblName TextView \"Открытие\" | lblDate TextView \"01.06.2025\" | lblDescription TextView \"Новый ресторан на Тверской\"", s);
            Assert.Contains("lvMessage[1]: lblName TextView \"Меню\" | lblDate TextView \"02.06.2025\" | lblDescription TextView \"Летнее меню\"\n", s);
            Assert.Contains("lvPicker[0]: lblMain TextView \"Москва, Ленина, 5 к2, 12\" | lblPorch TextView \"Подъезд: 1 / Этаж: 3 / Домофон: 12К\" | lblComment TextView \"Код у охраны\"", s);
            Assert.Contains("lvPicker[1]: lblMain TextView \"Химки, Мира, 7\"\n", s);
            Assert.Contains("lvProduct[0]: imgPhoto ImageView [bitmap", s);
            Assert.Contains("lblDate TextView \"01.01.2024 - 31.12.2099\" | lblName TextView \"Вторая пицца со скидкой 20%\" | lblDescription TextView \"При заказе двух пицц скидка на вторую\"", s);
            Assert.Matches("lvProduct\\[1\\]: imgPhoto ImageView \\[icon\\] \\| lblName TextView \"Бесплатная доставка от 1500 ₽\"\n", s);
            // the reused row of an action without a photo shows none
            actions[0].ImageId = 0;
            s = app.Device.Run(actionAdapter.NotifyDataSetChanged);
            Assert.Contains("lvProduct[0]: lblDate TextView", s);

            // products under a group with no tab host: the dine-in tag, a bare zero weight hidden, a reused row whose sticker isn't cached shows none
            var pizza = DatabaseHelper.GetProductExListByGroup(DatabaseHelper.GetGroupList().Single(g => g.Code == "pizza").Id, OrderTypeEnum.None);
            pizza[0].Product.OrderTypeTagList = new List<OrderTypeEnum> { OrderTypeEnum.SelfInside };
            pizza[1].Product.Weight = 0;
            pizza[1].Product.MeasureUnit = null;
            ProductListAdapter productAdapter = null;
            s = app.Device.Run(() =>
            {
                // An ActivityGroup hosting a plain Activity gives the adapter a context inside a
                // group that has no tab host.
                var group = new ActivityGroup();
                group.LocalActivityManager.StartActivity("list", new Intent(group, typeof(Activity)));
                productAdapter = new ProductListAdapter(group.LocalActivityManager.GetActivity("list"), pizza);
                app.Device.Top.SetContentView(new ListView(app.Device.Top) { Id = Resource.Id.lvProduct, Adapter = productAdapter });
            });
            // Маргарита gets a 60x60 sticker and the dine-in tag. Пепперони, with weight 0 and no
            // unit, goes straight from description to the price button, with no weight label.
            Assert.Contains("imgSticker ImageView [bitmap 60x60] | lblName TextView \"Маргарита\"", s);
            Assert.Contains("lblOrderTypeTag TextView \"В ЗАЛЕ\"", s);
            Assert.Matches("lblName TextView \"Пепперони\" \\| lblDescription TextView \"[^\"]*\" \\| btnPrice", s);
            // Sticker 99 is not downloaded here, so the rebound first row must lose its sticker
            // view rather than keep the old bitmap.
            pizza[0].Product.StickerImageId = 99;
            s = app.Device.Run(productAdapter.NotifyDataSetChanged);
            Assert.DoesNotContain("imgSticker", s.Split('\n').Single(l => l.StartsWith("lvProduct[0]")));
        }

        // ActionPageAdapter pages and OnItemClick, CustomHorizontalScrollView scroll event, TimeChangedListener
        [Fact]
        public void PagerScrollAndTimeEvents()
        {
            using var app = Start();
            var actions = Actions(false);
            var clicked = new List<Guid>();
            int scrolled = 0;
            var times = new List<string>();
            ViewPager pager = null;
            // All views are built in one Run and share one content view. The listeners record into
            // local lists that are read after the screen commands.
            app.Device.Run(() =>
            {
                var a = app.Device.Top;
                var box = new LinearLayout(a);
                pager = new ViewPager(a) { Id = Resource.Id.lvMessage };
                var adapter = new ActionPageAdapter(a, actions, 300, 200, 0.8f);
                adapter.OnItemClick += clicked.Add;
                pager.Adapter = adapter;
                var scroll = new CustomHorizontalScrollView(a);
                scroll.OnCustomScrollChanged += () => scrolled++;
                // Scrolling twice to the same position is expected to raise OnCustomScrollChanged
                // once, as the count of 1 below shows.
                scroll.ScrollTo(120, 0);
                scroll.ScrollTo(120, 0);
                var picker = new TimePicker(a);
                var listener = new TimeChangedListener();
                listener.TimeChanged += (p, h, m) => times.Add($"{h}:{m}");
                picker.SetOnTimeChangedListener(listener);
                box.AddView(pager);
                box.AddView(scroll);
                box.AddView(picker);
                a.SetContentView(box);
            });
            var s = app.Send("screen");
            Assert.Contains($"lvMessage ViewPager ({actions.Count} rows)", s);
            Assert.Contains("lvMessage[1]: lblName TextView \"Бесплатная доставка от 1500 ₽\" | textView TextView", s);
            string file = DatabaseHelper.GetPhotoFileName(actions[0].Id, actions[0].SmallImageId, 0);
            // ReloadImage runs before and after the small image is downloaded. The first run falls
            // back to action_noimage, and the second shows a 300x200 bitmap.
            Action reload = () => ActionPageAdapter.ReloadImage(pager.GetChildAt(0).FindViewById<ImageView>(Resource.Id.imgPhoto), file, 300, 200);
            Assert.Contains("lvMessage[0]: imgPhoto ImageView [action_noimage]", app.Device.Run(reload));
            Assert.True(ApiDeliveryWorker.DownloadImageAsync("action", actions[0].Id.ToString(), actions[0].SmallImageId, file).Result);
            Assert.Contains("lvMessage[0]: imgPhoto ImageView [bitmap 300x200]", app.Device.Run(reload));
            // Tapping page 1's textView raises OnItemClick with that promotion's Id. The time
            // command reaches the picker, whose listener reports 18:45.
            app.Send("tap lvMessage[1].textView", "time 18:45");
            Assert.Equal(new[] { actions[1].Id }, clicked);
            Assert.Equal(1, scrolled);
            Assert.Equal(new[] { "18:45" }, times);
        }

        // PopupMenuDialog shows the buttons of its subscribed events; PopupUserAgreementDialog raises OnAccept
        [Fact]
        public void PopupDialogsRaiseTheirEvents()
        {
            using var app = Start();
            var raised = new List<string>();
            // Only OnEdit and OnRemove are subscribed, so the menu shows an edit button and no
            // clear button, and tapping edit closes the dialog.
            app.Device.Run(() =>
            {
                var menu = new PopupMenuDialog("Адрес");
                menu.OnEdit += () => raised.Add("edit");
                menu.OnRemove += () => raised.Add("remove");
                menu.Show(app.Device.Top);
            });
            var s = app.Send("screen");
            Assert.Contains("lblTitle TextView \"Адрес\"", s);
            Assert.Contains("btnEdit Button \"Изменить\"", s);
            Assert.DoesNotContain("btnClear", s);
            Assert.DoesNotContain("PopupMenuDialog", app.Send("tap btnEdit"));
            app.Device.Run(() =>
            {
                // The second argument is the clear button's caption, which is tapped by its text
                // below. With only OnClear subscribed, no edit button is shown.
                var menu = new PopupMenuDialog("Корзина", "Очистить");
                menu.OnClear += () => raised.Add("clear");
                menu.Show(app.Device.Top);
            });
            s = app.Send("screen");
            Assert.DoesNotContain("btnEdit", s);
            app.Send("tap \"Очистить\"");
            app.Device.Run(() =>
            {
                var dialog = new PopupUserAgreementDialog("Соглашение", "Условия использования", "Принять");
                dialog.OnAccept += () => raised.Add("accept");
                dialog.Show(app.Device.Top);
            });
            s = app.Send("screen");
            Assert.Contains("lblText TextView \"Условия использования\"", s);
            // Accepting closes the dialog and leaves TabHostForm on screen. raised must then hold
            // the three events in the order they fired, with remove never firing.
            Assert.Contains("== TabHostForm ==", app.Send("tap \"ПРИНЯТЬ\""));
            Assert.Equal(new[] { "edit", "clear", "accept" }, raised);
        }
    }
}
