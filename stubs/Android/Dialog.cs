// Stand-in for the MonoDroid.Dialog settings-row library (Android.Dialog): a RootElement of Sections of elements,
// shown through a DialogAdapter as one row per section header and per element. Each element keeps its row view;
// tapping a row raises Click/Tapped, its switch toggles a BoolElement, typing into its field sets an EntryElement,
// and a RootElement of radio options opens a list dialog to pick one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Dialog
{
    // Row layouts and view ids; the app's Resource.UpdateIdValues sets them.
    public class Resource
    {
        public class Drawable
        {
            public static int dialog_disclosure;
            public static int expander_ic_minimized;
        }

        public class Id
        {
            public static int dialog_BoolField;
            public static int dialog_Button;
            public static int dialog_DisclosureField;
            public static int dialog_HtmlField;
            public static int dialog_ImageLeft;
            public static int dialog_ImageRight;
            public static int dialog_LabelField;
            public static int dialog_LabelPercentageField;
            public static int dialog_LabelSubtextField;
            public static int dialog_Panel;
            public static int dialog_RadioButtonList;
            public static int dialog_SliderField;
            public static int dialog_Spinner;
            public static int dialog_ValueField;
        }

        public class Layout
        {
            public static int dialog_achievements;
            public static int dialog_boolfieldleft;
            public static int dialog_boolfieldright;
            public static int dialog_boolfieldsubleft;
            public static int dialog_boolfieldsubright;
            public static int dialog_button;
            public static int dialog_datefield;
            public static int dialog_fieldsetlabel;
            public static int dialog_floatimage;
            public static int dialog_html;
            public static int dialog_labelfieldbelow;
            public static int dialog_labelfieldright;
            public static int dialog_multiline_labelfieldbelow;
            public static int dialog_onofffieldright;
            public static int dialog_panel;
            public static int dialog_root;
            public static int dialog_selectlist;
            public static int dialog_selectlistfield;
            public static int dialog_stringfieldlarge;
            public static int dialog_textarea;
            public static int dialog_textfieldbelow;
            public static int dialog_textfieldright;
        }
    }

    public abstract class Element : Java.Lang.Object
    {
        View view;
        protected Element(string caption, int layoutId) { Caption = caption; LayoutId = layoutId; }

        public string Caption { get; set; }
        public int LayoutId { get; }
        public Element Parent { get; internal set; }
        public EventHandler Click { get; set; }

        // The element's row, made once and kept up to date.
        public View GetView(Context context, ViewGroup parent)
        {
            if (view == null)
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
                view = LayoutId != 0 ? new LayoutInflater(context).Inflate(LayoutId, null) : new LinearLayout(context);
                view.Click += (sender, e) => Tap();
                Label(view).Text = Caption;
                Bind(view);
            }
            return view;
        }

        internal View View { get { return view; } }
        internal static TextView Label(View row) { return row.FindViewById<TextView>(Resource.Id.dialog_LabelField); }

        protected virtual void Bind(View row) { }

        internal virtual void Tap() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class StringElement : Element
    {
        string value;
        public StringElement(string caption) : base(caption, 0) { }
        public StringElement(string caption, int layoutId) : base(caption, layoutId) { }
        public StringElement(string caption, string value) : base(caption, 0) { this.value = value; }

        public string Value
        {
            get { return value; }
            set
            {
                this.value = value;
                if (View != null) Bind(View);
            }
        }
        public event EventHandler Tapped;

        protected override void Bind(View row)
        {
            if (value != null) row.FindViewById<TextView>(Resource.Id.dialog_ValueField).Text = value;
        }

        internal override void Tap()
        {
            base.Tap();
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ButtonElement : StringElement
    {
        public ButtonElement(string caption, EventHandler tapped) : base(caption) { Tapped += tapped; }
    }

    // Its time is typed into a dialog that EditTime opens.
    public class DateTimeElement : StringElement
    {
        public DateTimeElement(string caption, DateTime? date) : base(caption)
        {
            DateValue = date;
            Value = Format(date);
        }

        public DateTime? DateValue { get; set; }

        public virtual string Format(DateTime? dt) { return dt?.ToString("g", CultureInfo.CurrentCulture) ?? ""; }

        protected void EditTime()
        {
            Context context = View?.Context ?? Application.Context;
            EditText field = new EditText(context) { Text = DateValue?.ToShortTimeString() ?? "" };
            new AlertDialog.Builder(context)
                .SetTitle(Caption)
                .SetView(field)
                .SetNegativeButton("Cancel", (sender, e) => { })
                .SetPositiveButton("OK", (sender, e) =>
                {
                    if (DateTime.TryParse(field.Text, out DateTime time))
                    {
                        DateValue = (DateValue ?? DateTime.Today).Date + time.TimeOfDay;
                        Value = Format(DateValue);
                    }
                })
                .Show();
        }
    }

    public class RadioElement : StringElement
    {
        public RadioElement(string caption) : base(caption) { }

        // Makes this option the selection of the root it belongs to.
        public virtual void Selected()
        {
            RootElement root = Parent?.Parent as RootElement;
            root?.Select(root.Radios.IndexOf(this));
        }
    }

    public abstract class BoolElement : Element
    {
        bool value;
        protected BoolElement(string caption, bool value, int layoutId) : base(caption, layoutId) { this.value = value; }

        public bool Value
        {
            get { return value; }
            set
            {
                if (this.value == value) return;
                this.value = value;
                if (View != null) Switch(View).Checked = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler Changed;

        static CompoundButton Switch(View row) { return row.Find(Resource.Id.dialog_BoolField) as CompoundButton ?? row.FindViewById<Switch>(Resource.Id.dialog_BoolField); }

        protected override void Bind(View row)
        {
            CompoundButton field = row.Find(Resource.Id.dialog_BoolField) as CompoundButton ?? row.FindViewById<Switch>(Resource.Id.dialog_BoolField);
            field.Checked = value;
            field.CheckedChange += (sender, e) => Value = e.IsChecked;
        }

        // Tapping the row toggles the value.
        internal override void Tap()
        {
            base.Tap();
            Value = !Value;
        }
    }

    public class BooleanElement : BoolElement
    {
        public BooleanElement(string caption, bool value) : base(caption, value, 0) { }
        public BooleanElement(string caption, bool value, int layoutId) : base(caption, value, layoutId) { }
    }

    public enum UIKeyboardType { Default = 0, Url = 1, Number = 2, NumberPad = 3 }

    public class EntryElement : Element
    {
        string value;
        public EntryElement(string caption, string value, int layoutId) : base(caption, layoutId) { this.value = value; }
        public EntryElement(string caption, string hint, string value) : base(caption, 0) { Hint = hint; this.value = value; }

        public string Hint { get; set; }
        public UIKeyboardType KeyboardType { get; set; }
        public bool Password { get; set; }
        public event EventHandler Changed;

        // Typing into the row's field sets the value and raises Changed.
        public string Value
        {
            get { return value; }
            set
            {
                if (this.value == value) return;
                this.value = value;
                if (View != null) Field(View).Text = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        static EditText Field(View row) { return row.FindViewById<EditText>(Resource.Id.dialog_ValueField); }

        protected override void Bind(View row)
        {
            EditText field = Field(row);
            field.Text = value;
            field.Hint = Hint;
            field.TextChanged += (sender, e) => Value = field.Text;
        }
    }

    public class FloatElement : Element
    {
        public FloatElement(string caption) : base(caption, 0) { }
    }

    // A row made of a layout.
    public class ViewElement : Element
    {
        public ViewElement(int layoutId) : base(null, layoutId) { }
    }

    public class Group { }

    public class RadioGroup : Group
    {
        public RadioGroup(int selected) { Selected = selected; }
        public int Selected { get; set; }
    }

    public class Section : Element, IEnumerable<Element>
    {
        readonly List<Element> elements = new List<Element>();
        public Section(string caption) : base(caption, 0) { }
        public Section(string caption, ViewElement view) : base(caption, 0) { HeaderView = view; }

        public ViewElement HeaderView { get; }
        public IReadOnlyList<Element> Elements { get { return elements; } }

        // A null element adds nothing.
        public void Add(Element element)
        {
            if (element == null) return;
            element.Parent = this;
            elements.Add(element);
        }

        public void Add(IEnumerable<Element> elements)
        {
            foreach (Element element in elements) Add(element);
        }

        public IEnumerator<Element> GetEnumerator() { return elements.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // A screen of sections; as a row inside a section, it holds radio options and shows the one selected.
    public class RootElement : Element, IEnumerable
    {
        readonly List<Section> sections = new List<Section>();
        readonly Group group;
        public RootElement(string caption) : base(caption, 0) { }
        public RootElement(string caption, Group group) : base(caption, 0) { this.group = group; }

        public IReadOnlyList<Section> Sections { get { return sections; } }
        public int RadioSelected { get { return (group as RadioGroup)?.Selected ?? -1; } }
        public event EventHandler RadioSelectionChanged;

        internal List<RadioElement> Radios { get { return sections.SelectMany(s => s.Elements).OfType<RadioElement>().ToList(); } }

        public void Add(Section section)
        {
            section.Parent = this;
            sections.Add(section);
        }

        internal void Select(int index)
        {
            if (!(group is RadioGroup radio) || index < 0) return;
            radio.Selected = index;
            if (View != null) Bind(View);
            RadioSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void Bind(View row)
        {
            List<RadioElement> radios = Radios;
            if (RadioSelected >= 0 && RadioSelected < radios.Count)
                row.FindViewById<TextView>(Resource.Id.dialog_ValueField).Text = radios[RadioSelected].Caption;
        }

        // Tapping opens the options; picking one selects it.
        internal override void Tap()
        {
            base.Tap();
            List<RadioElement> radios = Radios;
            if (radios.Count == 0) return;
            AlertDialog dialog = null;
            dialog = new AlertDialog.Builder(View?.Context ?? Application.Context)
                .SetTitle(Caption)
                .SetItems(radios.Select(r => r.Caption).ToArray(), (sender, e) => radios[e.Which].Selected())
                .Show();
            dialog.CheckedItem = RadioSelected;
        }

        public IEnumerator GetEnumerator() { return sections.GetEnumerator(); }
    }

    // One row per section header and per element, in order.
    public class DialogAdapter : BaseAdapter<Section>
    {
        readonly Context context;
        readonly RootElement root;

        public DialogAdapter(Context context, RootElement root, ListView listView)
        {
            this.context = context;
            this.root = root;
            if (listView != null) listView.ItemClick += (sender, e) => ElementAt(e.Position)?.Tap();
        }

        List<Element> Rows { get { return root.Sections.SelectMany(s => new Element[] { s }.Concat(s.Elements)).ToList(); } }
        Element ElementAt(int position)
        {
            List<Element> rows = Rows;
            return position >= 0 && position < rows.Count ? rows[position] : null;
        }

        public override int Count { get { return Rows.Count; } }
        public override long GetItemId(int position) { return position; }
        public override Section this[int position] { get { Element row = ElementAt(position); return row as Section ?? row?.Parent as Section; } }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return ElementAt(position)?.GetView(context, parent);
        }
    }
}
