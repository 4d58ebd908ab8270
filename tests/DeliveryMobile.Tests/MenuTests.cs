/*
 * Exercises the menu on the device: groups, product lists, the product card and the basket. It
 * also calls DatabaseHelper and ProductForm directly to check row building, stop lists and
 * modifier validation. Moscow sets up most facts in the Moscow region, while the price test picks
 * Санкт-Петербург to show that prices and the stop list follow the region. Basket checks read
 * DatabaseHelper.GetBasketList, so they rely on the taps before them.
 */
using Xunit;

namespace DeliveryMobile.Tests
{
    public class MenuTests
    {
        static AppRun Moscow()
        {
            var app = new AppRun();
            app.Send("tap \"Москва и область\"");
            return app;
        }

        // groups -> product list (header, price, stop list), to basket, product card, back, promotions
        [Fact]
        public void MenuGroupListBasketAndPromotions()
        {
            using var app = Moscow();
            Assert.Contains("lblName TextView \"РОЛЛЫ И СЕТЫ\"", app.Device.Screen());
            Assert.Contains("imgPhoto ImageView [bitmap", app.Device.Screen());
            string screen = app.Send("tap \"Роллы и сеты\"");
            Assert.Contains("== ProductListForm ==", screen);
            Assert.Contains("lvProduct[0]: lblCategory TextView \"РОЛЛЫ\"", screen);
            Assert.Contains("lblName TextView \"Калифорния\" | lblDescription TextView \"Краб, авокадо, икра масаго\" | lblWeight TextView \"240 г\" | lblUnavailable TextView \"НЕТ В НАЛИЧИИ\"", screen);
            Assert.Contains("lblName TextView \"Филадельфия\" | lblDescription TextView \"Лосось, сливочный сыр, огурец\" | lblWeight TextView \"250 г\" | btnPrice Button \"520 ₽\"", screen);
            // Two taps on the first row's price add Филадельфия twice. The basket must then hold
            // one row with code 0201 and Count 2, not two rows.
            app.Send("tap lvProduct[0].btnPrice");
            screen = app.Send("tap lvProduct[0].btnPrice");
            Assert.Contains("toast \"Филадельфия добавлен в корзину\"", screen);
            var basket = DatabaseHelper.GetBasketList().Single();
            Assert.Equal(("0201", 2), (basket.ProductCode, (int)basket.Count));

            // The set has a required sauce, so its price button opens the product card instead of
            // adding it. The card hides btnBasket until the choice is made.
            screen = app.Send("tap lvProduct[2].btnPrice");
            Assert.Contains("== ProductPageForm ==", screen);
            Assert.Contains("lblName TextView \"Сет «Токио»\"", screen);
            Assert.Contains("lblMessage TextView \"Необходимо выбрать: Соус\"", screen);
            Assert.DoesNotContain("btnBasket", screen);
            screen = app.Send("tap \"Спайси\"");
            Assert.Contains("Button \"Спайси +30 ₽ × 1\"", screen);
            // After Спайси is chosen, the card's price includes its +30 ₽ and is printed with a
            // space between thousands.
            Assert.Contains("lblPrice TextView \"1 320 ₽\"", screen);
            Assert.DoesNotContain("lblMessage", screen);
            screen = app.Send("tap btnBasket");
            Assert.Contains("toast \"Сет «Токио» добавлен в корзину\"", screen);
            var set = DatabaseHelper.GetBasketList().Single(b => b.ProductCode == "0202");
            // AmountList keeps one amount per sauce option, and only the second of three is
            // chosen, once.
            Assert.Equal(new[] { 0, 1, 0 }, set.ModifierList.Single().AmountList.Values);
            screen = app.Send("back");
            Assert.Contains("== GroupListActivityGroup ==", screen);
            Assert.DoesNotContain("ProductListForm", screen);

            screen = app.Send("tap btnAction");
            Assert.Contains("btnBack Button \"АКЦИИ\"", screen);
            Assert.Contains("Комбо: Маргарита + Филадельфия", screen);

            // a menu with no promotions group: the list closes
            app.Device.Run(() => DatabaseHelper.SaveGroupListAsync(DatabaseHelper.GetGroupList().Where(g => !g.IsActionList).ToList()).Wait());
            // Without that group, the list opened by btnAction is expected to close again. The
            // screen is read after the wait command.
            screen = app.Send("back", "tap btnAction", "wait 1");
            Assert.Contains("== GroupListActivityGroup ==", screen);
            Assert.DoesNotContain("ProductListForm", screen);
        }

