/*
 * Feeds the province list to an Android list, one single-choice row per province. Row titles and
 * the row count come from a ProvincePickerView.
 */
using GarraLix.ViewModels;
using Android.Content;
using Android.Views;

namespace BelreTor.Helpers
{
	#pragma warning disable 0168
	#pragma warning disable 0219
	public class ProvincePickerAdapter : Android.Widget.BaseAdapter<string>
	{
		string[] items;
		public ProvincePickerView dtModel;
		Android.App.Activity context;
		public ProvincePickerAdapter(Android.App.Activity context, string[] items)
		{
			this.context = context;
			this.items = items;
			dtModel = new ProvincePickerView();
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		/// <summary>
		/// Returns placeholder text by position. The row text shown comes from dtModel.GetTitle in
		/// GetView.
		/// </summary>
		public override string this[int position]
		{
			get { return string.Format("This is item {0}", position); }
		}

		public override int Count
		{
			get 
			{ 
				// Recreates the view model if the public field has been set to null.
				if (dtModel == null) dtModel = new ProvincePickerView();
				return dtModel.Count;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A recycled row only gets new text. New rows use the platform's single-choice list
			// item layout.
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
