/*
 * Shows an error screen with two text fields: a caller's message and the exception details. Both
 * are passed as intent extras that ShowErrorForm builds.
 */
using System;

using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;

namespace BelreTor
{
	[Activity (Label = "ExceptionViewActivity", MainLauncher = false, Icon = "@drawable/PELNELINIphone80")]			
	public class ExceptionViewActivity : FragmentActivity
	{
		private string message1 = "";
		private string message2 = "";
		
		protected override void OnStart() {
			base.OnStart();
			ObraVexApplication.CurrentActivity = this;
		}
		
		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			
			message1 = this.Intent.GetStringExtra("message1");
			message2 = this.Intent.GetStringExtra("message2");
			
			RequestWindowFeature(WindowFeatures.ActionBar | WindowFeatures.IndeterminateProgress | WindowFeatures.Progress);
			ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
			ActionBar.Title = "Error encountered";
			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetIcon(17170445);
			
			SetContentView (Resource.Layout.ExceptionForm);

			View messageView = FindViewById(Resource.Id.exceptionView);

			LoadErrorDetails(messageView);
		}
        /// <summary>
        /// Formats the exception as message, stack trace and inner exception, separated by blank
        /// lines. If the object is not an Exception, ex is null, the format throws, and the catch
        /// leaves the details empty.
        /// </summary>
        public static void ShowErrorForm(FragmentActivity dialog, string message, object exception) {
			string x = "";
			try {
				if (exception != null) {
					var ex = (exception as Exception);
					x = string.Format("{0}\n\n{1}\n\n{2}", ex.Message, ex.StackTrace, ex.InnerException);
				}
			}
			catch {}
			
			Intent intent = new Intent(dialog, typeof(ExceptionViewActivity));
			intent.PutExtra("message1",message); 
			intent.PutExtra("message2",x); 
			
			dialog.StartActivity(intent);
        	// The slide animation applies to the activity transition just started.
        	dialog.OverridePendingTransition(Android.Resource.Animation.SlideInLeft, Android.Resource.Animation.SlideOutRight);
		}

        public void LoadErrorDetails(View messageView) {
        	((TextView)messageView.FindViewById<EditText>(Resource.Id.errorView1)).Text = message1;
	        ((TextView)messageView.FindViewById<EditText>(Resource.Id.errorView2)).Text = message2;
	    }
        
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			bool result = base.OnCreateOptionsMenu (menu);
			
			// This menu item only shows a toast when selected. Nothing is sent.
			var sendMenuItem = menu.Add(1, 1, 1, "Send To Brightway");
			sendMenuItem.SetShowAsAction(Android.Views.ShowAsAction.WithText|ShowAsAction.Always);

			return result;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			bool result = base.OnOptionsItemSelected (item);
			
			// The Home item takes no action here; only the base result is returned.
			if (item.ItemId == 16908332){ // Home / Back
			}
			else if (item.GroupId == 1) {
				switch (item.ItemId) {
					case 1:
						Toast.MakeText(this, "Send to Brightway", ToastLength.Short).Show();
						break;
				}
			}
			
			return result;
		}
	}
}
