/*
 * Null-tolerant extension helpers for Android views and activities. Every method that takes a view
 * does nothing when it is null, or returns false or null, so callers can pass FindViewById results
 * unchecked. The helpers cover text, visibility, enabled state, focus, images and a rotating
 * progress image. They also attach identity objects to views through one shared weak table and
 * wrap click handlers. For activities they set the status bar colour, walk the parent chain to the
 * enclosing TabHostForm and forward basket changes to AppDelegate.Sender.
 */
using System;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace DeliveryMobile
{
    public static class Overload
    {
        #region Текст

        public static void SetText(this TextView view, string text)
        {
            if (view != null) view.Text = text;
        }

        public static void SetHint(this TextView view, string hint)
        {
            if (view != null) view.Hint = hint;
        }

        public static void EllipsizedText(this TextView view, string text)
        {
            if (view == null) return;
            view.Ellipsize = TextUtils.TruncateAt.End;
            view.Text = text;
        }

        #endregion

        #region Видимость и доступность

        public static void SetVisible(this View view, bool isVisible = true, bool isGone = true)
        {
            // Visible when isVisible is true; otherwise Gone (frees its layout space) by default,
            // or Invisible (keeps its space) when isGone is false. Example: SetVisible(v, false,
            // false) gives Invisible.
            if (view != null) view.Visibility = isVisible ? ViewStates.Visible : isGone ? ViewStates.Gone : ViewStates.Invisible;
        }

        public static void SetHidden(this View view, bool isGone = true) => SetVisible(view, false, isGone);

        /// <summary>
        /// Only Visible counts: Invisible, Gone and a null view all give false. The view's own flag
        /// is read, so a visible child of a hidden parent still gives true.
        /// </summary>
        public static bool IsVisible(this View view) => view?.Visibility == ViewStates.Visible;

        public static void SetEnabled(this View view, bool isEnabled)
        {
            if (view != null) view.Enabled = isEnabled;
        }

        public static bool IsEnabled(this View view) => view?.Enabled == true;

        public static void SetFocus(this View view) => view?.RequestFocus();

        #endregion

        #region Изображения

        public static void SetImage(this ImageView view, int resourceId) => view?.SetImageResource(resourceId);

        public static void SetColor(this ImageView view, Color color) => view?.SetColorFilter(color);

        public static void StartProgressBar(this ImageView view)
        {
            if (view == null) return;
            view.Visibility = ViewStates.Visible;
            // Spins the image about its own centre (pivot at half its width and height), one turn
            // per second, and keeps repeating until StopProgressBar clears the animation.
            view.StartAnimation(new RotateAnimation(0, 360, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f) { Duration = 1000, RepeatCount = Animation.Infinite });
        }

        public static void StopProgressBar(this ImageView view)
        {
            if (view == null) return;
            // The rotation repeats endlessly, so it must be cleared here; hiding the view alone
            // would leave the animation attached.
            view.ClearAnimation();
            view.Visibility = ViewStates.Gone;
        }

        #endregion

        #region Идентификатор и нажатия

        /// <summary>
        /// Keys are held weakly, so an entry lives only as long as its view and never needs
        /// removing. Stored ids don't keep discarded views alive.
        /// </summary>
        static readonly ConditionalWeakTable<View, object> identities = new ConditionalWeakTable<View, object>();

        public static void SetIdentity(this View view, object id)
        {
            // AddOrUpdate replaces an earlier id for the same view; plain Add would throw on the
            // second call.
            if (view != null) identities.AddOrUpdate(view, id);
        }

        public static object GetIdentity(this View view) => view != null && identities.TryGetValue(view, out object id) ? id : null;

        public static void SetOnClick(this View view, Action action)
        {
            // Each call adds one more handler, so calling it twice on one view runs the action
            // twice per click. A null action makes the click do nothing.
            if (view != null) view.Click += (sender, e) => action?.Invoke();
        }

        public static void SetAlphaOnClick(this View view, Action action)
        {
            if (view == null) return;
            view.Click += (sender, e) =>
            {
                // Tap feedback: the view drops to half opacity and is restored 150 ms later
                // through its message queue. The action itself runs at once, not after the
                // restore.
                view.Alpha = 0.5f;
                view.PostDelayed(() => view.Alpha = 1f, 150);
                action?.Invoke();
            };
        }

        #endregion

        #region Формы

        public static void SetStatusBarColor(Activity activity, Color color) => activity?.Window?.SetStatusBarColor(color);

        public static TabHostForm TabHostActivity(Activity activity)
        {
            // Checks the activity itself first, then each Parent in turn. A tab's child activity,
            // or a child of that child, therefore finds the hosting TabHostForm; null when there
            // is none.
            for (var parent = activity; parent != null; parent = parent.Parent)
                if (parent is TabHostForm tabHostForm) return tabHostForm;
            return null;
        }

        // изменение корзины: пересчет бонусной программы и обновление счетчика
        public static void RaiseEventChangeBasket(Activity activity, Product product, bool isAnimate) => AppDelegate.Sender?.RaiseEventChangeBasket();

        #endregion
    }
}
