// Stand-in for the Android API (Xamarin.Android's Java.* bindings): only what
// BelroRex and its host call.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose() { }
    }

    public sealed class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() { return value; }
    }

    public static class JavaSystem
    {
        /// <summary>What Exit does instead of ending the process; a test may set it.</summary>
        public static Action<int> ExitAction;

        public static void Exit(int status)
        {
            Console.WriteLine("exit " + status);
            Console.Out.Flush();
            if (ExitAction != null)
                ExitAction(status);
            else
                Environment.Exit(status);
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
    }
}
