/*
 * Supplies one row per job for the job totals list. Its JobTotalView model is built lazily on the
 * first Count read, from the current user's staff ID and selected period. GetView fills the client
 * name, job name and hours from named columns of that row. A row whose job and charge account have
 * errors is shown in red; otherwise an approved one is shown in italics.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using BelreTor.Helpers;
using GarraLix.ViewModels;
using GarraLix.Services;
using Android.Support.V4.App;

namespace BelreTor
{
    public class JobTotalAdapter : BaseAdapter<string>
	{
	    string[] items;
	    /// <summary>
	    /// Public so JobTotalViewActivity can clear it to force a rebuild, and read totals, button
	    /// status and row columns from it.
	    /// </summary>
	    public JobTotalView dtModel = null;

        Android.Graphics.Color fontColour = Color.Black;
        Android.Graphics.Color fontErrorColour = Android.Graphics.Color.Rgb(255,0,0);
	   FragmentActivity context;
	    public JobTotalAdapter(FragmentActivity context, string[] items)
            : base()
	    {
		    this.context = context;
		    this.items = items;
	    }
	    public override long GetItemId(int position)
	    {
		    return position;
	    }
	    public override string this[int position]
	    {
		    get { return String.Format("This is item {0}", position); }
	    }
	    public override int Count
	    {
            get 
            {
                // Built on first read from the currently selected period, so clearing dtModel and
                // reading Count again reloads the rows for a new period.
                if (dtModel == null)
                {
                    dtModel = new JobTotalView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate);
                }
                return dtModel.Count; 
            }
	    }
	    public override View GetView(int position, View convertView, ViewGroup parent)
	    {
		    // Views are recycled, so each row's typeface and colour are reset to normal black
		    // below before any error or approval styling is applied.
		    View view = convertView;
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.JobTotalsViewItem, null);
            // The error count is looked up for the row's job and charge account pair on every
            // bind.
            int JobErrors = dtModel.JobErrorCount(dtModel.GetColumn(position, "tt_jobID"), dtModel.GetColumn(position, "tt_ChargeAcID"));

            TextView txt1 = view.FindViewById<TextView>(Resource.Id.textView1);
            // The client name is shown upper-cased; the job name is shown as stored.
            txt1.Text = dtModel.GetColumn(position, "cl_ClientName").ToString().ToUpper();
		    txt1.SetTypeface(null, TypefaceStyle.Normal);
		    txt1.SetTextColor(fontColour);

            TextView txt2 = view.FindViewById<TextView>(Resource.Id.textView2);
            txt2.Text = dtModel.GetColumn(position, "job_JobName").ToString();
            txt2.SetTypeface(null, TypefaceStyle.Normal);
            txt2.SetTextColor(fontColour);

            TextView txt3 = view.FindViewById<TextView>(Resource.Id.textView3);
            txt3.Text = Timesheets.DecimalHoursToString(dtModel.GetColumn(position, "tt_units"));
            txt3.SetTypeface(null, TypefaceStyle.Normal);
            txt3.SetTextColor(fontColour);

            // Errors take precedence: a row with errors is never italicised, even when
            // JobApproveStatus is true for it.
            if (JobErrors > 0)
            {
                txt1.SetTextColor(fontErrorColour);
                txt2.SetTextColor(fontErrorColour);
                txt3.SetTextColor(fontErrorColour);
            }
            else if (dtModel.JobApproveStatus(dtModel.GetColumn(position, "tt_jobID"), dtModel.GetColumn(position, "tt_ChargeAcID")))
            {
                txt1.SetTypeface(null, TypefaceStyle.Italic);
                txt2.SetTypeface(null, TypefaceStyle.Italic);
                txt3.SetTypeface(null, TypefaceStyle.Italic);
            }
            

            return view;
	    }
	}
}