        // Rule: a choice within the item's and the group's MaxAmount (in a group of one it replaces the other); the same choice adds to its row
        [Fact]
        public void ModifierChoiceAndBasketRows()
        {
            using var app = Moscow();
            // item lvProduct 0 opens the first pizza's card, where 30 см starts chosen.
            string screen = app.Send("tap \"Пицца\"", "item lvProduct 0");
            Assert.Contains("Button \"30 см × 1\"", screen);
            screen = app.Send("tap \"40 см\"");
            // The size group holds one choice, so tapping 40 см moves the × 1 mark off 30 см.
            // Weight and price then follow the 40 см option.
            Assert.Contains("Button \"30 см\"\nButton \"40 см +200 ₽ × 1\"", screen);
            Assert.Contains("lblWeight TextView \"700 г\"\nlblPrice TextView \"690 ₽\"", screen);
            app.Send("tap btnBasket", "item lvProduct 1", "tap \"Сыр моцарелла\"", "tap \"Сыр моцарелла\"");
            // A third tap on mozzarella goes past the allowed amount and is expected to clear the
            // choice, which the label shows by losing its × count.
            screen = app.Send("tap \"Сыр моцарелла\"");
            Assert.Contains("Button \"Сыр моцарелла +60 ₽\"", screen);
            // Two more taps set mozzarella back to 2 before adding. The same plain Пепперони is
            // then added once from the list and once from its card.
            app.Send("tap \"Сыр моцарелла\"", "tap \"Сыр моцарелла\"", "tap btnBasket", "tap lvProduct[1].btnPrice", "item lvProduct 1", "tap btnBasket");
            var rows = DatabaseHelper.GetBasketList().Select(b => (b.Name, b.Count, string.Join(",", b.ModifierList.Single().AmountList.Values))).ToList();
            // Both plain Пепперони additions land on one row with Count 2, because identical
            // choices add to the existing row, while the mozzarella version stays a separate row.
            Assert.Equal(new[] { ("Маргарита", 1, "0,1"), ("Пепперони", 1, "2,0"), ("Пепперони", 2, "0,0") }, rows);
        }

        // gifts of the basket's loyalty result under the program's name
        [Fact]
        public void GiftsFollowTheBasket()
        {
            using var app = Moscow();
            string screen = app.Send("tab more", "tap \"Мои подарки\"");
            // With an empty basket the gift list is empty.
            Assert.Contains("lblEmptyList TextView \"Список подарков пуст\"", screen);
            app.Send("tab menu", "tap \"Роллы и сеты\"", "tap lvProduct[0].btnPrice", "tap lvProduct[0].btnPrice");
            screen = app.Send("tab more");
            // Two Филадельфия at 520 ₽ make 1040 ₽, above the 1000 ₽ named by the program. The
            // gift list therefore shows the morse under that program's name.
            Assert.Contains("lvProduct[0]: lblCategory TextView \"МОРС В ПОДАРОК К ЗАКАЗУ ОТ 1000 ₽\"", screen);
            Assert.Contains("lblName TextView \"Морс клюквенный\"", screen);
            Assert.DoesNotContain("Список подарков пуст", screen);
        }

        // Rule: prices, sale bans and stop list follow the region's restaurants
        [Fact]
        public void RegionPricesAndSaleBans()
        {
            using var app = new AppRun();
            string screen = app.Send("tap \"Санкт-Петербург\"", "tap \"Пицца\"");
            // In this region Маргарита costs 520 ₽, Четыре сыра is banned from sale, and
            // Калифорния is on sale at 560 ₽ instead of being out of stock.
            Assert.Contains("lblName TextView \"Маргарита\" | lblDescription TextView \"Томатный соус, моцарелла, базилик\" | lblWeight TextView \"450 г\" | btnPrice Button \"520 ₽\"", screen);
            Assert.DoesNotContain("Четыре сыра", screen);
            screen = app.Send("back", "tap \"Роллы и сеты\"");
            Assert.Contains("lblName TextView \"Калифорния\" | lblDescription TextView \"Краб, авокадо, икра масаго\" | lblWeight TextView \"240 г\" | btnPrice Button \"560 ₽\"", screen);
            Assert.DoesNotContain("НЕТ В НАЛИЧИИ", screen);
        }

