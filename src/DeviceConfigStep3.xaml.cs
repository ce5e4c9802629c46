/*
 * Runs the third step of device setup. Pressing verify makes the page ask the server, every 10
 * seconds for up to 180 seconds, to assign the device to the user. Each timer tick passes the work
 * to the main thread and returns false, so the next tick starts only when the handler asks for
 * one. ServerDetail.StartCallbackTimer is a shared flag: the handler polls only while it is set,
 * and clears it on success. On a successful or existing mapping, the page subscribes to the
 * device's push topic and replaces the app's main page.
 */
using Plugin.FirebasePushNotification;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartSensor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceConfigStep3 : ContentPage
    {
        /// <summary>
        /// Zero-based step number, shown by the PageIndicator out of totalPages and stored as
        /// ServerDetail.Config_Step.
        /// </summary>
        int currentIndex = 2;
        int totalPages = 3;
        string deviceId = "";
        /// <summary>
        /// Polling time used so far, raised by 10 on each poll; after 18 polls it reaches 180 and
        /// polling stops.
        /// </summary>
        int seconds = 0;

        public DeviceConfigStep3(string eqpId)
        {
            InitializeComponent();
            deviceId = eqpId;
            layoutStep3.Children.Add(new PageIndicator(currentIndex, totalPages));
            btnVerify.Clicked += BtnVerify_Clicked;
        }

        protected override void OnAppearing()
        {
            ServerDetail.Config_Step = currentIndex;
        }

        private async void BtnVerify_Clicked(object sender, EventArgs e)
        {
            try
            {
                actInd.IsVisible = true;
                actInd.IsRunning = true;
                btnVerify.IsEnabled = false;

                // The flag must be set before the timer starts, because the handler checks it on
                // every tick.
                ServerDetail.StartCallbackTimer = true;
                // The first poll runs 10000 ms after the click, not at once.
                Device.StartTimer(new TimeSpan(0, 0, 0, 0, 10000), Step3PollTimerCallback);
            }
            catch (Exception ex)
            {
                btnVerify.IsEnabled = true;
                actInd.IsVisible = false;
                actInd.IsRunning = false;
                await DisplayAlert("Error", "Something is wrong. Please try again.", "OK");
                ExceptionService.ToLogUnhandledException(ex, "");
            }
        }

        /// <summary>
        /// Starts the poll without waiting for it, so the main thread stays free while the server
        /// answers; the timer starts again 10 s after a poll that asks for the next one.
        /// </summary>
        bool Step3PollTimerCallback()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await Step3HandleTimerCallback())
                {
                    Device.StartTimer(new TimeSpan(0, 0, 0, 0, 10000), Step3PollTimerCallback);
                }
            });
            return false;
        }

        async Task<bool> Step3HandleTimerCallback()
        {
            // For example, after 17 polls seconds is 170, so an 18th poll runs and raises it to
            // 180; the next tick goes to the else branch.
            if (ServerDetail.StartCallbackTimer && seconds < 180)
            {
                seconds = seconds + 10;
                var response = await Task.Run(() =>
                {
                    return CheckDeviceForConfig();
                });

                // Only MapSuccess and AlreadyMapped end polling as a success; Failure,
                // NotRegistered and Error fall through to return true and keep polling.
                if (response == "MapSuccess")
                {
                    ServerDetail.StartCallbackTimer = false;
                    // Setting a new MainPage drops the whole setup navigation stack.
                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new IndexPage());
                    DisplayAlert("Success", "Device successfully assigned to user.", "OK");
                    actInd.IsVisible = false;
                    actInd.IsRunning = false;
                    return false;
                }
                else if (response == "AlreadyMapped")
                {
                    ServerDetail.StartCallbackTimer = false;
                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new IndexPage());
                    DisplayAlert("Success", "Device already assigned to user.", "OK");
                    actInd.IsVisible = false;
                    actInd.IsRunning = false;
                    return false;
                }
                else if (response == "MapError")
                {
                    DisplayAlert("Error", "Error occurred while adding device to user. Please try again.", "OK");
                    return true; //Trying again
                }
                return true;
            }
            else //Timer Expired
            {
                // The count is reset only when the time is used up, so a later click gets the full
                // 180 seconds; if the flag was cleared elsewhere, the count is kept.
                if (seconds >= 180)
                {
                    seconds = 0;
                }
                // Turning the button back on lets the user start a new round of polling.
                btnVerify.IsEnabled = true;
                actInd.IsVisible = false;
                actInd.IsRunning = false;
                DisplayAlert("Error", "Device registration unsuccessful. Please try again.", "OK");
                return false;
            }
        }

        private async Task<string> CheckDeviceForConfig()
        {
            try
            {
                SensorService sensorServc = new SensorService();
                var resp = await sensorServc.AddDeviceToUser(deviceId);

                // A null or empty reply becomes "Error", which the handler treats as a reason to
                // poll again.
                if (!string.IsNullOrEmpty(resp))
                {
                    // The checks run in this order, so a reply holding both "Failure" and
                    // "MapSuccess" gives "Failure".
                    if (resp.Contains("Failure"))
                    {
                        return "Failure";
                    }
                    else if (resp.Contains("MapSuccess"))
                    {
                        try
                        {
                            // The device topic is subscribed only if it is not already in the
                            // list; any exception here is swallowed, so the mapping result is
                            // still returned.
                            var subs = CrossFirebasePushNotification.Current.SubscribedTopics.OrderBy(x => x).ToArray();
                            if (!subs.Contains($"Android_{deviceId}"))
                                CrossFirebasePushNotification.Current.Subscribe($"Android_{deviceId}");
                        }
                        catch { }
                        return "MapSuccess";
                    }
                    else if (resp.Contains("AlreadyMapped"))
                    {
                        try
                        {
                            var subs = CrossFirebasePushNotification.Current.SubscribedTopics.OrderBy(x => x).ToArray();
                            if (!subs.Contains($"Android_{deviceId}"))
                                CrossFirebasePushNotification.Current.Subscribe($"Android_{deviceId}");
                        }
                        catch { }
                        return "AlreadyMapped";
                    }
                    else if (resp.Contains("MapError"))
                    {
                        return "MapError";
                    }
                    else if (resp.Contains("NotRegistered"))
                    {
                        return "NotRegistered";
                    }

                    return "Error";
                }

                return "Error";
            }
            catch
            {
                // Any exception, including one from the service call, becomes "Error", so polling
                // goes on until time runs out.
                return "Error";
            }
        }
    }
}
