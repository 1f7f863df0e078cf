// The start: does the host activity's part and no more. It sets up the Android stand-in's
// activity, window and content view and the app's data folder, calls SellaFen.Execute on its UI
// thread, then turns typed commands into the activity's events.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Webkit;
using BelroRex;

namespace Host
{
    static class Program
    {
        const string Usage = "commands: back | pause | resume | change | mic yes|no | quit | upload PATH | open URL | press BUTTON";

        static int Main(string[] args)
        {
            // The app name and web server are required and the data folder is optional. A missing
            // argument ends the run with exit code 2 before anything is set up.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Host APP_NAME WEB_SERVER [DATA_FOLDER]");
                return 2;
            }
            // The path is made absolute now, so a relative folder such as the default "host-data"
            // keeps meaning the start directory.
            string dataFolder = Path.GetFullPath(args.Length > 2 ? args[2] : "host-data");
            Directory.CreateDirectory(dataFolder);

            // The looper is prepared before the activity and SellaFen exist, so Execute runs on
            // the thread that Looper.Loop later serves as the UI thread.
            Looper.Prepare();
            var activity = new Activity(dataFolder);
            Application.Context = activity;
            var content = new ViewGroup(activity);
            // The content gets its bounds before Execute adds views, because AddView lays each
            // child out at the group's current size (1080x1920 here).
            content.Layout(0, 0, 1080, 1920);
            var sellaFen = new SellaFen();
            Console.WriteLine("Execute: " + sellaFen.Execute(activity, new Window(), content, args[0], args[1]));
            Console.WriteLine(Usage);

            // Reading runs on its own background thread, so a blocked ReadLine never stalls the
            // loop or keeps the process alive. Every command is passed to the UI thread, so
            // SellaFen and the views are only touched there.
            new Thread(() => {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string command = line.Trim();
                    activity.RunOnUiThread(() => Run(command, sellaFen, activity, content));
                }
            }) { IsBackground = true }.Start();
            // This blocks until the main looper quits. In this file only a "back" that BackPressed
            // accepts quits it.
            Looper.Loop();
            return 0;
        }

        static void Run(string line, SellaFen sellaFen, Activity activity, ViewGroup content)
        {
            // Only the first space splits the line, so "upload My File.txt" gives the argument "My
            // File.txt".
            string[] words = line.Split(' ', 2);
            string argument = words.Length > 1 ? words[1].Trim() : "";
            // This is null when there are no children or the last one is not a WebView. Then
            // "upload" and "open" do nothing.
            WebView top = content.ChildCount > 0 ? content.GetChildAt(content.ChildCount - 1) as WebView : null;
            switch (words[0])
            {
                case "back":
                    if (sellaFen.BackPressed())
                    {
                        Console.WriteLine("back: the activity finishes");
                        Looper.MainLooper.Quit();
                    }
                    break;
                case "pause":
                    sellaFen.AppEnterBackground();
                    break;
                case "resume":
                    sellaFen.AppBecomeActive();
                    break;
                case "change":
                    sellaFen.Change();
                    break;
                case "mic":
                    // The grant is recorded before MicroPermission runs, so a permission check
                    // made inside it finds the grant.
                    if (argument == "yes")
                        lock (activity.GrantedPermissions)
                            activity.GrantedPermissions.Add(Android.Manifest.Permission.RecordAudio);
                    sellaFen.MicroPermission(argument == "yes");
                    break;
                case "quit":
                    sellaFen.Closing();
                    sellaFen.Closed();
                    break;
                case "upload":
                    // This is cleared first, so a value seen after the tap can only come from this
                    // tap.
                    activity.StartedForResult = null;
                    top?.TapFileInput();
                    if (activity.StartedForResult == null)
                        Console.WriteLine("upload: no file chooser opened");
                    else
                        sellaFen.ActivityResult(new Java.Lang.String(Path.GetFullPath(argument)));
                    break;
                case "open":
                    top?.FollowLink(argument);
                    break;
                case "press":
                    AlertDialog dialog;
                    // The most recently shown dialog takes the press. If no dialog has been shown,
                    // nothing happens.
                    lock (AlertDialog.Shown)
                        dialog = AlertDialog.Shown.LastOrDefault();
                    dialog?.Press(argument);
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
        }
    }
}
