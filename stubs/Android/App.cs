// Stand-in for Android.App (Mono.Android): activities and dialogs, shown on the console device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App;

public class ActivityAttribute : Attribute
{
    public string Label, Icon, Theme;
    public bool MainLauncher, NoHistory, Immersive;
    public ConfigChanges ConfigurationChanges;
}

public class Activity : Context
{
    internal List<View> Views = new List<View>();

    public MenuInflater MenuInflater { get; } = new MenuInflater();

    internal void Create() => OnCreate(null);

    protected virtual void OnCreate(Bundle savedInstanceState) { }

    public void SetContentView(int layoutResID) => Views = Device.Current.Inflate(layoutResID);

    public T FindViewById<T>(int id) where T : View => (T)Views.Find(v => v.Id == id);

    public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

    public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

    public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

    public void RunOnUiThread(Action action) => Device.Current.RunOnUiThread(action);

    public void StartActivity(Type type) => Device.Current.Post(() => Device.Current.Launch(type));

    public void Finish() => Device.Current.Finish(this);
}

public static class Application
{
    public static Context Context { get; } = new Context();
}

public class Dialog
{
    internal string Title, Message;
    internal bool Cancelable = true;
    internal List<View> Views = new List<View>();
    internal readonly Dictionary<string, EventHandler<DialogClickEventArgs>> Buttons = new Dictionary<string, EventHandler<DialogClickEventArgs>>();

    public Dialog(Context context) { }

    public void SetContentView(int layoutResID) => Views = Device.Current.Inflate(layoutResID);

    public void SetTitle(string title) => Title = title;

    public View FindViewById(int id) => Views.Find(v => v.Id == id);

    public void Show() => Device.Current.Dialogs.Add(this);

    public void Dismiss() => Device.Current.Dialogs.Remove(this);
}

public class AlertDialog : Dialog
{
    public AlertDialog(Context context) : base(context) { }

    public void SetMessage(string message) => Message = message;

    public class Builder
    {
        readonly AlertDialog dialog;

        public Builder(Context context) => dialog = new AlertDialog(context);

        Builder With(Action change)
        {
            change();
            return this;
        }

        public Builder SetTitle(string title) => With(() => dialog.SetTitle(title));

        public Builder SetMessage(string message) => With(() => dialog.SetMessage(message));

        /// <summary>
        /// The icon is dropped here; Android shows it beside the title.
        /// </summary>
        public Builder SetIcon(int iconId) => this;

        public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => With(() => dialog.Buttons.Add(text, handler));

        /// <summary>
        /// Negative, neutral and positive buttons all go into one table keyed by their text, so two
        /// buttons with the same text throw here; Android keeps one button per slot.
        /// </summary>
        public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(text, handler);

        public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(text, handler);

        public Builder SetCancelable(bool cancelable) => With(() => dialog.Cancelable = cancelable);

        public AlertDialog Show() => With(dialog.Show).dialog;
    }
}

public class ProgressDialog : AlertDialog
{
    public ProgressDialog(Context context) : base(context) { }

    public bool Indeterminate { get; set; }

    public int Progress { get; set; }
}
