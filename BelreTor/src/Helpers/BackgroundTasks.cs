/*
 * Runs caller-supplied work on thread-pool threads, optionally behind an indeterminate progress
 * dialog, and drives the automatic timesheet sync, which a shared running flag guards. Each
 * overlay is created on the calling thread, shown on the activity's UI thread and hidden in a
 * finally block, so the dialog is taken down even when the action throws. A completion callback
 * stored in Timesheets.NotifyWhenFinished is invoked on the main thread and then cleared. The
 * sticky Android service retries receipt uploads until none remain or its count runs out, and
 * reports each failure as a toast.
 */
using System;

using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;

using GarraLix.Database;
using GarraLix.Services;
using GarraLix.ViewModels;

namespace BelreTor.Helpers
{
	/// <summary>
	/// Runs work on a background thread, optionally showing a busy message
	/// </summary>
	public class BackgroundTasks
	{
		/// <summary>
		/// Because the method is async void, the caller regains control as soon as the overlay is
		/// created and cannot await completion or catch the action's exceptions. After the action,
		/// the overlay is hidden and any pending NotifyWhenFinished callback runs.
		/// </summary>
		public static  async void LoadTaskWithNotificationWhenFinishedAsync (Activity activity, string message, Action action)
		{
			//Display an activity spinner while the call to the web service is being made.
			var busyMessage = new LoadingOverlay(activity, "", message);
			await Task.Run (() =>
			{
				try
				{
					action ();
				}
				finally
				{
					// Hide is posted to the main thread, and nulling busyMessage afterwards makes
					// a second pass through this lambda a no-op.
					UIHelpers.EnsureInvokedOnMainThread (() =>
					{
						if (busyMessage != null)
						{
							busyMessage.Hide ();
							busyMessage = null;
						}
					});

					// The callback is invoked and cleared inside the same main-thread lambda, so
					// each stored callback fires once and later tasks don't repeat it.
					if (Timesheets.NotifyWhenFinished != null)
					{
						UIHelpers.EnsureInvokedOnMainThread (() =>
						{
							Timesheets.NotifyWhenFinished ();
							Timesheets.NotifyWhenFinished = null;
						});
					}
				}
			});
		}

		/// <summary>
		/// Same overlay lifecycle as LoadTaskWithNotificationWhenFinishedAsync, but
		/// NotifyWhenFinished is left untouched.
		/// </summary>
		public static async void LoadTaskWithMessageAsync (Activity activity, string message, Action action)
		{
			//Display an activity spinner while the call to the web service is being made.
			var busyMessage = new LoadingOverlay (activity, "", message);
			await Task.Run (() =>
			{
				try
				{
					action ();
				}
				finally
				{
					UIHelpers.EnsureInvokedOnMainThread (() =>
					{
						if (busyMessage != null)
						{
							busyMessage.Hide ();
							busyMessage = null;
						}
					});
				}
			});
		}

		/// <summary>
		/// Runs the action on the thread pool with no overlay and no completion callback; callers
		/// cannot await it.
		/// </summary>
		public static async void LoadTaskAsync (Action action)
		{
			await Task.Run (() =>
			{
				action ();
			});
		}


		static int taskID;

		/// <summary>
		/// BackgroundSyncIsRunning is set before the work starts and cleared only at the end on the
		/// main thread, so a call made while a sync is in progress returns at once. During the run
		/// BackgoundSync is AutomaticSync, and the finally block puts it back to ManualSync.
		/// </summary>
		public static async void LoadTimesheetsAsync ()
		{
			if (Timesheets.BackgroundSyncIsRunning)
			{
				return;
			}

			Timesheets.BackgroundSyncIsRunning = true;

			await Task.Run (() =>
			{
				try
				{
					Timesheets.BackgoundSync = Timesheets.BackgroundSyncType.AutomaticSync;

					// taskid stays -1 if there is no current user or if reading the selection
					// throws; only a positive id, e.g. 7, is written back after Timesheets is
					// constructed.
					int taskid = -1;
					try
					{
						if (Timesheets.CurrentUser != null)
						{
							taskid = Timesheets.CurrentUser.SelectedTimesheet;
						}
					}
					catch
					{
						taskid = -1;
					}


					// Timesheets is constructed between reading the user's selected timesheet and
					// re-applying it, so the selection read before construction is put back
					// afterwards.
					Timesheets androidControl = new Timesheets ();

					if (taskid > 0)
					{
						Timesheets.CurrentUser.SelectedTimesheet = taskid;
					}
				}
				catch (Exception ex)
				{
				}
				finally
				{
					Timesheets.BackgoundSync = Timesheets.BackgroundSyncType.ManualSync;

					if (Timesheets.NotifyWhenFinished != null)
					{
						UIHelpers.EnsureInvokedOnMainThread (() =>
						{
							Timesheets.NotifyWhenFinished ();
							Timesheets.NotifyWhenFinished = null;
						});
					}

					// The running flag is cleared last, on the main thread, after the completion
					// callback has been queued.
					UIHelpers.EnsureInvokedOnMainThread (() =>
					{
						Console.WriteLine ("Task in background has completed");

						Timesheets.BackgroundSyncIsRunning = false;
					});
				}
			});
		}

