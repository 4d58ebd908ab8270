/*
 * ChildActivityGroup keeps a stack of child activities inside one tab. Each start pushes an id,
 * Back destroys the top child and redisplays the one below, and the root view returns when the
 * stack empties. MenuActivityGroup is the "more" tab: it pushes the message list and gift product
 * list as children, and starts booking and profile as ordinary activities. When no owner phone is
 * stored, it first swaps in a phone-entry view that Back dismisses.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    // вкладка с вложенными формами: форма поверх формы, назад - предыдущая
    public class ChildActivityGroup : ActivityGroup
    {
        #region Fields

        /// <summary>
        /// Inflated by SetRootView, which subclasses call in OnCreate. It is shown again whenever
        /// the child stack empties.
        /// </summary>
        protected View vRoot;
        /// <summary>
        /// Ids of started children, from bottom to top. The list never holds duplicates, because
        /// restarting an id moves it to the top.
        /// </summary>
        private readonly List<string> idList = new List<string>();

        #endregion
        #region Methods

        protected void SetRootView(int layoutId)
        {
            vRoot = LayoutInflater.Inflate(layoutId, null);
            SetContentView(vRoot);
        }

        public void StartChildActivity(string id, Intent intent)
        {
            // Removing the id first means that restarting an existing child moves it to the top
            // instead of adding a second entry.
            idList.Remove(id);
            var window = LocalActivityManager.StartActivity(id, intent.AddFlags(ActivityFlags.ClearTop));
            // When no window comes back, the id is left out of the stack.
            if (window == null) return;
            idList.Add(id);
            SetContentView(window.DecorView);
        }

        public override void OnBackPressed()
        {
            if (idList.Count == 0)
            {
                base.OnBackPressed();
                return;
            }

            // Finishes the top child before popping its id.
            LocalActivityManager.DestroyActivity(idList.Last(), true);
            idList.RemoveAt(idList.Count - 1);
            if (idList.Count == 0)
            {
                SetContentView(vRoot);
                return;
            }

            var id = idList.Last();
            // The child below is restarted with its own intent, with flags reset to 0, so the
            // ClearTop flag added at first start is not applied again.
            SetContentView(LocalActivityManager.StartActivity(id, LocalActivityManager.GetActivity(id).Intent.SetFlags(0)).DecorView);
        }

        #endregion
    }

    [Activity(Label = "Ещё", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MenuActivityGroup : ChildActivityGroup
    {
        #region Fields

        /// <summary>
        /// True while the phone-entry view replaces the root; Back then closes that view instead of
        /// popping children.
        /// </summary>
        private bool isPhoneVisible;

        #endregion
        #region Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetRootView(Resource.Layout.MenuActivityGroup);

            vRoot.FindViewById<Button>(Resource.Id.btnProfile).SetAlphaOnClick(ShowProfile);
            vRoot.FindViewById<Button>(Resource.Id.btnMessage).SetAlphaOnClick(() => ShowMessageList(null));
            vRoot.FindViewById<Button>(Resource.Id.btnBook).SetAlphaOnClick(() => StartActivity(new Intent(this, typeof(BookTableForm))));
            vRoot.FindViewById<Button>(Resource.Id.btnGift).SetAlphaOnClick(() =>
                StartChildActivity(nameof(ProductListForm), new Intent(this, typeof(ProductListForm)).PutExtra("paramIsMenuFormFrom", true)));
        }

        public void ShowMessageList(Message message)
        {
            // Opening messages leaves phone-entry mode, so Back pops the child rather than hiding
            // the phone view.
            isPhoneVisible = false;
            var intent = new Intent(this, typeof(MessageListForm));
            if (message != null)
                intent.PutExtra("paramMessage", UtilShared.Serialized(message));
            StartChildActivity(nameof(MessageListForm), intent);
        }

        // без телефона владельца вход в профиль начинается с ввода номера
        private void ShowProfile()
        {
            if (UtilShared.IsNotNull(AppSettings.OwnerPhone))
            {
                StartActivity(new Intent(this, typeof(ProfileForm)));
                return;
            }

            var v = LayoutInflater.Inflate(Resource.Layout.MenuPhone, null);
            var ePhone = v.FindViewById<EditText>(Resource.Id.ePhone);
            Overload.SetText(ePhone, "+7");
            v.FindViewById<Button>(Resource.Id.btnSave).SetAlphaOnClick(() =>
            {
                // Example: "+7 (912) 345-67-89" gives the digits 79123456789 (11 digits, leading
                // 7) and passes. "9123456789" has 10 digits and gets a 7 prefixed. "89123456789"
                // is accepted. The untouched "+7" leaves just "7" and is rejected.
                var digits = new string((ePhone.Text ?? string.Empty).Where(char.IsDigit).ToArray());
                if (digits.Length == 10) digits = "7" + digits;
                if (digits.Length != 11 || (digits[0] != '7' && digits[0] != '8'))
                {
                    Util.ToastShow("Введите номер телефона", ToastLength.Short, this);
                    return;
                }
                Util.HideKeyboard(this);
                HidePhone();
                // The phone is passed on as "+7" plus the last ten digits, so a leading 8 becomes
                // +7.
                StartActivity(new Intent(this, typeof(ProfileForm)).PutExtra("paramUserPhone", "+7" + digits.Substring(1)));
            });
            isPhoneVisible = true;
            SetContentView(v);
        }

        private void HidePhone()
        {
            isPhoneVisible = false;
            SetContentView(vRoot);
        }

        public override void OnBackPressed()
        {
            if (isPhoneVisible) HidePhone();
            else base.OnBackPressed();
        }

        #endregion
    }
}
