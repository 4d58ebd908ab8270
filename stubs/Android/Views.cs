// Stand-in for Mono.Android's Android.Views (views as state-holding objects, the layout inflater reading the app's
// embedded layout XML, windows), Android.Views.Animations / .InputMethods, Android.Text and AndroidX.Core.View.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Android views imitated as objects that only hold state, with no measuring, drawing or real
    /// windows. A Window wraps a decor frame whose content frame takes what SetContentView gives.
    /// LayoutInflater reads the app's layout XML through Rt and builds the view tree by reflection.
    /// Focus moves between views of one root, and posted work goes through Rt. Most styling and
    /// system-bar calls do nothing. Insets are always zero, and the insets listener runs once from
    /// a post.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum WindowFeatures { NoTitle = 1 }
    public enum StatusBarVisibility { Visible = 0 }
    [Flags] public enum SystemUiFlags { LightNavigationBar = 0x10, LightStatusBar = 0x2000 }
    [Flags] public enum WindowManagerFlags { TranslucentStatus = 0x4000000, TranslucentNavigation = 0x8000000 }
    [Flags] public enum GravityFlags { CenterHorizontal = 1, Left = 3, Right = 5, Center = 17, Bottom = 80 }

    public interface IViewParent { }

    public class InflateException : Exception { public InflateException(string message) : base(message) { } }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        internal ViewGroup parent;
        bool focused;

        public View(Context context) { Context = context; }
        public View(Context context, Util.IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public Content.Res.Resources Resources => Content.Res.Resources.Instance;
        public int Id { get; set; } = NoId;
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1f;
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public bool ClipToOutline { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public IViewParent Parent => parent;
        public View RootView => parent?.RootView ?? this;
        /// <summary>
        /// In this stub the window token is always null, while on Android a view attached to a
        /// window returns that window's token.
        /// </summary>
        public OS.IBinder WindowToken => null;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        /// <summary>
        /// Fixed at 0 in this stub, since no measure pass ever runs, whereas Android reports the
        /// height from the last measure.
        /// </summary>
        public int MeasuredHeight => 0;
        public Animations.Animation Animation { get; private set; }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public class LongClickEventArgs : EventArgs { public LongClickEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
        public class FocusChangeEventArgs : EventArgs { public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; } public bool HasFocus { get; } }

        internal bool HasClick => Click != null;
        internal bool HasLongClick => LongClick != null;
        public virtual bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
        public bool PerformLongClick() { LongClick?.Invoke(this, new LongClickEventArgs(true)); return LongClick != null; }

        public bool HasFocus => focused;
        public View FindFocus() => All().FirstOrDefault(v => v.focused);
        /// <summary>
        /// In this stub any view takes focus and the call returns true, while Android returns false
        /// and leaves focus alone for a view that is not focusable.
        /// </summary>
        public bool RequestFocus()
        {
            if (focused) return true;
            RootView.FindFocus()?.ClearFocus();
            focused = true;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }
        public void ClearFocus()
        {
            if (!focused) return;
            focused = false;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        internal virtual IEnumerable<View> All() { yield return this; }
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public View FindViewById(int id) => id == NoId ? null : All().FirstOrDefault(v => v.Id == id);

        public bool Post(Action action) { Rt.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Rt.PostDelayed(action, delayMillis); return true; }
        /// <summary>
        /// The bottom value is dropped in this stub, while Android stores all four paddings.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; }
        /// <summary>
        /// No-op in this stub, whereas Android records the minimum width for measuring.
        /// </summary>
        public void SetMinimumWidth(int minWidth) { }
        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : new Drawable { Name = Rt.DrawableName(resid) };
        public void RequestLayout() { }
        /// <summary>
        /// The animation is only stored here and never runs, whereas on Android it plays on the
        /// view.
        /// </summary>
        public void StartAnimation(Animations.Animation animation) => Animation = animation;
        public void ClearAnimation() => Animation = null;
    }

    public class ViewGroup : View, IViewParent
    {
        internal readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source.Width, source.Height)
            {
                if (source is MarginLayoutParams m) SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
            }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }

        internal virtual LayoutParams NewParams(int width, int height) => new MarginLayoutParams(width, height);
        internal virtual List<View> Kids => children;
        public int ChildCount => Kids.Count;
        public View GetChildAt(int index) => index >= 0 && index < Kids.Count ? Kids[index] : null;

        public void AddView(View child) => AddView(child, null);
        public void AddView(View child, LayoutParams lp)
        {
            if (child.parent != null) throw new Java.Lang.Exception("IllegalStateException: The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = lp ?? child.LayoutParameters ?? NewParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            child.parent = this;
            children.Add(child);
        }
        public void RemoveView(View child) { if (children.Remove(child)) child.parent = null; }
        public void RemoveAllViews() { foreach (var c in children) c.parent = null; children.Clear(); }
        internal override IEnumerable<View> All() => new[] { (View)this }.Concat(Kids.ToList().SelectMany(c => c.All()));
    }

    // The window's root: its content frame holds what SetContentView gives.
    class DecorView : FrameLayout
    {
        internal readonly Window Window;
        internal DecorView(Context context, Window window) : base(context) { Window = window; }
    }

    public class Window : Java.Lang.Object
    {
        internal readonly FrameLayout Content;
        internal readonly object Owner;

        internal Window(Context context, object owner)
        {
            Owner = owner;
            DecorView = new DecorView(context, this);
            Content = new FrameLayout(context) { Id = Resource.Id.Content };
            ((ViewGroup)DecorView).AddView(Content);
        }

        public View DecorView { get; }
        public View CurrentFocus => DecorView.FindFocus();
        internal void SetContentView(View view)
        {
            Content.RemoveAllViews();
            view.parent?.RemoveView(view);
            Content.AddView(view);
        }
        public void AddFlags(WindowManagerFlags flags) { }
        public void SetStatusBarColor(Color color) { }
        public void SetNavigationBarColor(Color color) { }
        public bool RequestFeature(WindowFeatures featureId) => true;
        public void SetGravity(GravityFlags gravity) { }
        public void SetBackgroundDrawable(Drawable drawable) { }
        public void SetLayout(int width, int height) { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        // Views by tag name (Android.Widget / Android.Views, or a full type name); id, text, hint, visibility, size.
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string name = Rt.ResourceName("Layout", resource) ?? throw new Content.Res.Resources.NotFoundException($"Resource ID #0x{resource:x}");
            XElement xml = Rt.Xml("layout/" + name + ".xml").Root;
            View view = Create(xml);
            if (root == null) return view;
            view.LayoutParameters = root.NewParams(Size(xml, "layout_width"), Size(xml, "layout_height"));
            if (!attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        static int Size(XElement e, string attr)
        {
            string v = (string)e.Attribute(A + attr);
            if (v == null || v == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            if (v == "match_parent" || v == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            float.TryParse(new string(v.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()), NumberStyles.Float, CultureInfo.InvariantCulture, out float f);
            // Sizes not in px are doubled, as at a fixed density of 2, so "16dp" gives 32, while
            // Android scales by the device's real density.
            return (int)(v.EndsWith("px") ? f : f * 2);
        }

        View Create(XElement e)
        {
            string tag = e.Name.LocalName;
            Type type = Rt.ViewType(tag) ?? throw new InflateException($"Binary XML file: Error inflating class {tag}");
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(Util.IAttributeSet) });
            View view = (View)(ctor != null ? ctor.Invoke(new object[] { context, null })
                : type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsInstanceOfType(context))?.Invoke(new object[] { context })
                ?? throw new InflateException($"Binary XML file: Error inflating class {tag}"));
            if ((string)e.Attribute(A + "id") is string id) view.Id = Rt.IdOf(id);
            if (view is TextView tv && e.Attribute(A + "text") is XAttribute t) tv.Text = Rt.Text(t.Value);
            if (view is TextView th && e.Attribute(A + "hint") is XAttribute h) th.Hint = Rt.Text(h.Value);
            string vis = (string)e.Attribute(A + "visibility");
            view.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            foreach (var c in e.Elements())
            {
                var group = view as ViewGroup ?? throw new InflateException($"Binary XML file: {tag} cannot have children");
                group.AddView(Create(c), group.NewParams(Size(c, "layout_width"), Size(c, "layout_height")));
            }
            return view;
        }
    }
}

namespace Android.Views.Animations
{
    public enum Dimension { RelativeToSelf = 1 }

    public class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;
        public long Duration { get; set; }
        public int RepeatCount { get; set; }
    }

    public class RotateAnimation : Animation
    {
        /// <summary>
        /// The angles and pivots are ignored in this stub, while Android's rotation uses them.
        /// </summary>
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) { }
    }

    public static class AnimationUtils
    {
        // As Android: an id that names no anim resource throws.
        public static Animation LoadAnimation(Context context, int id)
        {
            Rt.Xml("anim/" + (Rt.ResourceName("Animation", id) ?? throw new Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x}")) + ".xml");
            // The file is read only to check that it exists, and its content is ignored, while
            // Android builds the animation the XML describes.
            return new Animation();
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }
    public class InputMethodManager : Java.Lang.Object { public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags) => true; }
}

namespace Android.Text
{
    public static class TextUtils { public sealed class TruncateAt : Java.Lang.Object { public static readonly TruncateAt End = new TruncateAt(); } }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod { }
}

namespace AndroidX.Core.Graphics
{
    public class Insets : Java.Lang.Object { public int Bottom => 0; }
}

namespace AndroidX.Core.View
{
    public interface IOnApplyWindowInsetsListener { WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets); }

    // No system bars on the stand-in device: every inset is 0.
    public class WindowInsetsCompat : Java.Lang.Object
    {
        public static class Type { public static int SystemBars() => 7; }
        public AndroidX.Core.Graphics.Insets GetInsets(int typeMask) => new AndroidX.Core.Graphics.Insets();
    }

    public static class ViewCompat
    {
        // Called once after the current work, as the first insets dispatch.
        public static void SetOnApplyWindowInsetsListener(Android.Views.View v, IOnApplyWindowInsetsListener listener) => v.Post(() => listener?.OnApplyWindowInsets(v, new WindowInsetsCompat()));
    }
}
