// Stand-in for Mono.Android's Android.App: activities with the Android lifecycle run by the stand-in device (Rt),
// activity groups and tabs, dialog fragments, notifications and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }
    public enum DialogFragmentStyle { Normal = 0 }
    public enum NotificationImportance { Default = 3 }
    [Flags] public enum PendingIntentFlags { Mutable = 0x2000000, UpdateCurrent = 0x8000000 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)] public sealed class ApplicationAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ServiceAttribute : Attribute { public bool Exported { get; set; } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public Application() { }
        public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer) { }
        public static Context Context { get; internal set; }
        public override Context ApplicationContext => this;
        public virtual void OnCreate() { }
    }

    public abstract class Service : Context { public virtual void OnCreate() { } }

    enum State { New, Created, Resumed, Paused, Destroyed }

    public class Activity : Context
    {
        internal State state;
        internal Activity requester;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        readonly int gen = Rt.Generation;

        public Activity() { Window = new Window(this, this); }
        public Intent Intent { get; set; }
        public Window Window { get; }
        public Activity Parent { get; internal set; }
        public bool IsFinishing { get; internal set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public FragmentManager FragmentManager => new FragmentManager(this);
        public View CurrentFocus => Window.CurrentFocus;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        internal void PerformCreate() { state = State.Created; OnCreate(null); OnStart(); }
        internal void PerformResume()
        {
            if (state != State.Created && state != State.Paused) return;
            // Pausing never calls OnStop in this stub, yet a resume from Paused runs OnRestart and
            // OnStart; Android runs those two only after OnStop, not on a plain pause and resume.
            if (state == State.Paused) { OnRestart(); OnStart(); }
            state = State.Resumed;
            OnResume();
        }
        internal void PerformPause() { if (state == State.Resumed) { state = State.Paused; OnPause(); } }
        internal void PerformDestroy()
        {
            if (state == State.Destroyed) return;
            PerformPause();
            state = State.Destroyed;
            OnStop();
            OnDestroy();
            Rt.Dialogs.RemoveAll(d => d.Owner == this);
        }
        internal bool IsDestroyed => state == State.Destroyed;
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);

        public void SetContentView(int layoutResID) => Window.SetContentView(LayoutInflater.Inflate(layoutResID, Window.Content, false));
        public void SetContentView(View view) => Window.SetContentView(view);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public override void StartActivity(Intent intent) => Rt.StartActivity(this, intent, -1);
        /// <summary>
        /// The options bundle is ignored in this stub, unlike Android, which applies it, for
        /// example its custom animations.
        /// </summary>
        public void StartActivity(Intent intent, Bundle options) => Rt.StartActivity(this, intent, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Rt.StartActivity(this, intent, requestCode);
        public void StartActivityForResult(Intent intent, int requestCode, Bundle options) => Rt.StartActivity(this, intent, requestCode);
        public void SetResult(Result resultCode) => this.resultCode = resultCode;
        public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
        // As Android: a child's Finish finishes its parent.
        public virtual void FinishFromChild(Activity child) => Finish();
        public void Finish() { if (Parent != null) Parent.FinishFromChild(this); else Rt.Finish(this); }
        /// <summary>
        /// Does nothing in this stub; Android applies the given enter and exit animations.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public void RunOnUiThread(Action action) { if (Rt.OnUiThread) action(); else if (gen == Rt.Generation) Rt.Post(action); }

        public Permission CheckSelfPermission(string permission) => Rt.State.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        public bool ShouldShowRequestPermissionRationale(string permission) => !Rt.State.Granted.Contains(permission) && Rt.State.Denied.GetValueOrDefault(permission) == 1;
        public void RequestPermissions(string[] permissions, int requestCode) => Rt.RequestPermissions(this, permissions, requestCode);
    }

    public class ActivityGroup : Activity
    {
        public ActivityGroup() { LocalActivityManager = new LocalActivityManager(this); }
        public LocalActivityManager LocalActivityManager { get; }
        protected override void OnResume() { base.OnResume(); LocalActivityManager.Dispatch(true); }
        protected override void OnPause() { base.OnPause(); LocalActivityManager.Dispatch(false); }
        protected override void OnDestroy() { base.OnDestroy(); foreach (var id in LocalActivityManager.Ids) LocalActivityManager.DestroyActivity(id, true); }
    }

    public class TabActivity : ActivityGroup
    {
        // As Android: the content's @android:id/tabhost, set up with this group's LocalActivityManager.
        public Widget.TabHost TabHost
        {
            get
            {
                var host = FindViewById<Widget.TabHost>(Android.Resource.Id.TabHost) ?? throw new Java.Lang.Exception("RuntimeException: Your content must have a TabHost whose id attribute is 'android.R.id.tabhost'");
                host.Setup(LocalActivityManager);
                return host;
            }
        }
    }

    // Child activities of a group; starting one pauses the one shown before (single-activity mode).
    public class LocalActivityManager : Java.Lang.Object
    {
        readonly Activity host;
        readonly Dictionary<string, Activity> activities = new Dictionary<string, Activity>();
        bool resumed;

        internal LocalActivityManager(Activity host) { this.host = host; }
        public Activity CurrentActivity { get; private set; }
        public Activity GetActivity(string id) => activities.GetValueOrDefault(id);
        internal List<string> Ids => activities.Keys.ToList();

        // As Android: the same component comes back with OnNewIntent for SingleTop, resumed as is for an equal intent
        // without ClearTop; otherwise the old one is destroyed and a new one created.
        public Window StartActivity(string id, Intent intent)
        {
            var a = activities.GetValueOrDefault(id);
            if (a?.GetType() == intent.Component)
            {
                bool singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || Rt.Attr(a.GetType())?.LaunchMode == LaunchMode.SingleTop;
                if (singleTop || (a.Intent.Action == intent.Action && a.Intent.Data?.ToString() == intent.Data?.ToString() && !intent.Flags.HasFlag(ActivityFlags.ClearTop)))
                {
                    Show(a);
                    if (singleTop) a.PerformNewIntent(intent);
                    if (resumed) a.PerformResume();
                    return a.Window;
                }
            }
            if (a != null) DestroyActivity(id, true);
            a = (Activity)Activator.CreateInstance(intent.Component);
            a.Intent = intent;
            a.Parent = host;
            activities[id] = a;
            Show(a);
            a.PerformCreate();
            if (resumed) a.PerformResume();
            return a.Window;
        }

        void Show(Activity a)
        {
            if (CurrentActivity != a) CurrentActivity?.PerformPause();
            CurrentActivity = a;
        }

        public Window DestroyActivity(string id, bool finish)
        {
            if (!activities.Remove(id, out var a)) return null;
            a.IsFinishing = finish;
            a.PerformDestroy();
            if (a == CurrentActivity) CurrentActivity = null;
            return a.Window;
        }

        internal void Dispatch(bool resume)
        {
            resumed = resume;
            if (resume) CurrentActivity?.PerformResume(); else CurrentActivity?.PerformPause();
        }
    }

    public class ActivityOptions : Java.Lang.Object
    {
        public static ActivityOptions MakeCustomAnimation(Context context, int enterResId, int exitResId) => new ActivityOptions();
        /// <summary>
        /// MakeCustomAnimation keeps no animation ids, and ToBundle gives null in this stub,
        /// whereas Android returns a bundle holding the animations.
        /// </summary>
        public Bundle ToBundle() => null;
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal DialogFragment Fragment;
        internal bool Cancelable = true;
        public Dialog(Context context) { Window = new Window(context, this); Owner = context as Activity; }
        public Window Window { get; }
        internal Activity Owner { get; }
        public void SetContentView(View view) => Window.SetContentView(view);
        /// <summary>
        /// Ignored here, so touching outside never cancels the dialog, unlike Android.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public void Show() { if (!Rt.Dialogs.Contains(this)) Rt.Dialogs.Add(this); }
        public void Dismiss() { if (Fragment != null) Fragment.Dismiss(); else Rt.Dialogs.Remove(this); }
        internal void Cancel() { Fragment?.OnCancel(this); Dismiss(); }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly Activity Activity;
        internal FragmentManager(Activity activity) { Activity = activity; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction { Activity = Activity };
    }

    public class FragmentTransaction : Java.Lang.Object { internal Activity Activity; }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public View View { get; internal set; }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
    }

    // Shown at once over its activity: OnCreate, OnCreateDialog, OnCreateView, OnActivityCreated, OnStart.
    public class DialogFragment : Fragment
    {
        bool cancelable = true;
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get => cancelable; set { cancelable = value; if (Dialog != null) Dialog.Cancelable = value; } }
        /// <summary>
        /// Style and theme are ignored in this stub, unlike Android, which applies them to the
        /// dialog.
        /// </summary>
        public void SetStyle(DialogFragmentStyle style, int theme) { }
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public virtual void OnCancel(IDialogInterface dialog) { }
        public virtual void OnDismiss(IDialogInterface dialog) { }

        public int Show(FragmentTransaction transaction, string tag)
        {
            Activity = transaction.Activity;
            OnCreate(null);
            Dialog = OnCreateDialog(null);
            Dialog.Fragment = this;
            Dialog.Cancelable = cancelable;
            View = OnCreateView(LayoutInflater.From(Activity), null, null);
            if (View != null) Dialog.SetContentView(View);
            OnActivityCreated(null);
            Dialog.Show();
            OnStart();
            return 0;
        }

        public void Dismiss()
        {
            if (Dialog == null || !Rt.Dialogs.Remove(Dialog)) return;
            OnStop();
            OnDismiss(Dialog);
            OnDestroy();
        }
    }

    // As Android keeps them: one per request code and equal intent (component, action, data); UpdateCurrent gives it the new extras.
    public class PendingIntent : Java.Lang.Object
    {
        static readonly List<PendingIntent> all = new List<PendingIntent>();
        internal Intent Intent;
        int requestCode;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (all)
            {
                var p = all.FirstOrDefault(x => x.requestCode == requestCode && x.Intent.Component == intent.Component
                    && x.Intent.Action == intent.Action && x.Intent.Data?.ToString() == intent.Data?.ToString());
                if (p == null) all.Add(p = new PendingIntent { requestCode = requestCode, Intent = intent });
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) p.Intent = intent;
                return p;
            }
        }
    }

    /// <summary>
    /// Name and importance are discarded, and CreateNotificationChannel below does nothing, so no
    /// channel setting affects Notify here, unlike Android.
    /// </summary>
    public class NotificationChannel : Java.Lang.Object { public NotificationChannel(string id, string name, NotificationImportance importance) { } }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { }
            /// <summary>
            /// Icon and sound are discarded in this stub; only title, text, auto-cancel and content
            /// intent reach Notify.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetSound(Net.Uri sound) => this;
            public Notification Build() => n;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager FromContext(Context context) => new NotificationManager();
        public void CreateNotificationChannel(NotificationChannel channel) { }
        public void Notify(string tag, int id, Notification notification) => Rt.Notify(tag, id, notification);
    }
}
