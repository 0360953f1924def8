/*
 * Binds the rows of an expense list to the listview_exp_details layout. Each row's fields come
 * from an ExpDetailsView model, which Count builds on first use from the current user's selected
 * timesheet dates and the client, job and charge account IDs given to the constructor. GetView
 * uses dtModel without creating it, so Count must have been read first. For each row GetView sets
 * the tick icon from expenseSubmitApprove and submitType. It then derives a numeric access status
 * from the row's WIP columns, which picks underlined, italic or red text. A section header bar
 * shows only on the first row of each section, and the row height changes to match.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Graphics;
using Android.Content;
using Android.Support.V4.App;

using GarraLix.ViewModels;
using GarraLix.Services;

namespace BelreTor
{
    public class ExpDetailsAdapter : BaseAdapter<string>
    {
        string[] items;
        public ExpDetailsView dtModel;
        public string jobName = "";
        string jobID, clientName = "";
        string clientID, chargeAcID;
        /// <summary>
        /// Supplies the LayoutInflater that GetView uses when no recycled view is passed in.
        /// </summary>
        FragmentActivity context;
        /// <summary>
        /// Selects the tick mode in GetView: 0, 1 or 2. Any other value leaves both tick images as
        /// they were inflated or last recycled.
        /// </summary>
        int expenseSubmitApprove;
        /// <summary>
        /// Only read in mode 1. A value of 2 hides the submit tick, 0 ticks rows that are
        /// submitted, and any other value ticks rows that are not submitted.
        /// </summary>
        public int submitType;
        /// <summary>
        /// maxHeight is the row height when the header bar shows; detailHeight is that height minus
        /// the header strip.
        /// </summary>
        int maxHeight, detailHeight;
        Color fontColour = Color.Black, fontErrorColour = Color.Rgb(255, 0, 0);
        /// <summary>
        /// A value of -1 means the heights have not yet been measured.
        /// </summary>
        int stageHeight = -1;

        public ExpDetailsAdapter(FragmentActivity context, string[] items, string ClientName, string JobName, string ClientID, string JobID, string ChargeAcID, int submitApprove, int SubmitType)
            : base()
        {
            this.context = context;
            this.items = items;
            this.jobID = JobID;
            this.jobName = JobName;
            this.clientName = ClientName;
            this.clientID = ClientID;
            this.chargeAcID = ChargeAcID;
            this.expenseSubmitApprove = submitApprove;
            this.submitType = SubmitType;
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
            get {
                // The model is built once and cached. Later reads return the same count even if
                // the current user's dates change, unless dtModel, which is public, is set back to
                // null.
                if (dtModel == null) dtModel = new ExpDetailsView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, this.clientID, this.jobID, this.chargeAcID, this.expenseSubmitApprove, this.submitType);
                return dtModel.Count;
           }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView; // re-use an existing view, if one is available
            if (view == null) // otherwise create a new one
                view = context.LayoutInflater.Inflate(Resource.Layout.listview_exp_details, null);
            view.Clickable = false;
            // Heights are read once from the layout parameters of the first view bound and shared
            // by every later row. For example, a header strip of 30 and a main layout of 100 give
            // detailHeight 70.
            if (stageHeight == -1)
            {
                var linearLayout1 = view.FindViewById<LinearLayout>(Resource.Id.ExpDetailsMenu);
                stageHeight = linearLayout1.LayoutParameters.Height;
                linearLayout1 = view.FindViewById<LinearLayout>(Resource.Id.ExpDetailsMain);
                maxHeight = linearLayout1.LayoutParameters.Height;
                detailHeight = maxHeight - stageHeight;
            }
            switch (expenseSubmitApprove)
            {
                // Here Menu2 is shown and Menu1 is hidden, and neither image is changed.
                case 0: // not submittable or approvable
                    view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu1).Visibility = ViewStates.Gone; // submit tick
                    view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu2).Visibility = ViewStates.Visible; // approval tick
                    break;
                case 1: // submittable
                    if(submitType == 2) {
                        view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu1).Visibility = ViewStates.Gone; // submit tick
                    } else {
                        view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu1).Visibility = ViewStates.Visible; // submit tick
                        if (submitType == 0)
                        {
                            // With submitType 0 the tick follows Submitted directly; the else
                            // branch inverts it for the other submit types.
                            if (dtModel.Submitted(position))
                                view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu1).SetImageResource(Resource.Drawable.tick);
                            else
                                view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu1).SetImageResource(Resource.Drawable.no_tick);
                        }
                        else
                        {
                            if (!dtModel.Submitted(position))
                                view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu1).SetImageResource(Resource.Drawable.tick);
                            else
                                view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu1).SetImageResource(Resource.Drawable.no_tick);
                        }
                    }
                    view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu2).Visibility = ViewStates.Gone; // approval tick
                    break;
                case 2: // approvable
                    // The approval state is drawn on the Menu1 image, while Menu2 stays hidden.
                    view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu1).Visibility = ViewStates.Visible; // submit tick
                    if (dtModel.Approved(position))
                        view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu1).SetImageResource(Resource.Drawable.tick);
                    else
                        view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu1).SetImageResource(Resource.Drawable.no_tick);
                    view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu2).Visibility = ViewStates.Gone; // approval tick
                    break;
            }
			// A WIP ID of 0 or less is kept as the status itself, so it falls into the red branch
			// below unless it is overridden. A positive ID uses tt_Status instead, lowered to 2
			// when it is 3 or more and the row is marked modified offline. For example, status 4
			// modified offline gives 2 and red text, while status 20 unmodified gives italic text.
			var accessStatus = Convert.ToInt32(dtModel.GetColumn(position,"tt_WIPID"));
			if (accessStatus > 0) {
				accessStatus = Convert.ToInt32(dtModel.GetColumn(position,"tt_Status"));
				if (accessStatus >= 3 && Convert.ToInt32(dtModel.GetColumn(position,"tt_ModifiedOffline")) != 0)
					accessStatus = 2;
			}
            // Skipped in mode 2. Any exception from the column conversions or the CurrentUser
            // calls is swallowed, so the status from above stands.
            if (expenseSubmitApprove < 2)
            {
                try
                {
                    if(accessStatus != 19 && Timesheets.CurrentUser.CanadianExpensesStyle > 0)
                    {
                        // In mode 1, a row whose WIP status ID differs from
                        // CanadianApprovalStatus(1) and is not submittable becomes 21, which is
                        // underlined. Otherwise a positive rejection ID forces 2, which is red.
                        // Rows already at 19 are left alone.
                        if (Convert.ToInt32(dtModel.GetColumn(position, "tt_WIPStatusID"))!=Timesheets.CurrentUser.CanadianApprovalStatus(1) && !Timesheets.CurrentUser.CanadianExpenseIsSubmittable(Convert.ToInt32(dtModel.GetColumn(position,"tt_WIPStatusID"))) && expenseSubmitApprove == 1)
                            accessStatus = 21;
                        else if (Convert.ToInt32(dtModel.GetColumn(position, "tt_WIPRejectionID")) > 0)
                            accessStatus = 2;
                    }
                } catch { }
            }
			// Every styled property is reset on each bind because a recycled view may carry
			// another row's styling.
			var tvw1 = view.FindViewById<TextView>(Resource.Id.ExpEntryListTopBar);
            tvw1.Text = dtModel.SectionTitles[dtModel.SectionForRow(position)].ToUpper();
            tvw1.SetTypeface(null, TypefaceStyle.Normal);
            tvw1.SetTextColor(fontColour);
            tvw1.SetBackgroundColor(Color.LightGray);
            // The header shows only when this row starts a new section, that is, on row 0 or when
            // its section differs from the previous row's.
            if (position == 0 || (position > 0 && dtModel.SectionForRow(position) != dtModel.SectionForRow(position - 1)))
            {
                tvw1.Visibility = ViewStates.Visible;
                var linearLayout = view.FindViewById<LinearLayout>(Resource.Id.ExpDetailsMenu);
                // The strip is restored to its full height because a recycled view may have had it
                // collapsed to 0.
                linearLayout.LayoutParameters.Height = stageHeight;
                // If the view already has layout parameters, only their height is changed; new
                // parameters are created only when none exist.
                var param = view.LayoutParameters;
                if (param == null)
                {
                    param = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, maxHeight);
                    // On API 21 and above plain ViewGroup.LayoutParams are assigned. Older
                    // versions get AbsListView.LayoutParams, and a failure there is ignored,
                    // leaving the height unchanged.
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                        view.LayoutParameters = param;
                    else
                    {
                        try
                        {
                            var newParam = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, maxHeight);
                            view.LayoutParameters = newParam;
                            view.RequestLayout();
                        }
                        catch { }
                    }
                }
                else
                    param.Height = maxHeight;
            }
            else
            {
                try
                {
                    // Rows that continue a section hide the header and collapse the strip to 0, so
                    // the row is detailHeight tall.
                    tvw1.Visibility = ViewStates.Gone;
                    var linearLayout = view.FindViewById<LinearLayout>(Resource.Id.ExpDetailsMenu);
                    linearLayout.LayoutParameters.Height = 0;
                    var param = view.LayoutParameters;
                    if (param == null)
                    {
                        param = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, detailHeight);
                        if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                            view.LayoutParameters = param;
						else
						{
							try {
							var newParam=new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent,detailHeight);
							view.LayoutParameters = newParam;
							view.RequestLayout();
							} catch{}
						}
                    }
                    else
                        param.Height = detailHeight;
                }
                catch (Exception) {
                }
            }
			// The day and month both come from tt_PostingDate; Convert.ToDateTime throws if the
			// column cannot be converted, and nothing here catches it.
			var sideBarDay=view.FindViewById<TextView>(Resource.Id.ExpEntryDate); 
			sideBarDay.Text = Convert.ToDateTime(dtModel.GetColumn(position,"tt_PostingDate")).Day.ToString();
            sideBarDay.SetTypeface(null, TypefaceStyle.Normal);
            sideBarDay.SetTextColor(fontColour);
            // The underline bit is masked off so that only the status branch below can add it
            // back.
            sideBarDay.PaintFlags &= ~PaintFlags.UnderlineText;
			var sideBarMonth=view.FindViewById<TextView>(Resource.Id.ExpEntryMonth);
			sideBarMonth.Text = Convert.ToDateTime(dtModel.GetColumn(position,"tt_PostingDate")).ToString("MMM");
            sideBarMonth.SetTypeface(null, TypefaceStyle.Normal);
            sideBarMonth.SetTextColor(fontColour);
            sideBarMonth.PaintFlags &= ~PaintFlags.UnderlineText;
			var exType=view.FindViewById<TextView>(Resource.Id.ExpEntryListEntryType);
			exType.Text = dtModel.GetColumn(position,"ExpenseDesc").ToString();
            exType.SetTypeface(null, TypefaceStyle.Normal);
            exType.SetTextColor(fontColour);
            exType.PaintFlags &= ~PaintFlags.UnderlineText;
			var exValue=view.FindViewById<TextView>(Resource.Id.ExpEntryListValue);
			// The value shown comes from GetTotallingColumn, passed through DecimalHoursToString
			// with an empty second argument and 3.
			exValue.Text = Timesheets.DecimalHoursToString(dtModel.GetTotallingColumn(position),"",3);
            exValue.SetTypeface(null, TypefaceStyle.Normal);
            exValue.SetTextColor(fontColour);
            exValue.PaintFlags &= ~PaintFlags.UnderlineText;
			var exDetails=view.FindViewById<TextView>(Resource.Id.ExpEntryListDetails);
			exDetails.Text = dtModel.GetColumn(position,"tt_Detail").ToString();
            exDetails.SetTypeface(null, TypefaceStyle.Normal);
            exDetails.SetTextColor(fontColour);
            exDetails.PaintFlags &= ~PaintFlags.UnderlineText;
			// Statuses above 18 are drawn underlined when equal to 21 and italic otherwise.
			// Statuses below 3 are drawn in red. Statuses from 3 to 18 keep the plain black style
			// set above.
			if (accessStatus > 18) {
				if (accessStatus == 21)
				{
					// The underline flag is combined with the existing PaintFlags here, and it is
					// cleared on every bind above, so a recycled view does not keep it.
					sideBarDay.PaintFlags |= PaintFlags.UnderlineText;
					sideBarMonth.PaintFlags |= PaintFlags.UnderlineText;
    				exDetails.PaintFlags |= PaintFlags.UnderlineText;
					exType.PaintFlags |= PaintFlags.UnderlineText;
					exValue.PaintFlags |= PaintFlags.UnderlineText;
				}
				else
				{
					sideBarDay.SetTypeface(null, TypefaceStyle.Italic);
					sideBarMonth.SetTypeface(null, TypefaceStyle.Italic);
    				exDetails.SetTypeface(null, TypefaceStyle.Italic);
					exType.SetTypeface(null, TypefaceStyle.Italic);
					exValue.SetTypeface(null, TypefaceStyle.Italic);
				}
			}
			else if (accessStatus < 3) {
				sideBarDay.SetTextColor (fontErrorColour);
				sideBarMonth.SetTextColor (fontErrorColour);
    			exDetails.SetTextColor (fontErrorColour);
				exType.SetTextColor (fontErrorColour);
				exValue.SetTextColor (fontErrorColour);
			}
			// An empty ReceiptFile string clears the attachment icon to transparent; any non-empty
			// value shows the attach2 drawable.
			if (dtModel.GetColumn(position,"ReceiptFile").ToString().Length < 1)
				view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu3).SetImageResource(Android.Resource.Color.Transparent);
			else
				view.FindViewById<ImageView>(Resource.Id.ExpEntryListMenu3).SetImageResource(Resource.Drawable.attach2);
            return view;
        }
    }
}
