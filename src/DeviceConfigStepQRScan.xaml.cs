/*
 * Runs the step of adding a device by its QR code. A scan button opens a modal scanner page, and
 * each time this page appears it reads the shared static ServerDetail.ScannedQRCodeResult. If that
 * value holds text, the page shows a busy state and passes it to CheckDeviceForConfig. That method
 * splits the text on commas, asks SensorService about the first part and branches on keywords in
 * the reply. Each outcome shows an alert and then either replaces the root page with IndexPage or
 * DeviceConfigStep1, or brings back the scan button.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using System.Threading.Tasks;
using Plugin.Settings.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System.Security.Cryptography;
using System.Linq;
using EspTouchMultiPlatformLIbrary;
using Plugin.FirebasePushNotification;

namespace SmartSensor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceConfigStepQRScan : ContentPage
    {
        public DeviceConfigStepQRScan()
		{
            InitializeComponent();
            // The handler is attached once, in the constructor, so repeated appearances of the
            // page do not stack extra handlers.
            btnScan.Clicked += BtnScan_Clicked;
        }

        /// <summary>
        /// This runs every time the page becomes visible, so a value stored in the static while
        /// another page was on top is picked up here.
        /// </summary>
        protected override async void OnAppearing()
        {
            // A non-empty value means a code is waiting to be checked, so the busy indicator
            // replaces the scan button before the await.
            if (!string.IsNullOrEmpty(ServerDetail.ScannedQRCodeResult))
            {
                actInd.IsVisible = true;
                actInd.IsRunning = true;
                btnScan.IsVisible = false;
                layoutProcessLabel.IsVisible = true;

                await CheckDeviceForConfig(ServerDetail.ScannedQRCodeResult);

            }
            else
            {
                layoutProcessLabel.IsVisible = false;
                actInd.IsVisible = false;
                actInd.IsRunning = false;
                btnScan.IsVisible = true;
                // This turns a null value into an empty string, so later checks see a consistent
                // value.
                ServerDetail.ScannedQRCodeResult = "";
            }
        }

        private async Task CheckDeviceForConfig(string deviceId)
        {
            try
            {
                // For example, "ABC123,XYZ" splits into two parts and only "ABC123" is sent. A
                // code with no comma, or with two commas, fails the length check and gets the
                // incorrect-number alert.
                var qrCodeArr = deviceId.Split(',');

                if (qrCodeArr.Length == 2)
                {
                    deviceId = qrCodeArr[0];
                    SensorService service = new SensorService();

                    var checkDeviceForConfigResult = await service.CheckDeviceForConfig(deviceId);

                    // A null or empty reply skips every keyword branch and goes to the generic
                    // error alert, which leaves the user on this page to scan again.
                    if (!string.IsNullOrEmpty(checkDeviceForConfigResult))
                    {
                        // The keywords are tested with Contains in this order, so a reply that
                        // holds several of them takes the first match. A reply that matches none
                        // only falls through to the reset of the busy state below.
                        if (checkDeviceForConfigResult.Contains("Failure"))
                        {
                            await DisplayAlert("Error", "Error occurred while checking device configuration. Please try again.", "OK");
                            ServerDetail.ScannedQRCodeResult = "";
                            Application.Current.MainPage = new NavigationPage(new IndexPage());
                        }
                        else if (checkDeviceForConfigResult.Contains("MapSuccess"))
                        {
                            try
                            {
                                // This subscribes to the push topic "Android_" plus the device id.
                                // Any failure is swallowed so that the success alert and the
                                // navigation still happen.
                                CrossFirebasePushNotification.Current.Subscribe("Android_" + deviceId);
                            }
                            catch { }

                            ServerDetail.ScannedQRCodeResult = "";

                            await DisplayAlert("Success", "Device successfully assigned to user.", "OK");
                            Application.Current.MainPage = new NavigationPage(new IndexPage());
                        }
                        else if (checkDeviceForConfigResult.Contains("AlreadyMapped"))
                        {
                            try
                            {
                                // The same subscription as in the MapSuccess branch, because a
                                // device that was already mapped should also deliver
                                // notifications.
                                CrossFirebasePushNotification.Current.Subscribe("Android_" + deviceId);
                            }
                            catch { }

                            ServerDetail.ScannedQRCodeResult = "";

                            await DisplayAlert("Success", "Device already assigned to user.", "OK");
                            Application.Current.MainPage = new NavigationPage(new IndexPage());
                        }
                        else if (checkDeviceForConfigResult.Contains("MapError"))
                        {
                            ServerDetail.ScannedQRCodeResult = "";

                            await DisplayAlert("Error", "Error occurred while adding device to user. Please try again.", "OK");
                            Application.Current.MainPage = new NavigationPage(new IndexPage());
                        }
                        else if (checkDeviceForConfigResult.Contains("NotRegistered"))
                        {
                            // The alert is awaited first, so the move to the setup steps happens
                            // only after the user presses CONTINUE.
                            await DisplayAlert("Info", "Press continue and follow the steps to add device to your mobile app.", "CONTINUE");

                            // ScannedQRCodeResult still holds the full "id,suffix" text here, so
                            // splitting it again yields the same two parts checked above; the
                            // else branch is reached only if that static was changed while the
                            // alert was awaited.
                            var scannedQRArr = ServerDetail.ScannedQRCodeResult.Split(',');

                            if (scannedQRArr.Length > 1)
                            {
                                // Only the device id is kept before the setup steps start, so a
                                // later return to this page would see a value with no comma and
                                // fail the two-part check above.
                                ServerDetail.ScannedQRCodeResult = scannedQRArr[0];
                                Application.Current.MainPage = new NavigationPage(new DeviceConfigStep1(ServerDetail.ScannedQRCodeResult));
                            }
                            else
                            {
                                ServerDetail.ScannedQRCodeResult = "";

                                await DisplayAlert("Error", "Error occurred while adding device to user. Please try again.", "OK");
                                Application.Current.MainPage = new NavigationPage(new IndexPage());
                            }
                                                        
                        }
                    }
                    else
                    {
                        ServerDetail.ScannedQRCodeResult = "";

                        await DisplayAlert("Error", "Error occurred while checking device configuration. Please try again.", "OK");
                    }
                }
                else
                {
                    ServerDetail.ScannedQRCodeResult = "";

                    await DisplayAlert("Error", "Incorrect equipment number. Please try again.", "OK");

                }

                // These lines are reached after every branch that does not throw, including those
                // that already replaced MainPage, and they put back the idle scan layout.
                layoutProcessLabel.IsVisible = false;
                btnScan.IsVisible = true;
                actInd.IsVisible = false;
                actInd.IsRunning = false;
            }
            catch(Exception ex)
            {
                // The static is cleared first so that the next appearance of the page does not
                // check the same failing code again.
                ServerDetail.ScannedQRCodeResult = "";

                layoutProcessLabel.IsVisible = false;
                btnScan.IsVisible = true;
                actInd.IsVisible = false;
                actInd.IsRunning = false;

                await DisplayAlert("Error", "Error occurred while checking device configuration.", "OK");

                // The exception is logged only after the user dismisses the alert.
                ExceptionService.ToLogUnhandledException(ex, "");
            }
        }

        private void BtnScan_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // The scanner is pushed as a modal page on the main thread. When it is dismissed,
                // OnAppearing reads ServerDetail.ScannedQRCodeResult.
                Device.BeginInvokeOnMainThread(async () =>
                       {
                           await Navigation.PushModalAsync(new QRCodeScanPage());
                       });
            }
            catch { }
        }
    }
}
