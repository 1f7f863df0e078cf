// Stand-in for the Android API (Android.App): the activity, the application context, the activity
// manager and alert dialogs; only what BelroRex and its host call. Dialogs are shown on the UI
// thread and written to standard output; the host presses their buttons.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public class Application
    {
        /// <summary>The application context; the host sets it.</summary>
        public static Context Context { get; set; }
    }

    public class Activity : Context
    {
        /// <summary>The permissions the user has granted; the host grants them.</summary>
        public readonly HashSet<string> GrantedPermissions = new HashSet<string>();

        public Activity(string filesDir) : base(filesDir) { }

        public void RunOnUiThread(Action action) { Looper.Run(action); }

        public Permission CheckSelfPermission(string permission)
        {
            lock (GrantedPermissions)
                return GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>The request code of the activity last started for a result; the host answers it.</summary>
        public int? StartedForResult;

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Console.WriteLine("activity started: " + intent.Action);
            StartedForResult = requestCode;
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Console.WriteLine("permission asked: " + string.Join(", ", permissions));
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class MemoryInfo : Java.Lang.Object
        {
            public long TotalMem { get; set; }
            public long AvailMem { get; set; }
        }

        /// <summary>This machine's memory.</summary>
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            GCMemoryInfo info = GC.GetGCMemoryInfo();
            outInfo.TotalMem = info.TotalAvailableMemoryBytes;
            outInfo.AvailMem = info.TotalAvailableMemoryBytes - info.MemoryLoadBytes;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class AlertDialog : Java.Lang.Object
    {
        /// <summary>The dialogs on screen, the last one on top.</summary>
        public static readonly List<AlertDialog> Shown = new List<AlertDialog>();

        readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public IEnumerable<string> Buttons { get { foreach (var b in buttons) yield return b.Key; } }

        public void Show()
        {
            lock (Shown)
                Shown.Add(this);
            Console.WriteLine("dialog: " + Title + " | " + (Message ?? "").Replace("\r", "").Replace("\n", " ") + " | " + string.Join(" / ", Buttons));
        }

        public void Dismiss()
        {
            lock (Shown)
                Shown.Remove(this);
        }

        /// <summary>A user's press of the button with that text: on the UI thread it closes the
        /// dialog and runs the button's handler.</summary>
        public void Press(string text)
        {
            Looper.Run(() => {
                for (int i = 0; i < buttons.Count; i++)
                {
                    if (string.Equals(buttons[i].Key, text, StringComparison.OrdinalIgnoreCase))
                    {
                        Dismiss();
                        buttons[i].Value?.Invoke(this, new DialogClickEventArgs(-1 - i));
                        return;
                    }
                }
            });
        }

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons.Insert(0, new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
                return this;
            }

            public AlertDialog Create() { return dialog; }
        }
    }
}
