// Stand-in for Mono.Android's Android.Widget: text views, buttons, layouts, list views with adapters, search views
// and toasts. Views keep their state; a host can type into them, tap them and tap list rows.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";
        public TextView(Context context) : base(context) { }

        // Setting the text (as typing does) raises TextChanged.
        public string Text
        {
            get { return text; }
            set
            {
                string old = text;
                text = value ?? "";
                if (old != text) TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public string Hint { get; set; }
        public PaintFlags PaintFlags { get; set; }
        public Color TextColor { get; private set; }
        public TypefaceStyle TypefaceStyle { get; private set; }
        public event EventHandler TextChanged;

        public void SetTextColor(Color color) { TextColor = color; }
        /// <summary>
        /// The typeface argument is ignored and only the style is kept, unlike Android, which
        /// applies the typeface.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) { TypefaceStyle = style; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;
        protected CompoundButton(Context context) : base(context) { }

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        // A tap toggles the button, then raises Click.
        public override bool PerformClick()
        {
            Checked = !Checked;
            RaiseClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public int ImageResource { get; private set; }
        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) { Drawable = drawable; }
        public Bitmap ImageBitmap { get; private set; }
        public void SetImageBitmap(Bitmap bm) { ImageBitmap = bm; }
        public void SetImageResource(int resId) { ImageResource = resId; }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public Orientation Orientation { get; set; }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context) { }
        public string Query { get; private set; } = "";
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        // Typing a query raises QueryTextChange; submit also raises QueryTextSubmit.
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, Query));
            if (submit) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, Query));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }
    }

    public interface IAdapter
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        // A list showing the adapter reads its count again when told of a change, as on Android.
        internal bool ShownInList;
        public void NotifyDataSetChanged() { if (ShownInList) _ = Count; }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    // Rows are taken from the adapter each time they are read; a host taps a row by position.
    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        // The row views on show are handed back to the adapter when the rows are read again (as Android recycles
        // them); a new adapter starts afresh.
        List<View> shownRows = new List<View>();
        IListAdapter listAdapter;
        internal IListAdapter ListAdapter { get { return listAdapter; } set { listAdapter = value; shownRows = new List<View>(); } }
        public int SelectedItemPosition { get; private set; } = -1;
        /// <summary>
        /// The first visible position is always 0 and the last is always count minus one, unlike
        /// Android, where both follow the rows actually on screen.
        /// </summary>
        public int FirstVisiblePosition { get { return 0; } }
        public int LastVisiblePosition { get { return (ListAdapter?.Count ?? 0) - 1; } }
        public const int InvalidPosition = -1;

        // The position of the row that holds the view.
        public int GetPositionForView(View view)
        {
            while (view != null && view.Parent != this) view = view.Parent;
            return view != null ? view.RowPosition : InvalidPosition;
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        // The adapter's rows (its GetView for each position), laid out under this view.
        public IReadOnlyList<View> Rows
        {
            get
            {
                List<View> rows = new List<View>();
                if (ListAdapter == null) return rows;
                for (int position = 0; position < ListAdapter.Count; position++)
                {
                    View row = ListAdapter.GetView(position, position < shownRows.Count ? shownRows[position] : null, this) ?? new View(Context);
                    row.Parent = this;
                    row.RowPosition = position;
                    rows.Add(row);
                }
                shownRows = rows;
                return rows;
            }
        }

        public bool PerformItemClick(int position)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, RowAt(position), position, position));
            return true;
        }

        public bool PerformItemLongClick(int position)
        {
            if (ItemLongClick == null) return false;
            ItemLongClick(this, new ItemLongClickEventArgs(true, this, RowAt(position), position, position));
            return true;
        }

        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position));
        }

        View RowAt(int position)
        {
            IReadOnlyList<View> rows = Rows;
            return position >= 0 && position < rows.Count ? rows[position] : null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public enum ChoiceMode { None = 0, Single = 1 }

    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context) : base(context) { }
        public int CheckedItemPosition { get; private set; } = -1;
        public ChoiceMode ChoiceMode { get; set; }
        public bool RequestFocusFromTouch() { return RequestFocus(); }
        public void SetItemChecked(int position, bool value)
        {
            // The checked position changes whatever ChoiceMode is, unlike Android, which ignores
            // this call while the choice mode is None.
            if (value) CheckedItemPosition = position;
            else if (CheckedItemPosition == position) CheckedItemPosition = -1;
        }
        /// <summary>
        /// Nothing scrolls here, unlike Android, which animates the list to the position.
        /// </summary>
        public void SmoothScrollToPosition(int position) { }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }

        public IListAdapter Adapter
        {
            get { return ListAdapter; }
            set { ListAdapter = value; _ = value?.Count; if (value is BaseAdapter shown) shown.ShownInList = true; } // setting the adapter reads its count, as on Android
        }

        // Footer views follow the rows; they are kept as children.
        public void AddFooterView(View v) { AddView(v); }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        static readonly List<string> shown = new List<string>();
        Toast(string text) { Text = text; }
        public string Text { get; }

        /// <summary>
        /// The context and duration are ignored, and Show only records the text for TakeShown
        /// instead of putting it on screen as Android does.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast(text); }
        public void Show() { lock (shown) shown.Add(Text); }

        // The texts of the toasts shown since the last call, for a host to print once.
        public static List<string> TakeShown()
        {
            lock (shown)
            {
                List<string> texts = new List<string>(shown);
                shown.Clear();
                return texts;
            }
        }
    }
}
