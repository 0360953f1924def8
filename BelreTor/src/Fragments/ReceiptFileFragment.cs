/*
 * Gets a receipt file for an expense entry in one of three ways: taking a photo, picking any file
 * through a chooser, or opening the file already attached. It then passes that file to an external
 * viewer. The constructor's function string picks the path in ProcessRequestedFunction, which runs
 * right after view creation before Android N and after the permission result from N on. A picked
 * item is copied locally by GetPathToSelection and encrypted into a new receipt file when it lies
 * outside Timesheets.ExpensesFolder. It is then checked against the user's extension exclusions,
 * recorded on the view model and shown. OpenFile decrypts into the cache directory and starts a
 * view intent, and the fileHasBeenDisplayed and allowFinish flags make the fragment back out once
 * the user returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Java.IO;
using GarraLix.Services;
using GarraLix.ViewModels;
using File = Java.IO.File;
using Uri = Android.Net.Uri;

namespace BelreTor.Fragments{
    public class ReceiptFileFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Static, so the most recent chosen or generated path is shared by every instance of the
        /// fragment; TakeAPicture, OnActivityResult and the "showapicture" branch each overwrite
        /// it.
        /// </summary>
        private static string pictureFilename = "";

        /// <summary>
        /// Request codes that OnActivityResult uses to tell a camera result (TakePictureId) from a
        /// chooser result (PickImageId).
        /// </summary>
        private static int TakePictureId = 1000;
        private static int PickImageId = 1001;
        private static int ShowPictureId = 1002;

        /// <summary>
        /// Action bar settings captured in OnCreate, before OnCreateOptionsMenu replaces the bar
        /// with a custom view, and written back in OnDetach.
        /// </summary>
        private ActionBarDisplayOptions   savedDisplayOptions;
        private string                    savedActionTitle;
        private string                    savedActionSubtitle;
        /// <summary>
        /// Holds the custom view's back label, whose click runs the activity's normal back
        /// handling.
        /// </summary>
        private TextView                  miBackButton;
        private TextView                  miRightButton;

        /// <summary>
        /// Compared in lower case against "takeapicture", "selectapicture" and "showapicture" in
        /// ProcessRequestedFunction; any other value makes the fragment do nothing beyond showing
        /// its layout.
        /// </summary>
        private String                    function = "";
        private ExpNewEntryView           dtModel;

        /// <summary>
        /// Static so the camera result handler can reach the file chosen in TakeAPicture;
        /// NewPictureFile is the camera's output target and later the file announced to the media
        /// scanner.
        /// </summary>
        public static Java.IO.File        NewPicturesFolder;
        public static Java.IO.File        NewPictureFile;

        private int                       actionCode;
        /// <summary>
        /// Set when a pick or capture is canceled, or when the fragment resumes after a file was
        /// shown; OnStart then leaves through OnBackPressed.
        /// </summary>
        private bool                      allowFinish;

        /// <summary>
        /// Set by ShowFile; OnResume turns it into allowFinish so that coming back from the
        /// external viewer closes this fragment.
        /// </summary>
        private bool                      fileHasBeenDisplayed;

        /// <summary>
        /// Function chooses the action run once the view exists and permissions allow it; dataModel
        /// receives the chosen receipt name and pending path and supplies the name for viewing.
        /// </summary>
        public ReceiptFileFragment(string Function, ExpNewEntryView dataModel)
        {
            function = Function;
            dtModel = dataModel;
        }

        /// <summary>
        /// Called when the activity is first created.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Retaining the instance keeps function and dtModel across activity recreation, since
            // the only constructor takes them as arguments.
            RetainInstance = true;
            // Captured before the custom action bar is installed so OnDetach can restore them;
            // savedActionTitle also becomes the back label's text.
            savedDisplayOptions = Activity.ActionBar.DisplayOptions;
            savedActionTitle = Activity.ActionBar.Title;
            savedActionSubtitle = Activity.ActionBar.Subtitle;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            var actionBar = Activity.ActionBar;
            // Because the mask equals the options, only the custom-view and home bits are switched
            // on; other display bits keep their current values.
            actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome, ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome);
            actionBar.SetCustomView(Resource.Layout.actionbar_titlepick);

            miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.actionbarBackTitle);
            miBackButton.Text = savedActionTitle;
            miBackButton.Click += (c, e) => { Activity.OnBackPressed(); };

            var title = actionBar.CustomView.FindViewById<TextView>(Resource.Id.actionbarRightTitle);
            title.Text = "View Attachment";

            // Removes any items already present in the menu; this fragment adds none of its own,
            // so the custom view is its only control.
            menu.Clear();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The base result is kept unless the home item is handled here; the group 1 and
            // default branches only show a message and return that base value.
            bool result = base.OnOptionsItemSelected(item);

            if (item.ItemId == Android.Resource.Id.Home)
            {
                Activity.OnBackPressed();
                result = true;
            }
            else
            {
                switch (item.GroupId)
                {
                    case 1:
                        switch (item.ItemId)
                        {
                            case 1:
                                PELNELINGlobal.InfoMessage("Add selected");
                                break;
                        }
                        break;
                    default:
                        PELNELINGlobal.InfoMessage(string.Format("Something else selected ({0})", item.ItemId.ToString()));
                        break;
                }
            }
            return result;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            // Restores the options, title and subtitle saved in OnCreate, then
            // ObraVexApplication.CleanupTempFiles runs, which covers the decrypted copy OpenFile
            // registered in deleteThisFileWhenDetached.
            Activity.ActionBar.DisplayOptions = savedDisplayOptions;
            Activity.ActionBar.Title = savedActionTitle;
            Activity.ActionBar.Subtitle = savedActionSubtitle;
            ObraVexApplication.CleanupTempFiles();
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Set on every resume so OnCreateOptionsMenu runs and installs the custom action bar
            // view.
            HasOptionsMenu = true;

            // Resuming after ShowFile means the viewer was launched, so the fragment is marked to
            // close on its next start.
            if (fileHasBeenDisplayed)
            {
                allowFinish = true;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // OnStart runs before OnResume, so a flag set in OnResume acts on the following start.
            // For example, ShowFile launches the viewer, OnResume sets allowFinish, and when the
            // user returns OnStart backs out.
            if (allowFinish)
                Activity.OnBackPressed();
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // 0 lets the flow continue, 1 marks a failed encrypted copy, 2 marks an excluded
            // extension; only 0 leads to ShowFile.
            int fileCheck = 0;

            // Only a successful chooser result with data is handled here; a pick with null data
            // and an OK result matches no branch and leaves the fragment open.
            if ((requestCode == PickImageId) && (resultCode == Convert.ToInt32(Android.App.Result.Ok)) && (data != null))
            {
                try
                {
                    // GetPathToSelection normally returns a fresh local copy written through the
                    // content resolver, falling back to a MediaStore path lookup when no copy was
                    // made.
                    pictureFilename = GetPathToSelection(data.Data);
                    // A file outside Timesheets.ExpensesFolder is encrypted into a newly named
                    // receipt file; whether that worked is judged only by the new file existing
                    // afterwards.
                    if (Path.GetDirectoryName(pictureFilename) != Timesheets.ExpensesFolder)
                    {
                        string newFilename = Timesheets.GetReceiptImageFilename();
                        Timesheets.EncryptFile(pictureFilename, newFilename);
                        if (!System.IO.File.Exists(newFilename))
                        {
                            fileCheck = 1;
                            PELNELINGlobal.InfoMessage(string.Format("Error copying selected file.", Array.Empty<object>()));
                        }
                        else
                            pictureFilename = newFilename;
                    }
                    if (fileCheck == 0)
                    {
                        // An excluded extension shows a message and backs out, and nothing is
                        // written to the model.
                        if (Timesheets.CurrentUser.ExcludeFileExtension(0, pictureFilename))
                        {
                            fileCheck = 2;
                            PELNELINGlobal.InfoMessage(string.Format("This type of file cannot be used as a receipt - it has been excluded.", Array.Empty<object>()));
                            Activity.OnBackPressed();
                        }
                        else
                        {
                            // The model keeps only the file name, which the "showapicture" branch
                            // later combines with Timesheets.ExpensesFolder; PendingReceiptUpdate
                            // keeps the full path.
                            dtModel.EXP.ReceiptFile = Path.GetFileName(pictureFilename);
                            dtModel.PendingReceiptUpdate = pictureFilename;
                            ShowFile(pictureFilename);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the pick path is reported with its message, and the
                    // fragment stays open.
                    PELNELINGlobal.InfoMessage("Selection Has Not Been Accepted.\n\nAdditional Information\n\n" + ex.Message);
                }

            }
            else if ((requestCode == TakePictureId) && (resultCode == Convert.ToInt32(Android.App.Result.Ok)))
            {
                // The broadcast asks the media scanner to index the new photo. SelectAPicture then
                // opens the chooser, so a captured image passes through the same copy, encrypt and
                // exclusion steps as any picked file.
                Intent mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                Android.Net.Uri contentUri = Android.Net.Uri.FromFile(NewPictureFile);
                mediaScanIntent.SetData(contentUri);
                Activity.SendBroadcast(mediaScanIntent);

                SelectAPicture();
            }
            else if (resultCode == Convert.ToInt32(Android.App.Result.Canceled))
            {
                // A canceled result from either request marks the fragment to back out on its next
                // start.
                allowFinish = true;
            }
            System.GC.Collect();
        }

        private bool IsThereAnAppToTakePictures()
        {
            return true; ;
        }

        private void CreateDirectoryForPictures()
        {
            // The receipt photo folder sits under the public Pictures directory; Mkdirs also
            // creates missing parent folders.
            NewPicturesFolder = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "ExpenseReceipts");
            if (!NewPicturesFolder.Exists())
            {
                NewPicturesFolder.Mkdirs();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The inflated layout stays on screen while the requested action runs in other apps.
            View view = inflater.Inflate(Resource.Layout.progressbutton, null);

            // From Android N on, the three permissions are requested and ProcessRequestedFunction
            // runs from OnRequestPermissionsResult; earlier versions run it at once.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
            {
                string[] permissions = { Android.Manifest.Permission.Camera, Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage };
                RequestPermissions(permissions, 1);
            }
            else
                ProcessRequestedFunction();
            return view;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // All three permissions are checked again through ContextCompat instead of reading
            // grantResults, so grants from an earlier session also count; if any one is missing, a
            // toast is shown and the fragment backs out.
            if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted
                && Android.Support.V4.Content.ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted
                && Android.Support.V4.Content.ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted)
            {
                //call the method that needs the permission
                ProcessRequestedFunction();
                return;
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                //permission denied
                Android.Widget.Toast.MakeText(Activity, "Permissions denied", Android.Widget.ToastLength.Short).Show();
                //go back
                Activity.OnBackPressed();
            }
        }

        private void ProcessRequestedFunction()
        {
            switch (function.ToLower())
            {
                case "takeapicture":
                    if (IsThereAnAppToTakePictures())
                        TakeAPicture();
                    break;
                case "selectapicture":
                    SelectAPicture();
                    break;
                case "showapicture":
                    // The path is built before the loading check, so pictureFilename changes even
                    // when the fragment then backs out.
                    pictureFilename = Path.Combine(Timesheets.ExpensesFolder, dtModel.EXP.ReceiptFile);
                    // While dtModel.LoadingReceipt is true nothing is opened; the user gets a
                    // toast and the fragment leaves.
                    if (dtModel.LoadingReceipt)
                    {
                        Toast.MakeText(Activity, "Receipt is still loading", ToastLength.Short).Show();
                        Activity.OnBackPressed();
                        return;
                    }
                    ShowFile(pictureFilename);
                    break;
            }
        }

        /// <summary>
        /// Sends the same three-permission request as OnCreateView with request code 1, and only on
        /// Android N and later.
        /// </summary>
        private void RequestRequiredPermissions()
        {
            string[] permissions = { Android.Manifest.Permission.Camera, Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage };
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
            {
                RequestPermissions(permissions, 1);
            }
        }

        private void TakeAPicture()
        {
            // The folder must exist before the camera app writes into it.
            CreateDirectoryForPictures();

            Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            // Only the file name of the generated receipt path is used; the photo itself is
            // written into NewPicturesFolder.
            pictureFilename = Timesheets.GetReceiptImageFilename();
            String filename = Path.GetFileName(pictureFilename);
            NewPictureFile = new Java.IO.File(NewPicturesFolder, filename);
            // The camera writes to this file URI, and OnActivityResult scans the same
            // NewPictureFile afterwards.
            intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, Android.Net.Uri.FromFile(NewPictureFile));
            StartActivityForResult(intent, TakePictureId);
        }

        private void SelectAPicture()
        {
            Intent intent = new Intent();
            intent.SetType("*/*");
            intent.SetAction(Android.Content.Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), PickImageId);
        }

        /// <summary>
        /// Reads the first column of the URI's first row as a document id and keeps the text after
        /// its first colon, e.g. "image:42" gives "42". It then reads the _data column of the
        /// MediaStore image row with that _id, returning the id itself when that path is empty.
        /// </summary>
        private string SavedGetPathToImage(Android.Net.Uri uri)
        {
            Android.Database.ICursor cursor = Activity.ContentResolver.Query(uri, null, null, null, null);
            cursor.MoveToFirst();
            String document_id = cursor.GetString(0);
            if (document_id.Contains(":"))
                document_id = document_id.Split(':')[1];
            cursor.Close();

            cursor = Activity.ContentResolver.Query(
                Android.Provider.MediaStore.Images.Media.ExternalContentUri,
                null, "_id = ? ", new String[] { document_id }, null);
            cursor.MoveToFirst();
            String path = cursor.GetString(cursor.GetColumnIndex("_data"));
            cursor.Close();
            if (string.IsNullOrEmpty(path))
            {
                path = document_id;
            }

            return path;
        }

        /// <summary>
        /// Copies the selected content into a new receipt file and returns its path. The extension
        /// comes from the display name, or else from the MIME subtype. Any exception in that copy
        /// leaves the path empty, which triggers the MediaStore lookup below and, if that throws,
        /// GetPathToImagexx.
        /// </summary>
        private string GetPathToSelection(Android.Net.Uri uri)
        {
            string path = "";
            string fileExtension = "";

            try
            {
                string uriString = uri.ToString();
                File myFile = new File(uriString);

                string displayName = null;

                if (uriString.StartsWith("content://"))
                {
                    Android.Database.ICursor cursor = null;
                    try
                    {
                        cursor = Activity.ContentResolver.Query(uri, null, null, null, null);
                        if (cursor != null && cursor.MoveToFirst())
                        {
                            // For content URIs the display name column gives the name the
                            // providing app shows, which carries the extension used below.
                            displayName = cursor.GetString(cursor.GetColumnIndex(Android.Provider.MediaStore.MediaColumns.DisplayName));
                        }
                    }
                    finally
                    {
                        if (cursor != null)
                            cursor.Close();
                    }
                }
                else if (uriString.StartsWith("file://"))
                {
                    displayName = myFile.Name;
                }
                if (!string.IsNullOrEmpty(displayName))
                {
                    // For example "scan.receipt.pdf" gives ".pdf" from GetExtension, and removing
                    // the dot leaves "pdf".
                    fileExtension = Path.GetExtension(displayName).Replace(".", "");
                }
                if (string.IsNullOrEmpty(fileExtension))
                {
                    // When there is no extension in the name the MIME subtype is used, e.g.
                    // "image/png" gives "png"; a null type or one without a slash throws into the
                    // catch below, leaving path empty.
                    fileExtension = Activity.ContentResolver.GetType(uri).Split('/')[1];
                }

                if (!string.IsNullOrEmpty(fileExtension))
                {
                    var input = Activity.ContentResolver.OpenInputStream(uri);
                    // The copy is written unchanged; OnActivityResult decides whether to encrypt
                    // it by comparing its directory with Timesheets.ExpensesFolder.
                    string _path = Timesheets.GetReceiptImageFilename("." + fileExtension);
                    // FileMode.Create replaces any existing file of the same name.
                    FileStream output = new FileStream(_path, FileMode.Create);
                    input.CopyTo(output);
                    input.Close();
                    output.Close();
                    path = _path;
                }
            }
            catch (Exception x)
            {

                ;
            }

            // Same two-step lookup as SavedGetPathToImage. Here a failure in the MediaStore step
            // falls through to GetPathToImagexx instead of propagating.
            if (path == "")
            {
                Android.Database.ICursor cursor = Activity.ContentResolver.Query(uri, null, null, null, null);
                cursor.MoveToFirst();
                String document_id = cursor.GetString(0);
                if (document_id.Contains(":"))
                    document_id = document_id.Split(':')[1];
                cursor.Close();

                cursor = Activity.ContentResolver.Query(
                    Android.Provider.MediaStore.Images.Media.ExternalContentUri,
                    null, "_id = ? ", new String[] { document_id }, null);
                try
                {
                    cursor.MoveToFirst();
                    path = cursor.GetString(cursor.GetColumnIndex("_data"));
                    cursor.Close();
                    if (string.IsNullOrEmpty(path))
                    {
                        path = document_id;
                    }
                }
                catch
                {
                    path = GetPathToImagexx(uri);
                }
            }
            return path;
        }


        /// <summary>
        /// Same document-id and MediaStore lookup as in GetPathToSelection's fallback. It shows the
        /// path, URI, id and final path through PELNELINGlobal.InfoMessage at each stage.
        /// </summary>
        private string GetPathToImage(Android.Net.Uri uri)
        {
            PELNELINGlobal.InfoMessage("Path " + uri.Path);
            PELNELINGlobal.InfoMessage("Uri " + uri.ToString());
            Android.Database.ICursor cursor = Activity.ContentResolver.Query(uri, null, null, null, null);
            cursor.MoveToFirst();
            String document_id = cursor.GetString(0);
            PELNELINGlobal.InfoMessage(document_id);
            if (document_id.Contains(":"))
                document_id = document_id.Split(':')[1];
            cursor.Close();

            cursor = Activity.ContentResolver.Query(
                Android.Provider.MediaStore.Images.Media.ExternalContentUri,
                null, "_id = ? ", new String[] { document_id }, null);
            String path = "";
            try
            {
                cursor.MoveToFirst();
                path = cursor.GetString(cursor.GetColumnIndex("_data"));
                cursor.Close();
                PELNELINGlobal.InfoMessage("Final Path " + path);
                if (string.IsNullOrEmpty(path))
                {
                    path = document_id;
                }
            }
            catch
            {
                path = GetPathToImagexx(uri);
            }
            return path;
        }

        /// <summary>
        /// Runs the same two queries with progress messages marked P1 to P4. It returns the _data
        /// value as read, with no empty-path or error fallback.
        /// </summary>
        private string DbugGetPathToImage(Android.Net.Uri uri)
        {
            PELNELINGlobal.InfoMessage("P1");
            PELNELINGlobal.InfoMessage(uri.ToString());
            Android.Database.ICursor cursor = Activity.ContentResolver.Query(uri, null, null, null, null);
            cursor.MoveToFirst();
            PELNELINGlobal.InfoMessage("P2");
            String document_id = cursor.GetString(0);
            PELNELINGlobal.InfoMessage(document_id);
            if (document_id.Contains(":"))
                document_id = document_id.Split(':')[1];
            cursor.Close();
            PELNELINGlobal.InfoMessage("P3");
            cursor = Activity.ContentResolver.Query(
                Android.Provider.MediaStore.Images.Media.ExternalContentUri,
                null, "_id = ? ", new String[] { document_id }, null);
            PELNELINGlobal.InfoMessage("P4");
            cursor.MoveToFirst();
            String path = cursor.GetString(cursor.GetColumnIndex("_data"));
            cursor.Close();

            return path;
        }

        public void ShowFile(string filename)
        {
            // The flag is set before opening, so even a failed open lets the fragment close after
            // the next resume and start.
            fileHasBeenDisplayed = true;
            OpenFile(filename);
        }

        public void OpenFile(string filePath)
        {
            try
            {
                string extStorageState = Android.OS.Environment.ExternalStorageState;

                String mimeType = "";
                string fileExtension = Path.GetExtension(filePath);
                switch (fileExtension.ToLower())
                {
                    case ".doc":
                    case ".docx":
                        mimeType = "application/msword";
                        break;

                    case ".pdf":
                        mimeType = "application/pdf";
                        break;

                    case ".xls":
                    case ".xlsx":
                        mimeType = "application/vnd.ms-excel";
                        break;
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                        mimeType = "image/jpeg";
                        break;

                    default:
                        mimeType = "*/*";
                        break;
                }

                // Each view decrypts to a fixed name per extension in the cache directory, e.g. a
                // .pdf receipt becomes ObraVexFileView.pdf there, so each view of a type
                // overwrites the previous copy of that type.
                string outName = Activity.CacheDir.Path + "/ObraVexFileView" + fileExtension;

                Timesheets.DecryptFile(filePath, outName);

                // Registers the copy for removal by CleanupTempFiles when this fragment detaches.
                ObraVexApplication.deleteThisFileWhenDetached = outName;
                File file = new File(outName);
                file.SetReadable(true);
                // The authority is the package name plus ".fileprovider" and has to match a
                // FileProvider declared for the app; the viewer receives a content URI rather than
                // the cache path.
                Android.Net.Uri uri = Android.Support.V4.Content.FileProvider.GetUriForFile(Activity, Activity.PackageName + ".fileprovider", file);

                Intent intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(uri, mimeType);
                // GrantReadUriPermission lets the receiving app read the content URI; NewTask
                // starts the viewer in its own task.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset | ActivityFlags.GrantReadUriPermission);
                try
                {
                    Activity.StartActivity(intent);
                }
                catch (Exception ex)
                {
                    // A missing viewer only produces a toast; failures before this point, such as
                    // in DecryptFile, reach the outer message naming the file path.
                    Toast.MakeText(Activity, "No Application Available to View file", ToastLength.Short).Show();
                }
            }
            catch (Exception ex)
            {
                PELNELINGlobal.InfoMessage(string.Format("Unable to locate file:- {0}", filePath));
            }
        }

        /// <summary>
        /// Resolves a document URI to a file path through its provider. A downloads id is appended
        /// to the public downloads URI. A media id such as "image:42" selects the image table and
        /// _id 42. External-storage documents and non-document URIs return an empty string.
        /// </summary>
        private string GetPathToImagexx(Android.Net.Uri uri)
        {
            string filePath = "";
            if (DocumentsContract.IsDocumentUri(Activity, uri))
            {
                // ExternalStorageProvider
                if (IsExternalStorageDocument(uri))
                {
                }
                // DownloadsProvider
                else if (IsDownloadsDocument(uri))
                {
                    string id = DocumentsContract.GetDocumentId(uri);
                    Android.Net.Uri contentUri = ContentUris.WithAppendedId(
                             Android.Net.Uri.Parse("content://downloads/public_downloads"), Convert.ToInt64(id));
                    filePath = GetDataColumn(Activity, contentUri, null, null);
                }
                // MediaProvider
                else if (IsMediaDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    string[] split = docId.Split(':');
                    string type = split[0];

                    Android.Net.Uri contentUri = null;
                    if ("image".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Audio.Media.ExternalContentUri;
                    }

                    string selection = "_id=?";
                    // The part after the colon becomes the _id argument of the query on the chosen
                    // media table.
                    string[] selectionArgs = new string[] { split[1] };

                    filePath = GetDataColumn(Activity, contentUri, selection, selectionArgs);
                }
            }
            return filePath;
        }

        /// <summary>
        /// Queries only the _data column and returns its value from the first row, or null when the
        /// query gives no cursor or no rows. The cursor is closed in finally even after the early
        /// return.
        /// </summary>
        private string GetDataColumn(Android.Content.Context context, Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            Android.Database.ICursor cursor = null;
            string column = "_data";
            string[] projection = { column };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                if (cursor != null)
                {
                    cursor.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Each of these checks compares the URI authority with a fixed provider authority string;
        /// a null authority gives false.
        /// </summary>
        private bool IsExternalStorageDocument(Android.Net.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        private bool IsDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        private bool IsMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        private bool IsGooglePhotosUri(Android.Net.Uri uri)
        {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }

        /// <summary>
        /// Same _data lookup as GetDataColumn, but it uses the fragment's Activity instead of a
        /// context passed in.
        /// </summary>
        public string myGetDataColumn(Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            Android.Database.ICursor cursor = null;
            string column = "_data";
            string[] projection = { column };

            try
            {
                cursor = Activity.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                if (cursor != null)
                {
                    cursor.Close();
                }
            }
            return null;
        }
    }
}
