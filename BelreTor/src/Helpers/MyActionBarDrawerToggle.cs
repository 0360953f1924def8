using System;

using Android.App;
using Android.Support.V4.Widget;
using Android.Views;

namespace BelreTor.Helpers
{
	/// <summary>
	/// HomeView's drawer toggle: the action-bar home icon opens and closes the drawer, and the
	/// drawer's opening and closing are raised as DrawerOpened and DrawerClosed.
	/// </summary>
	public class MyActionBarDrawerToggle : Android.Support.V4.App.ActionBarDrawerToggle
	{
		public event EventHandler<ActionBarDrawerEventArgs> DrawerClosed;
		public event EventHandler<ActionBarDrawerEventArgs> DrawerOpened;

		public MyActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
			: base(activity, drawerLayout, drawerImageRes, openDrawerContentDescRes, closeDrawerContentDescRes)
		{
		}

		public override void OnDrawerClosed(View drawerView)
		{
			base.OnDrawerClosed(drawerView);
			if (DrawerClosed != null)
				DrawerClosed(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
		}

		public override void OnDrawerOpened(View drawerView)
		{
			base.OnDrawerOpened(drawerView);
			if (DrawerOpened != null)
				DrawerOpened(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
		}
	}
}
