// Stand-in for the Android device: it does the host's part and no more. It creates the app's [Application] class,
// starts its MainLauncher activity, runs the UI thread (the queue the app posts to) and shows the screen as text,
// reading touches as typed lines from standard input (the commands are listed in Touch below).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using BelreTor;

namespace Device
{
    public static class Program
    {
        // Data folder: the first argument, else DEVICE_DATA, else data/ beside the program.
        public static int Main(string[] args)
        {
            string dataFolder = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("DEVICE_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data");
            Run(dataFolder, Console.In, Console.Out);
            return 0;
        }

        static TextWriter output;
        static View focused;

        // Starts the app with its files under dataFolder, then runs each input line and prints the screen after it.
        public static void Run(string dataFolder, TextReader input, TextWriter writer)
        {
            output = writer;
            dataFolder = Path.GetFullPath(dataFolder);
            // The app keeps its database in the Personal folder: $HOME/Documents here, when it exists.
            Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", dataFolder);
            Application.DataFolder = dataFolder;
            idleThreads = BusyThreads();
            // The camera: a scan waits for the next line, `scan TEXT`; any other line cancels it.
            ZXing.Mobile.MobileBarcodeScanner.ScannedText = () =>
            {
                output.WriteLine("-- camera: scanning (answer: scan TEXT)");
                string answer = input.ReadLine()?.Trim() ?? "";
                output.WriteLine("> " + answer);
                return answer.StartsWith("scan ") ? answer.Substring(5).Trim() : null;
            };

            Act(() =>
            {
                Application app = new ObraVexApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                app.OnCreate();
                Type launcher = typeof(ObraVexApplication).Assembly.GetTypes()
                    .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                app.StartActivity(new Intent(app, launcher));
            });
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                output.WriteLine("> " + line);
                if (line == "quit") break;
                Act(() => Touch(line));
            }
        }

        // Runs the action, lets the UI thread settle, then prints the screen.
        static void Act(Action action)
        {
            try
            {
                action();
                Settle();
            }
            catch (Exception e)
            {
                // The exception and where it was thrown.
                string[] lines = (e is TargetInvocationException ? e.InnerException : e).ToString().Split('\n');
                output.WriteLine("! " + lines[0].Trim() + (lines.Length > 1 ? " " + lines[1].Trim() : ""));
            }
            Print();
        }

        // Runs the UI queue until it is quiet, no background work runs and no busy spinner shows (at most a minute).
        static void Settle()
        {
            DateTime end = DateTime.UtcNow.AddMinutes(1);
            // On a device the main thread keeps handling its queue; here posted work runs only in
            // this loop, so nothing posted runs while the program waits for the next input line.
            do Application.RunUiQueue(100);
            while ((BusyThreads() > idleThreads || Dialog.Open.Any(d => d is ProgressDialog)) && DateTime.UtcNow < end);
        }

        static int idleThreads;

        static int BusyThreads()
        {
            ThreadPool.GetMaxThreads(out int max, out int maxPorts);
            ThreadPool.GetAvailableThreads(out int available, out int availablePorts);
            return max - available;
        }

