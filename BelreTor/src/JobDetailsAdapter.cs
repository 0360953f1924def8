/*
 * Supplies the rows of a list of timesheet entries for one client job and charge account. The
 * JobDetailsView model is built lazily on the first Count read, from the current user's staff ID
 * and selected period plus the IDs given to the constructor. GetView then reads each row's columns
 * by name into three text views and a detail icon. Setting dtModel to null makes the next Count
 * read rebuild the model. Rows are styled from a single status number: italic above 18, red below
 * 3.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using BelreTor.Helpers;
using GarraLix.ViewModels;
using GarraLix.Services;
using Android.Support.V4.App;
using Android.Runtime;

namespace BelreTor
{
    public class JobDetailsAdapter : BaseAdapter<string> 
    {
	    string[] items;
	    /// <summary>
	    /// Public so the owner can set it to null, which makes the next Count read rebuild it for
	    /// whatever period is then selected.
	    /// </summary>
	    public JobDetailsView dtModel = null;
        public string jobName = "";

        string jobID;
        string clientName = "";
        string clientID;
        string chargeAcID;
        Android.Graphics.Color fontColour = Color.Black;
        Android.Graphics.Color fontErrorColour = Android.Graphics.Color.Rgb(255,0,0);
	    FragmentActivity context;

        /// <summary>
        /// Only stores the IDs; no data is loaded until Count is first read.
        /// </summary>
        public JobDetailsAdapter(FragmentActivity context, string[] items, string ClientName, string JobName, string ClientID, string JobID, string ChargeAcID)
            : base()
	    {
		    this.context = context;
		    this.items = items;
            jobID = JobID;
            jobName = JobName;
            clientName = ClientName;
            clientID = ClientID;
            chargeAcID = ChargeAcID;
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
                // Built from the current user's staff ID and selected start and end dates at the
                // moment of the first read, together with the stored client, job and charge
                // account IDs.
                if (dtModel == null)
                {
                    dtModel = new JobDetailsView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, clientID, jobID, chargeAcID);
                }
                return dtModel.Count; 
            }
	    }
	    public override View GetView(int position, View convertView, ViewGroup parent)
	    {
		    // A recycled row arrives with the previous row's styling, so every typeface and colour
		    // below is set on each call rather than only when the view is inflated.
		    View view = convertView;
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.JobDetailsViewItem, null);
            view.Clickable = false;

            // wipid becomes tt_Status when tt_WIPID is positive and otherwise keeps the tt_WIPID
            // value. Example: a WIPID of 0 stays 0 and turns the row red; a WIPID of 7 with status
            // 20 gives italics; status 5 leaves the row plain.
            int wipid = Convert.ToInt32(dtModel.GetColumn(position, "tt_WIPID"));
            if (wipid > 0)
            {
                wipid = Convert.ToInt32(dtModel.GetColumn(position, "tt_Status"));
            }

            TextView tt_tsday = view.FindViewById<TextView>(Resource.Id.textView1);
		    // "ddd dd" gives the abbreviated day name followed by a two-digit day of the month.
		    tt_tsday.Text = Convert.ToDateTime(dtModel.GetColumn(position, "tt_TSDay")).ToString("ddd dd");
		    tt_tsday.SetTypeface(null, TypefaceStyle.Normal);
		    tt_tsday.SetTextColor(fontColour);

            TextView txt2 = view.FindViewById<TextView>(Resource.Id.textView2);
		    txt2.Text = dtModel.GetColumn(position, "TaskDescription").ToString();
		    txt2.SetTypeface(null, TypefaceStyle.Normal);
		    txt2.SetTextColor(fontColour);

            TextView txt3 = view.FindViewById<TextView>(Resource.Id.textView3);
            // The decimal hours column is turned into display text by
            // Timesheets.DecimalHoursToString.
            txt3.Text = Timesheets.DecimalHoursToString(dtModel.GetColumn(position, "tt_units"));
            txt3.SetTypeface(null, TypefaceStyle.Normal);
            txt3.SetTextColor(fontColour);

            // Italic and red are exclusive, and values from 3 to 18 keep the normal black text set
            // above.
            if (wipid > 18)
            {
                tt_tsday.SetTypeface(null, TypefaceStyle.Italic);
                txt2.SetTypeface(null, TypefaceStyle.Italic);
                txt3.SetTypeface(null, TypefaceStyle.Italic);
            }
            else if (wipid  < 3)
            {
                tt_tsday.SetTextColor(fontErrorColour);
                txt2.SetTextColor(fontErrorColour);
                txt3.SetTextColor(fontErrorColour);
            }

            // Only an empty tt_Detail clears the icon; the layout's icon is kept in the view's Tag
            // and restored for rows with detail, so a recycled view shows the right icon.
            ImageView detailImg = view.FindViewById<ImageView>(Resource.Id.imageView1);
            if (detailImg.Tag == null)
                detailImg.Tag = detailImg.Drawable;
            if (dtModel.GetColumn(position, "tt_Detail").ToString().Length < 1)
            {
                detailImg.SetImageResource(Android.Resource.Color.Transparent);
            }
            else if (detailImg.Tag != null)
            {
                // The cached Tag is a Java object and must be cast back to a Drawable before it
                // can be shown again.
                detailImg.SetImageDrawable(detailImg.Tag.JavaCast<Android.Graphics.Drawables.Drawable>());
            }

            return view;
	    }
	}
}
