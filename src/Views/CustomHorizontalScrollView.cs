/*
 * Horizontal scroll view that reports every scroll-position change to one assignable callback
 * after the base handling runs.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    public class CustomHorizontalScrollView : HorizontalScrollView
    {
        public delegate void EventOnCustomScrollChanged();
        /// <summary>
        /// A plain delegate field, so assigning it replaces any earlier callback; null means
        /// nothing is notified.
        /// </summary>
        public EventOnCustomScrollChanged OnCustomScrollChanged;

        public CustomHorizontalScrollView(Context context) : base(context)
        {
        }

        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            base.OnScrollChanged(l, t, oldl, oldt);
            OnCustomScrollChanged?.Invoke();
        }
    }
}
