// Stand-in for the barcode scanner page (ZXing.Net.Mobile.Forms): the camera sees the binary
// PGM or PPM picture that SMARTSENSOR_CAMERA names. As the page appears it decodes the picture
// with ZXing.Net and raises OnScanResult; no picture or no code in it: no result.
using System;
using System.IO;
using System.Text;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            string picture = Environment.GetEnvironmentVariable("SMARTSENSOR_CAMERA");
            if (string.IsNullOrEmpty(picture) || !File.Exists(picture))
            {
                return;
            }
            Result result = new BarcodeReaderGeneric().Decode(ReadPicture(File.ReadAllBytes(picture)));
            if (result != null)
            {
                OnScanResult?.Invoke(result);
            }
        }

        /// <summary>
        /// Reads a binary PGM (P5) or PPM (P6) picture with 8-bit samples.
        /// </summary>
        private static LuminanceSource ReadPicture(byte[] data)
        {
            int position = 0;
            string[] header = new string[4];
            for (int i = 0; i < header.Length; i++)
            {
                while (char.IsWhiteSpace((char)data[position]) || data[position] == '#')
                {
                    if (data[position] == '#')
                    {
                        while (data[position] != '\n')
                        {
                            position++;
                        }
                    }
                    position++;
                }
                int start = position;
                while (!char.IsWhiteSpace((char)data[position]))
                {
                    position++;
                }
                header[i] = Encoding.ASCII.GetString(data, start, position - start);
            }
            position++;
            int width = int.Parse(header[1]);
            int height = int.Parse(header[2]);
            bool colour = header[0] == "P6";
            if (!colour && header[0] != "P5")
            {
                throw new InvalidDataException("Not a binary PGM or PPM picture.");
            }
            byte[] pixels = new byte[width * height * (colour ? 3 : 1)];
            Array.Copy(data, position, pixels, 0, pixels.Length);
            return new RGBLuminanceSource(pixels, width, height, colour ? RGBLuminanceSource.BitmapFormat.RGB24 : RGBLuminanceSource.BitmapFormat.Gray8);
        }
    }
}
