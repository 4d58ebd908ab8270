/*
 * Main tab host. It adds tabs in the order given by the external config, keeping only known tags.
 * On start and on each new intent, it routes push-message extras to the message list in the "more"
 * tab. It also runs a download pass over group, product and sticker images. Each image found on
 * disk is announced through AppDelegate's image event so open screens can refresh it. The refresh
 * flag is cleared only when every download in the pass succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;

namespace DeliveryMobile
{
    [Activity(Label = "@string/applicationName", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TabHostForm : TabActivity
    {
        #region Fields

        // вкладка конфига -> заголовок и форма
        private static readonly Dictionary<string, (string, Type)> tabList = new()
        {
            ["menu"] = ("Меню", typeof(GroupListActivityGroup)),
            ["more"] = ("Ещё", typeof(MenuActivityGroup))
        };

        /// <summary>
        /// Prevents a second download pass from starting while one is running.
        /// </summary>
        private bool isImageLoading;

        /// <summary>
        /// Immutable carrier of an image's kind, item id and file name. Its KindImage enum is the
        /// type used by the image events.
        /// </summary>
        public class UpdateImageProgress
        {
            public enum KindImage { Product, Sticker, Group }

            public KindImage Kind { get; }
            public Guid ItemId { get; }
            public string FileName { get; }

            public UpdateImageProgress(KindImage kind, Guid itemId, string fileName)
            {
                Kind = kind;
                ItemId = itemId;
                FileName = fileName;
            }
        }

        #endregion
        #region Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.TabHostForm);
            Util.UtilContext = this;

            foreach (var tag in AppConfig.External?.TabList ?? new List<string>())
            {
                if (tabList.TryGetValue(tag, out var tab))
                    TabHost.AddTab(TabHost.NewTabSpec(tag).SetIndicator(tab.Item1).SetContent(new Intent(this, tab.Item2)));
            }

            ShowMessage(Intent);
            DownloadImageAsync();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            ShowMessage(intent);
        }

        // цвет строки состояния: только для формы текущей вкладки
        public void SetStatusBarColor(Color color, bool isMenuFormFrom)
        {
            // Forms opened from the "more" tab pass true. Only the form belonging to the current
            // tab changes the colour. Example: with "menu" current and isMenuFormFrom true, the
            // comparison is false, so nothing changes.
            if ((TabHost.CurrentTabTag == "more") == isMenuFormFrom)
                Overload.SetStatusBarColor(this, color);
        }

        public static void SaveProfile(ApiDeliveryWorker.Bonus.GetCustomerResponse customer)
        {
            // A null customer leaves the settings untouched. The name is trimmed, and a null name
            // is stored as null.
            if (customer == null) return;
            AppSettings.OwnerName = customer.Name?.Trim();
            AppSettings.BonusSystem.ShouldReceivePromoActionsInfo = customer.ShouldReceivePromoActionsInfo;
        }

        // открыть уведомления с сообщением из push
        private void ShowMessage(Intent intent)
        {
            var message = MyFirebaseMessagingService.GetMessageExtras(intent?.Extras);
            // Needs a title, a body and a "more" tab in the config; otherwise nothing is shown.
            if (message == null || UtilShared.IsNull(message.Title) || UtilShared.IsNull(message.Body) || AppConfig.External?.TabList?.Contains("more") != true)
                return;

            // Switching tabs first lets the "more" group be fetched below. The null-conditional
            // call skips the message when it is not a MenuActivityGroup.
            TabHost.SetCurrentTabByTag("more");
            (LocalActivityManager.GetActivity("more") as MenuActivityGroup)?.ShowMessageList(message);
        }

        private async void DownloadImageAsync()
        {
            // Runs only when the settings ask for a refresh and no pass is running.
            if (!AppSettings.IsRefreshImage || isImageLoading) return;
            isImageLoading = true;

            bool isSuccess = true;
            var productIdList = new HashSet<Guid>();
            var stickerList = new HashSet<int>();

            // With isLoad false, the download is skipped, but a file already on disk is still
            // announced. A failed download marks the whole pass failed and announces nothing.
            async Task LoadAsync(UpdateImageProgress.KindImage kind, string type, Guid itemId, string id, int imageId, string fileName, bool isLoad = true)
            {
                if (isLoad && !await ApiDeliveryWorker.DownloadImageAsync(type, id, imageId, fileName))
                {
                    isSuccess = false;
                    return;
                }
                if (!DatabaseHelper.CheckPhoto(fileName)) return;
                AppDelegate.Sender?.RaiseEventUpdateImage(kind, itemId, fileName);
            }

            foreach (var group in DatabaseHelper.GetGroupList())
            {
                if (group.IsImageExist)
                    await LoadAsync(UpdateImageProgress.KindImage.Group, "group", group.Id, group.Id.ToString(), group.ImageId, DatabaseHelper.GetPhotoFileName(group.Id, group.ImageId, 0));

                var productList = DatabaseHelper.GetProductExListByGroup(group.Id, OrderTypeEnum.None)
                    .Where(p => p.Kind == ProductEx.ItemType.Product && productIdList.Add(p.Product.Id)).Select(p => p.Product);
                foreach (var product in productList)
                {
                    if (product.IsImageExist)
                        await LoadAsync(UpdateImageProgress.KindImage.Product, "product", product.Id, product.Id.ToString(), product.ImageId, DatabaseHelper.GetPhotoFileName(product.Id, product.ImageId, 0));
                    if (product.IsStickerImageExist)
                        await LoadAsync(UpdateImageProgress.KindImage.Sticker, "sticker", product.Id, "stickerList", product.StickerImageId,
                            DatabaseHelper.GetPhotoFileName("stickerList", product.StickerImageId, 0), stickerList.Add(product.StickerImageId));
                }
            }

            // Any failure leaves IsRefreshImage true, so the next OnCreate repeats the whole pass.
            AppSettings.IsRefreshImage = !isSuccess;
            isImageLoading = false;
        }

        #endregion
    }
}
