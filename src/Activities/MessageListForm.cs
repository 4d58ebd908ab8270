/*
 * Shows stored push messages in two tabs: news, meaning Type "news", and every other type. It lets
 * the user open a message's link, jump to an order's history, copy or delete entries, and turn on
 * notification permission. OnCreate binds views and handlers, then OnCreateActivity selects the
 * news tab, loads messages through LoadMessageAsync and rebuilds the adapter through SetAdapter.
 * LoadMessageAsync subscribes to the shared OnMessageUpdate event. An event that arrives while the
 * form is paused sets isMesageUpdate, so the reload waits until OnResume. Deletions rewrite the
 * whole stored list and then raise the message update event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using Newtonsoft.Json;


namespace DeliveryMobile
{
    [Activity(Label = "Уведомления", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MessageListForm : Activity
    {
        #region Fields

        private ListView lvMessage;

        private ImageView pbRefresh;
        private TextView lblEmptyList;

        private TextView lblPermission;
        private ToggleButton btnNews;
        private ToggleButton btnNotification;
        private LinearLayout vBottomPanel;

        private LinearLayout vPermission;
        private Button btnPermission;

        /// <summary>
        /// Parent activity when this form is hosted inside an activity group, otherwise this
        /// activity; used for dialogs, toasts and the list adapter.
        /// </summary>
        private Activity context;

        /// <summary>
        /// Guard that drops item taps while one is handled and for one second afterwards, so a
        /// quick double tap does not open two screens.
        /// </summary>
        private bool clickItem = false;

        /// <summary>
        /// Request code passed to RequestPermissions and matched in OnRequestPermissionsResult to
        /// recognise this form's notification request.
        /// </summary>
        private const int RequestPostNotificationsId = 1000;

        #endregion
        #region Properties

        /// <summary>
        /// Static handle to the live form, set only after the first load in OnCreateActivity and
        /// cleared in CloseForm.
        /// </summary>
        public static MessageListForm self;

        /// <summary>
        /// Set when an update event arrives while the form is paused; OnResumeForm reads it to
        /// reload once the form is visible again.
        /// </summary>
        private bool isMesageUpdate = false;
        /// <summary>
        /// True from SubscribeEvent or OnResumeForm until OnPause; decides whether an update event
        /// reloads now or is deferred.
        /// </summary>
        private bool isFormVisible = false;

        /// <summary>
        /// Messages of both tabs together; each tab filters this list, and it is null after a
        /// failed load.
        /// </summary>
        private List<Message> messageList;
        /// <summary>
        /// Message passed in the launching intent; its link is offered only after the first load
        /// finishes.
        /// </summary>
        private Message message;

        private bool isTabNews = true;

        /// <summary>
        /// Menu order must match the indexes in OnLongItemClick: 0 copies the body, 1 deletes one
        /// entry, 2 deletes every entry of the current tab.
        /// </summary>
        private readonly List<string> popupList = new()
        {
            "Скопировать текст",
            "Удалить",
            "Удалить все"
        };

        #endregion
        #region Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            void btnBack_Click(object sender, EventArgs e)
            {
                this.CloseForm();
            }

            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.lMessage);
            // Dialogs and toasts go through the hosting parent when there is one, so they attach
            // to the visible window.
            this.context = this.Parent ?? this;
            Util.UtilContext = this.context;
            Overload.TabHostActivity(this)?.SetStatusBarColor(AppColor.StatusBarBG, true);
            try
            {
                // A missing extra becomes an empty string, which deserializes to null; malformed
                // JSON is caught and also treated as no message.
                this.message = JsonConvert.DeserializeObject<Message>(Intent.GetStringExtra("paramMessage") ?? string.Empty);
            }
            catch
            {
                this.message = null;
            }
            Button btnBack = this.FindViewById<Button>(Resource.Id.btnBack);
            this.btnNews = this.FindViewById<ToggleButton>(Resource.Id.btnNews);
            this.lvMessage = this.FindViewById<ListView>(Resource.Id.lvMessage);
            this.lblEmptyList = this.FindViewById<TextView>(Resource.Id.lblEmptyList);
            this.vBottomPanel = this.FindViewById<LinearLayout>(Resource.Id.vBottomPanel);
            this.btnNotification = this.FindViewById<ToggleButton>(Resource.Id.btnNotification);
            this.pbRefresh = this.FindViewById<ImageView>(Resource.Id.pbRefresh);
            this.vPermission = this.FindViewById<LinearLayout>(Resource.Id.vPermission);
            this.lblPermission = this.FindViewById<TextView>(Resource.Id.lblPermission);
            this.btnPermission = this.FindViewById<Button>(Resource.Id.btnPermission);
            Overload.SetColor(this.pbRefresh, AppColor.FormTextListView);

            Util.SetTextFont(true, "font1", btnBack);
            Util.SetTextFont(this.lblEmptyList, this.btnNews, this.btnNotification);
            Overload.SetText(btnBack, UtilShared.ToUpper("Уведомления"));
            Overload.SetText(this.btnNews, "Новости");
            Overload.SetText(this.btnNotification, "Сообщения");
            this.lblEmptyList.Text = "Список пуст";
            // Removing before adding keeps exactly one handler attached even if OnCreate runs
            // again on the same view.
            btnBack.Click -= btnBack_Click;
            btnBack.Click += btnBack_Click;
            Overload.SetOnClick(this.btnPermission, () => { this.ShowPushNotificationsPermissionAsync(); });
            this.btnNews.Click -= this.btnNews_Click;
            this.btnNews.Click += this.btnNews_Click;
            this.btnNotification.Click -= this.btnNotification_Click;
            this.btnNotification.Click += this.btnNotification_Click;
            // Height of the tab bar of the enclosing TabHost, added to the bottom panel's margin
            // so the panel sits above the bar; 0 when the form is not inside a tab host.
            int marginBottom = this.context?.Parent?.FindViewById<TabHost>(Android.Resource.Id.TabHost)?.TabWidget?.MeasuredHeight ?? 0;
            var lp = (RelativeLayout.LayoutParams)this.vBottomPanel.LayoutParameters;
            lp.BottomMargin += marginBottom;
            this.vBottomPanel.LayoutParameters = lp;
            this.vBottomPanel.RequestLayout();
            this.OnCreateActivity();
        }

        /// <summary>
        /// Does nothing when there is no message or no link. Otherwise it asks for confirmation,
        /// showing the body, and on "yes" opens the link with ACTION_VIEW. A bad link or no app
        /// able to handle it only produces a toast.
        /// </summary>
        public static void ShowUrlDialog(Activity context, Message message)
        {
            if (message == null || UtilShared.IsNull(message.Url)) { return; }
            PopupSimpleDialog dialog = new PopupSimpleDialog("Открыть ссылку?", message.Body, "Да", "Нет");
            dialog.OkClick -= OnOk;
            dialog.OkClick += OnOk;
            dialog.Show(context);

            void OnOk()
            {
                try
                {
                    Android.Net.Uri uri = Android.Net.Uri.Parse(message.Url);
                    Intent intent = new Intent(Intent.ActionView, uri);
                    context.StartActivity(intent);
                }
                catch
                {
                    Util.ToastShow("Не удается открыть ссылку", ToastLength.Short, context);
                }
            }
        }

        /// <summary>
        /// Switches to the news tab: updates the flag and the toggle states, makes the active label
        /// bold, and refilters the current list without reloading it from the database.
        /// </summary>
        private void btnNews_Click(object sender, EventArgs e)
        {
            this.isTabNews = true;
            this.btnNews.Checked = true;
            this.btnNotification.Checked = false;
            Util.SetTextFont(true, this.btnNews);
            Util.SetTextFont(false, this.btnNotification);
            this.SetAdapter();
        }

        private void btnNotification_Click(object sender, EventArgs e)
        {
            this.isTabNews = false;
            this.btnNotification.Checked = true;
            this.btnNews.Checked = false;
            Util.SetTextFont(true, this.btnNotification);
            Util.SetTextFont(false, this.btnNews);
            this.SetAdapter();
        }

        /// <summary>
        /// Rebuilds the list for the current tab from messageList. For example, with messages typed
        /// news, order and promo, the news tab shows 1 and the messages tab shows 2. Handlers are
        /// unhooked from the old adapter first so it stops calling back into the form. When
        /// messageList is null, the old adapter stays in place but the list is hidden.
        /// </summary>
        private void SetAdapter()
        {
            List<Message> tabMessageList = this.messageList?.Where(m => this.isTabNews ? (m.Type == "news") : (m.Type != "news")).ToList();
            if (this.lvMessage.Adapter != null)
            {
                (this.lvMessage.Adapter as MessageListAdapter).OnLongItemClick -= this.OnLongItemClick;
                (this.lvMessage.Adapter as MessageListAdapter).OnItemClick -= this.adapter_OnItemClick;
            }
            if (tabMessageList != null)
            {
                MessageListAdapter adapter = new MessageListAdapter(this.context, tabMessageList);
                adapter.OnItemClick -= this.adapter_OnItemClick;
                adapter.OnItemClick += this.adapter_OnItemClick;
                adapter.OnLongItemClick -= this.OnLongItemClick;
                adapter.OnLongItemClick += this.OnLongItemClick;
                this.lvMessage.Adapter = adapter;
            }
            // The list is shown only when the tab has at least one message; the empty label takes
            // its place otherwise.
            Overload.SetVisible(this.lvMessage, tabMessageList?.Any() ?? false);
            Overload.SetVisible(this.lblEmptyList, !Overload.IsVisible(this.lvMessage));
        }

        /// <summary>
        /// Counts only the current tab's adapter, so it can report empty even while the other tab
        /// still has messages.
        /// </summary>
        private bool ListIsEmpty()
        {
            return (this.lvMessage.Adapter as MessageListAdapter).Count == 0;
        }

        /// <summary>
        /// The reset is scheduled in finally, so the guard clears one second after the click is
        /// handled, even if handling throws.
        /// </summary>
        private async void adapter_OnItemClick(Guid id)
        {
            if (this.clickItem) { return; }
            this.clickItem = true;
            try
            {
                await this.OnItemClick(id);
            }
            finally
            {
                // Not awaited: the flag is cleared on a background continuation while this method
                // has already returned.
                Task.Delay(1000).ContinueWith(t => { this.clickItem = false; });
            }
        }

        /// <summary>
        /// Opens the order history screen inside the parent MenuActivityGroup. The cast requires
        /// that parent. The history may be null when the message has a link, and the message itself
        /// is passed along only in that case so the history screen can offer the link.
        /// </summary>
        private void PushHistoryForm(History history, Message item)
        {
            var intent = new Intent(this, typeof(HistoryForm));
            intent.PutExtra("paramHistory", JsonConvert.SerializeObject(history));
            intent.PutExtra("orderState", (int)item.OrderState);
            intent.PutExtra("orderStatus", item.OrderStatus);
            if (UtilShared.IsNotNull(item.Url))
            {
                intent.PutExtra("paramMessage", UtilShared.Serialized(item));
            }
            intent.AddFlags(ActivityFlags.ClearTop);
            ((MenuActivityGroup)this.Parent).StartChildActivity(nameof(HistoryForm), intent);
        }

        /// <summary>
        /// Hides the list and empty label, lets the bottom panel follow the list's visibility, and
        /// spins the refresh image while data loads.
        /// </summary>
        private void StartRefreshAnimation()
        {
            Overload.SetHidden(this.lblEmptyList);
            Overload.SetHidden(this.lvMessage);
            Overload.SetVisible(this.vBottomPanel, Overload.IsVisible(this.lvMessage));
            Overload.StartProgressBar(this.pbRefresh);
        }

        /// <summary>
        /// Brings the bottom panel back and shows the empty label only if SetAdapter left the list
        /// hidden.
        /// </summary>
        private void StopRefreshAnimation()
        {
            Overload.StopProgressBar(this.pbRefresh);
            Overload.SetVisible(this.vBottomPanel);
            Overload.SetVisible(this.lblEmptyList, !Overload.IsVisible(this.lvMessage));
        }

        protected override void OnResume()
        {
            base.OnResume();
            this.OnResumeForm();
            // Rechecked on every resume because the user may come back from the system settings
            // with the permission changed.
            Overload.SetVisible(this.vPermission, AppSettings.BonusSystem.ShouldReceivePromoActionsInfo && !this.IsPushNotificationsGranted());
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Marks the form hidden so update events received while paused are deferred instead of
            // reloading off-screen.
            this.OnStopForm();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Detaches from the app-wide sender so it no longer calls into a destroyed activity.
            this.UnSubscribeEvent();
        }

        /// <summary>
        /// Reloads the list first, then offers the link carried by the new intent, if any.
        /// </summary>
        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            await LoadMessageAsync();
            Message message;
            try
            {
                message = JsonConvert.DeserializeObject<Message>(intent.GetStringExtra("paramMessage") ?? string.Empty);
            }
            catch
            {
                message = null;
            }
            if (message != null && UtilShared.IsNotNull(message.Url))
            {
                ShowUrlDialog(this.context, message);
            }
        }

        /// <summary>
        /// Clears the static handle and lets the parent group handle back navigation, with a
        /// slide-down exit animation.
        /// </summary>
        public void CloseForm()
        {
            MessageListForm.self = null;
            (this.Parent as MenuActivityGroup)?.OnBackPressed();
            OverridePendingTransition(0, Resource.Animation.slide_down_out);
        }

        public override void OnBackPressed()
        {
            this.CloseForm();
            OverridePendingTransition(0, Resource.Animation.slide_down_out);
        }

        private async Task<bool> IsPushNotificationsGrantedAsync()
        {
            return this.IsPushNotificationsGranted();
        }

        private bool IsPushNotificationsGranted()
        {
            // Below Android 13 (Tiramisu) posting notifications needs no runtime permission, so it
            // counts as granted.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu) { return true; }
            return this.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) == Permission.Granted;
        }

        /// <summary>
        /// The first tap shows the system prompt and records that it was used. Later taps, or any
        /// tap where the system asks for a rationale, open the app's settings page instead. It
        /// returns at once when the permission is already granted.
        /// </summary>
        private async Task ShowPushNotificationsPermissionAsync()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu) { return; }
            if (await IsPushNotificationsGrantedAsync()) { return; }
            if (AppSettings.RequestPermissionsPostNotificationsNative || ShouldShowRequestPermissionRationale(Android.Manifest.Permission.PostNotifications))
            {
                this.RunOnUiThread(() => { this.OpenSettingsPushNotifications(); });
            }
            else
            {
                AppSettings.RequestPermissionsPostNotificationsNative = true;
                this.RunOnUiThread(() => { this.RequestPermissions(new[] { Android.Manifest.Permission.PostNotifications }, RequestPostNotificationsId); });
            }
        }

        /// <summary>
        /// Only this form's request code is handled. A denial turns promo notifications off on the
        /// server and hides the banner. A grant or an empty result does nothing here, and the
        /// banner is re-evaluated on the next resume.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode != RequestPostNotificationsId) { return; }
            if ((grantResults != null) && (grantResults.Length > 0) && (grantResults[0] != Permission.Granted))
            {
                await UpdateShouldReceivePromoActionsInfoDisableAsync();
                Overload.SetHidden(this.vPermission);
                return;
            }
        }

        /// <summary>
        /// Opens this package's application details page in the system settings, where
        /// notifications can be enabled by hand.
        /// </summary>
        private void OpenSettingsPushNotifications()
        {
            var intent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS");
            intent.AddFlags(ActivityFlags.NewTask);
            global::Android.Net.Uri uri = global::Android.Net.Uri.FromParts("package", this.PackageName, null);
            intent.SetData(uri);
            StartActivity(intent);
        }

        /// <summary>
        /// Unsubscribing first keeps a single handler even though every LoadMessageAsync call ends
        /// here.
        /// </summary>
        private void SubscribeEvent()
        {
            this.UnSubscribeEvent();
            AppDelegate.Sender.OnMessageUpdate += this.MessageUpdateIfNeeded;
            this.isFormVisible = true;
        }

        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnMessageUpdate -= this.MessageUpdateIfNeeded;
        }

        /// <summary>
        /// The event may come from a background sender, so the reload is moved to the UI thread.
        /// When paused, the flag is left set: an event while paused gives isMesageUpdate true, and
        /// the next OnResumeForm calls back here, reloads and resets the flag to false.
        /// </summary>
        private void MessageUpdateIfNeeded()
        {
            if (this.isFormVisible)
            {
                this.RunOnUiThread(async () => { await this.LoadMessageAsync(); });
            }
            this.isMesageUpdate = !this.isFormVisible;
        }

        private void OnResumeForm()
        {
            // Already visible, for example because SubscribeEvent set the flag during the first
            // load, so there is nothing deferred to replay.
            if (this.isFormVisible) { return; }
            this.isFormVisible = true;
            if (this.isMesageUpdate)
            {
                this.MessageUpdateIfNeeded();
            }
        }

        private void OnStopForm()
        {
            this.isFormVisible = false;
        }

        /// <summary>
        /// Order matters. Selecting the news tab first sets isTabNews before the load filters the
        /// list. The static handle and the link dialog wait until messages exist. The permission
        /// banner is decided last.
        /// </summary>
        private async void OnCreateActivity()
        {
            Overload.SetText(this.lblPermission, "Чтобы не пропустить важные сообщения и обновления, необходимо включить уведомления в настройках.");
            Overload.SetText(this.btnPermission, "Включить".ToUpper());
            Util.SetTextFont(11f, this.lblPermission);
            Util.SetTextFont(11f, this.btnPermission);
            this.btnNews_Click(this.btnNews, EventArgs.Empty);
            await this.LoadMessageAsync();
            this.SetAdapter();
            MessageListForm.self = this;
            if (this.message != null && UtilShared.IsNotNull(this.message.Url))
            {
                ShowUrlDialog(this, this.message);
            }
            Overload.SetVisible(this.vPermission, AppSettings.BonusSystem.ShouldReceivePromoActionsInfo && !await this.IsPushNotificationsGrantedAsync());
        }

        /// <summary>
        /// A failed read leaves messageList null and shows a toast, and the spinner always stops.
        /// Subscription happens after the load, even a failed one, so later updates still trigger
        /// reloads.
        /// </summary>
        private async Task LoadMessageAsync()
        {
            this.StartRefreshAnimation();
            try
            {
                try
                {
                    this.messageList = await DatabaseHelper.GetMessageListAsync();
                }
                catch
                {
                    this.messageList = null;
                    Util.ToastShow("Не удалось загрузить уведомления", ToastLength.Short, this.context);
                }
                this.SetAdapter();
            }
            finally
            {
                this.StopRefreshAnimation();
            }
            this.SubscribeEvent();
        }

        /// <summary>
        /// Finds the tapped message in the full list. News with a link opens the link dialog. An
        /// order message with a non-empty OrderId loads its history and opens the history screen.
        /// Anything else is ignored.
        /// </summary>
        private async Task OnItemClick(Guid id)
        {
            if (this.ListIsEmpty()) { return; }
            Message item = this.messageList.Find(m => m.Id == id);
            if (item == null) { return; }
            if (item.Type == "news" && UtilShared.IsNotNull(item.Url))
            {
                ShowUrlDialog(this.context, item);
                return;
            }
            if ((item.Type != "order") || (item.OrderId == null) || (item.OrderId == Guid.Empty)) { return; }
            History history = await DatabaseHelper.GetHistoryAsync(item.OrderId.Value);
            // Goes on when the history was found, or when none was found but the message has a
            // link to pass along.
            if ((history == null) && UtilShared.IsNull(item.Url)) { return; }
            this.PushHistoryForm(history, item);
        }

        /// <summary>
        /// Looks up the message by id, vibrates and shows the context menu. Copy returns without
        /// saving. Both delete actions only touch messages of the current tab's type. Any other
        /// index, such as the cancel button's, skips the switch and still saves and raises the
        /// update.
        /// </summary>
        private void OnLongItemClick(Guid id)
        {
            if (this.ListIsEmpty()) { return; }
            Message item = this.messageList.Find(m => m.Id == id);
            if (item == null) { return; }
            Util.VibrateHeavy(this.context);
            PopupMenuListDialog dialog = new PopupMenuListDialog(item.Title, this.popupList, -1);
            dialog.OnButtonClick -= OnButtonClick;
            dialog.OnButtonClick += OnButtonClick;
            dialog.ShowCancel = true;
            dialog.Show(this.context);

            void OnButtonClick(int index)
            {
                switch (index)
                {
                    case 0:
                        Util.SetClipboard(item.Body, this.context);
                        Util.ToastShow("Скопировано", ToastLength.Short, this.context);
                        return;
                    case 1:
                        if (this.isTabNews)
                        {
                            // Matching on type as well as id keeps a same-id message in the other
                            // tab untouched.
                            this.messageList.RemoveAll(m => m.Type == "news" && m.Id == id);
                        }
                        else
                        {
                            this.messageList.RemoveAll(m => m.Type != "news" && m.Id == id);
                        }
                        break;
                    case 2:
                        if (this.isTabNews)
                        {
                            this.messageList.RemoveAll(m => m.Type == "news");
                        }
                        else
                        {
                            this.messageList.RemoveAll(m => m.Type != "news");
                        }
                        break;
                }
                // The whole list is written back, then the update event is raised so listeners,
                // this form included, can refresh.
                DatabaseHelper.SaveMessageList(this.messageList);
                AppDelegate.Sender?.RaiseEventMessageUpdate();
            }
        }

        /// <summary>
        /// Does nothing if promo info is already off. Otherwise it sends a customer update with the
        /// promo flags off. The local setting is cleared only when the server answers with error
        /// code NONE, so after a failure the banner can appear again.
        /// </summary>
        private static async Task UpdateShouldReceivePromoActionsInfoDisableAsync()
        {
            if (!AppSettings.BonusSystem.ShouldReceivePromoActionsInfo) { return; }
            var response = await ApiDeliveryWorker.Bonus.ApiBonus.CustomersUpdate(Guid.NewGuid(), AppSettings.BonusSystem.CustomerId, AppSettings.OwnerPhone, AppSettings.OwnerName, null, null, null, false, null, false, false, null, null);
            if ((response == null) || (response.ErrorCode != ApiDeliveryWorker.Bonus.CustomersUpdateResponseErrorCode.NONE)) { return; }
            AppSettings.BonusSystem.ShouldReceivePromoActionsInfo = false;
        }

        #endregion
    }
}
