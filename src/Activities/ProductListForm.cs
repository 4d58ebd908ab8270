/*
 * An Android activity that lists products in one of three modes: the products of a group passed as
 * JSON, the first group flagged as an action list when no group was given, or free gift products
 * taken from a loyalty result. OnCreate reads the intent extras and binds the views, then
 * OnCreateActivityAsync sets the title and calls UpdateListAsync. UpdateListAsync shows the busy
 * state, runs LoadProductList on a worker thread to filter the list, then rebuilds the adapter.
 * Loyalty-change and image-download events from AppDelegate.Sender are applied at once while the
 * form is visible. Otherwise they are recorded in flags and a pending list and replayed by
 * OnResumeForm.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static DeliveryMobile.BasketForm;

namespace DeliveryMobile
{
    [Activity(Label = "Раздел", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProductListForm : Activity
    {
        private ListView lvProduct;
        private TextView lblMessage;
        private TextView lblEmptyList;
        private LinearLayout vToast, vFilter;
        private Button btnBack, btnCancel, btnFilter, btnOrder;
        private ImageView pbRefresh;
        /// <summary>
        /// Image updates received while the form is paused; OnStopForm clears it on every pause, so
        /// only updates arriving after the last pause are replayed on resume.
        /// </summary>
        private readonly List<TabHostForm.UpdateImageProgress> updateImageList = new List<TabHostForm.UpdateImageProgress>();

        /// <summary>
        /// The hosting activity group when this runs inside one, otherwise this activity; child
        /// forms, toasts' adapter context and back navigation go through it.
        /// </summary>
        private Activity context;
        /// <summary>
        /// Blocks a second product page from being started before OnResume resets it.
        /// </summary>
        private bool isChildFormVisible;
        /// <summary>
        /// Set only after the first list load finishes and cleared in CloseForm, so other code sees
        /// null while loading or after closing.
        /// </summary>
        public static ProductListForm self = null;
        private bool isFreeProductList = false;

        private bool isFormVisible = false;
        private bool isUpdateFreeProduct = false;
        private bool isUpdateImage = false;
        /// <summary>
        /// True when the form is neither a gift list nor given a group; LoadProductList then picks
        /// the group itself.
        /// </summary>
        private bool isActionList;

        private Group group;
        /// <summary>
        /// Replaced as a whole by LoadProductList on a worker thread; the adapter is rebuilt from
        /// it after each load.
        /// </summary>
        private List<ProductEx> productExList;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.productlist);

            context = this.Parent ?? this;
            Util.UtilContext = context;

            // When this extra is true, no group is read and the form shows loyalty gifts.
            isFreeProductList = Intent.GetBooleanExtra("paramIsMenuFormFrom", false);
            if (!isFreeProductList)
            {
                var groupJson = Intent.GetStringExtra("paramGroup");

                if (UtilShared.IsNotNull(groupJson))
                {
                    try
                    {
                        // Malformed JSON leaves group null, which turns the form into an action
                        // list in OnCreateActivityAsync.
                        group = JsonConvert.DeserializeObject<Group>(groupJson);
                    } catch
                    {
                        group = null;
                    }
                }
            }

            Overload.TabHostActivity(this)?.SetStatusBarColor(AppColor.StatusBarBG, isFreeProductList);

            btnBack = FindViewById<Button>(Resource.Id.btnBack);
            lvProduct = FindViewById<ListView>(Resource.Id.lvProduct);
            vToast = FindViewById<LinearLayout>(Resource.Id.vToast);
            btnCancel = FindViewById<Button>(Resource.Id.btnCancel);
            lblMessage = FindViewById<TextView>(Resource.Id.lblMessage);
            pbRefresh = FindViewById<ImageView>(Resource.Id.pbRefresh);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblEmptyList);
            vFilter = FindViewById<LinearLayout>(Resource.Id.vFilter);
            btnFilter = FindViewById<Button>(Resource.Id.btnFilter);
            btnOrder = FindViewById<Button>(Resource.Id.btnOrder);

            Overload.SetColor(pbRefresh, AppColor.FormTextListView); // progressbar color

            Util.SetTextFont(isBold: true, "font1", btnBack);
            Util.SetTextFont(lblMessage, btnCancel);

            btnBack.Click += btnBack_Click;
            btnFilter.Click += ShowFilterDialog;
            lvProduct.ItemClick += lvProduct_ItemClick;
            vToast.Visibility = ViewStates.Invisible;
            vFilter.Visibility = ViewStates.Gone;

            // OnCreate is async void, so the framework continues to OnResume while the list is
            // still loading; self is only assigned after this await.
            await OnCreateActivityAsync();

            self = this;
        }

        private void ShowBusy()
        {
            // Handlers are detached before the old adapter is dropped so it stops calling back
            // into this form.
            if (lvProduct.Adapter != null && lvProduct.Adapter is ProductListAdapter adapter)
            {
                adapter.OnBasketClick -= OnBasketClick;
                adapter.OnFeedbackClick -= ShowFeedbackForm;
            }
            lvProduct.Adapter = null;

            lblEmptyList.SetHidden(true);
            pbRefresh.StartProgressBar();
        }
        private void HideBusy()
        {
            pbRefresh.StopProgressBar();

            // The empty-list label reappears only when the reloaded list is null or has no items.
            lblEmptyList.SetVisible(productExList == null || productExList.Count == 0);
        }

        private void SetAdapter()
        {
            int imageWidth = -1, imageHeight = -1;
            // Each subscription is removed before it is added, so a handler is attached exactly
            // once even if this adapter instance is reused.
            lvProduct.Adapter = new ProductListAdapter(context, productExList, isPageGroupVisible: false, isShowFeedback: false, imageWidth, imageHeight);
            ((ProductListAdapter)lvProduct.Adapter).OnBasketClick -= OnBasketClick;
            ((ProductListAdapter)lvProduct.Adapter).OnBasketClick += OnBasketClick;
            ((ProductListAdapter)lvProduct.Adapter).OnFeedbackClick -= ShowFeedbackForm;
            ((ProductListAdapter)lvProduct.Adapter).OnFeedbackClick += ShowFeedbackForm;
        }

        /// <summary>
        /// Opens the product page instead of adding when IsShowProductForm says so; otherwise adds
        /// one unit. A failed add shows the inner exception's message, or a fixed text when there
        /// is none, and skips the basket-changed event.
        /// </summary>
        private async void OnBasketClick(Product product, int position)
        {
            Util.VibrateLight(context);

            if (await IsShowProductForm(product))
            {
                ShowProductForm(product, position);
                return;
            }

            try
            {
                await AddBasketAsync(product, 1);
            }
            catch (Exception ex)
            {
                Util.ToastShow(ex?.InnerException?.Message ?? "Не удалось добавить товар в корзину", ToastLength.Short, this);
                return;
            }

            // Tells the rest of the app that the basket changed before the confirmation toast is
            // shown.
            Overload.RaiseEventChangeBasket(this, null, false);
            Util.ToastShow(string.Format("{0} добавлен в корзину", product.Name), ToastLength.Short, this);
        }

        /// <summary>
        /// The page is needed when the product has a modifier switcher or opens its card before the
        /// basket; only when both flags are false is the modifier list loaded and checked, and an
        /// invalid result also requires the page.
        /// </summary>
        public static async Task<bool> IsShowProductForm(Product product)
        {
            var showFormIfModifierSwitcher = product.WithModifierSwitcher || product.OpenCardBeforeBasket;
            if (!showFormIfModifierSwitcher)
                showFormIfModifierSwitcher = !await ValidateProduct(product);

            return showFormIfModifierSwitcher;
        }

        public static async Task<bool> ValidateProduct(Product product)
        {
            var modifierExList = await ProductForm.GetModifierExListAsync(product.Id);

            // Item1 of the validation tuple is the pass/fail flag; its other items are ignored
            // here.
            return ProductForm.ValidateModifiers(modifierExList).Item1;
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            CloseForm();
        }

        private void lvProduct_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Rows without a product and products marked Unavailable by the stop-list check ignore
            // taps.
            if (productExList?[e.Position]?.Product == null || productExList[e.Position].Product.Unavailable)
                return;

            ShowProductForm(productExList[e.Position].Product, e.Position);
        }

        private void ShowProductForm(Product product, int position)
        {
            if (isChildFormVisible || product == null)
                return;

            isChildFormVisible = true;
            var intent = new Intent(context, typeof(ProductPageForm));
            // The whole visible list is serialized into shared storage so the product page can
            // move between products; paramPosition marks the tapped one.
            Util.SetSharedValue("paramProductList", UtilShared.Serialized(productExList.Select(x => x.Product)));
            intent.PutExtra("paramPosition", position);
            intent.PutExtra("paramProductId", product.Id.ToString());
            intent.PutExtra("paramIsFromBasket", false);
            intent.PutExtra("paramCount", 1);
            // Started through context with request code 1, so when hosted in a group the result is
            // delivered to the parent activity.
            context.StartActivityForResult(intent, 1, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.left_to_right, Resource.Animation.right_to_left).ToBundle());
        }

        private void ShowFeedbackForm(Product product, int position)
        {
            if (product == null)
                return;

            var intent = new Intent(context, typeof(ReviewForm));
            intent.PutExtra("paramTitle", UtilShared.ToUpper("Оценить блюдо"));
            intent.PutExtra("paramDescription", product.Name);
            context.StartActivity(intent, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.left_to_right, Resource.Animation.right_to_left).ToBundle());
        }

        /// <summary>
        /// Maps the product's list index to an on-screen row by subtracting FirstVisiblePosition:
        /// product 12 with first visible row 10 is child 2. Rows that are not on screen return null
        /// and are skipped. Only product rows, those whose Group is null, are touched.
        /// </summary>
        public void UpdateImage(Guid productId, string fileName, TabHostForm.UpdateImageProgress.KindImage kind)
        {
            if (productExList != null && productExList.Count > 0)
            {
                int productPosition = productExList.FindIndex(x => x.Product != null && x.Product.Id == productId);
                if (productPosition >= 0)
                {
                    var v = lvProduct.GetChildAt(productPosition - lvProduct.FirstVisiblePosition);

                    if (v == null) return;

                    // UpdateImage for product
                    if (productExList[productPosition].Group == null)
                    {
                        // A sticker event reloads only the sticker; a product event reloads the
                        // photo from fileName and also the sticker, but only if the sticker file
                        // is already stored locally.
                        if (kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
                        {
                            string stickerProductFileName = DatabaseHelper.GetPhotoFileName("stickerList", productExList[productPosition].Product.StickerImageId);
                            ProductListAdapter.LoadSticker(v.FindViewById<ImageView>(Resource.Id.imgSticker), stickerProductFileName);
                        }
                        else
                        {
                            int imageWidth = -1, imageHeight = -1;
                            ProductListAdapter.LoadImage(v.FindViewById<ImageView>(Resource.Id.imgPhoto), fileName, imageWidth, imageHeight);
                            if (productExList[productPosition].Product.IsStickerImageExist)
                            {
                                string stickerProductFileName = DatabaseHelper.GetPhotoFileName("stickerList", productExList[productPosition].Product.StickerImageId);
                                if (DatabaseHelper.CheckPhoto(stickerProductFileName))
                                    ProductListAdapter.LoadSticker(v.FindViewById<ImageView>(Resource.Id.imgSticker), stickerProductFileName);
                            }
                        }
                    }
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Re-enables opening a product page once this form is back in front.
            isChildFormVisible = false;

            OnResumeForm();
        }
        protected override void OnPause()
        {
            base.OnPause();

            // Marks the form hidden so later events are deferred instead of touching the list.
            OnStopForm();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnSubscribeEvent();
        }

        public override void OnBackPressed()
        {
            CloseForm();
        }

        /// <summary>
        /// Unsubscribes and clears self, then lets the hosting group handle back navigation.
        /// MenuActivityGroup is used for the gift list and GroupListActivityGroup otherwise; with
        /// any other parent only the closing animation is applied.
        /// </summary>
        private void CloseForm()
        {
            UnSubscribeEvent();

            self = null;

            if (isFreeProductList)
                (base.Parent as MenuActivityGroup)?.OnBackPressed();
            else
                (base.Parent as GroupListActivityGroup)?.OnBackPressed();

            OverridePendingTransition(0, Resource.Animation.anim_product_list_close);
        }

        private void FilterLayoutVisible(bool isVisible)
        {
            vFilter.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ShowFilterDialog(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Repeats a 100 ms smooth scroll every 100 ms until the first visible row equals index or
        /// 10 attempts have run, about a second. Scrolling to the top then snaps there with
        /// SetSelection(0).
        /// </summary>
        public static void DeterminedScrollTo(ListView listView, int index, int offset, int attempts = 0)
        {
            if (listView.FirstVisiblePosition != index && attempts < 10)
            {
                attempts++;
                listView.SmoothScrollToPositionFromTop(index, offset, 100);
                listView.PostDelayed(() => DeterminedScrollTo(listView, index, offset, attempts), 100);
            }
            else
            {
                if (index == 0) listView.SetSelection(0);
            }
        }

        public void ScrollToProductPosition(int position)
        {
            if (lvProduct == null || lvProduct.Adapter == null || productExList == null)
                return;

            // Negative positions are rejected before any scrolling.
            if (position < 0 || productExList.Count < position)
                return;

            int scrollposition = -1;

            // Long distances are first jumped to within 10 rows: first visible 3, target 40 gives
            // distance 37, so SetSelection(30), and the smooth scroll covers the last 10 rows.
            int distance = position - lvProduct.FirstVisiblePosition;
            if (distance > 10)
            {
                scrollposition = position - 10;
            }
            else if (distance < -10)
            {
                scrollposition = position + 10;
            }

            if (scrollposition >= 0)
                lvProduct.SetSelection(scrollposition);

            // 8 density-independent pixels converted to pixels, minus one: density 2.75 gives 22
            // and then 21.
            int offset = Convert.ToInt16(Math.Truncate(8 * this.ApplicationContext.Resources.DisplayMetrics.Density)) - 1;

            DeterminedScrollTo(lvProduct, position, offset);
        }

        public bool IsActionList => isActionList;

        /// <summary>
        /// Unsubscribing first keeps repeated calls from attaching the handlers twice.
        /// </summary>
        private void SubscribeEvent()
        {
            UnSubscribeEvent();

            AppDelegate.Sender.OnChangeOrderLoyality += UpdateFreeProductIfNeeded;
            AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;

            isFormVisible = true;
        }
        private void UnSubscribeEvent()
        {
            AppDelegate.Sender.OnChangeOrderLoyality -= UpdateFreeProductIfNeeded;
            AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
        }


        /// <summary>
        /// Only the gift list reacts. A visible form reloads on the UI thread with the new result.
        /// A hidden one sets isUpdateFreeProduct, and OnResumeForm then calls back with null, which
        /// makes GetFreeProductExList read the stored loyalty order.
        /// </summary>
        private void UpdateFreeProductIfNeeded(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality)
        {
            if (!isFreeProductList) return;

            if (isFormVisible)
            {
                RunOnUiThread(async () =>
                {
                    await UpdateListAsync(loyality);
                });
            }

            isUpdateFreeProduct = !isFormVisible;
        }
        /// <summary>
        /// Only product photos and stickers are handled; a hidden form queues them for
        /// UpdateResumeImageList.
        /// </summary>
        private void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
        {
            if (kind == TabHostForm.UpdateImageProgress.KindImage.Product || kind == TabHostForm.UpdateImageProgress.KindImage.Sticker)
            {
                if (isFormVisible)
                {
                    RunOnUiThread(() =>
                    {
                        UpdateImage(id, fileName, kind);
                    });
                }
                else
                    updateImageList.Add(new TabHostForm.UpdateImageProgress(kind, id, fileName));

                isUpdateImage = !isFormVisible;
            }
        }
        /// <summary>
        /// Replays queued updates from the newest to the oldest, removing each after it is applied
        /// until the list is empty.
        /// </summary>
        private void UpdateResumeImageList()
        {
            if (updateImageList == null) return;

            int position = updateImageList.Count - 1;
            while(updateImageList.Count > 0)
            {
                UpdateImage(updateImageList[position].ItemId, updateImageList[position].FileName, updateImageList[position].Kind);
                updateImageList.RemoveAt(position);
                position--;
            }
        }

        private void OnResumeForm()
        {
            // Already visible, for example after SubscribeEvent ran during creation, means there
            // is nothing deferred to apply.
            if (isFormVisible)
                return;

            isFormVisible = true;

            if (isUpdateFreeProduct)
                UpdateFreeProductIfNeeded(null);

            if (isUpdateImage)
                UpdateResumeImageList();
        }
        private void OnStopForm()
        {
            // Pending image updates are dropped here, so a pause discards updates queued before
            // it.
            isFormVisible = false;

            updateImageList.Clear();
        }

        private async Task OnCreateActivityAsync()
        {
            Overload.SetText(lblEmptyList, isFreeProductList ? "Список подарков пуст" : "Список блюд пуст");
            btnOrder.SetHidden(true);

            // Evaluated after OnCreate has parsed the group, so a missing or unreadable group
            // yields an action list.
            isActionList = !isFreeProductList && group == null;
            if (isActionList)
                Overload.SetText(btnBack, UtilShared.ToUpper("Акции"));

            if (isFreeProductList)
                Overload.SetText(btnBack, UtilShared.ToUpper("Мои подарки"));
            else if (group != null)
                Overload.SetText(btnBack, group.Name == null ? null : UtilShared.ToUpper(group.Name));

            btnOrder.SetHidden(true);

            // Events are subscribed only after the first load, so none can trigger a reload during
            // it.
            await UpdateListAsync();

            SubscribeEvent();

            // The group-select metrics event is only sent when the bonus system is active and the
            // external config enables it; group may be null here.
            if (AppSettings.BonusSystem.IsActive && AppConfig.External.MetricaEventListGroupSelect)
            {
                Metrica.EventGroupSelect(AppSettings.OwnerPhone, group?.Name, group?.Code);
            }
        }

        private async Task UpdateListAsync(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality = null)
        {
            // While the loyalty calculation is still processing, the gift list is left as it is,
            // adapter included.
            if (isFreeProductList && AppDelegate.Sender.CalculateOrderLoyalityStatus == AppProcessStatusType.Processing)
                return;

            ShowBusy();

            await LoadProductList(loyality);

            // Keeps the busy indicator up at least 300 ms after loading before the adapter is
            // built.
            await Task.Delay(300);

            SetAdapter();

            HideBusy();
        }

        /// <summary>
        /// Runs on the thread pool and assigns productExList and group there; SetAdapter reads them
        /// after the await. Calls that touch views are sent back with RunOnUiThread.
        /// </summary>
        private async Task LoadProductList(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality = null)
        {
            await Task.Run(() =>
            {
                if (isActionList)
                {
                    var groupList = DatabaseHelper.GetGroupList().Where(x => x.IsActionList).ToList();
                    // With no action group the form closes on the UI thread, and an empty list is
                    // still produced so the caller can build an empty adapter.
                    if (groupList == null || groupList.Count == 0)
                    {
                        RunOnUiThread(CloseForm);
                        productExList = new List<ProductEx>();
                        return;
                    }
                    else
                        group = groupList.First();
                }

                if (isFreeProductList)
                {
                    productExList = GetFreeProductExList(loyality);
                }
                else
                    productExList = DatabaseHelper.GetProductExListByGroup(group.Id, AppSettings.OrderTypeActive);

                var terminalIdList = AppSettings.TerminalIdActiveList;

                // Product ids whose balance is zero or negative on an active terminal; an id can
                // appear once per terminal.
                var stopList = DatabaseHelper.GetStopListByTerminal(terminalIdList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();

                // Keeps menu products that are allowed on at least one active terminal. With
                // active terminals A and B, a product prohibited on A stays, and one prohibited on
                // both is removed. A null terminal list or null prohibition list keeps the
                // product.
                productExList = productExList?.Where(p => p.Product.IsIncludedInMenu &&
                        (terminalIdList == null || p.Product.ProhibitedToSaleOn == null || terminalIdList.Except(p.Product.ProhibitedToSaleOn.Select(pt => pt.TerminalId)).Any())).ToList();

                if (stopList != null && stopList.Any() && terminalIdList != null && terminalIdList.Any())
                {
                    if (AppConfig.External.ProductInStopListVisible)
                    {
                        productExList.ForEach(productEx =>
                        {
                            // A product counts as unavailable when its id occurs in the stop list
                            // at least as many times as there are active terminals. For example,
                            // with 2 terminals and a stop on both, 2 ≥ 2.
                            if (productEx?.Product != null && stopList.Count(s => s == productEx.Product.Id) >= terminalIdList.Count())
                                productEx.Product.Unavailable = true;
                        });
                    }
                    else
                    {
                        // When stopped products must not be shown, they are removed instead of
                        // being flagged.
                        productExList = productExList?.Where(p => stopList.Count(s => s == p.Product.Id) < terminalIdList.Count()).ToList();
                    }
                }

                // Prices and default modifier sums are recalculated for the active terminals on
                // every remaining product.
                productExList.ForEach(productEx =>
                {
                    if (productEx?.Product != null)
                    {
                        productEx.Product.PriceByTerminalUpdate();
                        productEx.Product.ModifierDefaultSumByTerminalUpdate();
                    }
                });
            });
        }

        /// <summary>
        /// Builds the gift list from each loyalty program's free-product codes in order. A null
        /// result falls back to the stored loyalty order. Missing collections at any level simply
        /// contribute nothing.
        /// </summary>
        private List<ProductEx> GetFreeProductExList(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult loyality)
        {
            List<ProductEx> productExList = new List<ProductEx>();

            if (loyality == null)
            {
                var registerOrder = DatabaseHelper.GetOrderLoyality(true);
                loyality = registerOrder?.Response;
            }

            if (loyality?.CheckinResult?.LoyaltyResult?.ProgramResults != null)
                foreach (var programResult in loyality.CheckinResult.LoyaltyResult.ProgramResults)
                {
                    if (programResult.FreeProducts != null && programResult.FreeProducts.Count > 0)
                    {
                        string programName = programResult.Name;
                        foreach (var freeProductGroup in programResult.FreeProducts)
                        {
                            if (freeProductGroup.ProductCodes != null)
                            {
                                foreach (var productCode in freeProductGroup.ProductCodes)
                                {
                                    // The constructor never returns null, so a code with no stored
                                    // product is caught by the Product check and skipped.
                                    var productEx = new ProductEx(DatabaseHelper.GetProduct(productCode));
                                    if (productEx == null || productEx.Product == null)
                                        continue;

                                    // The first product found for each program carries the program
                                    // name as its group header and IsFirstInGroup. Clearing
                                    // programName keeps later products of that program without a
                                    // header. If a program's first code is missing, the next one
                                    // found gets the header.
                                    if (UtilShared.IsNotNull(programName))
                                    {
                                        productEx.Product.ParentGroupName = programName;
                                        productEx.IsFirstInGroup = true;
                                        programName = null;
                                    }

                                    productExList.Add(productEx);
                                }
                            }
                        }
                    }
                }

            return productExList;
        }
    }
}
