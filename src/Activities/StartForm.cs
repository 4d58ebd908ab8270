/*
 * Runs the splash screen: it styles the window, shows a cached splash picture, migrates stored
 * data from older app versions and then loads the data the app needs before opening TabHostForm.
 * OnCreate calls CheckDatabaseRebuild and then LoadBackgroundData, which resets startTime, shows
 * the progress indicator and runs the static LoadBackgroundDataAsync on a worker task. That method
 * downloads the config and every data set whose revision is out of date, and returns a LoadResult.
 * The result's status leads to a retry dialog (ForceClose), an update prompt
 * (ShowUpdateNotification) or ShowTabHostForm; both dialogs call LoadBackgroundData again.
 * ShowTabHostForm keeps the splash up for at least two seconds, may first ask for a region through
 * ShowRegionList, then starts the main screen and finishes. All persistent state is kept in the
 * static AppSettings, AppConfig.External and DatabaseHelper stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.View;
using DeliveryMobile.Fragment;

namespace DeliveryMobile
{
    /// <summary>
    /// Launcher activity locked to portrait, with a wallpaper theme and no title bar, so the splash
    /// picture fills the screen behind the translucent system bars.
    /// </summary>
    [Activity(Label = "@string/applicationName", MainLauncher = true, Theme = "@android:style/Theme.Wallpaper.NoTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class StartForm : Activity
    {
        /// <summary>
        /// Read only in LoadBackgroundDataAsync, where a non-empty value is one of the conditions
        /// that triggers Metrica.Init.
        /// </summary>
        const string FacebookAppId = "YOUR_FACEBOOK_APP_ID";

        string className = string.Empty;
        ImageView pbPreloader;
        TextView lblDescription;
        TextView lblVersion;
        TextView lblLicense;
        TextView lblWelcome;
        /// <summary>
        /// Starts true. It is cleared when the user dismisses a recommended update with the second
        /// button, so later load attempts skip the recommended-build check; the minimum-build check
        /// still applies.
        /// </summary>
        bool IsCheckRecommendedUpdate = true;
        /// <summary>
        /// Set when ShowTabHostForm has to open the region picker. When the picker calls
        /// ShowTabHostForm again, this flag stops the RegionSelectAfterStart branch from resetting
        /// the region the user has just chosen.
        /// </summary>
        bool regionSelected = false;
        /// <summary>
        /// Reset at the start of every LoadBackgroundData run; ShowTabHostForm measures the
        /// two-second minimum splash time from it.
        /// </summary>
        DateTime startTime;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            new System.Security.Cryptography.AesCryptoServiceProvider();
            
            SetContentView(Resource.Layout.StartLayout);

            FindViewById<TextView>(Resource.Id.layoutLicense).Visibility = ViewStates.Visible;

            // Прозрачные StatusBar и навигацинная панель
            Window.AddFlags(WindowManagerFlags.TranslucentStatus);
            Window.AddFlags(WindowManagerFlags.TranslucentNavigation);

            // A non-light (dark) version text colour needs dark status-bar icons. The
            // LightStatusBar bit is OR-ed into the current decor flags so the flags already set
            // stay in place.
            if (!Util.IsLight(AppColor.StartActivityTextVersion))
            {
                var decorViewFlags = (int)Window.DecorView.SystemUiVisibility;
                decorViewFlags |= (int)Android.Views.SystemUiFlags.LightStatusBar;
                Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)decorViewFlags;
            }

            // LightNavigationBar is applied only on API 27 (OMr1) and later; on older systems the
            // navigation bar keeps its default icon colour.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.OMr1)
            {
                if (!Util.IsLight(AppColor.StartActivityText))
                {
                    var decorViewFlags = (int)Window.DecorView.SystemUiVisibility;
                    decorViewFlags |= (int)Android.Views.SystemUiFlags.LightNavigationBar;
                    Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)decorViewFlags;
                }
            }
            Window.SetStatusBarColor(Color.Transparent);
            Window.SetNavigationBarColor(Color.Transparent);

            // The listener reports the bottom window inset. onUpdate uses it as lblDescription's
            // bottom padding so the loading text stays above the translucent navigation bar. The
            // handler is subscribed further down, after lblDescription has been found.
            SimpleOnApplyWindowInsetsListener insetsListener = new SimpleOnApplyWindowInsetsListener();

            void onUpdate(int bottomInset)
            {
                lblDescription.SetPadding(lblDescription.PaddingLeft, lblDescription.PaddingTop, lblDescription.PaddingRight, bottomInset);
            }

            ViewCompat.SetOnApplyWindowInsetsListener(base.Window.DecorView.RootView, insetsListener);

            className = GetType().Name;

            // Текущая активнолсть для сохранения
            Util.UtilContext = this;

            // UI controls
            lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);
            lblVersion = FindViewById<TextView>(Resource.Id.lblVersion);
            lblLicense = FindViewById<TextView>(Resource.Id.lblLicense);
            lblWelcome = FindViewById<TextView>(Resource.Id.lblWelcome);

            var imgPicture = FindViewById<ImageView>(Resource.Id.imgPicture);
            pbPreloader = FindViewById<ImageView>(Resource.Id.pbPreloader);
               

            // Removing the handler before adding it leaves exactly one subscription of this local
            // function on the listener.
            insetsListener.OnUpdate -= onUpdate;
            insetsListener.OnUpdate += onUpdate;

            Overload.SetColor(pbPreloader, AppColor.StartActivityText);
            
            // Display density converts dp to pixels for the small image size below.
            var density = ApplicationContext.Resources.DisplayMetrics.Density;
            // Full-size images are decoded at the screen width in pixels.
            AppSettings.ImageSizeFull = ApplicationContext.Resources.DisplayMetrics.WidthPixels;
            // 112 dp in pixels, rounded. For example, density 2.75 gives Math.Round(308.0) = 308.
            AppSettings.ImageSizeSmall = Convert.ToInt16(Math.Round(112f * density));

            // картинки, поле photoUrl только у splashScreen
            if (AppSettings.DbIsInit && AppConfig.External != null && UtilShared.IsNotNull(AppConfig.External.SplashScreenUrl))
            {
                // залить картинку фоном
                OrganizationInfo organizationInfo = DatabaseHelper.GetOrganization();
                // Reads the cached splash photo from the local database, named from
                // "splashScreen", the organization id and index 0, decoded at the full screen
                // width. When it returns null, the picture from the layout stays.
                var bitmap = DatabaseHelper.GetPhoto(DatabaseHelper.GetPhotoFileName("splashScreen", organizationInfo.Id, 0), AppSettings.ImageSizeFull);
                if (bitmap != null)
                {
                    imgPicture.SetImageBitmap(bitmap);
                }
            }

            if ("centerCrop".ToLower() == "centerCrop".ToLower())
            {
                imgPicture.SetScaleType(ImageView.ScaleType.CenterCrop);
            }
            else if ("centerCrop".ToLower() == "center".ToLower())
            {
                imgPicture.SetScaleType(ImageView.ScaleType.Center);
            }
            else
            {
                imgPicture.SetScaleType(ImageView.ScaleType.FitCenter);
                imgPicture.SetAdjustViewBounds(false);
            }

            // анимация картинки
            imgPicture.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.slidein_down));

            // Runs before any download, so migrated settings, history and cards are already in
            // place when LoadBackgroundData starts working with them.
            CheckDatabaseRebuild(AppSettings.VersionCode);

            // собрать версию для вывода
            AppSettings.Version = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            // The version label is shown and the license label hidden; LoadBackgroundData fills
            // the text of both.
            lblVersion.Visibility = ViewStates.Visible;
            lblLicense.Visibility = ViewStates.Gone;

            // First load attempt. The same method is the retry target of both dialogs, so it can
            // run more than once per activity.
            LoadBackgroundData();
        }

        void ProgressStatus(bool isVisible)
        {
            // The preloader and the description text are shown or hidden together; the animation
            // runs only while they are visible.
            Overload.SetVisible(pbPreloader, isVisible, true);
            Overload.SetVisible(lblDescription, isVisible, false);
            if (isVisible)
            {
                pbPreloader.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.logo_in_center));
            }
            else
            {
                pbPreloader.ClearAnimation();
            }
        }

        // принудительно завершение работы
        void ForceClose(string message)
        {
            // A dialog with only a retry button. Both button events re-run LoadBackgroundData, and
            // because the dialog cannot be cancelled, the splash stays until a load succeeds or
            // the app is closed.
            PopupSimpleDialog popup = new PopupSimpleDialog("Запуск приложения", message, null, "Повторить", null);
            popup.OkClick -= LoadBackgroundData;
            popup.OkClick += LoadBackgroundData;
            popup.CancelClick -= LoadBackgroundData;
            popup.CancelClick += LoadBackgroundData;
            popup.Cancelable = false; // отменить диалог только по клику на кнопки
            popup.Show(this);
        }

        // показать сообщение о необходимости обновить
        void ShowUpdateNotification(string message, bool isRecommended)
        {
            // A mandatory update (isRecommended false) shows only the update button, so the user
            // cannot skip it. A recommended update also gets a second button.
            PopupSimpleDialog popup = new PopupSimpleDialog("Обновление", message, "Обновить", isRecommended ? "Не сейчас" : null, null);
            popup.CancelClick -= () =>
            {
                IsCheckRecommendedUpdate = false;
                LoadBackgroundData();
            };
            // Skipping a recommended update turns off the recommended check and reloads, so the
            // next LoadBackgroundDataAsync run continues past that check.
            popup.CancelClick += () =>
            {
                IsCheckRecommendedUpdate = false;
                LoadBackgroundData();
            };
            popup.OkClick -= () =>
            {
                var appStore = Util.GetAppStore(this);
                var updateLink = UtilShared.GetUpdateLink(appStore);
                if (UtilShared.IsNotNull(updateLink))
                {
                    try
                    {
                        StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(updateLink)));
                    }
                    catch
                    {
                        Util.ToastShow("Не удается обновить приложение. Попробуйте удалить приложение и установить его заново", ToastLength.Short);
                        ShowUpdateNotification(message, isRecommended);
                    }
                }
            };
            // Opens the store link for the install source in an external viewer. If starting it
            // throws, a toast is shown and the same dialog appears again, so the user is still
            // offered the update.
            popup.OkClick += () =>
            {
                var appStore = Util.GetAppStore(this);
                var updateLink = UtilShared.GetUpdateLink(appStore);
                if (UtilShared.IsNotNull(updateLink))
                {
                    try
                    {
                        StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(updateLink)));
                    }
                    catch
                    {
                        Util.ToastShow("Не удается обновить приложение. Попробуйте удалить приложение и установить его заново", ToastLength.Short);
                        ShowUpdateNotification(message, isRecommended);
                    }
                }
            };
            popup.Show(this);
        }

        async void ShowRegionList()
        {
            // Distinct region names from the cached city list, in first-seen order. The
            // null-conditional chain gives null when there is no list, and that case is handled
            // like an empty one. The index the picker returns is an index into this list.
            List<string> regionList = (await DatabaseHelper.GetCityListAsync())?.Select(x => x.Region)?.Distinct()?.ToList();
            if (regionList == null || regionList.Count == 0)
            {
                ForceClose("Ошибка обновления регионов. Проверьте подключение к интернету");
                return;
            }

            PopupMenuListDialog popup = new PopupMenuListDialog("Выберите регион", regionList, -1);
            // Without a cancel button the user has to pick a region.
            popup.ShowCancel = false;
            popup.OnButtonClick -= async (index) =>
            {
                await AppSettings.UpdateRegion(regionList[index]);
                ShowTabHostForm();
            };
            // Saves the chosen region and calls ShowTabHostForm again. AppSettings.Region is now
            // set, so that second call goes on to the main screen.
            popup.OnButtonClick += async (index) =>
            {
                await AppSettings.UpdateRegion(regionList[index]);
                ShowTabHostForm();
            };
            // The picker is shown through RunOnUiThread so it is created on the UI thread after
            // the await.
            RunOnUiThread(() =>
            {
                popup.Show(this);
            });
        }

        async void ShowTabHostForm()
        {
            // Polls every 100 ms until two seconds have passed since startTime. For example, if
            // loading finished after 0.7 s, this waits about another 1.3 s.
            while((DateTime.Now - startTime).TotalSeconds < 2)
            {
                await Task.Delay(100);
            }

            if (AppConfig.External.MetricaEventListStartApp)
            {
                Metrica.EventStartApp();
            }

            // With no saved region, the picker opens instead and this call ends; the picker's
            // handler calls this method again after the choice.
            if (UtilShared.IsNull(AppSettings.Region))
            {
                ShowRegionList();
                regionSelected = true;
                return;
            }

            // When the config asks for a region choice after start and none was just made, the
            // basket is cleared and UpdateRegion is called without an argument.
            if (!regionSelected && AppConfig.External.RegionSelectAfterStart)
            {
                DatabaseHelper.ClearBasket();
                await AppSettings.UpdateRegion();
            }

            // ClearTop with SingleTop reuses an existing TabHostForm instance instead of stacking
            // a new one on top of it.
            Android.Content.Intent intent = new Android.Content.Intent(this, typeof(TabHostForm)).AddFlags(Android.Content.ActivityFlags.ClearTop | Android.Content.ActivityFlags.SingleTop);
            var extras = Intent.Extras;
            if (extras != null)
            {
                // Push-message extras the activity was started with are passed on, with a reload
                // flag, only when the message has both a title and a body.
                var message = MyFirebaseMessagingService.GetMessageExtras(extras);
                if (message != null && UtilShared.IsNotNull(message.Title) && UtilShared.IsNotNull(message.Body))
                {
                    intent.PutExtras(Intent.Extras).PutExtra("reload", true);
                }
            }
            StartActivity(intent);
            // Removes the splash from the back stack, so Back from the main screen does not return
            // here.
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The welcome line replays its drop-in animation on every resume, but only when
            // LoadBackgroundData made it visible.
            if (lblWelcome.IsVisible())
            {
                lblWelcome.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.logo_top_down));
            }
        }

        /// <summary>
        /// Migrations for data saved by older versions. Each threshold is checked on its own, so
        /// several steps can run in one call. For example, 1300 runs the steps below 1470, 1600 and
        /// 1620, but not those below 1041 and 1229. A code of 0 skips every step.
        /// </summary>
        void CheckDatabaseRebuild(int previosVersionCode)
        {
            if (previosVersionCode == 0)
            {
                return;
            }

            if (previosVersionCode < 1041)
            {
                // Для всех версий ниже 1.041. Переоткрыть сеанс
                AppSettings.Update(AppSettings.RevisionClient, RevisionType.Nomenclature, 0);
            }

            if (previosVersionCode < 1229)
            {
                // Для всех версий ниже 1.229. Шифрует акаунт и бонусный счет
                AppSettings.SharedPreferencesBonusAndOwnerEncrypt();
                if (AppSettings.DbIsInit)
                {
                    DatabaseHelper.AddressAndHistoryEncrypt();
                }
            }

            if (previosVersionCode < 1470)
            {
                // Для всех версий ниже 1.470. 
                List<History> historyList = DatabaseHelper.GetHistoryList(true);
                if (historyList != null && historyList.Any())
                {
                    // Only entries with an empty Status are filled in. No order info and no
                    // request means Fail, a request without server order info means New, and
                    // otherwise the state and status come from the server order status and the
                    // self-service flag.
                    for(int i = 0; i < historyList.Count; i++)
                    {
                        if (UtilShared.IsNull(historyList[i].Status))
                        {
                            if (historyList[i].OrderInfo == null && historyList[i].OrderRequest == null)
                            {
                                // не отправлен
                                historyList[i].State = ApiDeliveryWorker.State.Fail;
                                historyList[i].Status = "Не отправлен";
                            }
                            else if (historyList[i].OrderInfo == null)
                            {
                                // новый
                                historyList[i].State = ApiDeliveryWorker.State.New;
                                historyList[i].Status = "Новый";
                            }
                            else
                            {
                                historyList[i].State = History.GetState(historyList[i].OrderInfo.Status);
                                historyList[i].Status = History.GetStatus(historyList[i].State, historyList[i].IsSelfService);
                            }
                        }
                    }
                    // The whole list is written back, including entries that already had a status.
                    DatabaseHelper.SaveHistoryList(historyList);
                }
            }

            if (previosVersionCode < 1600)
            {
                // Для всех версий ниже 1.600. Представление телефона для профиля в расширенном формате
                AppSettings.OwnerPhone = "+7" + AppSettings.OwnerPhone;
            }

            // Runs only when an old single-card rebill id is stored. It moves that card into the
            // multi-card list and makes it the default.
            if (previosVersionCode < 1620 && UtilShared.IsNotNull(AppSettings.CardOnlineRebillIdLast))
            {
                // Для всех версий ниже 1.620. Перевести старый способ привязки карты во многокарточный
                string cardPan = AppSettings.CardOnlinePanLast;
                // A masked number such as "427600***1234" splits into two parts and becomes
                // "****1234". Without "***" the pan is kept as it was.
                string[] cardPanSplit = cardPan.Split("***");
                if (cardPanSplit.Length > 1)
                {
                    cardPan = string.Format("****{0}", cardPanSplit[1]);
                }
                BankCard bankCard = new BankCard()
                {
                    Id = Guid.NewGuid(),
                    Pan = cardPan,
                    Type = BankCardTypeEnum.Undefined,
                    OnlinePayType = AppSettings.CardOnlineBankLast,
                    Token = AppSettings.CardOnlineRebillIdLast,
                };
                AppSettings.SaveBankCard(bankCard);
                AppSettings.SetBankCardDefault(bankCard.Id);
            }
        }

        /// <summary>
        /// async void entry point, also used for retries. It prepares the labels on the UI thread,
        /// checks the database, then hands the network work to LoadBackgroundDataAsync.
        /// </summary>
        async void LoadBackgroundData()
        {
            startTime = DateTime.Now;

            // версия
            lblVersion.Text = $"Версия {AppSettings.Version}";
            lblLicense.Text = "Не для коммерческого использования. Демонстрационная версия";
            lblDescription.Text = "Загрузка меню";

            // фамилия Имя
            Overload.SetHidden(lblWelcome, true);
            // The welcome text is shown only when both the owner name and the config's welcome
            // format are present; the owner name is inserted into that format.
            if (UtilShared.IsNotNull(AppSettings.OwnerName) && UtilShared.IsNotNull(AppConfig.External.SplashScreenWelcome))
            {
                Overload.SetText(lblWelcome, UtilShared.ToFormat(AppConfig.External.SplashScreenWelcome, AppSettings.OwnerName));
                Overload.SetVisible(lblWelcome, true, true);
            }

            // установка типизированного шрифта
            Util.SetTextFont(lblVersion, lblDescription, lblLicense);
            Util.SetTextFontBold(lblWelcome);

            // установка цвета текста
            Util.SetTextColor(AppColor.StartActivityTextVersion, lblVersion);
            Util.SetTextColor(AppColor.StartActivityText, lblDescription, lblLicense, lblWelcome);

            ProgressStatus(true);

            // кто-то удалил базу с SD карты
            if (!await DatabaseHelper.CheckDatabase())
            {
                AppSettings.DbIsInit = false;
                AppSettings.AddressId = Guid.Empty;
                AppSettings.AddressName = null;
                AppSettings.ArchiveIsload = false;
                AppSettings.RevisionClient = null;

                // обновление токена принудительно
                await ApiDeliveryWorker.GetTokenAsync(true);
            }

            // The work runs on a pool thread. Each outcome goes back through RunOnUiThread: Error
            // opens the retry dialog, Update the update prompt (IsExtended means recommended) and
            // Start the main screen.
            await Task.Run(async () => {

                LoadResult result = await LoadBackgroundDataAsync(this, IsCheckRecommendedUpdate);
                switch (result.Status)
                {
                    case LoadStatus.Error:
                        RunOnUiThread(() => ForceClose(result.Message));
                        break;
                    case LoadStatus.Update:
                        RunOnUiThread(() => ShowUpdateNotification(result.Message, result.IsExtended));
                        break;
                    case LoadStatus.Start:
                        RunOnUiThread(ShowTabHostForm);
                        break;
                }
            });
        }

        /// <summary>
        /// Returns at the first fatal problem; otherwise applies settings and returns Start.
        /// Online, a failed download is fatal only while DbIsInit is false, except for a
        /// nomenclature download forced by config. Offline, loading continues only if a config was
        /// loaded earlier.
        /// </summary>
        public static async Task<LoadResult> LoadBackgroundDataAsync(object sender, bool isCheckRecommendedUpdate)
        {
            // Snapshot taken before the downloads set DbIsInit to true. It lets the init-app
            // metric fire only on the run that first initialises the database.
            bool IsDbInit = AppSettings.DbIsInit;

            // загрузка конфига
            if (Util.IsOnline(sender))
            {
                if (!await DownloadConfigAsync())
                {
                    return new LoadResult() { Status = LoadStatus.Error, Message = "Ошибка настройки приложения. Проверьте подключение к интернету" };
                }
                if (AppConfig.External == null)
                {
                    return new LoadResult() { Status = LoadStatus.Error, Message = "Ошибка настройки приложения. Проверьте подключение к интернету" };
                }
                if (AppConfig.External.IsLockAppTask)
                {
                    return new LoadResult() { Status = LoadStatus.Error, Message = AppConfig.External.LockAppText };
                }
                if (AppSettings.DbIsInit && AppConfig.External.IsDeleteAllPhotoTask)
                {
                    DatabaseHelper.DeleteAllPhoto();
                    AppSettings.IsRefreshImage = true;
                }

                // проверка на необходимость обновления
                int currentBuild = Convert.ToInt32(AppSettings.Version.Substring(AppSettings.Version.LastIndexOf('.') + 1));
                AppStoreType appStore = Util.GetAppStore(sender);
                // An unknown install source skips both update checks. The minimum build forces an
                // update (IsExtended false); the recommended build is checked only while the user
                // has not skipped it.
                if (appStore != AppStoreType.Undefined)
                {
                    if (UtilShared.GetUpdateMinBuild(appStore) > currentBuild)
                    {
                        return new LoadResult() { Status = LoadStatus.Update, Message = AppConfig.External.UpdateNotification, IsExtended = false };
                    }
                    if (isCheckRecommendedUpdate && UtilShared.GetUpdateMinBuildRecommended(appStore) > currentBuild)
                    {
                        return new LoadResult { Status = LoadStatus.Update, Message = AppConfig.External.UpdateNotification, IsExtended = true };
                    }
                }
                if (AppSettings.DbIsInit && AppConfig.External.IsDeleteAllAddressTask)
                {
                    DatabaseHelper.SaveAddressList(new List<Address>());
                }

                // загрузка городов если первый запуск или был смен конифг (возможно сменился город)
                if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.CityList) || UtilShared.IsNull(AppSettings.Region))
                {
                    // The city list is fetched on a first run, when its revision is stale or when
                    // no region is saved.
                    if (!await DownloadCityListAsync() && !AppSettings.DbIsInit)
                    {
                        return new LoadResult() { Status = LoadStatus.Error, Message = "Ошибка обновления регионов. Проверьте подключение к интернету" };
                    }
                }

                if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.Nomenclature) || AppConfig.External.IsUpdateNomenclatureTask)
                {
                    // A failed menu download is fatal when the database is new or the config
                    // requires the update; otherwise the cached menu stays in use.
                    if (!await DownloadNomenclatureAsync())
                    {
                        if (!AppSettings.DbIsInit || AppConfig.External.IsUpdateNomenclatureTask)
                        {
                            return new LoadResult() { Status = LoadStatus.Error, Message = "Ошибка обновления меню. Проверьте подключение к интернету" };
                        }
                    }
                }
                if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.TerminalList))
                {
                    if (!await DownloadTerminalListAsync() && !AppSettings.DbIsInit)
                    {
                        return new LoadResult() { Status = LoadStatus.Error, Message = "Ошибка обновления данных организации. Проверьте подключение к интернету" };
                    }
                }

                // Marketing actions are downloaded only when the config enables them.
                if (AppConfig.External.MarketingActionAvailable && (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.ActionList)))
                {
                    if (!await DownloadActionListAsync() && !AppSettings.DbIsInit)
                    {
                        return new LoadResult() { Status = LoadStatus.Error, Message = "Ошибка обновления данных организации. Проверьте подключение к интернету" };
                    }
                }
                if (!AppSettings.DbIsInit || AppSettings.IsNeedUpdate(AppSettings.RevisionClient, RevisionType.OrganizationInfo))
                {
                    if (!await DownloadOrganizationInfoAsync() && !AppSettings.DbIsInit)
                    {
                        return new LoadResult() { Status = LoadStatus.Error, Message = "Ошибка обновления данных организации. Проверьте подключение к интернету" };
                    }
                }

                // Marked as initialised only after every required download on the first run
                // succeeded. Later failures keep older cached data without failing the start.
                AppSettings.DbIsInit = true;
                AppSettings.StartAppWithoutInternet = false;
            }
            else
            {
                // Offline start needs a config loaded earlier; the flag tells the rest of the app
                // it started without internet.
                if (AppConfig.External == null)
                {
                    return new LoadResult() { Status = LoadStatus.Error, Message = "Отсутствует доступ к интернету" };
                }
                AppSettings.StartAppWithoutInternet = true;
            }

            // сброс региона, если по выбранному названию нет контент и по состоянию в памяти
            var cityListAll = DatabaseHelper.GetCityList();
            // An empty region with no cached cities is reported and fails the start. A saved
            // region that is not among the cached cities is cleared, so ShowTabHostForm opens the
            // picker.
            if (UtilShared.IsNull(AppSettings.Region))
            {
                if (cityListAll == null || cityListAll.Count == 0)
                {
                    ApiDeliveryWorker.SendError("Ошибка. Пустой Region из настроек", new string[] { typeof(StartForm).ToString(), "LoadBackgroundAsync" });
                    return new LoadResult() { Status = LoadStatus.Error, Message = "Сервер недоступен. Попробуйте повторить позднее" };
                }
            }
            else
            {
                if (!cityListAll.Any(x => x.Region == AppSettings.Region))
                {
                    await AppSettings.UpdateRegion(string.Empty);
                }
            }

            // инициализация метрики
            if (AppConfig.External.FirebaseAnalitycs || UtilShared.IsNotNull(FacebookAppId) || UtilShared.IsNotNull(AppConfig.External.AppsFlyerDevKey))
            {
                // Metrics start when any one of the three analytics settings is present.
                Metrica.Init(AppDelegate.Sender);
            }
            if (!IsDbInit && AppConfig.External.MetricaEventListInitApp)
            {
                Metrica.EventInitApp();
            }
            Maps.Init(AppConfig.External.GoogleMapsApiKey);

            // настройки
            if (AppConfig.External.OrderTypeRequired)
            {
                // A required order type is reset at every start, so none carries over from the
                // previous session.
                AppSettings.OrderTypeActive = OrderTypeEnum.None;
            }
            if (AppConfig.External.FreeProductAddBasketAuto)
            {
                DatabaseHelper.ClearRejectFreeProduct();
            }
            // The order comment and promo code are cleared at every start.
            AppSettings.OrderComment = string.Empty;
            AppSettings.PromoCode = string.Empty;

            return new LoadResult() { Status = LoadStatus.Start };
        }

        /// <summary>
        /// Outcome of LoadBackgroundDataAsync. Message holds the text for the error or update
        /// dialog; IsExtended matters only for Update, where true means a recommended update the
        /// user may skip.
        /// </summary>
        public class LoadResult
        {
            public LoadStatus Status { get; set; }
            public string Message { get; set; }
            public bool IsExtended { get; set; }
        }

        /// <summary>
        /// Status values that LoadBackgroundData maps to the retry dialog, the update prompt and
        /// the main screen.
        /// </summary>
        public enum LoadStatus
        {
            Error = 0,
            Update = 1,
            Start = 2
        }

        public static async Task<bool> DownloadConfigAsync()
        {
            if (AppConfig.External != null)
            {
                // The cached config is reused while it is no older than ConfigDownloadGap minutes
                // and its saved time is not in the future. For example, with a gap of 30 and a
                // last update 10 minutes ago, no request is made. A saved time ahead of the clock
                // fails the second test and forces a download.
                if (((DateTime.Now - AppSettings.ConfigExternalLastUpdate).TotalMinutes <= AppConfig.External.ConfigDownloadGap) && (DateTime.Now > AppSettings.ConfigExternalLastUpdate))
                {
                    // не обновлять если прошло менее чем установленный интервал и дате больше чем сохраненная (пришло обновление с сервера).
                    return true;
                }
            }

            ConfigExternal configExternal = await ApiDeliveryWorker.GetConfigAsync();
            if (configExternal != null)
            {
                AppSettings.UpdateConfigExternal(configExternal);
                return true;
            }
            // When the server returns null, the method still reports success if a cached config
            // exists; it fails only when there is none.
            if (AppConfig.External == null)
            {
                // в случае если с сервера пришел null и ранее не был загружен конфиг.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves the city list, clears a saved region that is no longer listed, and selects the
        /// only region when there is just one. It restores the saved city or falls back to the
        /// first city, updates the multi-region and multi-city flags, and records the revision
        /// last, so a failure before that point leads to another download next time.
        /// </summary>
        public static async Task<bool> DownloadCityListAsync()
        {
            // получить все регионы
            ApiDeliveryWorker.GetCityListResponse response = await ApiDeliveryWorker.GetCityListAsync();
            if (response == null || !DatabaseHelper.SaveCityList(response.CityList))
            {
                return false;
            }

            // очистка active state
            List<string> regionList = response.CityList.Where(x => UtilShared.IsNotNull(x.Region)).Select(x => x.Region).Distinct().ToList();
            // Cities without a region are left out; a list with no named region counts as a
            // failure even though the cities were saved.
            if (regionList == null || regionList.Count == 0)
            {
                return false;
            }

            if (UtilShared.IsNotNull(AppSettings.Region))
            {
                if (!regionList.Any(x => x == AppSettings.Region))
                {
                    await AppSettings.UpdateRegion(string.Empty);
                }
            }
            AppSettings.IsRegionMulty = (regionList.Count > 1);

            // если регион единственный, то заполнить данные
            if (UtilShared.IsNull(AppSettings.Region) && regionList.Count == 1)
            {
                await AppSettings.UpdateRegion(regionList.First());
            }

            // если был выбран город, данные заполнить
            var cityList = response.CityList.Where(x => x.Id == AppSettings.CityId);
            // The saved CityId wins and also sets its region. Otherwise the first city in the
            // response becomes the current one.
            if (cityList != null && cityList.Any())
            {
                string cityRegion = cityList.FirstOrDefault()?.Region;
                if (UtilShared.IsNotNull(cityRegion))
                {
                    await AppSettings.UpdateRegion(cityRegion);
                }
                AppSettings.UpdateCity(cityList.First().Id, cityList.First().Name, cityList.First().Alias);
            }
            else if (response.CityList != null && response.CityList.Any())
            {
                AppSettings.UpdateCity(response.CityList.First().Id, response.CityList.First().Name, response.CityList.First().Alias);
            }

            // More than one city in the current region makes the city multi-select. For example,
            // three cities in region A and one in B give true in A and false in B.
            AppSettings.IsCityMulty = response.CityList.Count(x => UtilShared.IsNotNull(x.Region) && (x.Region == AppSettings.Region)) > 1;
            
            // The revision is saved only after the list was stored, so any earlier failure keeps
            // it stale and the list is downloaded again on the next start.
            AppSettings.Update(AppSettings.RevisionClient, RevisionType.CityList, response.Revision);
            return true;
        }

        /// <summary>
        /// Saves departments, groups and products in that order. Any failed save or exception
        /// returns false before the revision is recorded, so the menu is downloaded again next
        /// time.
        /// </summary>
        static async Task<bool> DownloadNomenclatureAsync()
        {
            ApiDeliveryWorker.GetNomenclatureResponse response = await ApiDeliveryWorker.GetNomenclatureAsync();

            try
            {
                if (response == null)
                {
                    return false;
                }

                if (!await DatabaseHelper.SaveDepartmentListAsync(response.Nomenclature?.DepartmentList))
                {
                    return false;
                }

                AppSettings.IsDepartmentMulty = (response.Nomenclature?.DepartmentList?.Count > 1);

                if (!await DatabaseHelper.SaveGroupListAsync(response.Nomenclature.GroupList))
                {
                    return false;
                }
                if (!await DatabaseHelper.SaveProductAsync(response.Nomenclature.ProductList))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }

            // After a new menu, images are marked for refresh and the basket is cleared, because
            // it may refer to products that no longer exist.
            AppSettings.IsRefreshImage = true;
            DatabaseHelper.ClearBasket();
            // The "!= true" comparison also treats a missing department list as "active department
            // not found". The fallback is the first department, or Guid.Empty when there are none.
            if (response?.Nomenclature?.DepartmentList?.Any(x => x.Id == AppSettings.DepartmentIdActive) != true)
            {
                await AppSettings.UpdateDepartmentAsync(response?.Nomenclature?.DepartmentList?.FirstOrDefault()?.Id ?? Guid.Empty);
            }

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.Nomenclature, response.Revision);
            return true;
        }

        public static async Task<bool> DownloadTerminalListAsync()
        {
            ApiDeliveryWorker.GetTerminalListResponse response = await ApiDeliveryWorker.GetTerminalListAsync();
            if (response == null || !DatabaseHelper.SaveTerminalList(response.TerminalList))
            {
                return false;
            }

            // получить данные о том кто выдает заказ
            if (UtilShared.IsNotNull(AppSettings.Region))
            {
                // The saved region is applied again after the new terminal list is stored, so
                // region data is rebuilt from the fresh terminals.
                await AppSettings.UpdateRegion(AppSettings.Region);
            }

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.TerminalList, response.Revision);
            return true;
        }

        public static async Task<bool> DownloadActionListAsync()
        {
            ApiDeliveryWorker.GetActionListResponse response = await ApiDeliveryWorker.GetActionListAsync();
            if (response == null || !DatabaseHelper.SaveActionList(response.ActionList))
            {
                return false;
            }

            // Actions carry images, so an image refresh is flagged along with the new revision.
            AppSettings.IsRefreshImage = true;
            AppSettings.Update(AppSettings.RevisionClient, RevisionType.ActionList, response.Revision);
            return true;
        }

        public static async Task<bool> DownloadOrganizationInfoAsync()
        {
            ApiDeliveryWorker.GetOrganizationInfoResponse response = await ApiDeliveryWorker.GetOrganizationInfoAsync();
            if (response == null || !DatabaseHelper.SaveOrganization(response.OrganizationInfo))
            {
                return false;
            }

            // The organization phone is copied into settings only after the organization record is
            // saved, and the revision is recorded after that.
            AppSettings.OrganizationPhone = response.OrganizationInfo.Phone;
            AppSettings.Update(AppSettings.RevisionClient, RevisionType.OrganizationInfo, response.Revision);
            return true;
        }

        public static async Task<bool> DownloadDeliveryIntervalListAsync()
        {
            ApiDeliveryWorker.GetDeliveryIntervalListListResponse response = await ApiDeliveryWorker.GetDeliveryIntervalListAsync();
            // Same save-then-record-revision pattern as the other downloads; a null response or a
            // failed save returns false and leaves the revision unchanged.
            if (response == null || !DatabaseHelper.SaveDeliveryIntervalList(response.DeliveryIntervalList))
            {
                return false;
            }

            AppSettings.Update(AppSettings.RevisionClient, RevisionType.DeliveryIntervalList, response.Revision);
            return true;
        }
    }
}
