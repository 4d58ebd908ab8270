// Stand-in for Mono.Android's Android.Widget and AndroidX.ViewPager: widgets as state-holding views; adapter views
// bind their rows through the adapter's GetView (after the UI thread's current work, as a layout pass would).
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
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 0x01020002, List = 0x0102000a, TabContent = 0x01020011, TabHost = 0x01020012, Tabs = 0x01020013, Text1 = 0x01020014;
        }
        public static class Color { public const int Transparent = 0x0106000d; }
        public static class Layout { public const int SimpleListItem1 = 0x01090003; }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum LayoutRules
    {
        LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8,
        AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15
    }

    public class Toast : Java.Lang.Object
    {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Rt.Record($"toast \"{text}\"");
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context) { }
        string text = string.Empty;
        public string Text { get => text; set => text = value ?? string.Empty; }
        public string Hint { get; set; }
        public Color CurrentTextColor { get; private set; }
        public float TextSize { get; private set; } = 14;
        public Typeface Typeface { get; private set; }
        public GravityFlags Gravity { get; set; }
        public Text.TextUtils.TruncateAt Ellipsize { get; set; }
        public int MinWidth { get; private set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public void SetSingleLine() => MaxLines = 1;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void SetMinWidth(int minPixels) => MinWidth = minPixels;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context) { }
        bool isChecked;
        public bool Checked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
        public void Toggle() => Checked = !Checked;
        public override bool PerformClick() { Toggle(); base.PerformClick(); return true; }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
        public ToggleButton(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context) { }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType Center = new ScaleType(), CenterCrop = new ScaleType(), CenterInside = new ScaleType(), FitCenter = new ScaleType(), FitXy = new ScaleType();
        }

        internal string Image;
        public Bitmap Bitmap { get; private set; }
        public ScaleType GetScaleType() => scaleType;
        ScaleType scaleType = ScaleType.FitCenter;
        public Color? ColorFilter { get; private set; }
        public void SetScaleType(ScaleType scaleType) => this.scaleType = scaleType;
        public void SetAdjustViewBounds(bool adjustViewBounds) { }
        public void SetImageBitmap(Bitmap bm) { Bitmap = bm; Image = bm == null ? null : $"bitmap {bm.Width}x{bm.Height}"; }
        public void SetImageResource(int resId) { Bitmap = null; Image = resId == 0 ? null : Rt.DrawableName(resId); }
        public void SetImageDrawable(Drawable drawable) { Bitmap = null; Image = drawable?.Name; }
        public void SetColorFilter(Color color) => ColorFilter = color;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }
        internal override ViewGroup.LayoutParams NewParams(int width, int height) => new LayoutParams(width, height);
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
        public Orientation Orientation { get; set; }
        public void SetGravity(GravityFlags gravity) { }
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams l) Weight = l.Weight; }
            public float Weight { get; set; }
        }
        internal override ViewGroup.LayoutParams NewParams(int width, int height) => new LayoutParams(width, height);
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context) { }
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            internal readonly Dictionary<LayoutRules, int> Rules = new Dictionary<LayoutRules, int>();
            public void AddRule(LayoutRules verb) => Rules[verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => Rules[verb] = subject;
            public void RemoveRule(LayoutRules verb) => Rules.Remove(verb);
        }
        internal override ViewGroup.LayoutParams NewParams(int width, int height) => new LayoutParams(width, height);
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context) { }
        public void ScrollTo(int x, int y) { }
        public void SmoothScrollTo(int x, int y) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        int scrollX, scrollY;
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context) { }
        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }
        public void ScrollTo(int x, int y)
        {
            if (x == scrollX && y == scrollY) return;
            int ox = scrollX, oy = scrollY;
            scrollX = x; scrollY = y;
            OnScrollChanged(x, y, ox, oy);
        }
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public virtual Java.Lang.Object GetItem(int position) => null;
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context context;
        readonly IList<T> objects;
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { this.context = context; this.objects = objects; }
        public override int Count => objects.Count;
        public override T this[int position] => objects[position];
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(context) { Id = Android.Resource.Id.Text1 };
            view.Text = objects[position]?.ToString();
            return view;
        }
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
        public int Count => adapter?.Count ?? 0;
        public void SetSelection(int position) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        internal bool ItemTap(int position, bool isLong)
        {
            View row = GetChildAt(position);
            if (row == null) return false;
            if (isLong ? row.PerformLongClick() : row.PerformClick()) return true;
            if (!isLong && ItemClick != null) ItemClick(this, new ItemClickEventArgs(this, row, position, adapter.GetItemId(position)));
            else if (isLong && ItemLongClick != null) ItemLongClick(this, new ItemLongClickEventArgs(true, this, row, position, adapter.GetItemId(position)));
            else return false;
            return true;
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context) { }
        public void SmoothScrollToPositionFromTop(int position, int offset, int duration) { }
        public void SmoothScrollToPosition(int position) { }
    }

    public class GridView : AdapterView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context) { }
        public void SetNumColumns(int numColumns) { }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        public DatePicker(Context context, IAttributeSet attrs) : base(context) { }
        static readonly DateTime Epoch = new DateTime(1970, 1, 1);
        DateTime date = DateTime.Now.Date;
        public long MinDate { get; set; } = -2208988800000;
        public long MaxDate { get; set; } = 4102444800000;
        public DateTime DateTime
        {
            get => date;
            set
            {
                var d = value.Date;
                var min = Epoch.AddMilliseconds(MinDate).Date;
                var max = Epoch.AddMilliseconds(MaxDate).Date;
                date = d < min ? min : d > max ? max : d;
            }
        }
        public int Year => date.Year;
        public int Month => date.Month - 1;
        public int DayOfMonth => date.Day;
        public void UpdateDate(int year, int month, int dayOfMonth) => DateTime = new DateTime(year, month + 1, dayOfMonth);
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
        public TimePicker(Context context, IAttributeSet attrs) : base(context) { }
        public interface IOnTimeChangedListener { void OnTimeChanged(TimePicker view, int hourOfDay, int minute); }
        IOnTimeChangedListener listener;
        int hour = DateTime.Now.Hour, minute = DateTime.Now.Minute;
        public Java.Lang.Integer CurrentHour { get => Java.Lang.Integer.ValueOf(hour); set => Set((int)value, minute); }
        public Java.Lang.Integer CurrentMinute { get => Java.Lang.Integer.ValueOf(minute); set => Set(hour, (int)value); }
        public int Hour { get => hour; set => Set(value, minute); }
        public int Minute { get => minute; set => Set(hour, value); }
        public bool Is24HourView { get; private set; }
        public void SetIs24HourView(Java.Lang.Boolean is24HourView) => Is24HourView = is24HourView.BooleanValue();
        public void SetOnTimeChangedListener(IOnTimeChangedListener onTimeChangedListener) => listener = onTimeChangedListener;
        internal void Set(int h, int m)
        {
            if (h == hour && m == minute) return;
            hour = h; minute = m;
            listener?.OnTimeChanged(this, h, m);
        }
    }

    public class TabWidget : LinearLayout
    {
        public TabWidget(Context context) : base(context) { }
        public TabWidget(Context context, IAttributeSet attrs) : base(context) { }
    }

    // Tabs whose content is a view id or an intent started through the host's LocalActivityManager.
    public class TabHost : FrameLayout
    {
        readonly List<TabSpec> tabs = new List<TabSpec>();
        LocalActivityManager manager;
        int current = -1;
        View shown;

        public TabHost(Context context) : base(context) { }
        public TabHost(Context context, IAttributeSet attrs) : base(context) { }

        public TabWidget TabWidget => FindViewById<TabWidget>(Android.Resource.Id.Tabs);
        public FrameLayout TabContentView => FindViewById<FrameLayout>(Android.Resource.Id.TabContent);
        public int CurrentTab { get => current; set => SetCurrentTab(value); }
        public string CurrentTabTag => current >= 0 ? tabs[current].Tag : null;
        public View CurrentView => shown;
        internal IEnumerable<string> Tags => tabs.Select(t => t.Tag);
        public event EventHandler<TabChangeEventArgs> TabChanged;

        public class TabChangeEventArgs : EventArgs
        {
            public TabChangeEventArgs(string tabId) { TabId = tabId; }
            public string TabId { get; }
        }

        public void Setup() { }
        public void Setup(LocalActivityManager activityGroup) => manager = activityGroup;
        public TabSpec NewTabSpec(string tag) => new TabSpec(tag);

        public void AddTab(TabSpec tabSpec)
        {
            int index = tabs.Count;
            tabs.Add(tabSpec);
            var indicator = tabSpec.Indicator ?? new TextView(Context) { Text = tabSpec.Label ?? tabSpec.Tag };
            indicator.Click += (s, e) => SetCurrentTab(index);
            TabWidget?.AddView(indicator);
            if (current == -1) SetCurrentTab(0);
        }

        public void ClearAllTabs()
        {
            tabs.Clear();
            TabWidget?.RemoveAllViews();
            TabContentView?.RemoveAllViews();
            current = -1;
            shown = null;
        }

        public void SetCurrentTabByTag(string tag)
        {
            int i = tabs.FindIndex(t => t.Tag == tag);
            if (i >= 0) SetCurrentTab(i);
        }

        public void SetCurrentTab(int index)
        {
            if (index < 0 || index >= tabs.Count || index == current) return;
            current = index;
            var spec = tabs[index];
            View view = spec.Intent != null
                ? (manager ?? throw new Java.Lang.Exception("IllegalStateException: Did you forget to call 'public void setup(LocalActivityManager activityGroup)'?"))
                    .StartActivity(spec.Tag, spec.Intent).DecorView
                : FindViewById(spec.ContentId);
            var content = TabContentView;
            if (shown != null && shown != view) { if (spec.Intent != null || shown.parent != content) content.RemoveView(shown); else shown.Visibility = ViewStates.Gone; }
            if (view != null)
            {
                if (view.parent == null) content.AddView(view, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                view.Visibility = ViewStates.Visible;
            }
            shown = view;
            TabChanged?.Invoke(this, new TabChangeEventArgs(spec.Tag));
        }

        public class TabSpec : Java.Lang.Object
        {
            internal TabSpec(string tag) { Tag = tag; }
            public string Tag { get; }
            internal string Label;
            internal View Indicator;
            internal Intent Intent;
            internal int ContentId;
            public TabSpec SetIndicator(string label) { Label = label; return this; }
            public TabSpec SetIndicator(string label, Drawable icon) { Label = label; return this; }
            public TabSpec SetIndicator(View view) { Indicator = view; return this; }
            public TabSpec SetContent(Intent intent) { Intent = intent; return this; }
            public TabSpec SetContent(int viewId) { ContentId = viewId; return this; }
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
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => DestroyItem((View)container, position, @object);
        [Obsolete] public virtual void DestroyItem(View container, int position, Java.Lang.Object @object) { }
        public virtual float GetPageWidth(int position) => 1f;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    // Every page is instantiated when the adapter is set (no offscreen limit).
    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        readonly List<Java.Lang.Object> items = new List<Java.Lang.Object>();
        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context) { }
        public int CurrentItem { get; set; }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) adapter.Changed -= Populate;
                for (int i = 0; i < items.Count; i++) adapter.DestroyItem(this, i, items[i]);
                items.Clear();
                adapter = value;
                if (adapter != null) { adapter.Changed += Populate; Populate(); }
            }
        }

        void Populate()
        {
            for (int i = 0; i < items.Count; i++) adapter.DestroyItem(this, i, items[i]);
            items.Clear();
            for (int i = 0; i < adapter.Count; i++) items.Add(adapter.InstantiateItem(this, i));
        }
    }
}
