// Stand-in for Mono.Android's Android.Content, Android.Content.PM, Android.Content.Res, Android.OS, Android.Net,
// Android.Provider, Android.Util, Android.Media, Android.Locations: plain objects answering from the stand-in device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags
    {
        NoAnimation = 0x10000, ReorderToFront = 0x20000, ClearTask = 0x8000, ClearTop = 0x4000000,
        NewTask = 0x10000000, SingleTop = 0x20000000, NoHistory = 0x40000000
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method", ClipboardService = "clipboard", ConnectivityService = "connectivity",
            VibratorService = "vibrator", LayoutInflaterService = "layout_inflater", NotificationService = "notification";

        public virtual Context ApplicationContext => Application.Context;
        public virtual Res.Resources Resources => Res.Resources.Instance;
        public virtual string PackageName => Rt.PackageName;
        public PM.PackageManager PackageManager => PM.PackageManager.Instance;
        public Java.IO.File FilesDir => new Java.IO.File(Rt.DataDir);
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            LayoutInflaterService => Views.LayoutInflater.From(this),
            InputMethodService => new Views.InputMethods.InputMethodManager(),
            ClipboardService => new ClipboardManager(),
            ConnectivityService => new Net.ConnectivityManager(),
            VibratorService => new OS.Vibrator(),
            NotificationService => NotificationManager.FromContext(this),
            _ => null
        };

        public virtual void StartActivity(Intent intent) => Rt.StartActivity(null, intent, -1);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW", ActionDial = "android.intent.action.DIAL",
            ActionMain = "android.intent.action.MAIN", CategoryLauncher = "android.intent.category.LAUNCHER";

        internal Dictionary<string, object> extras = new Dictionary<string, object>();
        internal Type Component;

        public Intent() { }
        public Intent(Context context, Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Intent o) { Action = o.Action; Data = o.Data; Flags = o.Flags; Component = o.Component; extras = new Dictionary<string, object>(o.extras); }

        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public Intent SetData(Net.Uri uri) { Data = uri; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public OS.Bundle Extras => extras.Count == 0 ? null : new OS.Bundle(extras);

        Intent Put(string name, object value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtras(OS.Bundle bundle) { foreach (var kv in bundle.map) extras[kv.Key] = kv.Value; return this; }
        public bool HasExtra(string name) => extras.ContainsKey(name);
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public long GetLongExtra(string name, long defaultValue) => extras.TryGetValue(name, out var v) && v is long l ? l : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        public override string ToString() => string.Join(" ", new[] { Action, Component?.Name, Data?.ToString() }.Where(s => s != null)) +
            string.Concat(extras.Select(kv => $" {kv.Key}={kv.Value}"));
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
        public string Permission { get; set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IDialogInterface { void Dismiss(); void Cancel(); }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    // Kept as <data dir>/shared_prefs/<name>.json, one instance per name as on Android.
    class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> all = new Dictionary<string, SharedPreferences>();
        readonly string path;
        readonly Dictionary<string, JsonElement> map;

        internal static void Reset() { lock (all) all.Clear(); }

        internal static SharedPreferences Get(string name)
        {
            lock (all)
            {
                string path = Path.Combine(Rt.DataDir, "shared_prefs", name + ".json");
                if (!all.TryGetValue(path, out var p)) all[path] = p = new SharedPreferences(path);
                return p;
            }
        }

        SharedPreferences(string path)
        {
            this.path = path;
            map = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) : new Dictionary<string, JsonElement>();
        }

        T Read<T>(string key, T def, Func<JsonElement, T> f) { lock (map) return map.TryGetValue(key, out var e) && e.ValueKind != JsonValueKind.Null ? f(e) : def; }
        public IDictionary<string, object> All { get { lock (map) return map.ToDictionary(kv => kv.Key, kv => (object)kv.Value.ToString()); } }
        public bool Contains(string key) { lock (map) return map.ContainsKey(key); }
        public string GetString(string key, string defValue) => Read(key, defValue, e => e.GetString());
        public int GetInt(string key, int defValue) => Read(key, defValue, e => e.GetInt32());
        public long GetLong(string key, long defValue) => Read(key, defValue, e => e.GetInt64());
        public float GetFloat(string key, float defValue) => Read(key, defValue, e => e.GetSingle());
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue, e => e.GetBoolean());
        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences p;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            bool clear;
            public Editor(SharedPreferences p) { this.p = p; }
            ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { clear = true; return this; }
            public void Apply() => Commit();
            public bool Commit()
            {
                lock (p.map)
                {
                    if (clear) p.map.Clear();
                    foreach (var kv in changes)
                        if (kv.Value == null) p.map.Remove(kv.Key);
                        else p.map[kv.Key] = JsonSerializer.SerializeToElement(kv.Value);
                    Directory.CreateDirectory(Path.GetDirectoryName(p.path));
                    File.WriteAllText(p.path, JsonSerializer.Serialize(p.map));
                }
                return true;
            }
        }
    }

    public class ClipData : Java.Lang.Object
    {
        internal string Text;
        public static ClipData NewPlainText(string label, string text) => new ClipData { Text = text };
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip
        {
            get => Rt.Clip;
            set { Rt.Clip = value; Rt.Record($"clipboard \"{value?.Text}\""); }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
        public long LongVersionCode => VersionCode;
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        public PackageInfo GetPackageInfo(string packageName, int flags) =>
            new PackageInfo { PackageName = Rt.PackageName, VersionName = Rt.ManifestAttr("versionName"), VersionCode = int.Parse(Rt.ManifestAttr("versionCode") ?? "0") };
        public string GetInstallerPackageName(string packageName) => "com.android.vending";
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        public class NotFoundException : Java.Lang.Exception { public NotFoundException(string message) : base(message) { } }
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();

        public class Theme : Java.Lang.Object { }

        public float GetDimension(int id)
        {
            string v = Rt.Values("dimen", Rt.ResourceName("Dimension", id)) ?? "0";
            float f = float.Parse(new string(v.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray()), System.Globalization.CultureInfo.InvariantCulture);
            return v.EndsWith("px") ? f : f * DisplayMetrics.Density;
        }

        public string GetString(int id) => Rt.Values("string", Rt.ResourceName("String", id));
        public Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => new Graphics.Drawables.Drawable { Name = Rt.ResourceName("Drawable", id) };

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            string type = defType switch { "dimen" => "Dimension", "anim" => "Animation", _ => char.ToUpper(defType[0]) + defType.Substring(1) };
            var f = Rt.AppAssembly?.GetType("DeliveryMobile.Resource+" + type)?.GetField(name);
            return f == null ? 0 : (int)f.GetValue(null);
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake; }
    }

    public interface IBinder { }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> map;
        public Bundle() { map = new Dictionary<string, object>(); }
        internal Bundle(Dictionary<string, object> map) { this.map = new Dictionary<string, object>(map); }
        public bool ContainsKey(string key) => map.ContainsKey(key);
        public ICollection<string> KeySet() => map.Keys.ToList();
        public bool IsEmpty => map.Count == 0;
        public string GetString(string key) => map.TryGetValue(key, out var v) ? v as string : null;
        public int GetInt(string key) => map.TryGetValue(key, out var v) && v is int i ? i : 0;
        public bool GetBoolean(string key) => map.TryGetValue(key, out var v) && v is bool b && b;
        public void PutString(string key, string value) => map[key] = value;
        public void PutInt(string key, int value) => map[key] = value;
        public void PutBoolean(string key, bool value) => map[key] = value;
    }

    public class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;
        internal long Ms;
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect { Ms = milliseconds };
    }

    public class Vibrator : Java.Lang.Object
    {
        public bool HasVibrator => true;
        public void Vibrate(VibrationEffect effect) => Rt.Record($"vibrate {effect.Ms}ms");
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string value;
        Uri(string value) { this.value = value; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        public string Scheme => value.Contains(':') ? value.Substring(0, value.IndexOf(':')) : null;
        public override string ToString() => value;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
        public bool IsAvailable => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Rt.Online ? new NetworkInfo() : null;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS",
            ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS", Internet = "android.permission.INTERNET",
                Vibrate = "android.permission.VIBRATE";
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density => 2f;
        public float ScaledDensity => 2f;
        public int DensityDpi => 320;
        public int WidthPixels => 1080;
        public int HeightPixels => 2160;
    }

    public static class Log
    {
        static int Write(string level, string tag, string msg) { Rt.Record($"log {level}/{tag}: {msg}"); return 0; }
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4 }
    public static class RingtoneManager
    {
        public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
