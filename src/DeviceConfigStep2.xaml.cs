/*
 * Second page of a three-page device setup flow: it shows the phone's current Wi-Fi SSID, and on
 * submit sends that network's SSID, BSSID and the typed password to a device through a platform
 * smart-config task. On success it pushes DeviceConfigStep3 with the same device id. The refresh
 * toolbar item and OnAppearing both reread the SSID, and isProcessing blocks a second run while
 * one is in progress.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Badge;
using Plugin.Connectivity;
using EspTouchMultiPlatformLIbrary;

namespace SmartSensor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceConfigStep2 : ContentPage
    {
        int currentIndex = 1;
        int totalPages = 3;
        private string deviceId = "";

        private bool isProcessing;

        public DeviceConfigStep2(string eqpId)
        {
            try
            {
                InitializeComponent();
                deviceId = eqpId;
            }
            catch
            {

            }
            ToolbarItems.Add(new ToolbarItem("Refresh", "ic_refresh.png", () =>
            {
                BindSSID();
            }, ToolbarItemOrder.Primary, 0));

            // Shows step 2 of 3.
            layoutStep2.Children.Add(new PageIndicator(currentIndex, totalPages));
            btnSubmit.Clicked += BtnSubmit_Clicked;

        }

        protected void BindSSID()
        {
            // The platform SSID may come wrapped in quotes, so each quote becomes a space and Trim
            // drops the outer ones, e.g. "\"Home\"" shows as Home.
            lblWiFiName.Text = DependencyService.Get<IWifi>().getSsid().Replace('"',' ').Trim();
        }

        protected override void OnAppearing()
        {
            ServerDetail.StartTimer = false;
            ServerDetail.Config_Step = currentIndex;
            BindSSID();
        }

        async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Repeated taps while a run is pending do nothing until a path below resets the
                // flag.
                if (!isProcessing)
                {
                    isProcessing = true;
                    actInd.IsRunning = true;
                    var ssid = DependencyService.Get<IWifi>().getSsid().Replace("\"", "");
                    var bssid = DependencyService.Get<IWifi>().getBssid();
                    var password = txtPassword.Text;
                    ISmartConfigTask smartconfig = DependencyService.Get<ISmartConfigHelper>().CreatePlatformTask();

                    smartconfig.SetSmartConfigTask(ssid, bssid, password);
                    bool isRedirect = false;

                    // The blocking smart-config call runs off the UI thread; a failed result
                    // throws, so control skips to the catch and its alert.
                    await Task.Run(() =>
                    {
                        ISmartConfigResult result = smartconfig.executeForResult();

                        if (result.isSuc())
                        {
                            string inetAddress = result.getInetAddress();
                            isRedirect = true;
                        }
                        else
                        {
                            throw new Exception();
                        }
                    });

                    // This is only reached with isRedirect true, since every failure throws
                    // instead.
                    if (isRedirect)
                    {
                        actInd.IsRunning = false;
                        isProcessing = false;
                        await Navigation.PushAsync(new DeviceConfigStep3(deviceId));
                    }
                    // These reset the state again once the pushed page's PushAsync has completed.
                    actInd.IsRunning = false;
                    isProcessing = false;

                }
            }
            catch
            {
                isProcessing = false;
                actInd.IsRunning = false;
                await DisplayAlert("Error", "Error occurred in smart configuration. Please try again.", "OK");

            }

        }
    }
}
