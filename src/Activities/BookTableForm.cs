/*
 * Runs a table booking screen: the user picks a restaurant terminal, a date, a time and a party
 * size, then sends the booking to the server. OnCreate binds the views and handlers, and
 * OnCreateView fills in defaults. When only one terminal allows booking, OnCreateView preselects
 * it so the earliest allowed slot uses that terminal's booking gaps. Date and time are kept in
 * separate fields and are only merged into one moment in CheckForm and btnBook_Click. CheckForm
 * checks connectivity, the contact fields, the terminal and the terminal's booking window before
 * btnBook_Click sends the request under a cancellation token that CloseFormRequestAbort cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Widget;

using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// Portrait-only activity; both the close button and the back key finish it with the zoom_exit
    /// animation.
    /// </summary>
    [Activity(Label = "Забронировать стол", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BookTableForm : Activity
    {
        #region === ВНУТРЕННИЕ ПЕРЕМЕННЫЕ ===

        // константы
        private const int REQUEST_CODE_TERMINALLISTFORM = 1;

        // общие данные
        public static BookTableForm self = null;
        /// <summary>
        /// Selected terminal; stays null until the user picks one or it is preselected as the only
        /// bookable one, and CheckForm refuses to submit while it is null.
        /// </summary>
        private DeliveryTerminal terminal = null;
        /// <summary>
        /// Only the calendar day of date and only the hour and minute of time are used;
        /// btnTime_Change stores time on today's date, so the two are merged as date.Date plus
        /// time's hour and minute.
        /// </summary>
        private DateTime date = DateTime.MinValue;
        private DateTime time = DateTime.MinValue;
        /// <summary>
        /// Party size, kept between 1 and 30 by the plus and minus handlers; starts at 0 and
        /// becomes 1 when OnCreateView simulates one plus click.
        /// </summary>
        private int person = 0;
        /// <summary>
        /// Organization info, loaded lazily by CallPhone the first time the terminal has no phone
        /// list.
        /// </summary>
        private OrganizationInfo organization = null;

        // UI
        private TextView lblTitle;

        private TextView lblTerminalCaption;
        private TextView lblTerminalName;
        private TextView lblTerminalDetail;

        private TextView lblDateTimeCaption;

        private TextView lblPersonCaption;
        private TextView lblPerson;

        private TextView lblTableCaption;

        private TextView lblCommentCaption;

        private Button btnDate;
        private Button btnTime;
        private Button btnMinus;
        private Button btnPlus;

        private Button btnBook;
        private RelativeLayout btnTerminal;
        private ImageButton btnClose;

        private EditText eName;
        private EditText ePhone;
        private EditText eTable;
        private EditText eComment;

        private ScrollView svMain;

        private RelativeLayout vBusy;
        private ImageView pbBusy;

        private ImageView imgTerminalSelect;

        // работа с сервером
        System.Threading.CancellationTokenSource tokenBookTable;

        #endregion

        #region === СОБЫТИЯ ФОРМЫ ===

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.FormBookTable);
            // Public static handle to the live form, set here and cleared again in CloseForm and
            // OnBackPressed.
            self = this;

            // === Инициализация UI ===
            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            btnClose = FindViewById<ImageButton>(Resource.Id.btnClose);
            svMain = FindViewById<ScrollView>(Resource.Id.svMain);

            btnTerminal = FindViewById<RelativeLayout>(Resource.Id.btnTerminal);
            lblTerminalCaption = FindViewById<TextView>(Resource.Id.lblTerminalCaption);
            lblTerminalName = FindViewById<TextView>(Resource.Id.lblTerminalName);
            lblTerminalDetail = FindViewById<TextView>(Resource.Id.lblTerminalDetail);
            imgTerminalSelect = FindViewById<ImageView>(Resource.Id.imgTerminalSelect);

            lblDateTimeCaption = FindViewById<TextView>(Resource.Id.lblDateTimeCaption);
            btnDate = FindViewById<Button>(Resource.Id.btnDate);
            btnTime = FindViewById<Button>(Resource.Id.btnTime);

            lblPersonCaption = FindViewById<TextView>(Resource.Id.lblPersonCaption);
            lblPerson = FindViewById<TextView>(Resource.Id.lblPerson);
            btnMinus = FindViewById<Button>(Resource.Id.btnMinus);
            btnPlus = FindViewById<Button>(Resource.Id.btnPlus);

            eName = FindViewById<EditText>(Resource.Id.eName);
            ePhone = FindViewById<EditText>(Resource.Id.ePhone);
            lblTableCaption = FindViewById<TextView>(Resource.Id.lblTableCaption);
            eTable = FindViewById<EditText>(Resource.Id.eTable);
            lblCommentCaption = FindViewById<TextView>(Resource.Id.lblCommentCaption);
            eComment = FindViewById<EditText>(Resource.Id.eComment);

            btnBook = FindViewById<Button>(Resource.Id.btnBook);
            vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);
            pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);

            // === Обработчики событий ===
            btnClose.Click += (sender, e) => CloseForm();
            // Opens the terminal list for a result; the chosen terminal comes back in
            // OnActivityResult under REQUEST_CODE_TERMINALLISTFORM.
            btnTerminal.Click += (sender, e) => StartActivityForResult(new Intent(this, typeof(TerminalListForm)), REQUEST_CODE_TERMINALLISTFORM);
            btnDate.Click += btnDate_Click;
            btnTime.Click += btnTime_Click;
            btnMinus.Click += btnMinus_Click;
            btnPlus.Click += btnPlus_Click;
            btnBook.Click += btnBook_Click;

            // Must run after every view lookup above, because it writes texts, fonts and default
            // values into those views.
            OnCreateView();
        }

        private void btnDate_Click(object sender, EventArgs e)
        {
            // Opens a date picker seeded with the current date; OK goes to btnDate_Change, and the
            // clear button resets to the earliest bookable day through btnDate_Clear.
            PopupOrderDateDialog popup = new PopupOrderDateDialog("Отмена", "Сейчас", date);
            popup.OnOk -= btnDate_Change; popup.OnOk += btnDate_Change;
            popup.OnClear -= btnDate_Clear; popup.OnClear += btnDate_Clear;
            // Days before today cannot be picked here; the terminal's booking window is enforced
            // later, in CheckForm.
            popup.MinDate = DateTime.Now;
            popup.Show(this);
        }

        private void btnTime_Click(object sender, EventArgs e)
        {
            // Same flow for the time, with no lower bound; a time outside the window is only
            // caught by CheckForm.
            PopupOrderTimeDialog popup = new PopupOrderTimeDialog("Отмена", "Сейчас", time);
            popup.OnOk -= btnTime_Change; popup.OnOk += btnTime_Change;
            popup.OnClear -= btnTime_Clear; popup.OnClear += btnTime_Clear;
            popup.Show(this);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The terminal comes back as JSON in the paramTerminal extra. A missing extra becomes
            // an empty string, and a parse failure or a null result leaves the current terminal
            // untouched, since UpdateTerminal ignores null.
            if (resultCode == Result.Ok)
            {
                // возвращаемся с формы - выбрать ресторан
                if (requestCode == REQUEST_CODE_TERMINALLISTFORM)
                {
                    // получаю опции заказа и устанавливаю UI
                    String str = data.GetStringExtra("paramTerminal") ?? string.Empty;

                    try { UpdateTerminal(JsonConvert.DeserializeObject<DeliveryTerminal>(str)); }
                    catch { }
                }
            }
        }

        private void ShowBusy()
        {
            // Shows the overlay that covers the form and starts its spinner for the duration of
            // the booking request.
            Overload.SetVisible(vBusy, true, true);
            Overload.StartProgressBar(pbBusy);
        }

        private void HideBusy()
        {
            Overload.StopProgressBar(pbBusy);
            Overload.SetHidden(vBusy, true);
        }

        public void CloseForm()
        {
            // Clears the static handle before finishing, so it no longer points at this form.
            self = null;

            Finish();
            // The pending transition replaces the default exit animation with zoom_exit.
            OverridePendingTransition(0, Resource.Animation.zoom_exit);
        }

        public override void OnBackPressed()
        {
            self = null;
            base.OnBackPressed();
            OverridePendingTransition(0, Resource.Animation.zoom_exit);
        }

        #endregion

        #region === ЗАПОЛНЕНИЕ И ОЧИСТКА ФОРМЫ ===

        private void OnCreateView()
        {
            // заголовок
            // устанавливаю шрифты
            Util.SetTextFont("font1", 16, true, lblTitle);
            Util.SetTextFont(13, false, lblTerminalCaption, lblDateTimeCaption, lblPersonCaption, lblTableCaption, lblCommentCaption);
            Util.SetTextFont(13, lblTerminalName, btnTime, btnDate, btnBook);
            Util.SetTextFont(13, lblTerminalDetail);
            Util.SetTextFont(15, eName, ePhone, eTable, eComment, lblPerson);

            // задаю тексты
            Overload.SetText(lblTitle, UtilShared.ToUpper("Забронировать стол", true));

            Overload.SetHint(eName, "Имя*");
            // The phone hint shows the expected +7 format; when no phone is stored, the field is
            // prefilled with +7 below.
            Overload.SetHint(ePhone, "+7***********");

            Overload.SetText(lblTerminalCaption, UtilShared.ToUpper("Где", true));
            Overload.SetText(lblTerminalName, "Место не выбрано");
            Overload.SetText(lblTerminalDetail, "Нажмите для выбора места");

            Overload.SetText(lblDateTimeCaption, UtilShared.ToUpper("Когда", true));
            Overload.SetText(btnDate, "Сегодня");

            Overload.SetText(lblPersonCaption, UtilShared.ToUpper("Сколько вас", true));

            Overload.SetText(lblTableCaption, UtilShared.ToUpper("№ стола", true));
            Overload.SetHint(eTable, "№ стола");

            Overload.SetText(lblCommentCaption, UtilShared.ToUpper("Комментарий", true));

            Overload.SetText(btnBook, "Забронировать".ToUpper());

            // скрываем меню выбора ресторана и показываем его, если он был установлен
            List<DeliveryTerminal> terminals = DatabaseHelper.GetTerminalList(AppSettings.Region, Guid.Empty)?.Where(t => !t.IsBookProhibited)?.ToList();

            // Only terminals without IsBookProhibited count. With exactly one, it is selected and
            // the picker is hidden and disabled; zero or several leave the picker active and the
            // terminal unset. This must happen before the date and time defaults below, because
            // GetMinBookDateTimeRound reads the terminal's booking gaps.
            if (terminals != null && terminals.Count == 1)
            {
                // устанавливаю ресторан, т.к. он единственный
                UpdateTerminal(terminals.First());

                // скрываем выбор ресторана
                Overload.SetHidden(lblTerminalDetail, true);
                Overload.SetHidden(imgTerminalSelect, true);
                Overload.SetEnabled(btnTerminal, false);
            }

            // заполняем данные профиля пользователя
            if (UtilShared.IsNotNull(AppSettings.OwnerName)) Overload.SetText(eName, AppSettings.OwnerName);
            // Prefills the contact fields from stored settings; the phone falls back to the +7
            // prefix.
            if (UtilShared.IsNotNull(AppSettings.OwnerPhone)) Overload.SetText(ePhone, AppSettings.OwnerPhone);
            else Overload.SetText(ePhone, "+7");

            // инициализируем дату
            btnDate_Clear();

            // инициализируем время
            btnTime_Clear();

            // инициализируем людей
            btnPlus_Click(btnPlus, null);
        }

        /// <summary>
        /// Stores the terminal and shows its address, falling back to its name and then to an empty
        /// string when the address is empty; a null argument changes nothing.
        /// </summary>
        void UpdateTerminal(DeliveryTerminal term)
        {
            if (term == null) return;
            terminal = term;
            Overload.SetText(lblTerminalName, UtilShared.IsNull(term.Address) ? term.Name ?? term.Name ?? string.Empty : term.Address);
            lblTerminalName.SetTextColor(AppColor.FormText);

            // цвет текста
            Util.SetTextColor(term == null ? AppColor.WarningText : AppColor.FormText, lblTerminalName);
        }

        /// <summary>
        /// Resets the date to the day of the earliest bookable moment, which late in the evening
        /// can already be tomorrow: at 23:30 with no terminal the minimum is 00:30, so the next day
        /// is chosen.
        /// </summary>
        private void btnDate_Clear()
        {
            date = GetMinBookDateTimeRound().Date;

            btnDate_Change(date);
        }

        /// <summary>
        /// Resets the time to the earliest bookable moment; only its hour and minute survive
        /// btnTime_Change.
        /// </summary>
        private void btnTime_Clear()
        {
            time = GetMinBookDateTimeRound();

            btnTime_Change(time);
        }

        /// <summary>
        /// Earliest bookable moment. With a positive minimum gap it is now plus that gap, passed to
        /// UtilShared.RoundToMinute with step 5. Otherwise, when the maximum gap is under 60, it is
        /// now plus that maximum with step -5. Otherwise it is now plus one hour. With no terminal
        /// both lifted comparisons are false, so at 18:10 the result is 19:10.
        /// </summary>
        DateTime GetMinBookDateTimeRound()
        {
            if (terminal?.BookTableGapMinInMinute > 0) return UtilShared.RoundToMinute(DateTime.Now.AddMinutes(terminal.BookTableGapMinInMinute), 5);
            else if (terminal?.BookTableGapMaxInMinute < 60) return UtilShared.RoundToMinute(DateTime.Now.AddMinutes(terminal.BookTableGapMaxInMinute), -5);
            else return DateTime.Now.AddHours(1);
        }

        /// <summary>
        /// Latest bookable moment: now plus the terminal's maximum gap through RoundToMinute with
        /// step -5, or DateTime.MaxValue when there is no positive maximum or no terminal.
        /// </summary>
        DateTime GetMaxBookDateTimeRound()
        {
            if (terminal?.BookTableGapMaxInMinute > 0) return UtilShared.RoundToMinute(DateTime.Now.AddMinutes(terminal.BookTableGapMaxInMinute), -5);
            else return DateTime.MaxValue;
        }

        private void btnDate_Change(DateTime newDate)
        {
            date = newDate.Date;

            // Today is shown as the today label with dd.MM in brackets; any other day is shown as
            // dd.MM alone.
            if (date == DateTime.Now.Date) Overload.SetText(btnDate, string.Format("{0} ({1})", "Сегодня", date.ToString("dd.MM")));
            else Overload.SetText(btnDate, date.ToString("dd.MM"));
        }

        private void btnTime_Change(DateTime newTime)
        {
            // Keeps only the hour and minute, placed on today's date; the chosen day is held in
            // date.
            time = DateTime.Now.Date.AddHours(newTime.Hour).AddMinutes(newTime.Minute);

            Overload.SetText(btnTime, time.ToString("HH:mm"));
        }

        private void btnMinus_Click(object sender, EventArgs e)
        {
            // проверяем состояние кнопки
            if (!Overload.IsEnabled(btnMinus)) return;

            // уменьшаю количество людей
            person--;
            Overload.SetText(lblPerson, person.ToString());

            // Together with the enabled check at the top, these flags keep person within 1 to 30:
            // minus is disabled at 1 and plus is disabled at 30.
            Overload.SetEnabled(btnMinus, person > 1);
            Overload.SetEnabled(btnPlus, person < 30);
        }

        /// <summary>
        /// OnCreateView calls this once with null EventArgs to move person from 0 to 1, which
        /// relies on btnPlus being enabled by the layout.
        /// </summary>
        private void btnPlus_Click(object sender, EventArgs e)
        {
            // проверяем состояние кнопки
            if (!Overload.IsEnabled(btnPlus)) return;

            // увеличиваем количество людей
            person++;
            Overload.SetText(lblPerson, person.ToString());

            Overload.SetEnabled(btnMinus, person > 1);
            Overload.SetEnabled(btnPlus, person < 30);
        }

        #endregion

        #region === Работа с сервером ===
        /// <summary>
        /// Checks in a fixed order and stops at the first failure, showing a toast or a popup:
        /// connectivity, name, phone, terminal, then the booking window. An empty name or phone
        /// moves focus to that field.
        /// </summary>
        private bool CheckForm()
        {
            // проверяем наличие подключения к интернету
            if (!Util.IsOnline(this))
            {
                Util.ToastShow("Отсутствует подключение", ToastLength.Short, this);    // ошибка сети
                return false;
            }

            if (string.IsNullOrEmpty(eName.Text))
            {
                Util.ToastShow("Необходимо ввести имя получателя", ToastLength.Short, this);
                Overload.SetFocus(eName);
                return false;
            }

            if (string.IsNullOrEmpty(ePhone.Text))
            {
                Util.ToastShow("Необходимо ввести телефон получателя", ToastLength.Short, this);
                Overload.SetFocus(ePhone);
                return false;
            }

            if (terminal == null)
            {
                Util.ToastShow("Необходимо выбрать ресторан", ToastLength.Short, this);
                return false;
            }

            // Merges day and time into one moment and compares it with the window bounds. For
            // example, with a 30-minute minimum gap at 18:10 and a chosen 18:20, dtm is below
            // dtmMin (18:40), so the popup offers 18:40.
            DateTime dtm = date.Date.AddHours(time.Hour).AddMinutes(time.Minute), dtmMin = GetMinBookDateTimeRound();

            if (dtm < dtmMin)
            {
                ShowPopupTime(UtilShared.ToFormat("К сожаление, выбранное время недоступно. Ближайшее доступное время - {0}", FormatBookingTime(dtmMin)), dtmMin);
                return false;
            }

            // The upper bound is checked only when the terminal defines a positive maximum gap.
            if (terminal.BookTableGapMaxInMinute > 0)
            {
                DateTime dtmMax = GetMaxBookDateTimeRound();

                if (dtm > dtmMax)
                {
                    ShowPopupTime(UtilShared.ToFormat("К сожаление, выбранное время недоступно. Доступное время - до {0}", FormatBookingTime(dtmMax)), dtmMax);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Prints only HH:mm for a moment today; for another day, that day's dd.MM follows in
        /// brackets, e.g. 19:40 on another day prints 19:40 and then the day.
        /// </summary>
        public static string FormatBookingTime(DateTime dtm)
        {
            if (dtm.Date != DateTime.Now.Date) return string.Format("{0:HH:mm} ({1:dd.MM})", dtm, dtm);
            else return dtm.ToString("HH:mm");
        }

        /// <summary>
        /// Offers a corrected moment; OK writes it into both date and time so the next Book press
        /// uses it, while the other button leaves them unchanged.
        /// </summary>
        void ShowPopupTime(string msg, DateTime datetime)
        {
            PopupSimpleDialog popup = new PopupSimpleDialog("Забронировать стол", msg, "OK", "Отмена");
            popup.OkClick += () =>
            {
                btnDate_Change(datetime);
                btnTime_Change(datetime);
            };
            popup.Show(this);
        }

        /// <summary>
        /// Async void click handler: validation runs before the busy overlay appears, and the
        /// finally block hides the overlay on every path after that, including the early return
        /// below.
        /// </summary>
        private async void btnBook_Click(object sender, EventArgs e)
        {
            // выполняем проверку заполнения формы
            if (!CheckForm()) return;

            // показываем панель загрузки
            ShowBusy();

            try
            {
                // скрываем клавиатуру
                Util.HideKeyboard(this);

                // Cancels and drops any earlier token before creating a new one, so tokenBookTable
                // belongs to the latest request.
                if (tokenBookTable != null)
                {
                    tokenBookTable.Cancel();
                    tokenBookTable = null;
                }
                tokenBookTable = new System.Threading.CancellationTokenSource();

                ApiDeliveryWorker.DeliveryResponse resp = null;
                try
                {
                    // Date and time are merged the same way as in CheckForm; any exception,
                    // including cancellation, is swallowed and leaves resp null.
                    resp = await ApiDeliveryWorker.BookTableAsync(eName.Text, ePhone.Text, terminal.Id, date.Date.AddHours(time.Hour).AddMinutes(time.Minute), person, eTable.Text, eComment.Text, tokenBookTable.Token);
                }
                catch { }

                // A null token means CloseFormRequestAbort cleared it during the wait, so no
                // result dialog is shown.
                if (tokenBookTable == null) return;

                if (resp == null || resp.ErrorCode == ApiDeliveryWorker.ErrorCode.Error)
                {
                    // A missing response or an Error code shows the server message or a fallback
                    // text. The second button offers a call only when the terminal has a phone
                    // list or an organization phone is set, and it leads to CallPhone.
                    PopupSimpleDialog popup = new PopupSimpleDialog("Забронировать стол", resp?.DisplayMessage ?? "Не удалось забронировать стол. Попробуйте повторить позднее", "OK", (terminal.PhoneList != null || UtilShared.IsNotNull(AppSettings.OrganizationPhone)) ? "Позвонить" : null);
                    popup.CancelClick -= CallPhone; popup.CancelClick += CallPhone;
                    popup.Show(this);
                }
                else
                {
                    // On success, pressing OK closes the form through CloseFormRequestAbort.
                    PopupSimpleDialog popup = new PopupSimpleDialog("Забронировать стол", resp.DisplayMessage ?? "Спасибо! Ваша заявка на бронь стола принята", "OK");
                    popup.OkClick -= CloseFormRequestAbort; popup.OkClick += CloseFormRequestAbort;
                    popup.Show(this);
                }
            }
            finally
            {
                HideBusy();
            }
        }

        /// <summary>
        /// Cancels any request still running on the current token and clears it, then closes the
        /// form.
        /// </summary>
        void CloseFormRequestAbort()
        {
            if (tokenBookTable != null)
            {
                tokenBookTable.Cancel();
                tokenBookTable = null;
            }
            CloseForm();
        }


        #endregion

        /// <summary>
        /// Uses the terminal's phone list; when that is null, falls back to the organization's
        /// lists, which are loaded once and cached in organization.
        /// </summary>
        void CallPhone()
        {
            if (terminal.PhoneList == null)
            {
                if (organization == null) organization = DatabaseHelper.GetOrganization();
                Util.OpenPhoneList(organization?.PhoneList, organization?.PhoneOriginalList, this);
            }
            else Util.OpenPhoneList(terminal.PhoneList, terminal.PhoneList, this);
        }
    }
}
