// Stand-in for the rest of Mono.Android, the support library and Plugin.CurrentActivity that the app calls:
// a device on Android 11 (SdkInt 30) whose storage is one folder on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string ConnectivityService = "connectivity";

        public Context ApplicationContext => Application.Context;

        public Java.IO.File GetExternalFilesDir(string type) => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Device.Current.StoragePath, "files", type ?? "")).FullName);

        /// <summary>
        /// Only the connectivity service exists here; any other name gives null, where Android
        /// returns the matching service.
        /// </summary>
        public object GetSystemService(string name) => name == ConnectivityService ? new ConnectivityManager() : null;
    }

    public class DialogClickEventArgs : EventArgs { }

    // In Android's shared_prefs XML form, as <map><string name="K">V</string></map>.
    public class SharedPreferences
    {
        static string path => Path.Combine(Device.Current.StoragePath, "shared_prefs", "preferences.xml");
        readonly XElement map = File.Exists(path) ? XElement.Load(path) : new XElement("map");

        /// <summary>
        /// A key stored under another type gives the default here, where Android throws
        /// ClassCastException.
        /// </summary>
        public string GetString(string key, string defValue) => map.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == key)?.Value ?? defValue;

        /// <summary>
        /// Edits change this object at once, so GetString sees them before Commit; Android holds
        /// them in a separate Editor until commit.
        /// </summary>
        public SharedPreferences Edit() => this;

        public SharedPreferences PutString(string key, string value) => Put("string", key, value);

        public SharedPreferences PutBoolean(string key, bool value) => Put("boolean", key, new XAttribute("value", value));

        SharedPreferences Put(string type, string key, object value)
        {
            map.Elements().Where(e => (string)e.Attribute("name") == key).Remove();
            map.Add(new XElement(type, new XAttribute("name", key), value));
            return this;
        }

        public bool Commit()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            map.Save(path);
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        /// <summary>
        /// Each call reads the file afresh into a new object, unlike Android, which keeps one
        /// shared instance per file.
        /// </summary>
        public static SharedPreferences GetDefaultSharedPreferences(Context context) => new SharedPreferences();
    }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes
    {
        M = 23,
        Q = 29,
        R = 30
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Device.Current.StoragePath);

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Device.Current.StoragePath, type));
    }

    public static class Process
    {
        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                System.Environment.Exit(0);
        }
    }
}

namespace Android.Runtime
{
    public class GeneratedEnumAttribute : Attribute { }

    public class ResourceDesignerAttribute : Attribute
    {
        public readonly string FullName;
        public bool IsApplication;

        public ResourceDesignerAttribute(string fullName) => FullName = fullName;
    }
}

namespace Android.Net
{
    public class ConnectivityManager
    {
        public NetworkInfo ActiveNetworkInfo => Device.Current.Wifi ? new NetworkInfo() : null;
    }

    public class NetworkInfo
    {
        public bool IsConnected => Device.Current.Wifi;
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager
    {
        public bool SetWifiEnabled(bool enabled) => Device.Current.Wifi = enabled;
    }
}

namespace Android.Views
{
    public class View
    {
        internal string Name;

        public int Id { get; internal set; }

        public event EventHandler Click;

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public interface IMenu { }

    class Menu : IMenu
    {
        internal List<View> Items = new List<View>();
    }

    class MenuItem : Widget.TextView, IMenuItem
    {
        public int ItemId => Id;
    }

    public class MenuInflater
    {
        public void Inflate(int menuRes, IMenu menu) => ((Menu)menu).Items = Device.Current.Inflate(menuRes, "menu");
    }
}

namespace Android.Widget
{
    public class TextView : Views.View
    {
        public string Text { get; set; }
    }

    public class EditText : TextView { }

    public class Button : TextView { }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Device.Current.RequestPermissions(activity, permissions, requestCode);
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Device.Current.Check(permission);
    }
}

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivity Current { get; } = new CurrentActivity();
    }

    public class CurrentActivity
    {
        public Activity Activity { get; private set; }

        /// <summary>
        /// The activity changes only through Init here, while the plugin also follows activities
        /// through their lifecycle callbacks.
        /// </summary>
        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}

namespace Java.IO
{
    public class File
    {
        public readonly string AbsolutePath;

        public File(string path) => AbsolutePath = path;

        public override string ToString() => AbsolutePath;
    }
}