        static void Touch(string line)
        {
            string[] words = line.Split(' ', 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            Activity top = Activity.Top;
            Dialog dialog = Dialog.Open.LastOrDefault();
            switch (words[0])
            {
                case "tap": Find(rest).PerformClick(); break;
                case "longtap": Find(rest).PerformLongClick(); break;
                case "type": Type(rest); break;
                case "row": Row(rest).PerformClick(); break;
                case "longrow": Row(rest).PerformLongClick(); break;
                case "menu":
                    IMenuItem item = top.OptionsMenu.Items
                        .FirstOrDefault(m => m.IsVisible && m.TitleFormatted == Unquote(rest));
                    if (item == null) throw new ArgumentException("no menu item " + rest);
                    top.SelectOptionsItem(item);
                    break;
                case "back":
                    if (dialog != null) dialog.Cancel();
                    else top.OnBackPressed();
                    break;
                case "up": top.SelectHome(); break;
                case "button":
                    if (!(dialog is AlertDialog alert && alert.PressButton(Unquote(rest)))) Find(rest).PerformClick();
                    break;
                case "pick":
                    if (!((AlertDialog)dialog).PickItem(int.Parse(rest))) throw new ArgumentException("no item " + rest);
                    break;
                case "file":
                    Activity.ExternalRequest request = Activity.ExternalRequests.LastOrDefault() ?? throw new InvalidOperationException("no app is waiting for a file");
                    if (rest.Length == 0) request.Answer(Result.Canceled, null);
                    else request.Answer(Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(rest)))));
                    break;
                case "scan": throw new InvalidOperationException("the camera is not scanning");
                case "screen": break;
                case "wait": Thread.Sleep(int.Parse(rest)); break;
                default: throw new ArgumentException("unknown command " + words[0]);
            }
        }

        // type ID|"text" TEXT: into the view, or into the field of the row the view (e.g. a settings caption) is in.
        static void Type(string rest)
        {
            int split = rest.IndexOf(' ', rest.StartsWith("\"") ? Math.Max(rest.IndexOf('"', 1), 0) : 0);
            if (split <= 0) split = rest.Length;
            View view = Find(rest.Substring(0, split));
            string text = rest.Substring(split).Trim();
            if (view is SearchView search)
            {
                search.SetQuery(text, true);
                return;
            }
            EditText field = view as EditText ?? Visible(view.Parent ?? view).OfType<EditText>().First();
            if (focused != field) focused?.ClearFocus();
            focused = field;
            field.RequestFocus();
            field.Text = text;
        }

        static View Row(string rest)
        {
            string[] words = rest.Split(' ');
            AdapterView list = Find(words[0]) as AdapterView ?? throw new ArgumentException(words[0] + " is not a list");
            return list.Rows[int.Parse(words[1])];
        }

        static string Unquote(string text) { return text.Trim().Trim('"'); }

        // The view with the id name, or the text (quoted), in the open dialog first, then on the screen; after `#`,
        // the position among the views that match, counted from 0.
        static View Find(string target)
        {
            int position = target.LastIndexOf('#');
            int index = 0;
            if (position < 0 || !int.TryParse(target.Substring(position + 1), out index)) position = target.Length;
            bool byText = target.StartsWith("\"");
            string wanted = Unquote(target.Substring(0, position));
            View found = Screen().SelectMany(Visible).Where(v => byText
                ? (v as TextView)?.Text.Trim() == wanted
                : v.IdName == wanted).ElementAtOrDefault(index);
            return found ?? throw new ArgumentException("nothing on screen is " + target);
        }

        // The view trees on screen, topmost first: the open dialogs, the activity's content, its action bar.
        static IEnumerable<View> Screen()
        {
            foreach (Dialog dialog in Dialog.Open.Reverse())
                if (dialog.View != null) yield return dialog.View;
            Activity top = Activity.Top;
            if (top == null) yield break;
            if (top.ContentView != null) yield return top.ContentView;
            if (top.ActionBar.IsShowing && top.ActionBar.DisplayOptions.HasFlag(ActionBarDisplayOptions.ShowCustom))
                yield return top.ActionBar.CustomView;
        }

        // The view and its visible descendants (a list's rows are taken from its adapter).
        static IEnumerable<View> Visible(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible) yield break;
            yield return view;
            IEnumerable<View> children = view is AdapterView list ? list.Rows.Concat(list.Children)
                : view is ViewGroup group ? group.Children : Enumerable.Empty<View>();
            foreach (View child in children.ToList())
                foreach (View visible in Visible(child)) yield return visible;
        }

        static readonly HashSet<Activity.ExternalRequest> announced = new HashSet<Activity.ExternalRequest>();

        static void Print()
        {
            Activity top = Activity.Top;
            if (top == null)
            {
                output.WriteLine("== (the app is closed)");
                return;
            }
            IEnumerable<Android.Support.V4.App.Fragment> fragments = (top as FragmentActivity)?.SupportFragmentManager.Fragments
                .Where(f => f.IsVisible) ?? Enumerable.Empty<Android.Support.V4.App.Fragment>();
            output.WriteLine("== " + string.Join(" / ", new[] { top.GetType().Name }.Concat(fragments.Select(f => f.GetType().Name))));
            if (top.ActionBar.IsShowing) output.WriteLine("   title: " + top.ActionBar.Title);
            string items = string.Join(" ", top.OptionsMenu.Items.Where(m => m.IsVisible).Select(m => Quote(m.TitleFormatted)));
            if (items.Length > 0) output.WriteLine("   menu: " + items);
            foreach (View view in Screen().Reverse().Where(v => !Dialog.Open.Any(d => d.View == v))) PrintTree(view, 1);
            foreach (Dialog dialog in Dialog.Open)
            {
                AlertDialog alert = dialog as AlertDialog;
                output.WriteLine("-- " + (dialog is ProgressDialog ? "busy" : "dialog") + " " + Quote(dialog.Title ?? "") + " " + alert?.Message);
                PrintTree(dialog.View, 1);
                if (alert == null) continue;
                for (int i = 0; i < alert.Items.Count; i++)
                    output.WriteLine("   " + (i == alert.CheckedItem ? "*" : " ") + i + ") " + alert.Items[i]);
                if (alert.Buttons.Count > 0) output.WriteLine("   " + string.Join(" ", alert.Buttons.Select(b => "[" + b + "]")));
            }
            foreach (Android.Gms.Maps.SupportMapFragment map in fragments.OfType<Android.Gms.Maps.SupportMapFragment>())
                output.WriteLine("-- map: " + string.Join(", ", map.Map.Markers.Select(m => m.Snippet + " " + Quote(m.Title))) + "; lines of " + string.Join(", ", map.Map.Polylines.Select(l => l.Points.Count)) + " points");
            foreach (string toast in Toast.TakeShown()) output.WriteLine("-- toast: " + toast);
            foreach (Activity.ExternalRequest request in Activity.ExternalRequests.Where(announced.Add))
                output.WriteLine(request.Intent.Action == Android.Provider.MediaStore.ActionImageCapture
                    ? "-- camera: taking a photo (answer: file PATH)" : "-- file picker: choosing a file (answer: file PATH)");
            foreach (Intent sent in Activity.TakeSent())
                output.WriteLine("-- sent to another app: " + sent.Action + " " + sent.Type + " " + Quote(sent.GetStringExtra(Intent.ExtraSubject) ?? "")
                    + " " + Quote(sent.GetStringExtra(Intent.ExtraText) ?? "") + " " + (sent.GetParcelableExtra(Intent.ExtraStream) ?? sent.Data));
        }

        // One line per visible view with an id or text (settings rows and list rows on one line each).
        static void PrintTree(View view, int depth)
        {
            if (view == null || view.Visibility != ViewStates.Visible) return;
            string line = Describe(view);
            if (line != null) output.WriteLine(new string(' ', depth * 2 + 1) + line);
            if (IsSettingsRow(view)) return;
            if (line != null) depth++;
            if (view is AdapterView list)
            {
                IReadOnlyList<View> rows = list.Rows;
                for (int i = 0; i < rows.Count; i++)
                    output.WriteLine(new string(' ', depth * 2 + 1) + "[" + i + "] " + (IsSettingsRow(rows[i]) ? Describe(rows[i])
                        : string.Join(", ", Visible(rows[i]).Select(Describe).Where(d => d != null))));
            }
            if (view is ViewGroup group)
                foreach (View child in group.Children) PrintTree(child, depth);
        }

        // A settings row (Android.Dialog element): its caption and its value, switch or text field.
        static bool IsSettingsRow(View view)
        {
            return view is ViewGroup group && group.Children.Any(c => c.IdName == "dialog_LabelField");
        }

        static string Describe(View view)
        {
            if (IsSettingsRow(view))
            {
                View[] parts = ((ViewGroup)view).Children.ToArray();
                string value = string.Join(" ", parts.Where(p => p.IdName != "dialog_LabelField" && p.Visibility == ViewStates.Visible).Select(State).Where(s => s.Length > 0));
                return "setting " + Quote(((TextView)parts.First(p => p.IdName == "dialog_LabelField")).Text) + (value.Length > 0 ? " " + value : "");
            }
            string state = State(view);
            if (view.IdName == null && state.Length == 0) return null;
            return (view.IdName ?? "-") + " " + view.GetType().Name + (state.Length > 0 ? " " + state : "") + (view.Enabled ? "" : " (disabled)");
        }

        static string State(View view)
        {
            switch (view)
            {
                case CompoundButton button: return (button.Checked ? "on" : "off") + (button.Text.Length > 0 ? " " + Quote(button.Text) : "");
                case EditText field: return field.Text.Length == 0 && !string.IsNullOrEmpty(field.Hint) ? "(" + field.Hint + ")" : Quote(field.Text);
                case TextView text: return text.Text.Length > 0 ? Quote(text.Text) : "";
                case SearchView search: return Quote(search.Query);
                default: return "";
            }
        }

        static string Quote(string text) { return "\"" + text.Replace("\n", "\\n") + "\""; }
    }
}
