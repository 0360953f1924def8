// Stand-in for Mono.Android's Android.App: the application, activities (created by type and taken through their
// lifecycle, kept on a stack whose top is on screen), the action bar and options menu, dialogs, notifications and
// services. A host drives it through the members marked "host": Application.DataFolder, Application.RunUiQueue,
// Activity.Stack/Top/ExternalRequests/TakeSent, Activity.ContentView/OptionsMenu/SelectOptionsItem/SelectHome, Dialog.Open
// with AlertDialog.Buttons/Items/PressButton/PickItem; elsewhere View.IdName/PerformClick/PerformLongClick,
// AdapterView.Rows/PerformItemClick/PerformItemLongClick, SearchView.SetQuery, FragmentManager.Fragments,
// Toast.TakeShown, Resources.ResourceFolder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();
        static readonly BlockingCollection<Action> uiQueue = new BlockingCollection<Action>();
        static Thread uiThread;

        // host: the device's data folder (preferences and files live under it).
        public static string DataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        public Application(IntPtr handle, JniHandleOwnership transfer)
        {
            Context = this;
            if (GetType().Assembly != typeof(Application).Assembly)
            {
                Resources.AppAssembly = GetType().Assembly;
                Resources.AppTypeNamespace = GetType().Namespace;
            }
            if (uiThread == null) uiThread = Thread.CurrentThread;
        }

        public static Context Context { get; private set; }

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (callbacks) callbacks.Add(callback); }
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (callbacks) callbacks.Remove(callback); }

        internal static void Notify(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] targets;
            lock (callbacks) targets = callbacks.ToArray();
            foreach (var target in targets) call(target);
        }

        // host: true on the UI thread (the thread that created the application or last ran the UI queue).
        public static bool IsUiThread { get { return uiThread == null || Thread.CurrentThread == uiThread; } }

        // Runs the action at once on the UI thread, else queues it for the UI thread.
        public static void RunOnUiThread(Action action)
        {
            if (IsUiThread) action();
            else uiQueue.Add(action);
        }

        // host: runs the UI thread's queued work on the calling thread (which becomes the UI thread) until nothing
        // has arrived for idleMilliseconds; returns how many actions ran.
        public static int RunUiQueue(int idleMilliseconds)
        {
            uiThread = Thread.CurrentThread;
            int count = 0;
            while (uiQueue.TryTake(out Action action, idleMilliseconds))
            {
                action();
                count++;
            }
            return count;
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : ContextWrapper
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<ExternalRequest> requests = new List<ExternalRequest>();
        static readonly List<Intent> sent = new List<Intent>();
        Activity caller;
        int requestCode = -1;
        Result resultCode = Result.Canceled;
        Intent resultData;
        ActionBar actionBar;
        View content;
        string title;
        internal bool Started, Resumed, Finished;

        public Activity()
        {
            if (Resources.AppAssembly == null && GetType().Assembly != typeof(Activity).Assembly)
            {
                Resources.AppAssembly = GetType().Assembly;
                Resources.AppTypeNamespace = GetType().Namespace;
            }
        }

        // host: the activities started and not finished, oldest first; the last is on screen.
        public static IReadOnlyList<Activity> Stack { get { lock (stack) return stack.ToList(); } }
        public static Activity Top { get { lock (stack) return stack.LastOrDefault(); } }
        // host: intents for other apps (file picker, camera) waiting for their result; other apps' screens
        // that give none (view, share) come and go at once.
        public static IReadOnlyList<ExternalRequest> ExternalRequests { get { lock (requests) return requests.ToList(); } }
        // host: the intents for other apps that want no answer (share, view) sent since the last call, to print once.
        public static List<Intent> TakeSent()
        {
            lock (sent)
            {
                List<Intent> intents = new List<Intent>(sent);
                sent.Clear();
                return intents;
            }
        }

        public ActionBar ActionBar { get { return actionBar ?? (actionBar = new ActionBar(this)); } }
        public Application Application { get { return Application.Context as Application; } }
        public Intent Intent { get; set; }
        public LayoutInflater LayoutInflater { get { return new LayoutInflater(this); } }
        public Window Window { get; } = new Window();
        public bool IsFinishing { get { return Finished; } }
        // host: the view set by SetContentView.
        public View ContentView { get { return content; } }
        internal ActivityAttribute Attribute { get { return GetType().GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute(); } }

        public string Title
        {
            get { return title ?? Attribute.Label ?? GetType().Name; }
            set { title = value; }
        }

        public void SetContentView(int layoutResID) { content = Resources.Inflate(this, layoutResID); }
        public void SetContentView(View view) { content = view; }

        public T FindViewById<T>(int id) where T : View
        {
            if (content == null) content = new FrameLayout(this);
            return content.FindViewById<T>(id);
        }

        public View FindViewById(int id)
        {
            if (content == null) content = new FrameLayout(this);
            return content.FindViewById(id);
        }

        static bool starting;
        static readonly Queue<Action> pendingStarts = new Queue<Action>();

        // Starts the intent's activity by type over the caller; an intent for another app waits for the host.
        // A start asked for while another is under way (or off the UI thread) runs after it, as on a device.
        internal static void Start(Activity caller, Intent intent, int requestCode, Android.Support.V4.App.Fragment fragment)
        {
            if (intent.ComponentType == null)
            {
                if (requestCode >= 0) lock (requests) requests.Add(new ExternalRequest(caller, intent, requestCode, fragment));
                else lock (sent) sent.Add(intent);
                return;
            }
            if (!Application.IsUiThread)
            {
                Application.RunOnUiThread(() => Start(caller, intent, requestCode, fragment));
                return;
            }
            if (starting)
            {
                pendingStarts.Enqueue(() => Start(caller, intent, requestCode, fragment));
                return;
            }
            starting = true;
            try
            {
                Launch(caller, intent, requestCode, fragment);
            }
            finally
            {
                starting = false;
            }
            if (pendingStarts.Count > 0) pendingStarts.Dequeue()();
            else Top?.Resume();
        }

        static void Launch(Activity caller, Intent intent, int requestCode, Android.Support.V4.App.Fragment fragment)
        {
            Activity top = Top;
            ActivityAttribute attribute = intent.ComponentType.GetCustomAttribute<ActivityAttribute>();
            // In this stub, a single-top start of the activity already on top returns without
            // doing anything; on Android, the existing activity receives the new intent through
            // OnNewIntent.
            if (top != null && top.GetType() == intent.ComponentType && attribute?.LaunchMode == LaunchMode.SingleTop)
                return;
            if (top != null)
            {
                top.Stop();
                if (top.Attribute.NoHistory) top.Remove();
            }
            Activity activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            activity.caller = caller;
            activity.requestCode = requestCode;
            activity.resultFragment = fragment;
            lock (stack) stack.Add(activity);
            activity.OnCreate(null);
            Application.Notify(c => c.OnActivityCreated(activity, null));
            if (activity.Finished) return;
            activity.Begin();
            if (!activity.Finished) activity.OnPostCreate(null);
            activity.Resume();
        }

        Android.Support.V4.App.Fragment resultFragment;

        void Begin()
        {
            if (!Started && !Finished)
            {
                Started = true;
                OnStart();
                Application.Notify(c => c.OnActivityStarted(this));
                FragmentStateChanged();
            }
        }

        internal void Resume()
        {
            Begin();
            if (!Resumed && !Finished)
            {
                Resumed = true;
                OnResume();
                Application.Notify(c => c.OnActivityResumed(this));
                FragmentStateChanged();
                InvalidateOptionsMenu();
            }
        }

        // Another activity covers this one: it is paused and stopped; it starts again when it is back on top.
        internal void Stop()
        {
            if (Resumed)
            {
                Resumed = false;
                FragmentStateChanged();
                Application.Notify(c => c.OnActivityPaused(this));
            }
            if (Started)
            {
                Started = false;
                FragmentStateChanged();
                Application.Notify(c => c.OnActivityStopped(this));
            }
        }

        internal virtual void FragmentStateChanged() { }

        void Remove()
        {
            Finished = true;
            Stop();
            lock (stack) stack.Remove(this);
            foreach (Dialog dialog in Dialog.Open.Where(d => d.Context == this)) dialog.Dismiss();
            OnDestroy();
            Application.Notify(c => c.OnActivityDestroyed(this));
        }

        public override void StartActivity(Intent intent) { Start(this, intent, -1, null); }
        public void StartActivity(Type type) { Start(this, new Intent(this, type), -1, null); }
        public void StartActivityForResult(Intent intent, int requestCode) { Start(this, intent, requestCode, null); }

        public void SetResult(Result resultCode) { this.resultCode = resultCode; }
        public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }

        // Removes the activity; the one below comes back and gets the result when it asked for one.
        public void Finish()
        {
            if (!Application.IsUiThread)
            {
                Application.RunOnUiThread(Finish);
                return;
            }
            if (Finished) return;
            bool wasTop = Top == this;
            Remove();
            if (requestCode >= 0 && caller != null)
                caller.DeliverResult(requestCode, resultCode, resultData, resultFragment);
            if (wasTop && !starting) Top?.Resume();
        }

        internal void DeliverResult(int code, Result result, Intent data, Android.Support.V4.App.Fragment fragment)
        {
            if (fragment != null) fragment.OnActivityResult(code, (int)result, data);
            else OnActivityResult(code, result, data);
        }

        // Finishes this activity and every one below it.
        public void FinishAffinity()
        {
            foreach (Activity activity in Stack.Reverse()) activity.Remove();
        }

        Menu optionsMenu;
        // host: the options menu as the action bar shows it, built when first read after a change.
        public Menu OptionsMenu { get { return optionsMenu ?? (optionsMenu = BuildOptionsMenu()); } }
        bool buildingMenu;

        // Rebuilds the menu at once while the activity is on screen (its fragments set the action bar there).
        public void InvalidateOptionsMenu()
        {
            optionsMenu = null;
            if (Resumed && !Finished && !buildingMenu) optionsMenu = BuildOptionsMenu();
        }
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public bool RequestWindowFeature(WindowFeatures featureId) { return true; }
        public void RunOnUiThread(Action action) { Application.RunOnUiThread(action); }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() { Finish(); }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) { return true; }
        protected virtual void OnDestroy() { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) { return false; }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        public virtual bool OnPrepareOptionsMenu(IMenu menu) { return true; }
        protected virtual void OnResume() { }
        protected virtual void OnStart() { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }

        // Builds the options menu: OnCreateOptionsMenu, the fragments' menus, then OnPrepareOptionsMenu.
        Menu BuildOptionsMenu()
        {
            Menu menu = new Menu();
            buildingMenu = true;
            try
            {
                OnCreateOptionsMenu(menu);
                AddFragmentMenus(menu);
                OnPrepareOptionsMenu(menu);
            }
            finally
            {
                buildingMenu = false;
            }
            return menu;
        }

        internal virtual void AddFragmentMenus(IMenu menu) { }
        internal virtual bool FragmentItemSelected(IMenuItem item) { return false; }

        // host: selects a menu item (Android.Resource.Id.Home for the action bar's home/up button): the activity
        // first, then its fragments; an unhandled up goes back to the parent activity.
        public bool SelectOptionsItem(IMenuItem item)
        {
            if (OnOptionsItemSelected(item) || FragmentItemSelected(item)) return true;
            if (item.ItemId == Android.Resource.Id.Home && Attribute.ParentActivity != null)
            {
                Finish();
                return true;
            }
            return false;
        }

        public bool SelectHome() { return SelectOptionsItem(new MenuItem(0, Android.Resource.Id.Home, "Home")); }

        // An intent for another app; the host answers it (e.g. with a picked file) or cancels it.
        public class ExternalRequest
        {
            readonly Android.Support.V4.App.Fragment fragment;
            internal ExternalRequest(Activity caller, Intent intent, int requestCode, Android.Support.V4.App.Fragment fragment)
            {
                Caller = caller; Intent = intent; RequestCode = requestCode; this.fragment = fragment;
            }
            public Activity Caller { get; }
            public Intent Intent { get; }
            public int RequestCode { get; }

            public void Answer(Result result, Intent data)
            {
                lock (requests) requests.Remove(this);
                if (RequestCode >= 0 && Caller != null) Caller.DeliverResult(RequestCode, result, data, fragment);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Type ParentActivity { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    public enum Result { Canceled = 0, Ok = -1 }

    [Flags]
    public enum ActionBarDisplayOptions { UseLogo = 1, ShowHome = 2, HomeAsUp = 4, ShowTitle = 8, ShowCustom = 16 }
    public enum ActionBarNavigationMode { Standard = 0 }

    public class ActionBar : Java.Lang.Object
    {
        readonly Activity activity;
        string title;
        internal ActionBar(Activity activity) { this.activity = activity; }

        View customView;
        // The view set by SetCustomView (an empty layout until then).
        public View CustomView
        {
            get { return customView ?? (customView = new LinearLayout(activity)); }
            set { customView = value; }
        }
        public ActionBarDisplayOptions DisplayOptions { get; set; } = ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowTitle;
        public ActionBarNavigationMode NavigationMode { get; set; }
        public string Subtitle { get; set; }
        public bool IsShowing { get; private set; } = true;
        public string Title
        {
            get { return title ?? activity.Title; }
            set { title = value; }
        }

        public void Hide() { IsShowing = false; }
        public void Show() { IsShowing = true; }
        public void SetCustomView(int resId) { CustomView = Resources.Inflate(activity, resId); }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { SetDisplayOptions(showHomeAsUp ? ActionBarDisplayOptions.HomeAsUp : 0, ActionBarDisplayOptions.HomeAsUp); }
        public void SetDisplayOptions(ActionBarDisplayOptions options, ActionBarDisplayOptions mask) { DisplayOptions = (DisplayOptions & ~mask) | (options & mask); }
        public void SetDisplayUseLogoEnabled(bool useLogo) { SetDisplayOptions(useLogo ? ActionBarDisplayOptions.UseLogo : 0, ActionBarDisplayOptions.UseLogo); }
        public void SetHomeAsUpIndicator(Drawable indicator) { }
        public void SetHomeAsUpIndicator(int resId) { }
        /// <summary>
        /// Nothing is stored in this stub, and nothing is read back.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetIcon(int resId) { }
    }

    // A dialog on screen until dismissed; a host lists the open ones, presses their buttons and picks their items.
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        static readonly List<Dialog> open = new List<Dialog>();
        public Dialog(Context context) { Context = context; }

        // host: the dialogs showing, oldest first.
        public static IReadOnlyList<Dialog> Open { get { lock (open) return open.ToList(); } }

        public Context Context { get; }
        public Window Window { get; } = new Window();
        public string Title { get; private set; }
        public View View { get; private set; }
        public bool IsShowing { get { lock (open) return open.Contains(this); } }
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        public void SetContentView(View view) { View = view; }
        public void SetCanceledOnTouchOutside(bool cancel) { }
        /// <summary>
        /// Ignored in this stub, so Cancel still closes the dialog after SetCancelable(false); on
        /// Android a dialog that is not cancelable stays open when Back is pressed.
        /// </summary>
        public void SetCancelable(bool flag) { }
        public void SetTitle(string title) { Title = title; }
        public void Show() { lock (open) if (!open.Contains(this)) open.Add(this); }

        // Closed without a button (Back): the cancel listeners hear it, then it is dismissed.
        public void Cancel()
        {
            if (IsShowing) CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public void Dismiss()
        {
            bool removed;
            lock (open) removed = open.Remove(this);
            if (removed) DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class AlertDialog : Dialog
    {
        public const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;
        readonly List<KeyValuePair<int, string>> buttons = new List<KeyValuePair<int, string>>();
        readonly Dictionary<int, EventHandler<DialogClickEventArgs>> handlers = new Dictionary<int, EventHandler<DialogClickEventArgs>>();
        internal IListAdapter ItemsAdapter;
        internal string[] ItemTexts;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal bool DismissOnItem;
        internal Builder From;

        public AlertDialog(Context context) : base(context) { }

        public string Message { get; private set; }
        public int CheckedItem { get; internal set; } = -1;
        // host: the button texts: positive, negative, neutral.
        public IReadOnlyList<string> Buttons { get { return buttons.OrderByDescending(b => b.Key).Select(b => b.Value).ToList(); } }

        // host: the list items' texts (from SetItems or the adapter's rows).
        public IReadOnlyList<string> Items
        {
            get
            {
                if (ItemTexts != null) return ItemTexts;
                if (ItemsAdapter == null) return new string[0];
                List<string> texts = new List<string>();
                for (int i = 0; i < ItemsAdapter.Count; i++)
                    texts.Add(RowText(ItemsAdapter.GetView(i, null, null)));
                return texts;
            }
        }

        static string RowText(View row)
        {
            if (row is TextView text) return text.Text;
            if (row is ViewGroup group) return string.Join(" ", group.Children.Select(RowText).Where(t => !string.IsNullOrEmpty(t)));
            return "";
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) { SetButton(ButtonPositive, text, handler); }
        public void SetMessage(string message) { Message = message; }
        public void SetView(View view) { SetContentView(view); }

        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttons.RemoveAll(b => b.Key == which);
            buttons.Add(new KeyValuePair<int, string>(which, text));
            handlers[which] = handler;
        }

        // host: presses the button with the text; the dialog closes, then the button's handler runs.
        public bool PressButton(string text)
        {
            int index = buttons.FindIndex(b => string.Equals(b.Value, text, StringComparison.OrdinalIgnoreCase));
            if (index < 0) return false;
            int which = buttons[index].Key;
            Dismiss();
            handlers[which]?.Invoke(this, new DialogClickEventArgs(which));
            return true;
        }

        // host: picks the list item at the position.
        public bool PickItem(int position)
        {
            if (position < 0 || position >= Items.Count) return false;
            CheckedItem = position;
            if (DismissOnItem) Dismiss();
            ItemHandler?.Invoke(this, new DialogClickEventArgs(position));
            From?.RaiseItemSelected(position);
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;
            public Builder(Context context) : this(new AlertDialog(context)) { }
            internal Builder(AlertDialog dialog) { this.dialog = dialog; dialog.From = this; }

            public event EventHandler<AdapterView.ItemSelectedEventArgs> ItemSelected;
            internal void RaiseItemSelected(int position) { ItemSelected?.Invoke(this, new AdapterView.ItemSelectedEventArgs(null, null, position, position)); }

            public AlertDialog Create() { return dialog; }
            public AlertDialog Show() { dialog.Show(); return dialog; }
            public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetView(View view) { dialog.SetView(view); return this; }
            /// <summary>
            /// The argument is ignored in this stub, so the built dialog can always be cancelled;
            /// Android's builder passes the flag on to the dialog it creates.
            /// </summary>
            public Builder SetCancelable(bool cancelable) { return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(ButtonNegative, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(ButtonNeutral, text, handler); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(ButtonPositive, text, handler); return this; }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.ItemTexts = items; dialog.ItemHandler = handler; dialog.DismissOnItem = true;
                return this;
            }

            public Builder SetSingleChoiceItems(IListAdapter adapter, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.ItemsAdapter = adapter; dialog.CheckedItem = checkedItem; dialog.ItemHandler = handler;
                return this;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Text { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();
            public Builder(Context context) { }
            public Notification Build() { return notification; }
            /// <summary>
            /// Ignored in this stub, so an auto-cancel notification stays in Active until Cancel is
            /// called; on Android, tapping it removes it.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) { return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            /// <summary>
            /// The icon is ignored in this stub. On Android, posting a notification that has no
            /// valid small icon throws; here NotificationManager.Notify stores any notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) { return this; }
        }
    }

    // Keeps the notifications posted and not cancelled.
    public class NotificationManager : Java.Lang.Object
    {
        public Dictionary<int, Notification> Active { get; } = new Dictionary<int, Notification>();
        public void Cancel(int id) { lock (Active) Active.Remove(id); }
        public void Notify(int id, Notification notification) { lock (Active) Active[id] = notification; }
    }

    [Flags]
    public enum StartCommandFlags { }
    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    public abstract class Service : ContextWrapper
    {
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.Sticky; }

        bool stopped;
        public void StopSelf()
        {
            // In this stub, OnDestroy runs at once on the calling thread, and only the first call
            // does anything; Android stops the service through the system instead.
            if (stopped) return;
            stopped = true;
            OnDestroy();
        }
    }
}
