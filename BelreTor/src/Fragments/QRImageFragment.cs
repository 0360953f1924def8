/*
 * Displays a QR code built from Settings.SettingsQRCode, together with the current time, the firm
 * and user name, and the server settings in plain text. "Email" saves the QR bitmap as a PNG on
 * external storage and opens a share intent carrying the image and the settings text. The action
 * bar is saved in OnCreate, replaced once HasOptionsMenu is set in OnResume, and restored in
 * OnDetach.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using GarraLix.Services;
using static GarraLix.Services.Timesheets;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;

namespace BelreTor.Fragments
{
    [Activity(Label = "ImageActivity")]
    public class QRImageFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// barcode is written in OnCreateView and read by EmailDetails, so email works only after
        /// the view has been created.
        /// </summary>
        private ImageView imageBarcode;
        private Bitmap barcode;
        private TextView miBackButton;
        private TextView miRightButton;
        ActionBarDisplayOptions savedDisplayOptions;

        string savedActionTitle;
        string savedActionSubtitle;

        public QRImageFragment()
        {
            // A retained instance survives configuration changes, so OnCreate and the action bar
            // state it saves are not taken again for that instance.
            RetainInstance = true;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Store details of original actionbar settings
            savedDisplayOptions = Activity.ActionBar.DisplayOptions;
            savedActionTitle = Activity.ActionBar.Title;
            savedActionSubtitle = Activity.ActionBar.Subtitle;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            ActionBar actionBar = Activity.ActionBar;
            // The mask holds only ShowCustom, so ShowCustom is turned on and the ShowHome bit is
            // left as it was.
            actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome, ActionBarDisplayOptions.ShowCustom);
            actionBar.SetCustomView(Resource.Layout.actionbar_table);


            miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miBackButton);
            miBackButton.Text = "Back";
            miBackButton.Click += (sender, args) =>
            {
                Activity.OnBackPressed();
            };

            TextView mActionBarTitle = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miTitle);
            mActionBarTitle.Text = "Generate QR Code";

            // Clears the home-as-up indicator; any exception is ignored so the rest of the bar is
            // still set up.
            try
            {
                Activity.ActionBar.SetHomeAsUpIndicator(null);
            }
            catch (Exception e)
            {
            }

            miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miRightButton);
            miRightButton.Text = "Email";
            // Errors raised while emailing are caught here and again inside EmailDetails, so a
            // failed share leaves the screen as it is.
            miRightButton.Click += async (sender, args) =>
            {
                try
                {
                    EmailDetails();
                }
                catch (Exception)
                {
                }
            };

        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool bReturn = base.OnOptionsItemSelected(item);

            // The fixed id presses back. Group 1 item 1 shows "Add selected". Any other item shows
            // its id in an info message.
            if (item.ItemId == 16908332)
                Activity.OnBackPressed();
            else if (item.GroupId == 1)
            {
                int itemId = item.ItemId;
                switch (itemId)
                {
                    case 1:
                        {
                            PELNELINGlobal.InfoMessage("Add selected");
                            break;
                        }

                    default:
                        break;
                }
            }
            else
                PELNELINGlobal.InfoMessage(string.Format("Something else selected ({0})", item.ItemId.ToString()));

            return bReturn;
        }

        public override void OnResume()
        {
            base.OnResume();
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var startView = inflater.Inflate(Resource.Layout.fragment_qrimage, null);

            imageBarcode = startView.FindViewById<ImageView>(Resource.Id.barcodeImage);

            // The date and time are read once when the view is built and do not refresh while the
            // screen stays open.
            startView.FindViewById<TextView>(Resource.Id.barcodeEngineerInfo).Text =
                string.Format("\n{0} {1}\n{2}\n{3} {4}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(),
                    CurrentUser.SystemFirmName, CurrentUser.LoginForename, CurrentUser.LoginSurname);
            startView.FindViewById<TextView>(Resource.Id.barcodeSettingInfo).Text =
                           string.Format("\n{0}\n\n{1}\n\n{2}", Settings.ServerURL, Settings.ADFSAuthority, Settings.ClientID);

            // Encodes the settings string as a 300 by 300 pixel QR bitmap.
            var writer = new ZXing.Mobile.BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new ZXing.Common.EncodingOptions
                {
                    Width = 300,
                    Height = 300
                }
            };

            barcode = writer.Write(Settings.SettingsQRCode);

            imageBarcode.SetImageBitmap(barcode);

            startView.FindViewById<TextView>(Resource.Id.barcodeInstructions).Text = GarraLix.Services.Timesheets.QRCodeGenerationInfo;

            return startView;
        }

        public override void OnDetach()
        {
            base.OnDetach();

            Activity.ActionBar.DisplayOptions = savedDisplayOptions;
            Activity.ActionBar.Title = savedActionTitle;
            Activity.ActionBar.Subtitle = savedActionSubtitle;
        }

        /// <summary>
        /// Overwrites a fixed PNG file at the root of external storage and shares it through a file
        /// URI with subject, body text and image/png type. The body repeats the URL, authority and
        /// client id shown on screen. Any failure is ignored.
        /// </summary>
        void EmailDetails()
        {
            try
            {
                string path = Android.OS.Environment.ExternalStorageDirectory.Path + "/ObraVexSettingsQRCode.png";
                FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
                // PNG is lossless, so the quality value of 100 has no effect on the output.
                barcode.Compress(Bitmap.CompressFormat.Png, 100, fileStream);
                // The stream is flushed and closed before the file is shared, so the receiving app
                // reads the complete image.
                fileStream.Flush();
                fileStream.Close();

                var file = new Java.IO.File(path);
                file.SetReadable(true);

                var uri = Android.Net.Uri.FromFile(file);
                var intent = new Intent(Intent.ActionSend);
                intent.PutExtra(Intent.ExtraSubject, "ObraVex Settings QR Code");
                intent.PutExtra(Intent.ExtraText, string.Format("The attached code contains the following ObraVex Settings:-\n\nurl: {0}\n\nauthority: {1}\n\nclientID: {2}", Settings.ServerURL, Settings.ADFSAuthority, Settings.ClientID));
                intent.PutExtra(Intent.ExtraStream, uri);
                intent.SetType("image/png");
                StartActivity(intent);
            }
            catch (Exception e)
            {

            }
        }
    }
}
