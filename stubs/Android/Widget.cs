// Stand-in for Mono.Android's Android.Widget and AndroidX.ViewPager: widgets as state-holding views; adapter views
// bind their rows through the adapter's GetView after the UI thread's current work, as a layout pass would.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android
{
    /// <summary>
    /// Android widgets imitated as views that only hold state. Adapter views rebuild every row
    /// through the adapter's GetView in a single posted pass, and they route taps to a row's own
    /// handler or to ItemClick. TabHost starts each tab's intent through a LocalActivityManager and
    /// shows that activity's decor view in the tab content frame. ViewPager instantiates every page
    /// when its adapter is set or changes.
    /// </summary>
    public static class Resource
    {
        public static class Id { public const int Content = 0x01020002, TabContent = 0x01020011, TabHost = 0x01020012, Tabs = 0x01020013, Text1 = 0x01020014; }
        public static class Color { public const int Transparent = 0x0106000d; }
        public static class Layout { public const int SimpleListItem1 = 0x01090003; }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public enum LayoutRules { AlignRight = 7, AlignBottom = 8, CenterHorizontal = 14 }

    public class Toast : Java.Lang.Object
    {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        /// <summary>
        /// This stub records the text through Rt instead of showing it on screen as Android does.
        /// </summary>
        public void Show() => Rt.Record($"toast \"{text}\"");
    }

    public class TextView : View
    {
        string text = string.Empty;
        public TextView(Context context) : base(context) { }
        public string Text { get => text; set => text = value ?? string.Empty; }
        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; }
        public Text.TextUtils.TruncateAt Ellipsize { get; set; }
        public int MinWidth { get; private set; }
        /// <summary>
        /// Colour, size, typeface and line settings have no effect in this stub, while Android
        /// applies them to the rendered text.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetTextSize(ComplexUnitType unit, float size) { }
        public void SetTypeface(Typeface tf, TypefaceStyle style) { }
        public void SetSingleLine() { }
        public void SetMaxLines(int maxLines) { }
        public void SetMinWidth(int minPixels) => MinWidth = minPixels;
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }
    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public bool Checked { get; set; }
        public override bool PerformClick() { Checked = !Checked; base.PerformClick(); return true; }
    }

    public class ToggleButton : CompoundButton { public ToggleButton(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public sealed class ScaleType : Java.Lang.Object { public static readonly ScaleType Center = new ScaleType(), CenterCrop = new ScaleType(), FitCenter = new ScaleType(); }
        internal string Image;
        public void SetScaleType(ScaleType scaleType) { }
        public void SetAdjustViewBounds(bool adjustViewBounds) { }
        public void SetImageBitmap(Bitmap bm) => Image = bm == null ? null : $"bitmap {bm.Width}x{bm.Height}";
        public void SetImageResource(int resId) => Image = resId == 0 ? null : Rt.DrawableName(resId);
        public void SetColorFilter(Color color) { }
    }

    public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public new class LayoutParams : MarginLayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
        internal override ViewGroup.LayoutParams NewParams(int width, int height) => new LayoutParams(width, height);
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public void SetGravity(GravityFlags gravity) { }
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }
        internal override ViewGroup.LayoutParams NewParams(int width, int height) => new LayoutParams(width, height);
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            internal readonly Dictionary<LayoutRules, int> Rules = new Dictionary<LayoutRules, int>();
            public void AddRule(LayoutRules verb) => Rules[verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => Rules[verb] = subject;
        }
        internal override ViewGroup.LayoutParams NewParams(int width, int height) => new LayoutParams(width, height);
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        /// <summary>
        /// No-op in this stub, whereas Android scrolls the view.
        /// </summary>
        public void SmoothScrollTo(int x, int y) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        int scrollX, scrollY;
        public HorizontalScrollView(Context context) : base(context) { }
        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }
        /// <summary>
        /// Unlike Android, this stub does not clamp the position to the content's range. The
        /// listener hook fires only when x or y actually changes.
        /// </summary>
        public void ScrollTo(int x, int y)
        {
            if (x == scrollX && y == scrollY) return;
            int ox = scrollX, oy = scrollY;
            scrollX = x; scrollY = y;
            OnScrollChanged(x, y, ox, oy);
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter { public abstract T this[int position] { get; } }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context context;
        readonly IList<T> objects;
        /// <summary>
        /// The resource id is ignored here and each row is a new TextView with id Text1, while
        /// Android inflates the given layout.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { this.context = context; this.objects = objects; }
        public override int Count => objects.Count;
        public override T this[int position] => objects[position];
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent) =>
            new TextView(context) { Id = Android.Resource.Id.Text1, Text = objects[position]?.ToString() };
    }

    // Every row is a child (no scrolling viewport): FirstVisiblePosition stays 0.
    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        bool dirty;
        protected AdapterView(Context context) : base(context) { }

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) adapter.Changed -= Dirty;
                adapter = value;
                RemoveAllViews();
                if (value != null) value.Changed += Dirty;
                Dirty();
            }
        }

        void Dirty() { if (!dirty) { dirty = true; Rt.Post(() => Kids.ToString()); } }

        internal override List<View> Kids
        {
            get
            {
                if (!dirty) return children;
                dirty = false;
                var old = children.ToList();
                RemoveAllViews();
                for (int i = 0; i < (adapter?.Count ?? 0); i++)
                {
                    var row = adapter.GetView(i, i < old.Count ? old[i] : null, this);
                    row.parent?.RemoveView(row);
                    AddView(row);
                }
                return children;
            }
        }

        public int FirstVisiblePosition => 0;
        /// <summary>
        /// Ignored in this stub, while Android selects and scrolls to the position.
        /// </summary>
        public void SetSelection(int position) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        // A tap on a row: the row's own click handler if it has one, else the list's ItemClick.
        internal bool ItemTap(int position, bool isLong)
        {
            View row = GetChildAt(position);
            if (row == null || (isLong ? row.PerformLongClick() : row.PerformClick())) return row != null;
            if (isLong || ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, row, position, adapter.GetItemId(position)));
            return true;
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        /// <summary>
        /// No-op in this stub, whereas Android scrolls smoothly to the position.
        /// </summary>
        public void SmoothScrollToPositionFromTop(int position, int offset, int duration) { }
    }

    public class DatePicker : FrameLayout
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1);
        DateTime date = DateTime.Now.Date;
        public DatePicker(Context context) : base(context) { }
        public long MinDate { get; set; } = -2208988800000;
        public long MaxDate { get; set; } = 4102444800000;
        public DateTime DateTime
        {
            get => date;
            set
            {
                DateTime min = Epoch.AddMilliseconds(MinDate).Date, max = Epoch.AddMilliseconds(MaxDate).Date;
                date = value.Date < min ? min : value.Date > max ? max : value.Date;
            }
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
        public interface IOnTimeChangedListener { void OnTimeChanged(TimePicker view, int hourOfDay, int minute); }
        IOnTimeChangedListener listener;
        internal int hour = DateTime.Now.Hour, minute = DateTime.Now.Minute;
        public Java.Lang.Integer CurrentHour { get => Java.Lang.Integer.ValueOf(hour); set => Set((int)value, minute); }
        public Java.Lang.Integer CurrentMinute { get => Java.Lang.Integer.ValueOf(minute); set => Set(hour, (int)value); }
        /// <summary>
        /// Ignored in this stub, whereas Android switches the picker's clock format.
        /// </summary>
        public void SetIs24HourView(Java.Lang.Boolean is24HourView) { }
        public void SetOnTimeChangedListener(IOnTimeChangedListener onTimeChangedListener) => listener = onTimeChangedListener;
        internal void Set(int h, int m)
        {
            if (h == hour && m == minute) return;
            hour = h; minute = m;
            listener?.OnTimeChanged(this, h, m);
        }
    }

    public class TabWidget : LinearLayout { public TabWidget(Context context) : base(context) { } }

    // Tabs whose content is an intent started through the host's LocalActivityManager under the tab's tag.
    public class TabHost : FrameLayout
    {
        readonly List<TabSpec> tabs = new List<TabSpec>();
        LocalActivityManager manager;
        int current = -1;
        View shown;

        public TabHost(Context context) : base(context) { }
        public TabWidget TabWidget => FindViewById<TabWidget>(Android.Resource.Id.Tabs);
        public string CurrentTabTag => current >= 0 ? tabs[current].Tag : null;
        internal IEnumerable<string> Tags => tabs.Select(t => t.Tag);
        public void Setup(LocalActivityManager activityGroup) => manager = activityGroup;
        public TabSpec NewTabSpec(string tag) => new TabSpec(tag);

        public void AddTab(TabSpec tabSpec)
        {
            int index = tabs.Count;
            tabs.Add(tabSpec);
            var indicator = new TextView(Context) { Text = tabSpec.Label ?? tabSpec.Tag };
            indicator.Click += (s, e) => SetCurrentTab(index);
            TabWidget.AddView(indicator);
            if (current == -1) SetCurrentTab(0);
        }

        public void SetCurrentTabByTag(string tag) => SetCurrentTab(tabs.FindIndex(t => t.Tag == tag));

        public void SetCurrentTab(int index)
        {
            if (index < 0 || index >= tabs.Count || index == current) return;
            current = index;
            var content = FindViewById<FrameLayout>(Android.Resource.Id.TabContent);
            if (shown != null) content.RemoveView(shown);
            shown = manager.StartActivity(tabs[index].Tag, tabs[index].Intent).DecorView;
            if (shown.parent == null) content.AddView(shown, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
        }

        public class TabSpec : Java.Lang.Object
        {
            internal TabSpec(string tag) { Tag = tag; }
            public string Tag { get; }
            internal string Label;
            internal Intent Intent;
            public TabSpec SetIndicator(string label) { Label = label; return this; }
            public TabSpec SetContent(Intent intent) { Intent = intent; return this; }
        }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;
#pragma warning disable CS0612
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => DestroyItem((View)container, position, @object);
#pragma warning restore CS0612
        [Obsolete] public virtual void DestroyItem(View container, int position, Java.Lang.Object @object) { }
        public virtual float GetPageWidth(int position) => 1f;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    // Every page is instantiated when the adapter is set or notifies (no offscreen limit).
    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        readonly List<Java.Lang.Object> items = new List<Java.Lang.Object>();
        public ViewPager(Context context) : base(context) { }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) { adapter.Changed -= Populate; Clear(); }
                adapter = value;
                if (adapter != null) { adapter.Changed += Populate; Populate(); }
            }
        }

        void Clear() { for (int i = 0; i < items.Count; i++) adapter.DestroyItem(this, i, items[i]); items.Clear(); }
        void Populate() { Clear(); for (int i = 0; i < adapter.Count; i++) items.Add(adapter.InstantiateItem(this, i)); }
    }
}
