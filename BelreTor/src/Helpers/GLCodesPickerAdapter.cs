/*
 * Feeds a job's GL code list to an Android list, one single-choice row per code. Row titles and
 * the row count come from a GLCodesPickerView built for the given job ID and local-access flag.
 */
using GarraLix.ViewModels;
using Android.Content;
using Android.Views;

namespace BelreTor.Helpers
{
	#pragma warning disable 0168
	#pragma warning disable 0219
	public class GLCodesPickerAdapter : Android.Widget.BaseAdapter<string>
	{
		string[] items;
		public GLCodesPickerView dtModel;
		Android.App.Activity context;
		string jobID;
		bool localAccess;
		public GLCodesPickerAdapter(Android.App.Activity context, string[] items, string JobID, bool LocalAccess)
		{
			this.context = context;
			this.items = items;
			jobID = JobID;
			localAccess = LocalAccess;
			dtModel = new GLCodesPickerView(jobID, localAccess);
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		/// <summary>
		/// Returns placeholder text by position. The row text shown to the user comes from
		/// dtModel.GetTitle in GetView.
		/// </summary>
		public override string this[int position]
		{
			get { return string.Format("This is item {0}", position); }
		}

		public override int Count
		{
			get 
			{ 
				// Rebuilds the view model from the stored job ID and flag if the public field has
				// been set to null.
				if (dtModel == null) dtModel = new GLCodesPickerView(jobID, localAccess);
				return dtModel.Count;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A recycled row only gets new text, keeping the single-choice layout it was inflated
			// with.
			View view = convertView; // re-use an existing view, if one is available
			if (view == null) // otherwise create a new one
				view = context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItemSingleChoice, null);
			view.FindViewById<Android.Widget.TextView>(Android.Resource.Id.Text1).Text = dtModel.GetTitle(position);
			return view;
		}
	}
	#pragma warning restore 0219
	#pragma warning restore 0168
}
