// Stand-in for an Android phone: a console device that runs the app's activities on one UI thread and
// shows the top screen as text. An exception that the app leaves unhandled ends the process, as on a phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android;

public class Device : SynchronizationContext
{
    static readonly XNamespace AndroidXml = "http://schemas.android.com/apk/res/android";

    public static Device Current { get; private set; }

    public readonly ManualResetEventSlim Ended = new ManualResetEventSlim();
    public bool Wifi = true;
    internal string StoragePath;
    internal readonly List<Activity> Activities = new List<Activity>();
    internal readonly List<Dialog> Dialogs = new List<Dialog>();
    readonly HashSet<string> granted = new HashSet<string>();
    readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
    readonly Thread uiThread;
    Assembly app;
    TextWriter output;
    volatile string screen = "";

    Device() => uiThread = new Thread(Loop) { IsBackground = true };

    public static void Main(string[] args)
    {
        Device device = Start(args[0], "device-storage", Console.Out);
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
                device.Execute(line);
        }) { IsBackground = true }.Start();
        device.Ended.Wait();
    }

    public static Device Start(string appPath, string storagePath, TextWriter output)
    {
        var device = Current = new Device { app = Assembly.LoadFrom(appPath), StoragePath = Path.GetFullPath(storagePath), output = output };
        device.uiThread.Start();
        device.Post(() => device.Launch(device.app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));
        return device;
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (Action action in queue.GetConsumingEnumerable())
        {
            action();
            string now = Render();
            if (now != screen)
                output.WriteLine(screen = now);
        }
    }

    /// <summary>
    /// Only Post is overridden; Send keeps the base behavior of running the callback at once on the
    /// caller's thread.
    /// </summary>
    public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

    internal void Post(Action action) => queue.Add(action);

    internal void RunOnUiThread(Action action)
    {
        if (Thread.CurrentThread == uiThread)
            action();
        else
            Post(action);
    }

    public string WaitFor(Func<string, bool> condition)
    {
        for (int tries = 0; !condition(screen); tries++)
        {
            if (tries == 600)
                throw new TimeoutException("not on screen:\n" + screen);
            Thread.Sleep(50);
        }
        return screen;
    }

    internal void Launch(Type type)
    {
        Activities.RemoveAll(a => a.GetType().GetCustomAttribute<ActivityAttribute>().NoHistory);
        Activities.Add((Activity)Activator.CreateInstance(type));
        Activities.Last().Create();
    }

    internal void Finish(Activity activity)
    {
        Activities.Remove(activity);
        if (Activities.Count == 0)
            Ended.Set();
    }

    // An ordinary app can't hold the *PACKAGES and *PHONE_STATE permissions.
    internal Permission Check(string permission)
    {
        return permission.EndsWith("PACKAGES") || permission.EndsWith("PHONE_STATE")
            || permission.EndsWith("STORAGE") && !granted.Contains(permission) ? Permission.Denied : Permission.Granted;
    }

    internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
    {
        void Answer() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(Check).ToArray());
        new AlertDialog.Builder(activity)
            .SetTitle("Allow access to files?")
            .SetNegativeButton("Deny", (s, e) => Answer())
            .SetPositiveButton("Allow", (s, e) =>
            {
                granted.UnionWith(permissions);
                Answer();
            })
            .Show();
    }

    FieldInfo[] Resources(string kind) => app.GetType(app.GetCustomAttribute<ResourceDesignerAttribute>().FullName + "+" + kind, true).GetFields();

    // A view for each element with an android:id in Resources/FOLDER/NAME.* beside the app's assembly.
    internal List<View> Inflate(int id, string folder = "layout")
    {
        string name = Resources(char.ToUpper(folder[0]) + folder.Substring(1)).Single(f => (int)f.GetRawConstantValue() == id).Name;
        string dir = Path.Combine(Path.GetDirectoryName(new Uri(app.CodeBase).LocalPath), "Resources", folder);
        return XDocument.Load(Directory.GetFiles(dir, name + ".*").Single()).Descendants().Where(e => e.Attribute(AndroidXml + "id") != null).Select(e =>
        {
            string kind = e.Name.LocalName;
            TextView view = kind == "Button" ? new Button() : kind == "EditText" ? new EditText() : kind == "item" ? new MenuItem() : new TextView();
            view.Name = ((string)e.Attribute(AndroidXml + "id")).Split('/').Last();
            view.Id = (int)Resources("Id").Single(f => f.Name == view.Name).GetRawConstantValue();
            view.Text = (string)e.Attribute(AndroidXml + "text") ?? (string)e.Attribute(AndroidXml + "title") ?? "";
            return (View)view;
        }).ToList();
    }

    public void Execute(string line)
    {
        string[] words = (line + "  ").Split(new[] { ' ' }, 3);
        var done = new ManualResetEventSlim();
        Post(() =>
        {
            Activity top = Activities.LastOrDefault();
            Dialog dialog = Dialogs.LastOrDefault();
            View view = (dialog?.Views ?? top?.Views)?.Find(v => v.Name == words[1]);
            var menu = new Menu();
            if (words[0] == "type" && view is TextView text)
                text.Text = words[2].Trim();
            else if (words[0] == "click" && dialog != null && dialog.Buttons.TryGetValue(words[1], out var handler))
            {
                dialog.Dismiss();
                handler(dialog, new DialogClickEventArgs());
            }
            else if (words[0] == "click" && view != null)
                view.PerformClick();
            else if (words[0] == "menu" && top.OnCreateOptionsMenu(menu))
            {
                if (menu.Items.Find(i => i.Name == words[1]) is MenuItem item)
                    top.OnOptionsItemSelected(item);
                else
                    output.WriteLine("menu:" + Render(menu.Items, " "));
            }
            else if (line == "back" && dialog?.Cancelable == true)
                dialog.Dismiss();
            else if (line == "wifi on" || line == "wifi off")
                Wifi = line == "wifi on";
            else
                output.WriteLine($"cannot do '{line}' here");
        });
        Post(done.Set);
        done.Wait();
    }

    string Render()
    {
        Activity top = Activities.LastOrDefault();
        string text = $"== {top?.GetType().Name} \"{top?.GetType().GetCustomAttribute<ActivityAttribute>().Label}\"" + Render(top?.Views, "  ");
        foreach (Dialog dialog in Dialogs)
            text += $"\n  -- {dialog.GetType().Name} \"{dialog.Title}\"" + (dialog.Message == null ? "" : "\n     " + dialog.Message.Replace("\n", "\n     "))
                + Render(dialog.Views, "     ") + (dialog.Buttons.Count > 0 ? "\n     buttons: " + string.Join(" | ", dialog.Buttons.Keys) : "");
        return text;
    }

    static string Render(List<View> views, string indent)
    {
        return string.Concat(views?.Select(v => $"\n{indent}{v.Name} {v.GetType().Name} \"{((TextView)v).Text}\"") ?? new string[0]);
    }
}
