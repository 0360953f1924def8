/*
 * Supplies the rows for the picker dialogs. Each adapter wraps one view-model from
 * GarraLix.ViewModels in dtModel and renders its titles into Android's built-in SimpleListItem1
 * layout. The view-model is created in the constructor from the filter arguments, and most
 * adapters keep those arguments so Count can rebuild it if dtModel has been set to null. Row ids
 * are positions, and GetView reads titles straight from dtModel, so rows follow the model's order.
 * ExpenseLevelPickerAdapter instead shows one level of an ExpensePickerView supplied by the
 * caller.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using GarraLix.ViewModels;

namespace BelreTor.Helpers
{
    /// <summary>
    /// Lists clients from a ClientPickerView. It takes no filter arguments, so a rebuilt model is
    /// built the same way as the original.
    /// </summary>
    public class ClientPickerAdapter : BaseAdapter<string>
    {
        string[] items;
        /// <summary>
        /// Public so a picker can read keys and titles for a chosen position, as myAnalysisPicker
        /// does through its adapter's dtModel.
        /// </summary>
        public ClientPickerView dtModel;
        Activity context;

        public ClientPickerAdapter(Activity context, string[] items) : base()
        {
            this.context = context;
            this.items = items;
            dtModel = new ClientPickerView();
        }

        /// <summary>
        /// Ids are row positions, so an id identifies a row only while the model's order is
        /// unchanged.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Returns a generated label for the position rather than a title from dtModel. Visible row
        /// text comes from GetView.
        /// </summary>
        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }

        public override int Count
        {
            // If dtModel has been cleared, a new ClientPickerView is created before the count is
            // returned.
            get { if (dtModel == null) dtModel = new ClientPickerView(); return dtModel.Count; }
        }

        /// <summary>
        /// Writes the model's title for the position into the standard Text1 TextView. Inflating
        /// with a null root means no parent layout params are applied to a new row.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null) // otherwise re-use an existing
                view = context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);

            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = dtModel.GetTitle(position);

            return view;
        }
    }
    /// <summary>
    /// Jobs for one client. ClientID is stored so Count can rebuild the JobPickerView for the same
    /// client.
    /// </summary>
    public class JobPickerAdapter : BaseAdapter<string>
    {
        string[] items;
        public JobPickerView dtModel;
        private string clientID;
        Activity context;

        public JobPickerAdapter(Activity context, string[] items, string ClientID) : base()
        {
            this.context = context;
            this.items = items;
            clientID = ClientID;
            dtModel = new JobPickerView(ClientID);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }

        public override int Count
        {
            // Rebuilds with the stored client ID, so a cleared model comes back with the same
            // filter.
            get { if (dtModel == null) dtModel = new JobPickerView(clientID); return dtModel.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null) // otherwise re-use an existing
                view = context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);

            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = dtModel.GetTitle(position);

            return view;
        }
    }
    /// <summary>
    /// Stages of one job, built from the job ID, with the same lazy rebuild in Count.
    /// </summary>
    public class StagePickerAdapter : BaseAdapter<string>
    {
        string[] items;
        public StagePickerView dtModel;
        private string jobID;
        Activity context;

        public StagePickerAdapter(Activity context, string[] items, string JobID) : base()
        {
            this.context = context;
            this.items = items;
            jobID = JobID;
            dtModel = new StagePickerView(JobID);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }

        public override int Count
        {
            // Rebuilds with the stored job ID.
            get { if (dtModel == null) dtModel = new StagePickerView(jobID); return dtModel.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null) // otherwise re-use an existing
                view = context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);

            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = dtModel.GetTitle(position);

            return view;
        }
    }
    /// <summary>
    /// Tasks filtered by charge type, job and stage, plus the LocalAccess flag. All four are stored
    /// so a rebuilt TaskPickerView uses the same filter.
    /// </summary>
    public class TaskPickerAdapter : BaseAdapter<string>
    {
        string[] items;
        public TaskPickerView dtModel;
        private string jobID;
        private string chargeTypeID;
        private string stageID;
        private bool localAccess;
        Activity context;

        public TaskPickerAdapter(Activity context, string[] items, string ChargeTypeID, string JobID, string StageID, bool LocalAccess) : base()
        {
            this.context = context;
            this.items = items;
            
            jobID = JobID;
            chargeTypeID = ChargeTypeID;
            stageID = StageID;
            localAccess = LocalAccess;
            // The view-model takes charge type, job, stage and access in that order. The rebuild
            // in Count must pass them in the same order.
            dtModel = new TaskPickerView(ChargeTypeID, JobID, StageID, LocalAccess);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }

        public override int Count
        {
            // Same four stored values, same order as the constructor call.
            get { if (dtModel == null) dtModel = new TaskPickerView(chargeTypeID, jobID, stageID, localAccess); return dtModel.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null) // otherwise re-use an existing
                view = context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);

            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = dtModel.GetTitle(position);

            return view;
        }
    }
    /// <summary>
    /// Rates for a job and charge account. Count recreates the RatePickerView from the same three
    /// stored values.
    /// </summary>
    public class RatePickerAdapter : BaseAdapter<string>
    {
        string[] items;
        public RatePickerView dtModel;
        private string jobID;
        private string chargeAcID;
        private bool localAccess;
        Activity context;

        public RatePickerAdapter(Activity context, string[] items, string JobID, string ChargeAcID, bool LocalAccess) : base()
        {
            this.context = context;
            this.items = items;
            
            jobID = JobID;
            chargeAcID = ChargeAcID;
            localAccess = LocalAccess;

            dtModel = new RatePickerView(JobID, ChargeAcID, LocalAccess);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }

        public override int Count
        {
            get
            {
                // Rebuild uses job, charge account and access in the order the constructor passed
                // them.
                if (dtModel == null) dtModel = new RatePickerView(jobID, chargeAcID, localAccess);
                return dtModel.Count;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null) // otherwise re-use an existing
                view = context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);

            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = dtModel.GetTitle(position);

            return view;
        }
    }
    /// <summary>
    /// States for a job, with the LocalAccess flag passed through to StatePickerView.
    /// </summary>
    public class StatePickerAdapter : BaseAdapter<string>
    {
        string[] items;
        public StatePickerView dtModel;
        private string jobID;
        private bool localAccess;
        Activity context;

        public StatePickerAdapter(Activity context, string[] items, string JobID, bool LocalAccess) : base()
        {
            this.context = context;
            this.items = items;
            
            jobID = JobID;
            localAccess = LocalAccess;
            dtModel = new StatePickerView(JobID, LocalAccess);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }

        public override int Count
        {
            // Rebuild with the stored job ID and access flag.
            get { if (dtModel == null) dtModel = new StatePickerView(jobID, localAccess); return dtModel.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null) // otherwise re-use an existing
                view = context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);

            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = dtModel.GetTitle(position);

            return view;
        }
    }
    /// <summary>
    /// Expenses filtered the same way as the task adapter. The stored fields go to
    /// ExpensePickerView in the same order TaskPickerView takes them.
    /// </summary>
    public class ExpensePickerAdapter : BaseAdapter<string>
    {
        string[] items;
        public ExpensePickerView dtModel;
        private string jobID;
        private string chargeTypeID;
        private string stageID;
        private bool localAccess;
        Activity context;

        public ExpensePickerAdapter(Activity context, string[] items, string ChargeTypeID, string JobID, string StageID, bool LocalAccess) : base()
        {
            this.context = context;
            this.items = items;
            
            jobID = JobID;
            chargeTypeID = ChargeTypeID;
            stageID = StageID;
            localAccess = LocalAccess;
            dtModel = new ExpensePickerView(ChargeTypeID, jobID, stageID, localAccess);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }

        public override int Count
        {
            // Rebuild reuses the four stored filter values in constructor order.
            get { if (dtModel == null) dtModel = new ExpensePickerView(chargeTypeID, jobID, stageID, localAccess); return dtModel.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null) // otherwise re-use an existing
                view = context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);

            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = dtModel.GetTitle(position);

            return view;
        }
    }

    /// <summary>
    /// Shows a single level of an ExpensePickerView that the caller supplies and keeps sharing.
    /// There are no filter arguments to rebuild from, so the model must be non-null before the list
    /// asks for Count.
    /// </summary>
    public class ExpenseLevelPickerAdapter : BaseAdapter<string>
    {
        string[] items;
        public ExpensePickerView dtModel;
        private bool localAccess;
        Activity context;
        private int level;
        public ExpenseLevelPickerAdapter(Activity context, string[] items, int Level, ExpensePickerView DtModel, bool LocalAccess) : base()
        {
            this.context = context;
            this.items = items;
            level = Level;
            
            localAccess = LocalAccess;
            dtModel = DtModel;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }

        public override int Count
        {
            // The row count is the number of entries at this level, not the model's total Count.
            get { return dtModel.LevelCount(level); }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null) // otherwise re-use an existing
                view = context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);

            // Titles come from the same level that Count measures, so positions line up with
            // LevelCount(level).
            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = dtModel.GetLevelTitle(level, position);

            return view;
        }
    }
    /// <summary>
    /// Analysis entries for a type and numeric ID; this is the adapter myAnalysisPicker builds.
    /// Count does not rebuild the model, so it relies on the constructor having set dtModel.
    /// </summary>
    public class ExpenseAnalysisPickerAdapter : BaseAdapter<string>
    {
        string[] items;
        public ExpAnalysisPickerView dtModel;
        Activity context;

        public ExpenseAnalysisPickerAdapter(Activity context, string[] items, string type, int ID) : base()
        {
            this.context = context;
            this.items = items;
            dtModel = dtModel = new ExpAnalysisPickerView(type, ID); 
        }


        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }

        public override int Count
        {
            get {return dtModel.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null) // otherwise re-use an existing
                view = context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);

            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = dtModel.GetTitle(position);

            return view;
        }
    }
    /// <summary>
    /// Countries from a parameterless CountryPickerView.
    /// </summary>
    public class CountryPickerAdapter : BaseAdapter<string>
    {
        string[] items;
        public CountryPickerView dtModel;
        Activity context;

        public CountryPickerAdapter(Activity context, string[] items) : base()
        {
            this.context = context;
            this.items = items;
            dtModel = new CountryPickerView();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }

        public override int Count
        {
            // Recreates the CountryPickerView if dtModel has been cleared.
            get { if (dtModel == null) dtModel = new CountryPickerView(); return dtModel.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null) // otherwise re-use an existing
                view = context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);

            // Same row rendering as the other adapters, with the title taken from the country
            // model by position.
            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = dtModel.GetTitle(position);

            return view;
        }
    }
}
