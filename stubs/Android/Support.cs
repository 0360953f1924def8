// Stand-in for the Android support library v4 (Android.Support.V4.App / .Content / .Widget): FragmentActivity,
// fragments with their lifecycle, the fragment manager with transactions and a back stack (run at once, so a host
// sees the result), dialog fragments, permissions (all granted), the drawer layout and the file provider (content uris
// for files in the app's cache folder, as the manifest's paths give them).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        /// <summary>
        /// Always Granted here; the library reports whether the app really holds the permission,
        /// which can be Denied.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) { return Permission.Granted; }
    }

    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // Only the cache folder is a root, always named cache in the uri; the library reads
            // its roots and their names from the provider's XML paths resource.
            string root = System.IO.Path.GetFullPath(context.CacheDir.Path) + System.IO.Path.DirectorySeparatorChar;
            string path = System.IO.Path.GetFullPath(file.Path);
            if (!path.StartsWith(root, StringComparison.Ordinal)) throw new ArgumentException("Failed to find configured root that contains " + path);
            return Android.Net.Uri.Parse("content://" + authority + "/cache/" + System.Uri.EscapeDataString(path.Substring(root.Length)));
        }
    }
}

namespace Android.Support.V4.App
{
    using Dialog = Android.App.Dialog;
    using View = Android.Views.View;

    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        /// <summary>
        /// Empty here: no prompt appears and no result is ever delivered, whereas the library asks
        /// the user and later calls the activity's OnRequestPermissionsResult.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) { }
    }

    public class FragmentActivity : Activity
    {
        FragmentManager manager;
        public FragmentManager SupportFragmentManager { get { return manager ?? (manager = new FragmentManager(this)); } }

        // The default back: pop the fragment back stack, else finish.
        public override void OnBackPressed()
        {
            if (SupportFragmentManager.PopBackStackImmediate()) return;
            base.OnBackPressed();
        }

        internal override void FragmentStateChanged() { manager?.MoveToActivityState(); }

        internal override void AddFragmentMenus(IMenu menu)
        {
            foreach (Fragment fragment in SupportFragmentManager.Fragments.Where(f => f.HasOptionsMenu && f.IsVisible))
                fragment.OnCreateOptionsMenu(menu, new MenuInflater());
        }

        internal override bool FragmentItemSelected(IMenuItem item)
        {
            return SupportFragmentManager.Fragments.Where(f => f.HasOptionsMenu && f.IsVisible).Any(f => f.OnOptionsItemSelected(item));
        }
    }

    public class Fragment : Java.Lang.Object
    {
        internal bool Created, Attached, Added, Started, Resumed, Detached;
        internal int ContainerId;

        public FragmentActivity Activity { get; internal set; }
        public FragmentManager FragmentManager { get { return Activity?.SupportFragmentManager; } }
        public bool HasOptionsMenu { get; set; }
        public bool RetainInstance { get; set; }
        public string Tag { get; internal set; }
        public int Id { get { return ContainerId; } }
        public View View { get; internal set; }
        public Resources Resources { get { return Activity.Resources; } }
        public bool IsAdded { get { return Added; } }
        public bool IsDetached { get { return Detached; } }
        public bool IsVisible { get { return Added && !Detached && View != null && View.Visibility == ViewStates.Visible; } }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
        public virtual void OnDetach() { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) { return false; }
        public virtual void OnPause() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnResume() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnStart() { }
        public virtual void OnStop() { }

        // Permissions are granted at once.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // The result arrives synchronously, inside this call, with every permission granted;
            // the library shows a prompt and delivers the answer later.
            OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray());
        }

        public void StartActivity(Intent intent) { Activity.StartActivity(intent); }
        public void StartActivityForResult(Intent intent, int requestCode) { Android.App.Activity.Start(Activity, intent, requestCode, this); }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) { return new Dialog(Activity); }
        public virtual void OnCancel(IDialogInterface dialog) { }

        // Adds the fragment under the tag and shows its dialog, holding its view; closing the dialog removes it.
        public void Show(FragmentTransaction transaction, string tag)
        {
            transaction.Add(this, tag).Commit();
        }

        internal void ShowDialog()
        {
            Dialog = OnCreateDialog(null);
            if (View != null) Dialog.SetContentView(View);
            Dialog.CancelEvent += (sender, e) => OnCancel(Dialog);
            Dialog.DismissEvent += (sender, e) => { if (Added) FragmentManager.BeginTransaction().Remove(this).Commit(); };
            Dialog.Show();
        }

        public void Dismiss()
        {
            if (Dialog != null && Dialog.IsShowing) Dialog.Dismiss();
            else if (Added) FragmentManager.BeginTransaction().Remove(this).Commit();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        readonly List<Fragment> fragments = new List<Fragment>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

        // host: the fragments added (in order) and not removed.
        public IReadOnlyList<Fragment> Fragments { get { return fragments.ToList(); } }
        public int BackStackEntryCount { get { return backStack.Count; } }

        public FragmentTransaction BeginTransaction() { return new FragmentTransaction(this); }
        public Fragment FindFragmentByTag(string tag) { return fragments.LastOrDefault(f => f.Tag == tag && tag != null); }
        public Fragment FindFragmentById(int id) { return fragments.LastOrDefault(f => f.ContainerId == id); }
        /// <summary>
        /// Pops at once; in the library PopBackStack only schedules the pop and returns before it
        /// runs.
        /// </summary>
        public void PopBackStack() { PopBackStackImmediate(); }

        public bool PopBackStackImmediate()
        {
            if (backStack.Count == 0) return false;
            FragmentTransaction last = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            last.Reverse();
            Invalidated();
            return true;
        }

        internal void PushBackStack(FragmentTransaction transaction) { backStack.Add(transaction); }
        internal void Invalidated() { activity.InvalidateOptionsMenu(); }

        ViewGroup Container(int id)
        {
            if (id == 0) return null;
            return activity.FindViewById(id) as ViewGroup ?? activity.FindViewById<FrameLayout>(id);
        }

        // A fragment coming back from the back stack is attached and created already.
        internal void Add(Fragment fragment, int containerId, string tag)
        {
            fragment.ContainerId = containerId;
            if (tag != null) fragment.Tag = tag;
            fragment.Activity = activity;
            fragment.Added = true;
            fragment.Detached = false;
            fragments.Add(fragment);
            if (!fragment.Attached)
            {
                fragment.Attached = true;
                fragment.OnAttach(activity);
            }
            if (!fragment.Created)
            {
                fragment.Created = true;
                fragment.OnCreate(null);
            }
            CreateView(fragment);
            // The dialog shows before the fragment is started; the library's DialogFragment shows
            // it from its OnStart.
            if (fragment is DialogFragment dialog) dialog.ShowDialog();
            MoveToActivityState(fragment);
        }

        void CreateView(Fragment fragment)
        {
            ViewGroup container = Container(fragment.ContainerId);
            fragment.View = fragment.OnCreateView(activity.LayoutInflater, container, null);
            if (fragment.View != null && container != null) container.AddView(fragment.View);
        }

        // A fragment removed by a transaction on the back stack keeps its instance (no OnDetach) until popped.
        internal void Remove(Fragment fragment, bool keepInstance)
        {
            if (!fragments.Contains(fragment)) return;
            TakeDown(fragment);
            fragments.Remove(fragment);
            fragment.Added = false;
            if (keepInstance) return;
            fragment.Attached = false;
            fragment.Created = false;
            // The library calls OnDestroyView and OnDestroy before OnDetach; this stub has neither
            // callback and calls only OnDetach.
            fragment.OnDetach();
        }

        internal void Detach(Fragment fragment)
        {
            if (fragment.Detached) return;
            TakeDown(fragment);
            fragment.Detached = true;
        }

        internal void Attach(Fragment fragment)
        {
            if (!fragment.Detached) return;
            fragment.Detached = false;
            CreateView(fragment);
            MoveToActivityState(fragment);
        }

        void TakeDown(Fragment fragment)
        {
            if (fragment.Resumed) { fragment.Resumed = false; fragment.OnPause(); }
            if (fragment.Started) { fragment.Started = false; fragment.OnStop(); }
            fragment.View?.Parent?.RemoveView(fragment.View);
            fragment.View = null;
        }

        internal void MoveToActivityState()
        {
            foreach (Fragment fragment in fragments.ToList()) MoveToActivityState(fragment);
        }

        void MoveToActivityState(Fragment fragment)
        {
            if (fragment.Detached || !fragment.Added) return;
            if (activity.Started && !fragment.Started) { fragment.Started = true; fragment.OnStart(); }
            if (activity.Resumed && !fragment.Resumed) { fragment.Resumed = true; fragment.OnResume(); }
            if (!activity.Resumed && fragment.Resumed) { fragment.Resumed = false; fragment.OnPause(); }
            if (!activity.Started && fragment.Started) { fragment.Started = false; fragment.OnStop(); }
        }

        internal IEnumerable<Fragment> InContainer(int containerId) { return fragments.Where(f => f.ContainerId == containerId && containerId != 0).ToList(); }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        enum Op { Add, Remove, Attach, Detach }
        readonly FragmentManager manager;
        readonly List<Tuple<Op, Fragment, int, string>> ops = new List<Tuple<Op, Fragment, int, string>>();
        bool addToBackStack;
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) { return Add(containerViewId, fragment, null); }
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { ops.Add(Tuple.Create(Op.Add, fragment, containerViewId, tag)); return this; }
        public FragmentTransaction Add(Fragment fragment, string tag) { return Add(0, fragment, tag); }
        public FragmentTransaction Remove(Fragment fragment) { ops.Add(Tuple.Create(Op.Remove, fragment, 0, (string)null)); return this; }
        public FragmentTransaction Attach(Fragment fragment) { ops.Add(Tuple.Create(Op.Attach, fragment, 0, (string)null)); return this; }
        public FragmentTransaction Detach(Fragment fragment) { ops.Add(Tuple.Create(Op.Detach, fragment, 0, (string)null)); return this; }
        /// <summary>
        /// The name is ignored; the library keeps it so that PopBackStack can pop back to a named
        /// entry.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) { addToBackStack = true; return this; }

        // Replace removes the fragments in the container, then adds the new one.
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { return Replace(containerViewId, fragment, null); }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            // The fragments to remove are read from the container now, when Replace is called; the
            // library decides them when the transaction runs.
            foreach (Fragment old in manager.InContainer(containerViewId)) Remove(old);
            return Add(containerViewId, fragment, tag);
        }

        /// <summary>
        /// Every operation runs before Commit returns; the library's Commit only schedules the
        /// transaction on the main thread.
        /// </summary>
        public int Commit()
        {
            // Fragments in the container when the transaction runs are replaced too.
            foreach (var op in ops) Run(op.Item1, op.Item2, op.Item3, op.Item4);
            if (addToBackStack) manager.PushBackStack(this);
            manager.Invalidated();
            return addToBackStack ? manager.BackStackEntryCount - 1 : -1;
        }

        public int CommitAllowingStateLoss() { return Commit(); }
        public void CommitNowAllowingStateLoss() { Commit(); }

        void Run(Op op, Fragment fragment, int container, string tag)
        {
            switch (op)
            {
                case Op.Add: manager.Add(fragment, container, tag); break;
                case Op.Remove: manager.Remove(fragment, addToBackStack); break;
                case Op.Attach: manager.Attach(fragment); break;
                case Op.Detach: manager.Detach(fragment); break;
            }
        }

        // Undoes the transaction (back stack pop): each step reversed, last first.
        internal void Reverse()
        {
            foreach (var op in Enumerable.Reverse(ops))
            {
                switch (op.Item1)
                {
                    case Op.Add: manager.Remove(op.Item2, false); break;
                    case Op.Remove: manager.Add(op.Item2, op.Item2.ContainerId, null); break;
                    case Op.Attach: manager.Detach(op.Item2); break;
                    case Op.Detach: manager.Attach(op.Item2); break;
                }
            }
        }
    }

    // The drawer toggle of the action bar's home button: a tap opens or closes the drawer.
    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        readonly Android.Support.V4.Widget.DrawerLayout drawerLayout;

        public ActionBarDrawerToggle(Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            this.drawerLayout = drawerLayout;
        }

        public bool DrawerIndicatorEnabled { get; set; } = true;
        /// <summary>
        /// Empty here, as is OnConfigurationChanged; the library's SyncState updates the home
        /// button's drawer indicator to match the drawer's state.
        /// </summary>
        public void SyncState() { }
        public void OnConfigurationChanged(Configuration newConfig) { }

        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item == null || item.ItemId != Android.Resource.Id.Home || !DrawerIndicatorEnabled) return false;
            if (drawerLayout.IsDrawerOpen((int)GravityFlags.Left)) drawerLayout.CloseDrawers();
            else drawerLayout.OpenDrawer((int)GravityFlags.Left);
            return true;
        }

        public virtual void OnDrawerClosed(View drawerView) { }
        public virtual void OnDrawerOpened(View drawerView) { }
        public virtual void OnDrawerSlide(View drawerView, float slideOffset) { }
        public virtual void OnDrawerStateChanged(int newState) { }
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    // The first child is the content; the others are drawers, shown (Visible) only while open.
    public class DrawerLayout : ViewGroup
    {
        IDrawerListener listener;
        bool open;
        public DrawerLayout(Context context) : base(context) { }

        public override void AddView(View child)
        {
            base.AddView(child);
            if (ChildCount > 1) child.Visibility = open ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The gravity is ignored: one open flag covers all drawers, whereas the library checks the
        /// drawer at the given edge.
        /// </summary>
        public bool IsDrawerOpen(int gravity) { return open; }
        public void OpenDrawer(int gravity) { SetOpen(true); }
        public void CloseDrawers() { SetOpen(false); }
        public void SetDrawerListener(IDrawerListener listener) { this.listener = listener; }
        public void SetDrawerShadow(int resId, int gravity) { }

        void SetOpen(bool value)
        {
            if (open == value) return;
            open = value;
            View drawer = ChildCount > 1 ? GetChildAt(1) : null;
            // Drawers only switch between Visible and Gone, with no sliding, so OnDrawerSlide and
            // OnDrawerStateChanged are never called, unlike in the library.
            foreach (View child in Children.Skip(1)) child.Visibility = open ? ViewStates.Visible : ViewStates.Gone;
            if (open) listener?.OnDrawerOpened(drawer);
            else listener?.OnDrawerClosed(drawer);
        }

        public interface IDrawerListener
        {
            void OnDrawerClosed(View drawerView);
            void OnDrawerOpened(View drawerView);
            void OnDrawerSlide(View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }
    }
}
