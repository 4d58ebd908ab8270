// Stand-in for Mono.Android's Android.Content, .Content.PM, .Content.Res, Android.OS, Android.Net, Android.Provider,
// Android.Util, Android.Media, Android.Locations: plain objects answering from the stand-in device (Rt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }
    [Flags] public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000, SingleTop = 0x20000000 }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method", ClipboardService = "clipboard", ConnectivityService = "connectivity",
            VibratorService = "vibrator", LayoutInflaterService = "layout_inflater";

        public virtual Context ApplicationContext => Application.Context;
        public Res.Resources Resources => Res.Resources.Instance;
        public string PackageName => Rt.PackageName;
        public PM.PackageManager PackageManager => PM.PackageManager.Instance;
        public Java.IO.File FilesDir => new Java.IO.File(Rt.DataDir);
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            LayoutInflaterService => Views.LayoutInflater.From(this),
            InputMethodService => new Views.InputMethods.InputMethodManager(),
            ClipboardService => new ClipboardManager(),
            ConnectivityService => new Net.ConnectivityManager(),
            VibratorService => new OS.Vibrator(),
            _ => null
        };

        /// <summary>
        /// Passes no context and never checks for ActivityFlags.NewTask, whereas Android throws
        /// when a non-Activity context starts an activity without that flag.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Rt.StartActivity(null, intent, -1);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW", ActionDial = "android.intent.action.DIAL", ActionMain = "android.intent.action.MAIN";
        internal Dictionary<string, object> extras = new Dictionary<string, object>();
        internal Type Component;

        public Intent() { }
        public Intent(Context context, Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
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
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtras(OS.Bundle bundle) { foreach (var kv in bundle.map) extras[kv.Key] = kv.Value; return this; }
        public string GetStringExtra(string name) => extras.GetValueOrDefault(name) as string;
        public int GetIntExtra(string name, int defaultValue) => extras.GetValueOrDefault(name) is int i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.GetValueOrDefault(name) is bool b ? b : defaultValue;
        /// <summary>
        /// Gives action, class name, data and every extra as key=value, unlike Android's Intent {
        /// act=… dat=… } form, which only notes that extras exist.
        /// </summary>
        public override string ToString() => string.Join(" ", new[] { Action, Component?.Name, Data?.ToString() }.Where(s => s != null)) + string.Concat(extras.Select(kv => $" {kv.Key}={kv.Value}"));
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
        // The stand-in device never kills the process, so a receiver's pending result holds nothing to release.
        public PendingResult GoAsync() => new PendingResult();
        public class PendingResult : Java.Lang.Object { public void Finish() { } }
    }

    public interface IDialogInterface { void Dismiss(); }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
        void Apply();
    }

    // Kept as <data dir>/shared_prefs/<name>.json, one instance per file as on Android.
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly Dictionary<string, SharedPreferences> all = new Dictionary<string, SharedPreferences>();
        readonly string path;
        readonly Dictionary<string, string> map;

        internal static void Reset() { lock (all) all.Clear(); }
        internal static SharedPreferences Get(string name)
        {
            string path = Path.Combine(Rt.DataDir, "shared_prefs", name + ".json");
            lock (all) return all.TryGetValue(path, out var p) ? p : all[path] = new SharedPreferences(path);
        }

        SharedPreferences(string path)
        {
            this.path = path;
            map = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue) { lock (map) return map.TryGetValue(key, out var v) ? v : defValue; }
        /// <summary>
        /// Edit returns the same object, so PutString is seen by GetString at once; on Android,
        /// editor changes show only after Commit or Apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) { lock (map) { if (value == null) map.Remove(key); else map[key] = value; } return this; }
        /// <summary>
        /// Apply writes the file synchronously, whereas Android's apply writes to disk in the
        /// background.
        /// </summary>
        public void Apply() => Commit();
        public bool Commit()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            lock (map) File.WriteAllText(path, JsonSerializer.Serialize(map));
            return true;
        }
    }

    public class ClipData : Java.Lang.Object
    {
        internal string Text;
        public static ClipData NewPlainText(string label, string text) => new ClipData { Text = text };
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip { get => Rt.Clip; set { Rt.Clip = value; Rt.Record($"clipboard \"{value?.Text}\""); } }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Portrait = 1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        /// <summary>
        /// Ignores packageName and flags; Android throws NameNotFoundException for a package that
        /// is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = Rt.ManifestAttr("versionName"), VersionCode = int.Parse(Rt.ManifestAttr("versionCode") ?? "0") };
        /// <summary>
        /// Fixed answer, where Android returns the actual installer or null.
        /// </summary>
        public string GetInstallerPackageName(string packageName) => "com.android.vending";
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        public class NotFoundException : Java.Lang.Exception { public NotFoundException(string message) : base(message) { } }
        public class Theme : Java.Lang.Object { }
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
        public Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => new Graphics.Drawables.Drawable { Name = Rt.DrawableName(id) };

        public float GetDimension(int id)
        {
            string v = Rt.Values("dimen", Rt.ResourceName("Dimension", id)) ?? throw new NotFoundException($"Resource ID #0x{id:x}");
            float f = float.Parse(new string(v.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()), System.Globalization.CultureInfo.InvariantCulture);
            // Every unit but px is multiplied by Density; Android scales only dp that way, and
            // treats sp, pt, in and mm with their own factors.
            return v.EndsWith("px") ? f : f * DisplayMetrics.Density;
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            string type = defType switch { "dimen" => "Dimension", "anim" => "Animation", _ => char.ToUpper(defType[0]) + defType.Substring(1) };
            return (int?)Rt.AppAssembly.GetType("DeliveryMobile.Resource+" + type)?.GetField(name)?.GetValue(null) ?? 0;
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, OMr1 = 27, S = 31, Tiramisu = 33, UpsideDownCake = 34 }
    /// <summary>
    /// Fixed at 34, where Android reports the running device's level.
    /// </summary>
    public static class Build { public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake; } }
    public interface IBinder { }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> map;
        internal Bundle(Dictionary<string, object> map) { this.map = new Dictionary<string, object>(map); }
        public string GetString(string key) => map.GetValueOrDefault(key) as string;
    }

    public class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;
        internal long Ms;
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect { Ms = milliseconds };
    }

    public class Vibrator : Java.Lang.Object
    {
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
        /// <summary>
        /// Joins ssp and fragment unencoded, whereas Android's Uri.fromParts percent-encodes them.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        public override string ToString() => value;
    }

    public class NetworkInfo : Java.Lang.Object { public bool IsConnected => true; }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Rt.Online ? new NetworkInfo() : null;
    }
}

namespace Android.Provider
{
    public static class Settings { public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS"; }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission { public const string PostNotifications = "android.permission.POST_NOTIFICATIONS"; }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }
    public enum ComplexUnitType { Sp = 2 }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed values, where Android reports the real display.
        /// </summary>
        public float Density => 2f;
        public int WidthPixels => 1080;
    }

    public static class Log
    {
        static int Write(string level, string tag, string msg) { Rt.Record($"log {level}/{tag}: {msg}"); return 0; }
        public static int Info(string tag, string msg) => Write("I", tag, msg);
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }
    public static class RingtoneManager { public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse("content://settings/system/notification_sound"); }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object { }
}
