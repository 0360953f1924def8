using System;
using System.Linq;

using Android.Content;
using Android.Support.V4.App;
using Android.Widget;
using Android.OS;

namespace BelreTor
{
    /// <summary>
    /// Sample click counter; it has no Activity attribute here and is not connected to the
    /// timesheet screens.
    /// </summary>
    public class MainActivity : FragmentActivity
    {
        int count = 1;

        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.Main);

            // Get our button from the layout resource,
            // and attach an event to it
            Button button = FindViewById<Button>(Resource.Id.myButton);
                
            button.Click += (object sender, EventArgs e) => 
            {
                // count++ shows the value before it increments: 1 on the first click.
                button.Text = string.Format("{0} clicks!", count++);
            };
        }
    }
}
