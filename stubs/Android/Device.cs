// Stand-in device for the Android stand-in: one UI thread with its SynchronizationContext, the activity stack,
// resources read from the app assembly, recorded side effects (toasts, notifications, intents, log), and the
// text screen with its commands. Android.App.Device is the C# API used by the start (stubs/Device) and the tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Firebase.Messaging;

namespace Android.App
{
    public class AppCrashException : Exception
    {
        /// <summary>
        /// The driving code gets this exception from WaitIdle or RunOnUi, with the crash as
        /// InnerException; on Android the process is killed instead.
        /// </summary>
        public AppCrashException(Exception inner) : base("FATAL EXCEPTION: main\n" + inner, inner) { }
    }

    // Kept in <data dir>/device.json: what Android keeps per install (FCM token, topics, runtime permissions).
    class DeviceState
    {
        public string Token { get; set; }
        public List<string> Topics { get; set; } = new List<string>();
        public HashSet<string> Granted { get; set; } = new HashSet<string>();
        public Dictionary<string, int> Denied { get; set; } = new Dictionary<string, int>();
    }

    static class Rt
    {
        internal static string DataDir = ".", FirstScreen;
        internal static Assembly AppAssembly;
        internal static bool Online = true;
        internal static ClipData Clip;
        internal static DeviceState State = new DeviceState();
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<(int N, string Tag, int Id, Notification Notification)> Notifications = new List<(int, string, int, Notification)>();
        internal static (Activity Activity, string[] Permissions, int Code)? Pending;
        internal static Activity Top => Stack.LastOrDefault();
        static readonly List<string> events = new List<string>();
        static int noteSeq;
        static FirebaseMessagingService service;

        internal static void Record(string line) { lock (events) events.Add(line); }
        internal static List<string> TakeEvents() { lock (events) { var l = events.ToList(); events.Clear(); return l; } }

        #region UI thread

        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<(long Due, Action Action)> delayed = new List<(long, Action)>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static Thread ui;
        static bool busy, stop;
        static int asyncOps, generation;
        static long lastWork, offset;
        static Exception crash;

        static long Now => clock.ElapsedMilliseconds + offset;
        internal static bool OnUiThread => Thread.CurrentThread == ui;
        internal static int Generation => generation;
        internal static void Post(Action action) { lock (gate) { queue.Enqueue(action); lastWork = clock.ElapsedMilliseconds; Monitor.PulseAll(gate); } }
        internal static void PostDelayed(Action action, long ms) { lock (gate) { delayed.Add((Now + ms, action)); Monitor.PulseAll(gate); } }
        internal static void Advance(long ms) { lock (gate) { offset += ms; Monitor.PulseAll(gate); } }
        internal static void Stop() { lock (gate) { stop = true; Monitor.PulseAll(gate); } }
        static void Op(int d) { lock (gate) { asyncOps += d; lastWork = clock.ElapsedMilliseconds; Monitor.PulseAll(gate); } }

        // Every await of app code started on the UI thread resumes there; async void methods are counted as pending work.
        // Work of an earlier boot (a killed process) is dropped.
        class UiContext : SynchronizationContext
        {
            readonly int gen = generation;
            public override void Post(SendOrPostCallback d, object state) { if (gen == generation) Rt.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state) => RunOnUi(() => { d(state); return 0; });
            public override void OperationStarted() { if (gen == generation) Op(1); }
            public override void OperationCompleted() { if (gen == generation) Op(-1); }
            public override SynchronizationContext CreateCopy() => this;
        }

