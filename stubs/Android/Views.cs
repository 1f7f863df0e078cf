// Stand-in for the Android API (Android.Views): only what BelroRex and its host call. Views are
// touched on the UI thread.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public enum LayerType { None = 0, Software = 1 }

    public class Window : Java.Lang.Object { }

    public class View : Java.Lang.Object
    {
        public View(Context context) { }

        public float Alpha { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool HapticFeedbackEnabled { get; set; }
        public bool Clickable { get; set; }
        public ViewGroup Parent { get; internal set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width { get { return Right - Left; } }
        public int Height { get { return Bottom - Top; } }

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public void SetBackgroundColor(Color color) { }
        public void SetLayerType(LayerType layerType, Paint paint) { }

        /// <summary>Sets the bounds, and raises LayoutChange only when they change.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            if (l == Left && t == Top && r == Right && b == Bottom)
                return;
            Left = l; Top = t; Right = r; Bottom = b;
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs());
        }

        public virtual void Invalidate() { }

        public class LayoutChangeEventArgs : EventArgs { }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount { get { return children.Count; } }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public void AddView(View child) { AddView(child, null); }

        public void AddView(View child, LayoutParams layoutParams)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent.");
            children.Add(child);
            child.Parent = this;
            // The child is laid out at once to the group's full size, whatever its layout params.
            // Android lays it out in a later pass.
            child.Layout(0, 0, Width, Height);
        }

        public void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public LayoutParams(int width, int height) { }
        }
    }
}