		/// <summary>
		/// Returns before the sync finishes, because LoadTimesheetsAsync is async void.
		/// </summary>
		public static void LoadTimesheetsInBackground()
		{
			LoadTimesheetsAsync();
		}
	}

	/// <summary>
	/// For long task background updating
	/// </summary>
	public class LoadingOverlay
	{
		ProgressDialog activitySpinner;
		Activity currentActivity;
		string loadingTitle = "";
		string loadingMessage = "Loading Data...";

		/// <summary>
		/// An empty title or message keeps the default (no title, or "Loading Data..."); a null one
		/// throws, because Length is read directly. The dialog shows an indeterminate spinner and
		/// does not close on an outside touch, and Show is posted to the activity's UI thread so
		/// the constructor can run on any thread.
		/// </summary>
		public LoadingOverlay (Activity activity, string title, string message)
		{
			currentActivity = activity;

			if (message.Length > 0)
				loadingMessage = message;

			if (title.Length > 0)
				loadingTitle = title;

			//Init Dialog window

			activitySpinner = new Android.App.ProgressDialog (activity);
			activitySpinner.SetTitle (loadingTitle);
			activitySpinner.SetMessage (loadingMessage);
			activitySpinner.SetCanceledOnTouchOutside (false);
			activitySpinner.Indeterminate =  true;
			currentActivity.RunOnUiThread (() => activitySpinner.Show ());
		}

		// hide the progress window (pretty standard)
		public void Hide ()
		{
			// Dismiss is posted to the UI thread, and any exception it raises is discarded.
			currentActivity.RunOnUiThread(() =>
			{
				try
				{
					activitySpinner.Dismiss ();
				}
				catch (Exception ex)
				{
				}
			});
		}
	}

	/// <summary>
	/// Started by ObraVexApplication.StartExpensesUpload; OnDestroy resets that class's
	/// receiptUploadService to 0 so another upload can be started.
	/// </summary>
	[Service]
	public class SyncExpensesInBackground : Service
	{
		const string logTag = "SyncExpensesInBackground";

		/// <summary>
		/// volatile because it is written in OnStartCommand and OnDestroy and read on the upload
		/// task's thread.
		/// </summary>
		volatile bool isRunning;

		public SyncExpensesInBackground()
		{
		}

		public override void OnCreate()
		{
			base.OnCreate();
		}

		/// <summary>
		/// Returns Sticky, so Android may recreate the service after killing it; the upload runs in
		/// a thread-pool task, so this method returns at once.
		/// </summary>
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			isRunning = true;

			Toast.MakeText(this, "Uploading Receipt Files", ToastLength.Long).Show();

			Task.Run (() =>
			{
				// With countdown at 10 and a post-decrement test, the body runs at most 11 times:
				// once, then again while the values 10 down to 1 pass the check. It stops sooner
				// as soon as HasReceiptsToUpload is false.
				int countdown = 10;

				do
				{
					try
					{
						ExpNewEntryView.SaveReceiptToServer ();
						if (isRunning)
						{
							StopSelf();
						}
					}
					catch (Exception ex)
					{
						// A failed attempt is reported as a toast on the main thread, and the loop
						// goes on to the next attempt.
						UIHelpers.EnsureInvokedOnMainThread (() =>
						{
							Toast.MakeText (this, string.Format ("Receipt Upload Error: {0}\n\n{1}",  ex.Message, ex.ToString()), ToastLength.Long).Show ();
						});
					}

					if (!ExpNewEntryView.HasReceiptsToUpload)
					{
						break;
					}
				}
				while (countdown-- > 0);
			});

			return StartCommandResult.Sticky;
		}

		public override Android.OS.IBinder OnBind(Intent intent)
		{
			return null;
		}

		/// <summary>
		/// Resets receiptUploadService to 0 so StartExpensesUpload can start the service again,
		/// then tells the user whether receipts are still waiting.
		/// </summary>
		public override void OnDestroy()
		{
			isRunning = false;
			ObraVexApplication.receiptUploadService = 0;

			if (ExpNewEntryView.HasReceiptsToUpload)
			{
				Toast.MakeText(this, "O/S Receipt Files Will Be Sent With Next Upload", ToastLength.Long).Show();
			}
			else
			{
				Toast.MakeText(this, "Completed Uploading Receipt Files", ToastLength.Long).Show();
			}

			base.OnDestroy();
		}
	}
}
