// Stand-in for ZXing.Net.Mobile (ZXing.Mobile): there is no camera, so the scanner returns the
// text typed at the device prompt, read through a hook the device host sets; the barcode writer
// hands on to ZXing.Net and draws the code into a bitmap.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        // host: returns the text typed at the device prompt for a scan, or null when none is given.
        public static Func<string> ScannedText;

        public static void Initialize(Application app)
        {
        }

        public string TopText { get; set; }

        public string BottomText { get; set; }

        public bool UseCustomOverlay { get; set; }

        public bool AutoFocus()
        {
            return true;
        }

        public Task<Result> Scan()
        {
            string text = ScannedText == null ? null : ScannedText();
            return Task.FromResult(text == null ? null : new Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }

    public class BarcodeWriter : BarcodeWriter<Bitmap>
    {
        public BarcodeWriter()
        {
            Renderer = new BitmapRenderer();
        }
    }

    class BitmapRenderer : IBarcodeRenderer<Bitmap>
    {
        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            int[] pixels = new int[matrix.Width * matrix.Height];
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    pixels[y * matrix.Width + x] = matrix[x, y] ? unchecked((int)0xFF000000) : unchecked((int)0xFFFFFFFF);
            return Bitmap.CreateBitmap(pixels, matrix.Width, matrix.Height, Bitmap.Config.Argb8888);
        }
    }

    public class Resource
    {
        public class Id
        {
            public static int contentFrame;
        }

        public class Layout
        {
            public static int zxingscanneractivitylayout;
            public static int zxingscannerfragmentlayout;
        }
    }
}
