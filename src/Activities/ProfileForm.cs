/*
 * Shows and edits the current customer's loyalty profile, then sends it to the bonus service.
 * OnCreate binds the views and handlers, then awaits OnCreateView, which styles the form and calls
 * LoadProfile to fetch the customer and fill the fields. SetLoadSuccess decides which fields are
 * visible and what the save button says, including a card-number step for customers not yet
 * identified. The save button goes through BtnSaveClickAsync, which either reloads, looks the
 * customer up by card, or calls SaveProfileAsync. SaveProfileAsync validates the fields, checks
 * notification permission, sends the update and closes the form on success. These methods share
 * their state through the instance fields, chiefly _phone, customerId, _cardNumber,
 * _isProfileLoaded, _isNewCustomer and _isCheckPush.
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
using Android.Provider;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using static ApiDeliveryWorker.Bonus;
using Newtonsoft.Json;

using static ApiDeliveryWorker.Bonus.ApiBonus;
using static ApiDeliveryWorker.Delivery.ApiDelivery;

namespace DeliveryMobile
{
	[Activity(Label = "Профиль",
		ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class ProfileForm : Activity
	{
		/// <summary>
		/// Holds the phone passed in the "paramUserPhone" extra, or an empty string when there is
		/// none; a non-empty value puts the form in login mode (isLogin).
		/// </summary>
		private string userPhone;
		private bool isLogin;

        private bool isReferralAvailable = false;

        private bool isCustomerByCard = false;

		/// <summary>
		/// Created once per activity instance and passed to every CustomersUpdate call, so repeated
		/// save attempts from this screen reuse the same key.
		/// </summary>
		private Guid idempotenceKey = Guid.NewGuid();
        /// <summary>
        /// The picker index is cast straight to Customer.SexType, so the order of this list must
        /// follow the enum's numeric order.
        /// </summary>
        private readonly List<string> sexList = new List<string> { "Не определен", "Мужской", "Женский" };

        private ConfigExternal configExternal;

        /// <summary>
        /// Gates BtnSaveClickAsync: while false, the save button reloads the profile instead of
        /// saving.
        /// </summary>
        private bool _isProfileLoaded = false;
		private bool _shouldReceivePromoActionsInfo = false;
		/// <summary>
		/// Set when the user chooses to go on as a new customer in the card step; it removes the
		/// card step from SetLoadSuccess.
		/// </summary>
		private bool _isNewCustomer = false;
        private DateTime? _dtmBirthday = null;
		private string _phone = null;
        private string _name = null;
        private string _cardNumber = null;
		private string _cardTrack = null;
		private string _email = null;
		private string _bonusRankName = null;
        /// <summary>
        /// A non-null referrer hides the referral code input in SetLoadSuccess.
        /// </summary>
        private Guid? referrerId;
		private Customer.SexType _sex = Customer.SexType.NoSex;
		/// <summary>
		/// Null means no known customer. OnCreateView turns Guid.Empty into null, so the null
		/// checks in SetLoadSuccess and BtnSaveClickAsync also cover an empty id.
		/// </summary>
		private Guid? customerId = null;
		/// <summary>
		/// Balance and rank values are only carried into the profile snapshot passed to
		/// TabHostForm.SaveProfile after a successful save.
		/// </summary>
		private decimal bonusSum;
        private decimal bonusRankPercent;
        
        /// <summary>
        /// True while the update request is in flight; CloseForm ignores close requests until it is
        /// reset.
        /// </summary>
        bool isProfileSaving = false;

		private TextView lblTitle;
		private TextView lblPhone;
		private TextView lblName;
		private TextView lblCardNumber;
        private TextView lblCardNumberDescription;
        private TextView lblSex;
		private TextView lblEmail;
		private TextView lblBirthday;
        private TextView lblPush;
        private TextView lblReferrerCode;
        private TextView lblPermission;

        private ImageButton btnClose;
		private Button btnBirthdayChange;
        private Button btnSave;
        private Button btnPermission;

        private RelativeLayout vBusy;
		private ImageView pbBusy;

		private EditText ePhone;
		private EditText eName;
		private EditText eCardNumber;
		private EditText eSex;
		private EditText eEmail;
		private EditText eBirthday;
        private EditText eReferrerCode;

        private ImageView chkPush;
        private LinearLayout vPermission;
  
		/// <summary>
		/// chkPush is an ImageView, so the toggle state lives here and the image is only a
		/// reflection of it.
		/// </summary>
		private bool _isCheckPush;

        /// <summary>
        /// Two request codes tell the permission callback whether to only refresh the toggle, or
        /// also to run the save again.
        /// </summary>
        private const int RequestPostNotificationsId = 1000;
        private const int RequestPostNotificationsSaveId = 1001;

        //==============================================================================================================

        private async Task OnCreateView()
        {
            // Needs configExternal and the view fields, which OnCreate assigns before awaiting
            // this method.
            Util.SetTextFont("font1", 16, true, lblTitle);
            Util.SetTextColor(AppColor.CaptionText, lblTitle);
            Overload.SetText(lblTitle, UtilShared.ToUpper("Профиль", true));

            Util.SetTextFont(15, lblPhone, lblName, lblCardNumber, lblCardNumberDescription, lblEmail, lblSex, lblBirthday, lblPush, lblReferrerCode);
            Util.SetTextColor(AppColor.FormText, lblPhone, lblName, lblCardNumber, lblCardNumberDescription, lblEmail, lblSex, lblBirthday, lblPush, lblReferrerCode);
            Util.SetTextColor(AppColor.Link, btnBirthdayChange);

            Overload.SetText(lblPhone, "Телефон");
            Overload.SetText(lblName, string.Format("{0} *", "Имя"));
            Overload.SetText(lblCardNumber, string.Format("{0} *", "№ карты"));
            Overload.SetText(lblCardNumberDescription, string.Format("Если у вас есть карта лояльности, введите ее номер и нажмите {0}", "Далее".ToUpper()));
            // An asterisk is appended to the labels of fields that the external config marks as
            // required.
            Overload.SetText(lblEmail, "Эл. адрес" + (configExternal.UserPartsRequiredEmail ? " *" : ""));
            Overload.SetText(lblSex, "Пол" + (configExternal.UserPartsRequiredSex ? " *" : ""));
            Overload.SetText(lblBirthday, "День рожд." + (configExternal.UserPartsRequiredBirthday ? " *" : ""));
            Overload.SetText(lblPush, "Получать PUSH-уведомления");
            Overload.SetText(btnBirthdayChange, "Изменить");
            Overload.SetText(lblPermission, "Чтобы не пропустить важные сообщения и обновления, необходимо включить уведомления в настройках.");
            Overload.SetText(btnPermission, "Включить".ToUpper());
            Overload.SetText(lblReferrerCode, "Реф. код");

            Util.SetTextFont(17, ePhone);
            Util.SetTextFont(15, eName, eCardNumber, eEmail, eSex, eBirthday, eReferrerCode);
            Util.SetTextFont(11, lblPermission);
            Util.SetTextFont(11, btnPermission);
            Util.SetTextColor(AppColor.FormText, ePhone, eName, eCardNumber, eEmail, eSex, eBirthday, eReferrerCode);
            Util.SetTextFont(13, btnBirthdayChange);
            Util.SetTextFont(13, btnSave);
            Util.SetTextColor(AppColor.ButtonText, btnSave);

            Overload.SetHint(ePhone, "Телефон");
            Overload.SetHint(eName, "Имя");
            Overload.SetHint(eSex, "Пол");
            Overload.SetHint(eEmail, "Эл. адрес");
            Overload.SetHint(eBirthday, "День рожд.");
            Overload.SetHint(eReferrerCode, "Реферальный код");

            Overload.SetText(btnSave, "Сохранить".ToUpper());

            // The referral field is enabled only when the profile list from config contains
            // "referral"; a null config or list yields false.
            isReferralAvailable = configExternal?.GetProfileList()?.Any(x => x == "referral") ?? false;

            customerId = AppSettings.BonusSystem.CustomerId;
            if (customerId == Guid.Empty)
                customerId = null;

            // In login mode the phone passed in is used; otherwise the stored owner phone is used.
            _phone = UtilShared.IsNull(userPhone) ? AppSettings.OwnerPhone : userPhone;

            await LoadProfile();
        }

        private async Task LoadProfile()
        {
            // The busy overlay covers the whole load, and the finally block hides it even after an
            // early return or an exception.
            this.ShowBusy();

            try
            {
                // The loaded flag is reset before the request, so SetLoadSuccess(false) hides the
                // profile fields and labels the button "Обновить". A failed load therefore leaves
                // a button that reloads.
                _isProfileLoaded = false;
                SetLoadSuccess(false);

                Overload.SetText(eName, string.Empty);
                Overload.SetText(eEmail, string.Empty);
                Overload.SetText(eBirthday, string.Empty);
                Overload.SetHidden(btnBirthdayChange, true);
                SetBirthdayState(Overload.IsVisible(btnBirthdayChange));

				Overload.SetText(ePhone, _phone);


                SetPushVisible(false);

                Overload.SetHidden(lblPush, true);
                Overload.SetHidden(chkPush, true);
                Overload.SetHidden(vPermission, true);

                // No card number is passed here, so the lookup uses only the phone and the current
                // customer id.
                var getCustomerResponse = await ApiDeliveryWorker.Bonus.ApiBonus.GetCustomer(_phone, customerId, null);

                // On a null response, _isProfileLoaded stays false, so the next tap on the save
                // button retries the load.
                if (getCustomerResponse == null)
                {
                    Util.ToastShow("Не удалось загрузить личные данные", ToastLength.Short, this);

                    SetLoadSuccess(false);
                    return;
                }

				// A response without an Id means no existing customer. customerId then becomes
				// null, which allows SetLoadSuccess to show the card-number step.
				customerId = getCustomerResponse.Id.HasValue ? getCustomerResponse.Id.Value : null;

                _name = getCustomerResponse.Name?.Trim();
                // The card fields are only overwritten when the response has a card, so a number
                // typed earlier in the card step is kept otherwise.
                if(getCustomerResponse?.Card != null)
                {
					_cardNumber = getCustomerResponse.Card?.Number;
					_cardTrack = getCustomerResponse.Card?.Track;
				}

				_email = getCustomerResponse.Email?.Trim();
				_sex = getCustomerResponse.Sex;

				_dtmBirthday = getCustomerResponse.Birthday;

				// For a customer without an Id, the push setting falls back to the configured
				// default instead of the response value.
				_shouldReceivePromoActionsInfo = getCustomerResponse.Id.HasValue ? getCustomerResponse.ShouldReceivePromoActionsInfo : AppConfig.External.UserPushNotificationDefault;
                bonusSum = UtilShared.RoundFloor(getCustomerResponse.Balance, this.configExternal.BonusDecimalPlaces);
                this._bonusRankName = getCustomerResponse.BonusRankName;
                this.bonusRankPercent = getCustomerResponse.BonusRankPercent;

				// A name equal to the phone is shown as empty, so the name check in
				// SaveProfileAsync makes the user enter a real name.
				if (_name == _phone)
                    _name = string.Empty;

                referrerId = getCustomerResponse.ReferrerId;

                Overload.SetText(ePhone, _phone);
                Overload.SetText(eName, _name);
                Overload.SetText(eCardNumber, _cardNumber);
				Overload.SetText(eEmail, _email);
				// Any sex value other than Male or Women is shown as "Не определен".
				Overload.SetText(eSex, _sex == Customer.SexType.Male ? "Мужской" : _sex == Customer.SexType.Women ? "Женский" : "Не определен");
				if (_dtmBirthday != null)
					Overload.SetText(eBirthday, ((DateTime)_dtmBirthday).ToString("dd MMMM yyyy"));
				else
					Overload.SetText(eBirthday, string.Empty);

				// The change button appears only when no birthday is stored, so a birthday that
				// already exists cannot be changed from this form.
				Overload.SetVisible(btnBirthdayChange, _dtmBirthday == null, true);
                SetBirthdayState(Overload.IsVisible(btnBirthdayChange));

                // SetCheckPush also decides whether the permission banner is shown.
                this.SetCheckPush(_shouldReceivePromoActionsInfo);

                Overload.SetText(btnSave, "Сохранить".ToUpper());

                // Set before SetLoadSuccess(true), because isCardRequired needs _isProfileLoaded
                // to be true.
                _isProfileLoaded = true;
                SetLoadSuccess(true);
            }
			finally
			{
                this.HideBusy();
            }
        }

        private void SetLoadSuccess(bool isSuccess = true)
        {

			// The card step applies only when all of these hold: the profile is loaded, "new
			// customer" was not chosen, there is no card number, there is no customer id, and the
			// config requires a card. Example: a phone with no account returns no Id, so with an
			// empty card and the flag set, only the card field and a "Далее" button are shown.
			var isCardRequired = _isProfileLoaded && !_isNewCustomer && UtilShared.IsNull(_cardNumber) && customerId == null && configExternal.UserPartsRequiredCardNumber;
            Overload.SetVisible(lblCardNumber, isCardRequired, true);
            Overload.SetVisible(lblCardNumberDescription, Overload.IsVisible(lblCardNumber), true);
            Overload.SetVisible(eCardNumber, isCardRequired, true);
            // The button reads "Далее" in the card step, "Сохранить" after a successful load, and
            // "Обновить" after a failed one.
            Overload.SetText(btnSave, isCardRequired ? "Далее".ToUpper() : (isSuccess ? "Сохранить" : "Обновить").ToUpper());
            

            Overload.SetVisible(lblName, isSuccess && !isCardRequired, true);
            Overload.SetVisible(lblEmail, isSuccess && !isCardRequired, true);
            Overload.SetVisible(lblSex, isSuccess && !isCardRequired, true);
            Overload.SetVisible(lblBirthday, isSuccess && !isCardRequired, true);



            Overload.SetVisible(lblName, isSuccess && !isCardRequired, true);
            Overload.SetVisible(eName, isSuccess && !isCardRequired, true);
            Overload.SetVisible(eEmail, isSuccess && !isCardRequired, true);
            Overload.SetVisible(eSex, isSuccess && !isCardRequired, true);
            Overload.SetVisible(eBirthday, isSuccess && !isCardRequired, true);
            // The birthday change button additionally requires that no birthday is stored yet.
            Overload.SetVisible(btnBirthdayChange, isSuccess && !isCardRequired && _dtmBirthday == null, true);
            SetBirthdayState(Overload.IsVisible(btnBirthdayChange));
            Overload.SetVisible(chkPush, isSuccess && !isCardRequired, true);
            Overload.SetVisible(lblPush, isSuccess && !isCardRequired, true);
            // The referral input is shown only when the feature is enabled and the customer has no
            // referrer yet; its label follows the input's visibility.
            Overload.SetVisible(eReferrerCode, isSuccess && !isCardRequired && referrerId == null && isReferralAvailable, true);
            Overload.SetVisible(lblReferrerCode, Overload.IsVisible(eReferrerCode), true);

            SetPushVisible(isSuccess && !isCardRequired);
        }
        private async Task SaveProfileAsync()
        {
            // Each check below runs only for a visible field, so fields hidden by the card step or
            // by a failed load are not validated.
            Util.HideKeyboard(this);

            if (Overload.IsVisible(eName))
                if (UtilShared.IsNull(eName.Text.Trim()))
                {
                    Util.ToastShow("Введите имя", ToastLength.Short, this);
                    return;
                }
            var name = (eName.Text ?? string.Empty).Trim();

            // Sex is validated from the _sex field set by the picker, not from the text box.
            if (Overload.IsVisible(eSex))
				if (configExternal.UserPartsRequiredSex && _sex == Customer.SexType.NoSex)
				{
					Util.ToastShow("Укажите пол", ToastLength.Short, this);
					return;
				}

            // Stays empty when the email field is hidden.
            var email = string.Empty;
            if (Overload.IsVisible(eEmail)) 
			{
                if (configExternal.UserPartsRequiredEmail && UtilShared.IsNull(eEmail.Text.Trim()))
                {
                    Util.ToastShow("Введите email", ToastLength.Short, this);
                    return;
                }
                email = (eEmail.Text ?? string.Empty).Trim();
                if(eEmail.Text.Trim().Length > 0)
                {
				    int posAt = email.IndexOf('@');
				    int posDot = email.IndexOf('.');
				    if (posAt <= 0 || posAt == email.Length - 1 || posDot <= 0 || posDot == email.Length - 1)
				    {
					    Util.ToastShow("Введите email", ToastLength.Short, this);
					    return;
				    }
                }
            }

			if (Overload.IsVisible(eBirthday))
                if (configExternal.UserPartsRequiredBirthday && UtilShared.IsNull(eBirthday.Text.Trim()))
                {
                    Util.ToastShow("Укажите дату рождения", ToastLength.Short, this);
                    return;
                }

			// If push is on but the permission is missing, the save is abandoned and a permission
			// request is made with savable set. The save is then run again from
			// OnRequestPermissionsResult, or from the popup's "Нет" handler.
			var isPush = GetCheckPush();
			if (isPush && !await IsPushNotificationsGrantedAsync())
			{
				await ShowPushNotificationsPermissionAsync(true, true);
				return;
			}

            // isProfileSaving blocks CloseForm during the request; it is reset after the response
            // and again in finally.
            isProfileSaving = true;
            this.ShowBusy();
			try
			{
				// When the loaded profile had an email and the field is now empty, a single space
				// is sent instead of an empty string. The referral code is taken from its input
				// whether or not that input is visible.
				var customersUpdateResponse = await ApiDeliveryWorker.Bonus.ApiBonus.CustomersUpdate(
					idempotenceKey, 
                    customerId,
					_phone,
					name,
					UtilShared.IsNotNull(_email) && UtilShared.IsNull(email) ? " " : email,
					_dtmBirthday,
					_sex,
					isPush,
					_cardNumber,
					false,
					isLogin,
                    null,
                    this.eReferrerCode.Text.Trim()
				);

                isProfileSaving = false;
                // Success requires a response with a non-empty CustomerId; any other outcome falls
                // through to the toast, which uses the server's message when there is one.
                if (customersUpdateResponse != null && customersUpdateResponse.CustomerId != Guid.Empty)
				{
					if (_dtmBirthday == null)
						Overload.SetText(eBirthday, string.Empty);

					Overload.SetVisible(btnBirthdayChange, (_dtmBirthday == null), true);
					SetBirthdayState(Overload.IsVisible(btnBirthdayChange));

                    // A card is included in the snapshot only when the customer was identified by
                    // card in this session.
                    GuestCardInfo card = isCustomerByCard ? new GuestCardInfo { Number = _cardNumber, Track = _cardTrack } : null;
                    // The snapshot combines the values just entered, the balance and rank kept
                    // from LoadProfile, and the wallet balances from the update response.
                    TabHostForm.SaveProfile(new GetCustomerResponse
					{
						Name = eName.Text,
						Email = email,
						Birthday = _dtmBirthday,
                        ShouldReceivePromoActionsInfo = isPush,
                        Card = card,
                        Balance = bonusSum,
						BonusRankName = _bonusRankName,
						BonusRankPercent = bonusRankPercent,
						WalletBalanceList = customersUpdateResponse.WalletBalanceList,
					});

					// In login mode, the returned customer id and the phone are stored as the app
					// owner before the events below are raised.
					if (UtilShared.IsNotNull(userPhone))
					{
						AppSettings.BonusSystem.CustomerId = customersUpdateResponse.CustomerId;
						AppSettings.OwnerPhone = userPhone;
                        if (configExternal.MetricaEventListLoginUser)
                            Metrica.EventLoginUser(AppSettings.OwnerPhone);
                        AppDelegate.Sender?.DownloadArchiveAsync();
					}

					AppDelegate.Sender?.RaiseEventChangeAuth();
					AppDelegate.Sender?.RaiseEventChangeProfile();
					AppDelegate.Sender?.RaiseEventChangeBasket();

					await FirebaseShared.UpdatePushToken(this);

					// Passing true keeps the cached access token in login mode. isProfileSaving is
					// already false here, so CloseForm is not blocked.
					CloseForm(true);

					return;
				}

				Util.ToastShow(customersUpdateResponse?.DisplayMessage ?? "Не удалось сохранить личные данные", ToastLength.Short, this);
			}
			finally
			{
				this.HideBusy();
                isProfileSaving = false;
            }
		}

		/// <summary>
		/// "Да" opens the app's system settings. "Нет" turns push off and runs the save again,
		/// which then passes the permission check. The dialog cannot be dismissed, so one choice
		/// must be made. After it is shown, btnPermission is scaled to 120 and back to 100 with 200
		/// ms pauses.
		/// </summary>
		private async void ShowPopupRequestPermissions()
		{
			var popup = new PopupSimpleDialog("Уведомления",
				"Разрешите отправку уведомлений, чтобы не пропустить важные сообщения и обновления. Вы всегда можете изменить это в настройках.",
				"Да", "Нет");
			popup.OkClick += OpenSettingsPushNotifications;
			popup.CancelClick += async () =>
			{
                SetCheckPush(false);
                await SaveProfileAsync();
            };
			popup.Cancelable = false;
			popup.Show(this);

            await Task.Delay(TimeSpan.FromMilliseconds(200));
			Util.AnimationScale(btnPermission, 120);
            
            await Task.Delay(TimeSpan.FromMilliseconds(200));
			Util.AnimationScale(btnPermission, 100);
		}

        /// <summary>
        /// There are three paths: reload when the profile failed to load, handle the card step when
        /// the card field is visible, and otherwise save.
        /// </summary>
        private async Task BtnSaveClickAsync()
		{
            if (!_isProfileLoaded)
            {
                await LoadProfile();
                return;
            }

            if (Overload.IsVisible(eCardNumber) && customerId == null)
            {

                // The card number is stored untrimmed, and isCustomerByCard is cleared until a
                // card lookup confirms a customer.
                this._cardNumber = eCardNumber.Text;
                this.isCustomerByCard = false;

                // An empty card means going on as a new customer. Passing true keeps the entered
                // value in _cardNumber.
                if (UtilShared.IsNull(eCardNumber.Text.Trim()))
                {
                    VerifyCustomerHasNotBeenFoundYetByCard(true);
                }
                else
                {
                    // Declared async void, so this call is not awaited and the method returns at
                    // once.
                    VerifyCustomerHasBeenFoundAlreadyByCard();
                }

                return;
            }

            await SaveProfileAsync();
        }

        /// <summary>
        /// Only stores the date and its text; the date is sent on the next save.
        /// </summary>
        private void eBirthday_Change(DateTime newDate)
        {
            this._dtmBirthday = newDate;
            Overload.SetText(this.eBirthday, newDate.ToString("dd MMMM yyyy"));
        }
        //==============================================================================================================

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing extra becomes an empty string, so isLogin is false.
            userPhone = Intent.GetStringExtra("paramUserPhone") ?? string.Empty;
            isLogin = UtilShared.IsNotNull(userPhone);

            SetContentView(Resource.Layout.FormProfile);

            // Sets the light status bar flag when the status bar background is light, so its icons
            // stay visible.
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                int flags = (int)Window.DecorView.SystemUiVisibility;
                flags |= (int)SystemUiFlags.LightStatusBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }

            // The light navigation bar flag is set only on API 27 (OMr1) and later, and only for a
            // light bottom panel colour.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.OMr1 && Util.IsLight(AppColor.ListItemBottomPanelBG))
            {
                int flags = (int)Window.DecorView.SystemUiVisibility;
                flags |= (int)SystemUiFlags.LightNavigationBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }

            Overload.SetStatusBarColor(this, AppColor.StatusBarBG);
            Window.SetNavigationBarColor(AppColor.ListItemBottomPanelBG);

            Util.UtilContext = this;
            // Must be assigned before OnCreateView and SetLoadSuccess read the config.
            configExternal = AppConfig.External;

            // === Инициализация UI ===
            btnClose = FindViewById<ImageButton>(Resource.Id.btnClose);

            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            var svMain = FindViewById<ScrollView>(Resource.Id.svMain);
            var svMainContent = FindViewById<LinearLayout>(Resource.Id.svMainContent);

            pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);
            Overload.SetColor(pbBusy, AppColor.FormText);

            lblPhone = FindViewById<TextView>(Resource.Id.lblPhone);
            ePhone = FindViewById<EditText>(Resource.Id.ePhone);

            lblName = FindViewById<TextView>(Resource.Id.lblName);
            eName = FindViewById<EditText>(Resource.Id.eName);

            lblCardNumber = FindViewById<TextView>(Resource.Id.lblCardNumber);
            lblCardNumberDescription = FindViewById<TextView>(Resource.Id.lblCardNumberDescription);
            eCardNumber = FindViewById<EditText>(Resource.Id.eCardNumber);

            lblSex = FindViewById<TextView>(Resource.Id.lblSex);
            eSex = FindViewById<EditText>(Resource.Id.eSex);

            lblEmail = FindViewById<TextView>(Resource.Id.lblEmail);
            eEmail = FindViewById<EditText>(Resource.Id.eEmail);

            lblBirthday = FindViewById<TextView>(Resource.Id.lblBirthday);
            eBirthday = FindViewById<EditText>(Resource.Id.eBirthday);
            btnBirthdayChange = FindViewById<Button>(Resource.Id.btnBirthdayChange);

            lblPush = FindViewById<TextView>(Resource.Id.lblPush);
            chkPush = FindViewById<ImageView>(Resource.Id.chkPush);

            vPermission = FindViewById<LinearLayout>(Resource.Id.vPermission);
            lblPermission = FindViewById<TextView>(Resource.Id.lblPermission);
            btnPermission = FindViewById<Button>(Resource.Id.btnPermission);

            lblReferrerCode = FindViewById<TextView>(Resource.Id.lblReferrerCode);
            eReferrerCode = FindViewById<EditText>(Resource.Id.eReferrerCode);

            btnSave = FindViewById<Button>(Resource.Id.btnSave);
            vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);

            // === Обработчики событий ===
            svMainContent.Click += (sender, e) =>
            {
                Util.HideKeyboard(this);
                svMainContent.FindFocus()?.ClearFocus();
            };

            btnClose.Click += (sender, e) => CloseForm();

            // When a field gains focus, the scroll view scrolls toward the bottom after 300 ms.
            ePhone.FocusChange += ((sender, e) => { if ((sender as EditText).HasFocus) svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, 10000); }, 300); });
            eName.FocusChange += ((sender, e) => { if ((sender as EditText).HasFocus) svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, 10000); }, 300); });
            eCardNumber.FocusChange += ((sender, e) => { if ((sender as EditText).HasFocus) svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, 10000); }, 300); });
            eEmail.FocusChange += ((sender, e) => { if ((sender as EditText).HasFocus) svMain.PostDelayed(() => { svMain.SmoothScrollTo(0, 10000); }, 300); });

            eCardNumber.Hint = "№ карты";

            // Выбор пола
            eSex.Click += (sender, e) =>
            {
                var popup = new PopupPickerViewDialog("Пол", sexList);
                popup.OnSelect += OnPickerSelectSex_Select;
                popup.Cancelable = true;
                popup.Show(this);
            };

            // Изменение даты рождения
            btnBirthdayChange.SetAlphaOnClick(() =>
            {
                var todayDateTime = DateTime.Now.Date;
                // The latest allowed birthday is four years before today. The picker starts at the
                // stored birthday, or at that limit, and cannot go earlier than 1 January 1900.
                var maxBirthdayDateTime = todayDateTime.AddYears(-4); // Режем по ТЗ
                var popup = new PopupOrderDateDialog("Отмена", "Сейчас", _dtmBirthday ?? maxBirthdayDateTime)
                {
                    MinDate = new DateTime(1900, 1, 1),
                    MaxDate = maxBirthdayDateTime
                };
                popup.OnOk += eBirthday_Change;
                popup.Show(this);
            });

            chkPush.Click += (sender, e) => SetCheckPush(!_isCheckPush);

            // The banner button requests the permission directly, with no popup, and does not save
            // afterwards.
            Overload.SetOnClick(btnPermission, () => ShowPushNotificationsPermissionAsync(false, false));

            btnSave.Click += async (sender, e) => await BtnSaveClickAsync();

            // OnCreate is async void; awaiting here only orders the profile load after the view
            // setup.
            await OnCreateView();
        }

        /// <summary>
        /// The same index selects the text from sexList and is cast to the enum.
        /// </summary>
        private void OnPickerSelectSex_Select(int index)
        {
            Overload.SetText(eSex, sexList[index]);
            _sex = (Customer.SexType)index;
        }

        private void SetBirthdayState(bool isReadOnly)
        {
        }
        /// <summary>
        /// Shows the overlay and starts the spinner; HideBusy reverses both.
        /// </summary>
        private void ShowBusy()
        {
            Overload.StartProgressBar(pbBusy);
            Overload.SetVisible(vBusy, true, true);
        }

        private void HideBusy()
        {
            Overload.SetHidden(vBusy, true);
            Overload.StopProgressBar(pbBusy);
        }

		/// <summary>
		/// Ignored while a save request is running. In login mode, closing without saving clears
		/// the cached access token. The result is Ok in every case, followed by a slide-out
		/// animation.
		/// </summary>
		private void CloseForm(bool isSave = false)
		{
            if (isProfileSaving)
                return;

            if (isLogin)
			{
				if (!isSave)
					AppSettings.Delivery.UpdateCashAccessToken(null, null, 0);
			}

			SetResult(Android.App.Result.Ok);
			Finish();

			OverridePendingTransition(0, Resource.Animation.anim_form_left_out);
		}

		/// <summary>
		/// The permission banner shows only when the push row is visible, the toggle is on, and the
		/// permission is not granted.
		/// </summary>
		private void SetCheckPush(bool isCheck)
		{
			_isCheckPush = isCheck;
			Overload.SetImage(chkPush, isCheck ? Util.ResourceCheckButtonOn : Util.ResourceCheckButtonOff);
            Overload.SetVisible(vPermission, Overload.IsVisible(lblPush) && isCheck && !IsPushNotificationsGranted(), true);
        }

		private bool GetCheckPush()
		{
			return _isCheckPush;
		}

		/// <summary>
		/// Hides or shows the push row and applies the same banner rule as SetCheckPush.
		/// </summary>
		private void SetPushVisible(bool isVisible)
		{
			Overload.SetVisible(lblPush, isVisible, true);
			Overload.SetVisible(chkPush, isVisible, true);
            Overload.SetVisible(vPermission, isVisible && GetCheckPush() && !IsPushNotificationsGranted(), true);
		}

		public override void OnBackPressed()
		{
			CloseForm();
		}

        /// <summary>
        /// Re-checks the banner on return, for example after the user grants the permission in
        /// system settings.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            Overload.SetVisible(vPermission, Overload.IsVisible(lblPush) && GetCheckPush() && !IsPushNotificationsGranted(), true);
        }

        private async Task<bool> IsPushNotificationsGrantedAsync()
        {
            return IsPushNotificationsGranted();
        }

        private bool IsPushNotificationsGranted()
        {
            // Before Android 13 (Tiramisu) there is no runtime notification permission, so it
            // counts as granted.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
            {
                return true;
            }
            var permission = CheckSelfPermission(Android.Manifest.Permission.PostNotifications);
            return permission == Android.Content.PM.Permission.Granted;
        }

        /// <summary>
        /// popup chooses between the explanatory dialog and opening settings directly; savable
        /// chooses the request code, so the callback knows whether to save.
        /// </summary>
        private async Task ShowPushNotificationsPermissionAsync(bool popup, bool savable)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
            {
                return;
            }

            if (await IsPushNotificationsGrantedAsync())
            {
                return;
            }

            // The native request is made at most once: the persisted flag is set before it is
            // sent. After that, or when the system asks for a rationale, the user is sent to the
            // dialog or to settings instead.
            if (AppSettings.RequestPermissionsPostNotificationsNative ||
                ShouldShowRequestPermissionRationale(Android.Manifest.Permission.PostNotifications))
            {
                RunOnUiThread(popup ? ShowPopupRequestPermissions : OpenSettingsPushNotifications);
            }
            else
            {
                AppSettings.RequestPermissionsPostNotificationsNative = true;
                RunOnUiThread(() =>
                {
                    RequestPermissions(
                        new[] { Android.Manifest.Permission.PostNotifications },
                        savable ? RequestPostNotificationsSaveId : RequestPostNotificationsId);
                });
            }
        }

        /// <summary>
        /// Only this form's two request codes are handled, and the first grant result decides the
        /// toggle. With the save code, the save runs again; a denied permission turns push off, so
        /// the save then goes through without push.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode != RequestPostNotificationsId && requestCode != RequestPostNotificationsSaveId)
            {
                return;
            }

            var isGranted = grantResults != null && grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted;
            SetCheckPush(isGranted);
            if (requestCode == RequestPostNotificationsSaveId)
            {
                await SaveProfileAsync();
            }
        }

        private void OpenSettingsPushNotifications()
        {
            // Opens the system details page for this app's package, where notifications can be
            // enabled.
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            var uri = Android.Net.Uri.FromParts("package", this.PackageName, null);
            intent.SetData(uri);
            this.StartActivity(intent);
        }

		/// <summary>
		/// Hides the card field and marks the customer as new, so SetLoadSuccess drops the card
		/// step and shows the profile fields. When isCard is false, the entered card number is
		/// discarded.
		/// </summary>
		private void VerifyCustomerHasNotBeenFoundYetByCard(bool isCard)
		{
            Overload.SetHidden(eCardNumber, true);
            if (!isCard) 
                _cardNumber = string.Empty;
			_isNewCustomer = true;
            SetLoadSuccess(true);
        }

		/// <summary>
		/// Looks the customer up by the entered card, and hides the busy overlay before acting on
		/// the result. If no customer is found, it offers to create one and keeps the card. If the
		/// card belongs to another non-empty phone, it offers to create one and clears the card.
		/// Otherwise it adopts that customer and reloads the profile.
		/// </summary>
		private async void VerifyCustomerHasBeenFoundAlreadyByCard()
		{
            this.ShowBusy();

            GetCustomerResponse getCustomerResponse;
            try
            {
                getCustomerResponse = await ApiDeliveryWorker.Bonus.ApiBonus.GetCustomer(_phone, customerId, eCardNumber.Text);
            }
            finally
            {
                this.HideBusy();
            }

            if (getCustomerResponse == null)
			{
				Util.ToastShow("Не удалось загрузить личные данные", ToastLength.Short, this);

				SetLoadSuccess(false);
				return;
			}

            if (!getCustomerResponse.Id.HasValue)
			{
				var popup = new PopupSimpleDialog("Профиль", "Пользователь с таким № карты не найден. Создать нового пользователя?", "Да", "Нет");
                // Removing the handler before adding it leaves exactly one handler attached to
                // this popup.
                popup.OkClick -= VerifyCustomerHasNotBeenFoundYetByCardYes;
                popup.OkClick += VerifyCustomerHasNotBeenFoundYetByCardYes;
                popup.Show(this);
				return;
			}

			if (getCustomerResponse.Phone != _phone && UtilShared.IsNotNull(getCustomerResponse.Phone))
			{
				var popup = new PopupSimpleDialog("Профиль", "Пользователь с таким № карты уже есть. Создать нового пользователя?", "Да", "Нет");
				popup.OkClick -= VerifyCustomerHasNotBeenFoundYetByCardNo;
				popup.OkClick += VerifyCustomerHasNotBeenFoundYetByCardNo;
				popup.Show(this);
				return;
            }

            // Adopting the card's customer id and then reloading fills the form with that
            // customer's data through LoadProfile.
            customerId = getCustomerResponse.Id;
            isCustomerByCard = true;
            await LoadProfile();
		}

		/// <summary>
		/// "Да" after a card that was not found: go on as a new customer and keep the card number.
		/// </summary>
		private void VerifyCustomerHasNotBeenFoundYetByCardYes()
		{
			VerifyCustomerHasNotBeenFoundYetByCard(true);
		}

		/// <summary>
		/// "Да" after a card that belongs to another phone: go on as a new customer without that
		/// card number.
		/// </summary>
		private void VerifyCustomerHasNotBeenFoundYetByCardNo()
		{
			VerifyCustomerHasNotBeenFoundYetByCard(false);
		}
    }
}
