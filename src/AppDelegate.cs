/*
 * Application object that publishes itself through the static Sender and serves as an app-wide hub
 * for message, image, auth-code and loyalty events. Basket and auth changes trigger a loyalty
 * recalculation that never runs twice at once. A request arriving during a run sets a flag, and
 * the running loop then repeats with a fresh basket. It also matches the news topic subscription
 * to the promo preference and stores the order archive when the bonus system is active.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Runtime;

namespace DeliveryMobile
{
    [Application]
    public class AppDelegate : Application
    {
        #region Events

        public delegate void eOnChangeOrderLoyality(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality);
        public delegate void eOnUpdateImage(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName);

        public event Action OnMessageUpdate;
        public event eOnChangeOrderLoyality OnChangeOrderLoyality;
        public event eOnUpdateImage OnUpdateImage;
        public event Action<string> OnReceiveAuthConfirmCode;

        #endregion
        #region Properties

        /// <summary>
        /// Set in OnCreate and null before that, which is why callers such as TabHostForm use ?. on
        /// it.
        /// </summary>
        public static AppDelegate Sender { get; private set; }

        /// <summary>
        /// State of the latest loyalty calculation; it stays None until the first run.
        /// </summary>
        public AppProcessStatusType CalculateOrderLoyalityStatus { get; private set; } = AppProcessStatusType.None;

        /// <summary>
        /// Raised by calls that arrive during a run; it makes the running loop read the basket once
        /// more.
        /// </summary>
        private bool isCalculateOrderLoyalityAgain;

        private const string TopicNews = "news";

        #endregion
        #region Methods

        public AppDelegate(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Sender = this;
        }

        public void RaiseEventMessageUpdate() => OnMessageUpdate?.Invoke();

        public void RaiseEventUpdateImage(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName) => OnUpdateImage?.Invoke(kind, id, fileName);

        public void RaiseEventReceiveAuthConfirmCode(string code) => OnReceiveAuthConfirmCode?.Invoke(code);

        // смена корзины или клиента - пересчет подарков
        public async void RaiseEventChangeBasket() => await CalculateOrderLoyalityAsync();

        public async void RaiseEventChangeAuth() => await CalculateOrderLoyalityAsync();

        // рекламные уведомления - подписка на тему новостей
        public void RaiseEventChangeProfile()
        {
            if (AppSettings.BonusSystem.ShouldReceivePromoActionsInfo)
                FirebaseHelper.SubscribeToTopic(TopicNews);
            else
                FirebaseHelper.UnsubscribeFromTopic(TopicNews);
        }

        public async Task CalculateOrderLoyalityAsync()
        {
            // A concurrent caller returns at once without waiting; the running loop picks up its
            // change.
            if (CalculateOrderLoyalityStatus == AppProcessStatusType.Processing)
            {
                isCalculateOrderLoyalityAgain = true;
                return;
            }

            CalculateOrderLoyalityStatus = AppProcessStatusType.Processing;
            ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality = null;
            bool isEmpty;
            do
            {
                isCalculateOrderLoyalityAgain = false;
                var basketList = DatabaseHelper.GetBasketList();
                isEmpty = basketList.Count == 0;
                // An empty basket skips the server call and yields null. The customer id is sent
                // only when the bonus system is active.
                loyality = isEmpty ? null : await ApiDeliveryWorker.Bonus.ApiBonus.CalculateCheckinAsync(
                    AppSettings.BonusSystem.IsActive ? AppSettings.BonusSystem.CustomerId : null, AppSettings.OwnerPhone, basketList);
            } while (isCalculateOrderLoyalityAgain);

            // The result is stored with the current time even when it is null.
            DatabaseHelper.SaveOrderLoyality(new OrderLoyality { Date = DateTime.Now, Response = loyality });
            // Success when a result came back or the basket was empty; Error when a non-empty
            // basket got no result. Listeners receive the result in every case.
            CalculateOrderLoyalityStatus = loyality != null || isEmpty ? AppProcessStatusType.Success : AppProcessStatusType.Error;
            OnChangeOrderLoyality?.Invoke(loyality);
        }

        // архив заказов клиента в локальную базу
        public async Task DownloadArchiveAsync()
        {
            // Does nothing unless the bonus system is active. Nothing is saved when the response
            // or its history list is null.
            if (!AppSettings.BonusSystem.IsActive) return;
            var response = await ApiDeliveryWorker.Delivery.ApiDelivery.GetOrderArchiveAsync(AppSettings.BonusSystem.CustomerId, AppSettings.OwnerPhone);
            if (response?.HistoryList != null)
                DatabaseHelper.SaveHistoryList(response.HistoryList);
        }

        #endregion
    }
}