        // Rule: rows of a group (category headers, footer rows with sums, order type filter) and the region's stop list
        [Fact]
        public void ProductRowsByGroup()
        {
            using var app = Moscow();
            Guid Group(string code) => DatabaseHelper.GetGroupList().Single(g => g.Code == code).Id;
            var pizza = DatabaseHelper.GetProductExListByGroup(Group("pizza"), OrderTypeEnum.None);
            Assert.Equal(new[] { "Маргарита", "Пепперони", "Четыре сыра" }, pizza.Select(p => p.Product.Name));
            // IsFirstInGroup marks the first product of each category, so Маргарита and Четыре
            // сыра open a category and Пепперони does not.
            Assert.Equal(new[] { true, false, true }, pizza.Select(p => p.IsFirstInGroup));
            var ration = DatabaseHelper.GetProductExListByGroup(Group("ration"), OrderTypeEnum.None);
            // Footer rows at indices 2 and 4 close the ration group's categories. The row at 2
            // carries the category's summed energy, fiber, fat and carbohydrate.
            Assert.Equal(new[] { 2, 4 }, ration.Select((p, i) => (p, i)).Where(x => x.p.Kind == ProductEx.ItemType.FooterByCategory).Select(x => x.i));
            Assert.Equal((1030d, 56d, 34d, 120d), (ration[2].Product.EnergyFullAmount, ration[2].Product.FiberFullAmount, ration[2].Product.FatFullAmount, ration[2].Product.CarbohydrateFullAmount));
            Assert.DoesNotContain(pizza, p => p.Kind == ProductEx.ItemType.FooterByCategory);
            // The order-type filter keeps only Тирамису for self-service, while delivery keeps two
            // products of the drinks group.
            Assert.Equal(new[] { "Тирамису" }, DatabaseHelper.GetProductExListByGroup(Group("drinks"), OrderTypeEnum.SelfService).Select(p => p.Product.Name));
            Assert.Equal(2, DatabaseHelper.GetProductExListByGroup(Group("drinks"), OrderTypeEnum.Delivery).Count);
            var stop = DatabaseHelper.GetStopListByTerminal(AppSettings.TerminalIdActiveList);
            // The active terminals' stop list holds three entries, and all of them are for product
            // 0203.
            Assert.Equal(3, stop.Count);
            Assert.All(stop, s => Assert.Equal(DatabaseHelper.GetProduct("0203").Id, s.ProductId));
        }

        // Rule: required modifiers (MinAmount, MaxAmount when > 0)
        [Theory]
        [InlineData(1, 1, new[] { 0, 0 }, false)]
        [InlineData(1, 1, new[] { 1, 0 }, true)]
        [InlineData(0, 0, new[] { 5, 2 }, true)]
        [InlineData(0, 3, new[] { 2, 2 }, false)]
        public void ValidateModifiers(int min, int max, int[] amounts, bool valid)
        {
            // Worked cases: min 1 and max 1 with nothing chosen fail. Min 0 and max 0 accept
            // amounts 5 and 2, since MaxAmount counts only above zero. Max 3 fails for 2 + 2 = 4.
            var modifierEx = new ModifierEx { Modifier = new Modifier { Name = "Соус", MinAmount = min, MaxAmount = max } };
            foreach (int amount in amounts) modifierEx.AmountList[Guid.NewGuid()] = amount;
            var okModifier = new ModifierEx { Modifier = new Modifier { Name = "Размер" } };
            // An unconstrained modifier comes first, so the message must name only Соус. A valid
            // list returns null as its text.
            var result = ProductForm.ValidateModifiers(new List<ModifierEx> { okModifier, modifierEx });
            Assert.Equal((valid, valid ? null : "Необходимо выбрать: Соус"), result);
        }
    }
}
