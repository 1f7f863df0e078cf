using Android.App;
using BelroRex.Utils;

namespace BelroRex
{
    /// <summary>
    /// A dialog with no buttons showing a text; shown from any thread without waiting.
    /// </summary>
    internal class ProgressDialog
    {
        string textKey = "Cargando";

        internal void SetTextAction(string key)
        {
            textKey = key;
        }

        internal void Show(bool cancelable)
        {
            string text = Lang.Text(textKey);
            SellaFen.AppMain.RunOnUiThread(() =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(SellaFen.AppMain);
                builder.SetMessage(text);
                builder.SetCancelable(cancelable);
                builder.Create().Show();
            });
        }
    }
}
