using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace SmartSensor
{
    /// <summary>
    /// The camera: the first code it reads is left in ServerDetail.ScannedQRCodeResult for the
    /// page below, and the scanner closes.
    /// </summary>
    public class QRCodeScanPage : ZXingScannerPage
    {
        public QRCodeScanPage()
        {
            Title = "Scan QR Code";
            OnScanResult += (result) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ServerDetail.ScannedQRCodeResult = result.Text;
                    await Navigation.PopModalAsync();
                });
            };
        }
    }
}
