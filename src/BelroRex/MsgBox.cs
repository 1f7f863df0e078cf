using System;
using System.Threading;
using Android.App;
using Android.OS;
using BelroRex.Utils;

namespace BelroRex
{
    /// <summary>
    /// A message in an Android AlertDialog. Called off the UI thread it waits for the press and
    /// returns it; on the UI thread it shows and returns at once.
    /// </summary>
    internal static class MsgBox
    {
        internal enum MsgBoxButton
        {
            Ok,
            Close,
            YesNo
        }

        internal enum MsgBoxResult
        {
            None,
            Ok,
            Close,
            Yes,
            No
        }

        /// <summary>
        /// Off the UI thread this blocks until a button is pressed. On the UI thread it returns
        /// None at once, because waiting there would stop the very thread that must show the dialog
        /// and deliver the press.
        /// </summary>
        internal static MsgBoxResult Show(string text, string title, MsgBoxButton buttons)
        {
            MsgBoxResult result = MsgBoxResult.None;
            ManualResetEventSlim pressed = new ManualResetEventSlim();
            EventHandler<DialogClickEventArgs> Press(MsgBoxResult value)
            {
                return (sender, e) =>
                {
                    result = value;
                    pressed.Set();
                };
            }
            bool onUiThread = Looper.MyLooper() == Looper.MainLooper;
            SellaFen.AppMain.RunOnUiThread(() =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(SellaFen.AppMain);
                // A null or empty title falls back to App.NAME.
                builder.SetTitle(string.IsNullOrEmpty(title) ? App.NAME : title);
                builder.SetMessage(Lang.Text(text));
                // The dialog cannot be cancelled, so only a button press can set the event that
                // ends the wait.
                builder.SetCancelable(false);
                if (buttons == MsgBoxButton.YesNo)
                {
                    builder.SetPositiveButton(Lang.Text("Sí"), Press(MsgBoxResult.Yes));
                    builder.SetNegativeButton(Lang.Text("No"), Press(MsgBoxResult.No));
                }
                else if (buttons == MsgBoxButton.Close)
                    builder.SetPositiveButton(Lang.Text("Salir"), Press(MsgBoxResult.Close));
                else
                    builder.SetPositiveButton(Lang.Text("Aceptar"), Press(MsgBoxResult.Ok));
                builder.Create().Show();
            });
            if (!onUiThread)
                pressed.Wait();
            return result;
        }
    }
}
