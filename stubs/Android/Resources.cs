// Stand-in for Android's resource system (Android.Content.Res.Resources): resource ids are mapped to names through
// the app's generated Resource class, strings come from Resources/values/strings.xml and layouts are inflated
// from Resources/layout/<name>.xml in the build output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Shared = new Resources();
        static readonly XNamespace AndroidXml = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>>();
        static Dictionary<string, string> strings;
        static int nextId = 0x7f200000;

        // The app's assembly (the one with its generated Resource class); set when the app's Application or first
        // activity is created.
        public static Assembly AppAssembly { get; set; }
        // The namespace of the app's Application (or first activity) class, where its Resource class is.
        public static string AppTypeNamespace { get; set; }

        internal static Type ResourceClass
        {
            get
            {
                Type[] candidates = AppAssembly?.GetTypes().Where(t => t.Name == "Resource" && !t.IsNested).ToArray() ?? new Type[0];
                return candidates.FirstOrDefault(t => AppTypeNamespace != null && (AppTypeNamespace + ".").StartsWith(t.Namespace + ".", StringComparison.Ordinal))
                    ?? candidates.FirstOrDefault();
            }
        }
        public static string AppNamespace { get { return AppAssembly?.GetName().Name ?? "app"; } }
        // The folder with layout/ and values/; by default Resources/ beside the app.
        public static string ResourceFolder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // Only the full package:type/name form resolves here, defType and defPackage are
            // ignored, and an unknown name gets a new id instead of the 0 that Android returns.
            string[] parts = name.Split(':', '/');
            return parts.Length == 3 && parts[0] != "android" ? IdOf(parts[1], parts[2]) : 0;
        }

        public string GetString(int id)
        {
            string name = NameOf("String", id);
            if (strings == null)
            {
                string file = Path.Combine(ResourceFolder, "values", "strings.xml");
                strings = File.Exists(file)
                    ? XDocument.Load(file).Root.Elements("string").GroupBy(e => (string)e.Attribute("name")).ToDictionary(g => g.Key, g => g.First().Value)
                    : new Dictionary<string, string>();
            }
            // An id with no string gives its name, or null, where Android throws
            // Resources.NotFoundException.
            return name != null && strings.TryGetValue(name, out string value) ? value : name;
        }

        public string GetText(int id) { return GetString(id); }

        // The name of an id in the app's Resource.Id (or android:id/text1 and the like); null when unknown.
        public static string IdName(int id)
        {
            switch (id)
            {
                case Android.Resource.Id.Home: return "home";
                case Android.Resource.Id.Text1: return "text1";
                case Android.Resource.Id.Text2: return "text2";
            }
            return NameOf("Id", id);
        }

        // The id of a name in the app's Resource.Id; names that only a layout file gives get an id of their own.
        public static int IdOf(string name) { return IdOf("Id", name); }

        internal static string NameOf(string kind, int id)
        {
            return Table(kind).TryGetValue(id, out string name) ? name : null;
        }

        internal static int IdOf(string kind, string name)
        {
            Dictionary<int, string> table = Table(kind);
            lock (table)
            {
                foreach (var entry in table)
                    if (entry.Value == name) return entry.Key;
                int id = nextId++;
                table[id] = name;
                return id;
            }
        }

        static Dictionary<int, string> Table(string kind)
        {
            lock (names)
            {
                if (names.TryGetValue(kind, out Dictionary<int, string> table)) return table;
                table = new Dictionary<int, string>();
                Type resource = ResourceClass;
                Type nested = resource?.GetNestedType(kind);
                if (nested != null)
                    foreach (FieldInfo field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        table[(int)field.GetValue(null)] = field.Name;
                if (resource != null) names[kind] = table;
                return table;
            }
        }

        // Builds the views of a layout file. A layout without a file gives an empty LinearLayout.
        internal static View Inflate(Context context, int layoutId)
        {
            switch (layoutId)
            {
                case Android.Resource.Layout.SimpleListItem1:
                case Android.Resource.Layout.SimpleListItemSingleChoice:
                    return new TextView(context) { Id = Android.Resource.Id.Text1 };
                case Android.Resource.Layout.SimpleListItem2:
                    LinearLayout twoLines = new LinearLayout(context) { Orientation = Orientation.Vertical };
                    twoLines.AddView(new TextView(context) { Id = Android.Resource.Id.Text1 });
                    twoLines.AddView(new TextView(context) { Id = Android.Resource.Id.Text2 });
                    return twoLines;
            }
            string file = LayoutFile(NameOf("Layout", layoutId));
            // Android throws Resources.NotFoundException for a layout id it does not know.
            if (file == null) return new LinearLayout(context) { Orientation = Orientation.Vertical };
            XElement root = XDocument.Load(file).Root;
            // Android needs a parent to attach a merge root to; here its children go into a new
            // vertical LinearLayout instead.
            if (root.Name.LocalName == "merge")
            {
                LinearLayout merged = new LinearLayout(context) { Orientation = Orientation.Vertical };
                foreach (XElement child in root.Elements()) AddChild(context, merged, child);
                return merged;
            }
            return Build(context, root);
        }

        static string LayoutFile(string name)
        {
            string folder = Path.Combine(ResourceFolder, "layout");
            if (name == null || !Directory.Exists(folder)) return null;
            return Directory.GetFiles(folder, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        static void AddChild(Context context, View parent, XElement element)
        {
            ViewGroup group = parent as ViewGroup;
            if (group == null) return;
            if (element.Name.LocalName == "include")
            {
                string layout = ((string)element.Attribute("layout") ?? "").Split('/').Last();
                View included = Inflate(context, IdOf("Layout", layout));
                string id = (string)element.Attribute(AndroidXml + "id");
                if (id != null) included.Id = IdOf(id.Split('/').Last());
                group.AddView(included);
                return;
            }
            // The focus request is dropped, not applied as Android does.
            if (element.Name.LocalName == "requestFocus") return;
            group.AddView(Build(context, element));
        }

        static View Build(Context context, XElement element)
        {
            View view = (View)Activator.CreateInstance(ViewType(element), context);
            // Only id, text, hint, visibility, enabled, layout_weight, checked and orientation are
            // read; sizes, margins and every other attribute are ignored.
            string id = (string)element.Attribute(AndroidXml + "id");
            if (id != null) view.Id = IdOf(id.Split('/').Last());
            string text = Text(element, "text");
            TextView textView = view as TextView;
            if (textView != null && text != null) textView.Text = text;
            if (textView != null) textView.Hint = Text(element, "hint");
            switch ((string)element.Attribute(AndroidXml + "visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if ((string)element.Attribute(AndroidXml + "enabled") == "false") view.Enabled = false;
            if (element.Attribute(AndroidXml + "layout_weight") != null) ((LinearLayout.LayoutParams)view.LayoutParameters).Weight = float.Parse((string)element.Attribute(AndroidXml + "layout_weight"), System.Globalization.CultureInfo.InvariantCulture);
            if (view is CompoundButton button) button.Checked = (string)element.Attribute(AndroidXml + "checked") == "true";
            if (view is LinearLayout linear)
                linear.Orientation = (string)element.Attribute(AndroidXml + "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            foreach (XElement child in element.Elements()) AddChild(context, view, child);
            return view;
        }

        static string Text(XElement element, string attribute)
        {
            string text = (string)element.Attribute(AndroidXml + attribute);
            if (text != null && text.StartsWith("@string/", StringComparison.Ordinal))
                return Shared.GetString(IdOf("String", text.Substring(8)));
            return text;
        }

        static readonly Dictionary<string, Type> viewTypes = typeof(View).Assembly.GetTypes()
            .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic)
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        // The element name is the view class, maybe fully qualified; unknown classes become a layout or a plain view.
        static Type ViewType(XElement element)
        {
            string name = element.Name.LocalName;
            if (name == "view") name = (string)element.Attribute("class") ?? "View";
            string simple = name.Split('.').Last();
            switch (simple)
            {
                // Android inflates CheckBox and RadioButton as their own classes; here both become
                // ToggleButton.
                case "CheckBox": case "RadioButton": return typeof(ToggleButton);
                case "AutoCompleteTextView": return typeof(EditText);
            }
            if (viewTypes.TryGetValue(simple, out Type type)) return type;
            Type own = AppAssembly?.GetTypes().FirstOrDefault(t => t.FullName == name && typeof(View).IsAssignableFrom(t));
            if (own != null) return own;
            // Where Android throws InflateException for a class it cannot find, this falls back
            // instead.
            if (element.HasElements) return typeof(LinearLayout);
            return element.Attribute(AndroidXml + "text") != null ? typeof(TextView) : typeof(View);
        }
    }
}