        // An exception reaching the loop crashes the app, as on Android.
        static void Loop()
        {
            int me = generation;
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            // The UI thread always runs with the ru-RU culture, whatever the host's settings; on
            // Android the culture follows the device's language settings.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (true)
                    {
                        if (stop || me != generation) return;
                        if (queue.Count > 0) { action = queue.Dequeue(); break; }
                        var due = delayed.Where(d => d.Due <= Now).OrderBy(d => d.Due).FirstOrDefault();
                        if (due.Action != null) { action = due.Action; delayed.Remove(due); break; }
                        Monitor.Wait(gate, 20);
                    }
                    busy = true;
                }
                try { action(); }
                catch (Exception e) { lock (gate) { crash = e; stop = true; } return; }
                finally { lock (gate) { busy = false; lastWork = clock.ElapsedMilliseconds; Monitor.PulseAll(gate); } }
            }
        }

        // Idle: nothing queued or running, no async void method of the app pending, quiet for 100 ms (at most 30 s).
        // Timers due within a second are run at once by moving the virtual clock forward.
        internal static void WaitIdle()
        {
            var sw = Stopwatch.StartNew();
            lock (gate)
                while (true)
                {
                    if (crash != null) throw new AppCrashException(crash);
                    if (stop || sw.ElapsedMilliseconds > 30000) return;
                    if (queue.Count == 0 && !busy && asyncOps <= 0 && clock.ElapsedMilliseconds - lastWork >= 100)
                    {
                        long next = delayed.Count == 0 ? long.MaxValue : delayed.Min(d => d.Due);
                        if (next - Now > 1000) return;
                        offset += Math.Max(0, next - Now);
                        lastWork = clock.ElapsedMilliseconds;
                    }
                    Monitor.Wait(gate, 10);
                }
        }

        internal static T RunOnUi<T>(Func<T> f)
        {
            if (OnUiThread) return f();
            T result = default;
            bool done = false;
            Post(() => { try { result = f(); } finally { lock (gate) { done = true; Monitor.PulseAll(gate); } } });
            lock (gate) while (!done && crash == null && !stop) Monitor.Wait(gate, 20);
            if (crash != null) throw new AppCrashException(crash);
            return result;
        }

        internal static void Boot(Assembly app, string dataDir)
        {
            AppAssembly = app;
            DataDir = dataDir;
            lock (names) names.Clear();
            values = null;
            Directory.CreateDirectory(dataDir);
            string statePath = Path.Combine(dataDir, "device.json");
            bool fresh = !File.Exists(statePath);
            State = fresh ? new DeviceState() : JsonSerializer.Deserialize<DeviceState>(File.ReadAllText(statePath));
            Stack.Clear(); Dialogs.Clear(); Notifications.Clear(); TakeEvents();
            Pending = null; service = null; Online = true; Clip = null;
            SharedPreferences.Reset();
            lock (gate) { queue.Clear(); delayed.Clear(); busy = stop = false; asyncOps = 0; offset = 0; crash = null; generation++; }
            (ui = new Thread(Loop) { IsBackground = true, Name = "main" }).Start();
            // As Android starts an app: the [Application] class, then the MainLauncher activity; a new install gets its FCM token.
            Post(() =>
            {
                var appType = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                var application = appType == null ? new Application() : (Application)(appType.GetConstructor(Type.EmptyTypes)?.Invoke(null)
                    ?? Activator.CreateInstance(appType, IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer));
                Application.Context = application;
                application.OnCreate();
                var main = app.GetTypes().First(t => typeof(Activity).IsAssignableFrom(t) && Attr(t)?.MainLauncher == true);
                Launch(null, new Intent(application, main) { Action = Intent.ActionMain }, -1);
                FirstScreen = Device.Render();
                if (fresh) Post(() => Service()?.OnNewToken(Token()));
            });
        }

        #endregion
        #region Activities

        internal static ActivityAttribute Attr(Type t) => t.GetCustomAttribute<ActivityAttribute>();

        // An intent with an action (URL, dialer, settings) is recorded, not executed.
        internal static void StartActivity(Activity from, Intent intent, int requestCode)
        {
            if (intent.Component == null) Record("intent " + intent);
            else Post(() => Launch(from, intent, requestCode));
        }

        // ClearTop finishes what lies above an existing instance; with SingleTop that instance gets OnNewIntent.
        static void Launch(Activity from, Intent intent, int requestCode)
        {
            var type = intent.Component;
            bool singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || Attr(type)?.LaunchMode == LaunchMode.SingleTop;
            Activity existing = intent.Flags.HasFlag(ActivityFlags.ClearTop) ? Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing)
                : singleTop && Top?.GetType() == type && !Top.IsFinishing ? Top : null;
            if (existing != null)
            {
                while (Top != existing) Destroy(Top);
                if (singleTop) { existing.PerformPause(); existing.PerformNewIntent(intent); existing.PerformResume(); return; }
                Destroy(existing);
            }
            Top?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.requester = requestCode >= 0 ? from : null;
            activity.requestCode = requestCode;
            Stack.Add(activity);
            activity.PerformCreate();
            activity.PerformResume();
        }

        static void Destroy(Activity a) { a.IsFinishing = true; Stack.Remove(a); a.PerformDestroy(); }

        internal static void Finish(Activity a)
        {
            if (a.IsFinishing) return;
            a.IsFinishing = true;
            Post(() =>
            {
                if (!Stack.Contains(a)) return;
                bool wasTop = Top == a;
                a.PerformPause();
                Stack.Remove(a);
                if (a.requester != null && !a.requester.IsDestroyed) a.requester.PerformActivityResult(a.requestCode, a.resultCode, a.resultData);
                if (wasTop) Top?.PerformResume();
                a.PerformDestroy();
            });
        }

        // The system dialog pauses the top activity until `grant` / `deny`; twice denied, Android answers at once.
        internal static void RequestPermissions(Activity a, string[] permissions, int code) => Post(() =>
        {
            if (permissions.All(State.Granted.Contains) || permissions.Any(p => State.Denied.GetValueOrDefault(p) >= 2))
                a.OnRequestPermissionsResult(code, permissions, permissions.Select(p => State.Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
            else { Pending = (a, permissions, code); Top?.PerformPause(); }
        });

        // Without a pending request, grant / deny switch the permission in the app's settings.
        internal static void Answer(bool grant)
        {
            var perms = Pending?.Permissions ?? new[] { Manifest.Permission.PostNotifications };
            foreach (var p in perms)
                if (grant) { State.Granted.Add(p); State.Denied.Remove(p); }
                else { State.Granted.Remove(p); if (Pending != null) State.Denied[p] = State.Denied.GetValueOrDefault(p) + 1; }
            SaveState();
            if (Pending is not var (activity, permissions, code)) { Record($"settings: {(grant ? "granted" : "revoked")} {perms[0]}"); return; }
            Pending = null;
            activity.OnRequestPermissionsResult(code, permissions, permissions.Select(p => grant ? Permission.Granted : Permission.Denied).ToArray());
            Top?.PerformResume();
        }

        #endregion
        #region Notifications, Firebase

        // As Android 13+: not shown without POST_NOTIFICATIONS; the same tag and id replace the earlier one.
        internal static void Notify(string tag, int id, Notification n)
        {
            lock (Notifications)
            {
                if (!State.Granted.Contains(Manifest.Permission.PostNotifications)) { Record($"notification not shown (no {Manifest.Permission.PostNotifications}): \"{n.Title}\""); return; }
                Notifications.RemoveAll(x => x.Tag == tag && x.Id == id);
                Notifications.Add((++noteSeq, tag, id, n));
                Record($"notification {noteSeq} \"{n.Title}\" \"{n.Text}\"");
            }
        }

        internal static void Open(int n)
        {
            var note = Notifications.FirstOrDefault(x => x.N == n);
            if (note.Notification == null) { Record($"? no notification {n}"); return; }
            if (note.Notification.AutoCancel) lock (Notifications) Notifications.Remove(note);
            if (note.Notification.ContentIntent != null) StartActivity(null, note.Notification.ContentIntent.Intent, -1);
        }

        internal static string Token()
        {
            // The token is made locally as "fcm-" plus a GUID and kept in device.json until the
            // data directory is cleared. A real FCM token is issued by Firebase servers and can be
            // refreshed.
            lock (State) { if (State.Token == null) { State.Token = "fcm-" + Guid.NewGuid().ToString("N"); SaveState(); } return State.Token; }
        }

        internal static void Topic(string topic, bool on)
        {
            lock (State) { State.Topics.Remove(topic); if (on) State.Topics.Add(topic); SaveState(); }
            Record($"firebase {(on ? "subscribe" : "unsubscribe")} {topic}");
        }

        static void SaveState() { lock (State) File.WriteAllText(Path.Combine(DataDir, "device.json"), JsonSerializer.Serialize(State)); }

        static IEnumerable<Type> Components(Type baseType, string action) => AppAssembly.GetTypes().Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract
            && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));

        static FirebaseMessagingService Service()
        {
            if (service == null && Components(typeof(FirebaseMessagingService), "com.google.firebase.MESSAGING_EVENT").FirstOrDefault() is Type t)
                (service = (FirebaseMessagingService)Activator.CreateInstance(t)).OnCreate();
            return service;
        }

        // The RECEIVE broadcast to the receivers with that filter, then the RemoteMessage to the messaging service.
        internal static void Push(Dictionary<string, string> data)
        {
            var intent = new Intent("com.google.android.c2dm.intent.RECEIVE");
            foreach (var kv in data) intent.PutExtra(kv.Key, kv.Value);
            foreach (var t in Components(typeof(BroadcastReceiver), intent.Action)) ((BroadcastReceiver)Activator.CreateInstance(t)).OnReceive(Application.Context, intent);
            var n = data.ContainsKey("title") || data.ContainsKey("body") ? new RemoteMessage.Notification
            { Title = data.GetValueOrDefault("title"), Body = data.GetValueOrDefault("body"), Tag = data.GetValueOrDefault("tag"), Icon = data.GetValueOrDefault("icon"), Sound = data.GetValueOrDefault("sound") } : null;
            // Every push reaches OnMessageReceived here, with or without a notification part. With
            // Firebase, a notification message arriving while the app is in the background goes to
            // the system tray, and OnMessageReceived is not called.
            Service()?.OnMessageReceived(new RemoteMessage(data, n));
        }

        #endregion
        #region Resources

        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>>();
        static readonly Dictionary<string, XDocument> xml = new Dictionary<string, XDocument>();
        static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>();
        static Dictionary<string, string> values;

        // Names of the app's Resource.<kind> constants (and of Android.Resource.Id, in lower case, for ids).
        static Dictionary<int, string> Names(string kind)
        {
            lock (names)
            {
                if (names.TryGetValue(kind, out var map)) return map;
                var fields = (AppAssembly?.GetType("DeliveryMobile.Resource+" + kind)?.GetFields() ?? new FieldInfo[0]).Select(f => ((int)f.GetValue(null), f.Name));
                if (kind == "Id") fields = fields.Concat(typeof(Android.Resource.Id).GetFields().Select(f => ((int)f.GetValue(null), f.Name.ToLower())));
                map = new Dictionary<int, string>();
                foreach (var (value, name) in fields) map.TryAdd(value, name);
                return names[kind] = map;
            }
        }

        internal static string ResourceName(string kind, int id) => Names(kind).GetValueOrDefault(id);
        internal static string IdName(int id) => ResourceName("Id", id);

        internal static int IdOf(string reference)
        {
            string name = reference.Substring(reference.IndexOf('/') + 1);
            var ids = Names("Id");
            if (!reference.StartsWith("@android:") && ids.FirstOrDefault(kv => kv.Value == name && kv.Key >> 24 != 1) is { Value: not null } app) return app.Key;
            return ids.FirstOrDefault(kv => kv.Value == name.ToLower() && kv.Key >> 24 == 1) is { Value: not null } android ? android.Key : View.NoId;
        }

        internal static string DrawableName(int id) => id >> 24 == 1 ? "android" : ResourceName("Drawable", id) ?? ResourceName("Color", id)
            ?? throw new Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x}");

        internal static XDocument Xml(string name)
        {
            lock (xml)
            {
                if (xml.TryGetValue(name, out var doc)) return doc;
                using var s = AppAssembly?.GetManifestResourceStream(name) ?? throw new Content.Res.Resources.NotFoundException("File res/" + name + " not found");
                return xml[name] = XDocument.Load(s);
            }
        }

        internal static string Values(string type, string name)
        {
            lock (xml)
                values ??= AppAssembly.GetManifestResourceNames().Where(n => n.StartsWith("values/")).SelectMany(n => Xml(n).Root.Elements())
                    .GroupBy(e => e.Name.LocalName + "/" + (string)e.Attribute("name")).ToDictionary(g => g.Key, g => g.Last().Value);
            return values.GetValueOrDefault(type + "/" + name);
        }

        internal static string Text(string value) => (value.StartsWith("@string/") ? Values("string", value.Substring(8)) ?? throw new Content.Res.Resources.NotFoundException(value) : value)
            .Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");

        internal static string ManifestAttr(string name) => (string)Xml("AndroidManifest.xml").Root.Attribute(A + name);
        internal static string PackageName => (string)Xml("AndroidManifest.xml").Root.Attribute("package");

        internal static Type ViewType(string tag)
        {
            lock (viewTypes)
            {
                if (viewTypes.TryGetValue(tag, out var t)) return t;
                var stub = typeof(View).Assembly;
                t = tag.Contains('.') ? AppAssembly.GetType(tag) ?? stub.GetTypes().FirstOrDefault(x => string.Equals(x.FullName, tag, StringComparison.OrdinalIgnoreCase))
                    : stub.GetType("Android.Widget." + tag) ?? stub.GetType("Android.Views." + tag);
                return viewTypes[tag] = t != null && typeof(View).IsAssignableFrom(t) && !t.IsAbstract ? t : null;
            }
        }

        #endregion
    }

    public class Device
    {
        public static Device Current { get; private set; }
        public Activity Top => Rt.Top;
        // the launcher's first frame, before its background work (the splash)
        public string FirstScreen => Rt.FirstScreen;

        public static Device Boot(Assembly app, string dataDir)
        {
            Current?.Quit();
            Current = new Device();
            Rt.Boot(app, dataDir);
            Rt.WaitIdle();
            return Current;
        }

        public void Quit() => Rt.Stop();
        public string Screen() => Rt.RunOnUi(Render);

        // Runs app code on the UI thread (e.g. a test placing a component on the top activity), then waits for idle.
        public string Run(Action action)
        {
            Rt.RunOnUi(() => { action(); return 0; });
            Rt.WaitIdle();
            return Screen();
        }

        public string Send(string commandLine)
        {
            string line = commandLine.Trim(), cmd = line.Split(' ')[0], rest = line.Substring(cmd.Length).Trim();
            if (cmd == "quit") { Quit(); return string.Empty; }
            if (cmd == "wait")
            {
                // the device's clock and real time (app code waiting on Task.Delay) both move on
                long ms = double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double sec) ? (long)(sec * 1000) : 0;
                Rt.Advance(ms);
                Thread.Sleep((int)ms);
            }
            else if (cmd != "screen" && cmd != "") Rt.RunOnUi(() => { Execute(cmd, rest); return 0; });
            Rt.WaitIdle();
            return Screen();
        }

        #region Commands

        static void Execute(string cmd, string rest)
        {
            string[] args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string first = args.FirstOrDefault() ?? "", last = args.LastOrDefault() ?? "";
            switch (cmd)
            {
                case "tap": case "hold": Tap(Find(rest), cmd == "hold", rest); break;
                case "type":
                    // The whole text replaces the field's content in one assignment, where an
                    // Android keyboard inserts characters one at a time at the cursor.
                    if (Find(first) is TextView tv) { tv.RequestFocus(); tv.Text = Unquote(args.ElementAtOrDefault(1) ?? ""); } else Rt.Record($"? no text field {first}");
                    break;
                case "item": case "holditem":
                    if (!(Find(first) is AdapterView list && int.TryParse(last, out int n) && list.ItemTap(n, cmd == "holditem"))) Rt.Record($"? no item {rest}");
                    break;
                case "date":
                    if ((args.Length > 1 ? Find(first) : Visible(Root).OfType<DatePicker>().FirstOrDefault()) is DatePicker dp && DateTime.TryParseExact(last, "yyyy-MM-dd", null, 0, out var date)) dp.DateTime = date;
                    else Rt.Record($"? no DatePicker {rest}");
                    break;
                case "time":
                    if ((args.Length > 1 ? Find(first) : Visible(Root).OfType<TimePicker>().FirstOrDefault()) is TimePicker tp && TimeSpan.TryParseExact(last, "hh\\:mm", null, out var t)) tp.Set(t.Hours, t.Minutes);
                    else Rt.Record($"? no TimePicker {rest}");
                    break;
                case "tab":
                    if (Visible(Root).OfType<TabHost>().FirstOrDefault(h => h.Tags.Contains(rest)) is TabHost host) host.SetCurrentTabByTag(rest); else Rt.Record($"? no tab {rest}");
                    break;
                case "back": Back(); break;
                case "push": Rt.Push(Regex.Matches(rest, "(\\w+)=(\"[^\"]*\"|\\S*)").ToDictionary(m => m.Groups[1].Value, m => Unquote(m.Groups[2].Value))); break;
                case "open": Rt.Open(int.TryParse(rest, out int note) ? note : 0); break;
                case "grant": case "deny": Rt.Answer(cmd == "grant"); break;
                case "offline": case "online": Rt.Online = cmd == "online"; Rt.Record("network " + cmd); break;
                default: Rt.Record($"? unknown command {cmd}"); break;
            }
        }

        static bool IsList(View v) => v is AdapterView || v is AndroidX.ViewPager.Widget.ViewPager;
        static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[^1] == '"' ? s[1..^1] : s;
        static Dialog TopDialog => Rt.Dialogs.LastOrDefault(d => d.Owner == null || RootOf(d.Owner) == Rt.Top);
        static Activity RootOf(Activity a) => a.Parent == null ? a : RootOf(a.Parent);
        static View Root => TopDialog?.Window.DecorView ?? Rt.Top?.Window.DecorView;

        static IEnumerable<View> Visible(View v) => v == null || v.Visibility != ViewStates.Visible ? Enumerable.Empty<View>()
            : new[] { v }.Concat(v is ViewGroup g ? g.Kids.ToList().SelectMany(Visible) : Enumerable.Empty<View>());

        // ID, LIST[N], LIST[N].ID, or a text ("quoted" or not: exact, then ignoring case, then contained).
        static View Find(string spec)
        {
            var views = Visible(Root).ToList();
            var m = Regex.Match(spec, @"^(\w+)\[(\d+)\](?:\.(\w+))?$");
            if (m.Success)
            {
                var row = (views.FirstOrDefault(v => IsList(v) && Rt.IdName(v.Id) == m.Groups[1].Value) as ViewGroup)?.GetChildAt(int.Parse(m.Groups[2].Value));
                return m.Groups[3].Success ? Visible(row).FirstOrDefault(v => Rt.IdName(v.Id) == m.Groups[3].Value) : row;
            }
            string text = Unquote(spec);
            var texts = views.OfType<TextView>();
            return (text == spec ? views.FirstOrDefault(v => Rt.IdName(v.Id) == spec) : null) ?? texts.FirstOrDefault(v => v.Text == text)
                ?? texts.FirstOrDefault(v => string.Equals(v.Text, text, StringComparison.OrdinalIgnoreCase)) ?? texts.FirstOrDefault(v => v.Text.Contains(text, StringComparison.OrdinalIgnoreCase));
        }

        // As a finger would: the view or the nearest ancestor that takes the click; a list row goes to the list.
        static void Tap(View view, bool hold, string spec)
        {
            for (var v = view; v != null; v = v.parent)
            {
                if (v.parent is AdapterView list) { if (!list.ItemTap(list.children.IndexOf(v), hold)) break; return; }
                if (!(hold ? v.HasLongClick : v.HasClick || v is CompoundButton || v is EditText)) continue;
                if (!v.Enabled) Rt.Record($"? {spec} is disabled");
                else if (hold) v.PerformLongClick();
                else { if (v is EditText) v.RequestFocus(); v.PerformClick(); }
                return;
            }
            Rt.Record(view == null ? $"? no view {spec}" : $"? nothing to {(hold ? "hold" : "tap")} at {spec}");
        }

        // Back goes to the top dialog, the permission dialog, or else the innermost shown activity (tab, group child).
        static void Back()
        {
            var d = TopDialog;
            // On Android, Back over a dialog that isn't cancelable is ignored silently; here the
            // attempt is written to the event log.
            if (d != null) { if (d.Cancelable) d.Cancel(); else Rt.Record("? the dialog is not cancelable"); return; }
            if (Rt.Pending != null) { Rt.Answer(false); return; }
            var a = Rt.Top;
            while (a is ActivityGroup g && g.LocalActivityManager.CurrentActivity != null) a = g.LocalActivityManager.CurrentActivity;
            a?.OnBackPressed();
        }

        #endregion
        #region Screen

        internal static string Render()
        {
            var lines = new List<string>();
            var d = TopDialog;
            if (Rt.Top == null) lines.Add("(no activity: the app is closed)");
            else if (d != null) { lines.Add($"== dialog {(d.Fragment?.GetType() ?? d.GetType()).Name} over {Rt.Top.GetType().Name} =="); Walk(d.Window.DecorView, lines, false); }
            else Walk(Rt.Top.Window.DecorView, lines, false);
            if (Rt.Pending is var (_, perms, _)) lines.Add($"permission request {string.Join(", ", perms)}: grant | deny");
            lines.AddRange(Rt.TakeEvents());
            return string.Join("\n", lines) + "\n";
        }

        // Each visible view with an id or text; rows of lists and pages of pagers as LIST[N]: only what shows something or takes a tap.
        static void Walk(View v, List<string> lines, bool inRow)
        {
            if (v.Visibility != ViewStates.Visible) return;
            if (v is DecorView dv && dv.Window.Owner is Activity a) lines.Add($"== {a.GetType().Name} ==");
            if (v is TabHost th) lines.Add("TabHost " + string.Join(" ", th.Tags.Select(t => t == th.CurrentTabTag ? $"[{t}]" : t)));
            string text = Text(v);
            bool shows = !string.IsNullOrEmpty(text) || (v is ImageView iv && iv.Image != null) || v.HasClick || v.HasLongClick;
            if (IsList(v))
            {
                var list = (ViewGroup)v;
                lines.Add(Line(v) + $" ({list.ChildCount} rows)");
                for (int i = 0; i < list.ChildCount; i++)
                {
                    var row = new List<string>();
                    Walk(list.GetChildAt(i), row, true);
                    lines.Add($"{Rt.IdName(v.Id)}[{i}]: {string.Join(" | ", row)}");
                }
                return;
            }
            if (inRow ? shows : (v.Id != View.NoId && v.Id >> 24 != 1) || !string.IsNullOrEmpty(text)) lines.Add(Line(v));
            if (v is ViewGroup g) foreach (var c in g.Kids.ToList()) Walk(c, lines, inRow);
        }

        static string Text(View v) => v switch { TextView t => t.Text, DatePicker p => p.DateTime.ToString("yyyy-MM-dd"), TimePicker p => $"{p.hour:00}:{p.minute:00}", _ => null };

        static string Line(View v)
        {
            var s = new List<string> { Rt.IdName(v.Id), v.GetType().Name };
            string text = Text(v);
            if (!string.IsNullOrEmpty(text)) s.Add($"\"{text.Replace("\n", "\\n")}\"");
            else if (v is TextView t && !string.IsNullOrEmpty(t.Hint)) s.Add($"hint \"{t.Hint}\"");
            if (v is CompoundButton c && c.Checked) s.Add("checked");
            if (!v.Enabled) s.Add("disabled");
            if (v is ImageView iv && iv.Image != null) s.Add($"[{iv.Image}]");
            return string.Join(" ", s.Where(x => x != null));
        }

        #endregion
    }
}
