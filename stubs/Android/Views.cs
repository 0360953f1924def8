// Stand-in for Mono.Android's Android.Views (+ .InputMethods) and Android.Graphics (+ .Drawables): views keep their
// state, hold their children and let a host raise their clicks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        // The view's name in the app's Resource.Id (or its layout file), for a host to show.
        public string IdName { get { return Android.Content.Res.Resources.IdName(Id); } }
        public ViewGroup Parent { get; internal set; }
        public Drawable Background { get; set; } = new GradientDrawable();
        public bool Clickable { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new Android.Widget.LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        /// <summary>
        /// Always null, even for a view placed in a layout; Android returns the token of the window
        /// the view is attached to.
        /// </summary>
        public IBinder WindowToken { get { return null; } }
        public Color BackgroundColor { get; private set; }
        // Set when the view is a row an AdapterView took from its adapter.
        internal int RowPosition = -1;

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;

        // Raises Click; a view nobody listens to hands the click to its parent (or to its list as an item click).
        public virtual bool PerformClick()
        {
            // Android's PerformClick returns false when no listener is set and goes neither to the
            // parent nor to the list; here the click travels up the tree until a view handles it.
            if (RaiseClick()) return true;
            if (RowPosition >= 0 && Parent is Android.Widget.AdapterView list) return list.PerformItemClick(RowPosition);
            return Parent != null && Parent.PerformClick();
        }

        protected bool RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public virtual bool PerformLongClick()
        {
            if (LongClick != null) { LongClick(this, new LongClickEventArgs(true)); return true; }
            if (RowPosition >= 0 && Parent is Android.Widget.AdapterView list) return list.PerformItemLongClick(RowPosition);
            return Parent != null && Parent.PerformLongClick();
        }

        public bool PerformTouch()
        {
            TouchEventArgs args = new TouchEventArgs(false);
            Touch?.Invoke(this, args);
            return args.Handled;
        }

        public bool IsFocused { get; private set; }

        /// <summary>
        /// Focusable is not checked and focus is not taken from any other view, so several views
        /// can report IsFocused; on Android a non-focusable view refuses focus and only one view
        /// holds it.
        /// </summary>
        public bool RequestFocus()
        {
            if (IsFocused) return true;
            IsFocused = true;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void ClearFocus()
        {
            if (!IsFocused) return;
            IsFocused = false;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        // The view with the id in this tree. A view the layout lacks is made on demand (and kept) rather than missed.
        public T FindViewById<T>(int id) where T : View
        {
            View found = Find(id);
            if (found is T view) return view;
            T made = (T)Activator.CreateInstance(typeof(T), Context);
            made.Id = id;
            if (found != null && found.Parent != null) found.Parent.Swap(found, made);
            else if (this is Android.Support.V4.Widget.DrawerLayout drawer && drawer.ChildCount > 0 && drawer.GetChildAt(0) is ViewGroup content) content.AddView(made);
            else (this as ViewGroup)?.AddView(made);
            return made;
        }

        public View FindViewById(int id)
        {
            // An id found nowhere in the tree produces a new LinearLayout, which is added to the
            // tree; Android returns null for an id it cannot find.
            return Find(id) ?? FindViewById<Android.Widget.LinearLayout>(id);
        }

        internal View Find(int id)
        {
            if (Id == id) return this;
            if (this is ViewGroup group)
                foreach (View child in group.Children)
                {
                    View found = child.Find(id);
                    if (found != null) return found;
                }
            return null;
        }

        public void RequestLayout() { }
        public void SetBackgroundColor(Color color) { BackgroundColor = color; }
        public void SetMinimumWidth(int minWidth) { }
        /// <summary>
        /// Padding is ignored and never stored; Android keeps it and uses it for layout.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        protected ViewGroup(Context context) : base(context) { }

        public IReadOnlyList<View> Children { get { return children; } }
        public int ChildCount { get { return children.Count; } }
        public View GetChildAt(int index) { return children[index]; }

        public virtual void AddView(View child)
        {
            // A child that already has a parent is quietly moved here; Android throws
            // IllegalStateException and requires the child to be removed from its old parent
            // first.
            child.Parent?.RemoveView(child);
            child.Parent = this;
            children.Add(child);
        }

        public virtual void RemoveView(View child)
        {
            if (children.Remove(child)) child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (View child in children) child.Parent = null;
            children.Clear();
        }

        internal void Swap(View old, View replacement)
        {
            int index = children.IndexOf(old);
            replacement.Parent = this;
            children[index] = replacement;
            old.Parent = null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        internal LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root)
        {
            View view = Android.Content.Res.Resources.Inflate(context, resource);
            if (root == null) return view;
            root.AddView(view);
            return root;
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            return attachToRoot ? Inflate(resource, root) : Inflate(resource, null);
        }
    }

    public class MenuInflater : Java.Lang.Object { }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        void Clear();
        IMenuItem GetItem(int index);
        int Size();
    }

    public interface IMenuItem
    {
        int GroupId { get; }
        int ItemId { get; }
        // The title and visibility a host shows.
        string TitleFormatted { get; }
        bool IsVisible { get; }
        IMenuItem SetIcon(int iconRes);
        void SetShowAsAction(ShowAsAction actionEnum);
        IMenuItem SetVisible(bool visible);
    }

    // The options menu an activity and its fragments fill.
    public class Menu : Java.Lang.Object, IMenu
    {
        readonly List<IMenuItem> items = new List<IMenuItem>();
        public IReadOnlyList<IMenuItem> Items { get { return items; } }
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            IMenuItem item = new MenuItem(groupId, itemId, title);
            items.Add(item);
            return item;
        }
        public void Clear() { items.Clear(); }
        public IMenuItem GetItem(int index) { return items[index]; }
        public int Size() { return items.Count; }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int groupId, int itemId, string title) { GroupId = groupId; ItemId = itemId; TitleFormatted = title; }
        public int GroupId { get; }
        public int ItemId { get; }
        public string TitleFormatted { get; }
        public bool IsVisible { get; private set; } = true;
        public IMenuItem SetIcon(int iconRes) { return this; }
        /// <summary>
        /// Ignored here; Android uses it to decide whether the item appears in the action bar.
        /// </summary>
        public void SetShowAsAction(ShowAsAction actionEnum) { }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { Flags = (Flags & ~mask) | (flags & mask); }
        public GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags gravity) { Gravity = gravity; }
    }

    [Flags] public enum GravityFlags { Left = 3, Bottom = 80, Start = 8388611 }
    [Flags] public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4 }
    [Flags] public enum SoftInput { AdjustPan = 32 }
    [Flags] public enum StatusBarVisibility { Visible = 0, Hidden = 1 }
    [Flags] public enum SystemUiFlags { Visible = 0 }
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    [Flags] public enum WindowFeatures { NoTitle = 1, Progress = 2, RightIcon = 4, IndeterminateProgress = 5, CustomTitle = 7, ActionBar = 8 }
    [Flags] public enum WindowManagerFlags { Secure = 8192 }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum HideSoftInputFlags { None = 0 }
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }

    // There is no on-screen keyboard.
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { return true; }
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { Argb = argb; }
        public int Argb { get; }
        public byte A { get { return (byte)(Argb >> 24); } }
        public byte R { get { return (byte)(Argb >> 16); } }
        public byte G { get { return (byte)(Argb >> 8); } }
        public byte B { get { return (byte)Argb; } }

        public static Color Rgb(int r, int g, int b) { return new Color(unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b); }
        public static Color Black { get { return Rgb(0, 0, 0); } }
        public static Color Cyan { get { return Rgb(0, 255, 255); } }
        public static Color LightGray { get { return Rgb(211, 211, 211); } }
        public static Color Orange { get { return Rgb(255, 165, 0); } }
        public static Color Wheat { get { return Rgb(245, 222, 179); } }
        public static Color White { get { return Rgb(255, 255, 255); } }
        public static implicit operator int(Color c) { return c.Argb; }
        public override string ToString() { return "#" + Argb.ToString("X8"); }
    }

    public class ColorFilter : Java.Lang.Object { }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static Mode Overlay { get; } = new Mode();
        }
    }

    [Flags] public enum PaintFlags { UnderlineText = 8 }
    public class Typeface : Java.Lang.Object { }
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2 }

    // Pixels only; Compress writes them as a PNG.
    public sealed class Bitmap : Java.Lang.Object
    {
        readonly int[] pixels;
        Bitmap(int[] pixels, int width, int height) { this.pixels = pixels; Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// The caller's array is kept as the pixel store, so later writes to it change the bitmap,
        /// and config is ignored; Android copies the colors into a new immutable bitmap.
        /// </summary>
        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config) { return new Bitmap(colors, width, height); }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (MemoryStream raw = new MemoryStream())
            {
                for (int y = 0; y < Height; y++)
                {
                    raw.WriteByte(0);
                    for (int x = 0; x < Width; x++)
                    {
                        int p = pixels[y * Width + x];
                        raw.Write(new[] { (byte)(p >> 16), (byte)(p >> 8), (byte)p, (byte)(p >> 24) }, 0, 4);
                    }
                }
                MemoryStream zipped = new MemoryStream();
                using (var zlib = new System.IO.Compression.ZLibStream(zipped, System.IO.Compression.CompressionLevel.Optimal, true))
                    raw.WriteTo(zlib);
                stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                byte[] header = new byte[13];
                BigEndian(header, 0, Width);
                BigEndian(header, 4, Height);
                header[8] = 8; header[9] = 6;
                Chunk(stream, "IHDR", header);
                Chunk(stream, "IDAT", zipped.ToArray());
                Chunk(stream, "IEND", new byte[0]);
            }
            return true;
        }

        static void BigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24); buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8); buffer[offset + 3] = (byte)value;
        }

        static void Chunk(Stream stream, string type, byte[] data)
        {
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            byte[] length = new byte[4], crc = new byte[4];
            BigEndian(length, 0, data.Length);
            BigEndian(crc, 0, (int)Crc32(body));
            stream.Write(length, 0, 4);
            stream.Write(body, 0, body.Length);
            stream.Write(crc, 0, 4);
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static CompressFormat Png { get; } = new CompressFormat();
        }

        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>
        /// Both overloads do nothing, so the drawable's color never changes; Android tints what it
        /// draws with the filter.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void SetColorFilter(ColorFilter cf) { }
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public void SetColor(int argb) { Color = argb; }
    }
}
