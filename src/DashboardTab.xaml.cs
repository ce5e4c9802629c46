/*
 * Shows the user's sensors in a pull-to-refresh list and fetches their latest readings from the
 * server. A fetch runs when the page is built, on each later appearance, on pull and every two
 * minutes while the page stays visible. Each successful fetch also matches the device's push-topic
 * subscriptions to the returned sensors, reads per-sensor badge counts from stored settings and
 * picks a display colour from each equipment id and reading. The shown and timerRunning fields,
 * together with the shared ServerDetail.StartTimer flag, decide whether the periodic callback
 * keeps rescheduling itself. Taps on a row, its badge, its more button or the scan button open
 * detail, alert, configuration or QR-scan pages, and removing a device unsubscribes its topic and
 * fetches again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Linq;
using Plugin.FirebasePushNotification;
using Plugin.Connectivity;
using SmartSensor.Models;
using Plugin.Settings.Abstractions;
using Plugin.Settings;

namespace SmartSensor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardTab : ContentPage
    {
        /// <summary>
        /// Rebuilt as a new list on each successful fetch and then bound to the list view in
        /// MappingDateTime order.
        /// </summary>
        private List<SensorModel> sensors;
        public static bool IsTopicSubscribe;
        /// <summary>
        /// Static, so every DashboardTab instance shares it; the constructor sets it and the end of
        /// OnAppearing clears it, which lets the first appearance after construction skip its own
        /// fetch.
        /// </summary>
        public static bool first;
        /// <summary>
        /// True while a Device.StartTimer loop started by this page is still scheduled; OnAppearing
        /// checks it so that coming back to the page does not start a second loop.
        /// </summary>
        private bool timerRunning;
        /// <summary>
        /// Set in OnAppearing and cleared in OnDisappearing; the timer callback ends the loop at
        /// its next tick once this is false.
        /// </summary>
        private bool shown;

        public ICommand AddCommand { private set; get; }

        /// <summary>
        /// Reads CrossSettings.Current on each access; the fetch uses it to load the stored
        /// "Badges" JSON.
        /// </summary>
        private static ISettings Settings { get { return CrossSettings.Current; } }

        public DashboardTab()
        {
            InitializeComponent();
            first = true;
            // Arms the shared flag that the timer callback checks before each periodic fetch.
            ServerDetail.StartTimer = true;

            // Runs the first fetch on the UI thread because GetSensorDataAsync updates lstDevices;
            // the constructor returns before the data arrives.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetSensorDataAsync();
                lstDevices.IsRefreshing = false;
            });

            AddCommand = new Command(() =>
            {
            });
        }

        /// <summary>
        /// Timer callback: returning false stops Device.StartTimer, so clearing
        /// ServerDetail.StartTimer or leaving this page ends the periodic refresh. The fetch is not
        /// awaited, so IsRefreshing is cleared here before the fetch completes, and the fetch
        /// clears it again when done.
        /// </summary>
        private bool RefreshSensorDataCallBack()
        {
            if (ServerDetail.StartTimer && shown)
            {
                GetSensorDataAsync();
                lstDevices.IsRefreshing = false;
            }

            // Recording the result lets OnAppearing start a new timer once this loop has ended.
            timerRunning = ServerDetail.StartTimer && shown;
            return timerRunning;
        }

        protected override void OnDisappearing()
        {
            // Only the flag changes here, so the timer keeps its schedule until its next tick sees
            // false, up to two minutes later.
            shown = false;
        }

        private void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing SelectedItem below raises this event again with a null item, and this
                // return ignores that second event.
                if (e.SelectedItem == null)
                {
                    return;
                }
                var sensor = (SensorModel)e.SelectedItem;
                // Clearing the selection lets the same row be tapped again to reopen its page.
                lstDevices.SelectedItem = null;
                // The task is not awaited, so the surrounding catch only sees exceptions thrown
                // before PushAsync returns.
                Navigation.PushAsync(new DeviceInfoPage(sensor));
            }
            catch { }
        }

        protected async override void OnAppearing()
        {
            shown = true;
            lstDevices.IsPullToRefreshEnabled = true;
            lstDevices.SelectedItem = null;
            // Reassigned on every appearance; it awaits the fetch, which clears IsRefreshing
            // itself.
            lstDevices.RefreshCommand = new Command(async () =>
            {
                await GetSensorDataAsync();
            });
            // Resets the shared QR scan result each time this page comes into view, including
            // after a return from the scan page opened by imgButton_ItemTapped.
            ServerDetail.ScannedQRCodeResult = "";
            // The first appearance skips the fetch because the constructor already starts one.
            // Every appearance starts the two-minute timer unless this page's timer still runs.
            if (!first)
            {
                await GetSensorDataAsync();
                lstDevices.IsRefreshing = false;
            }
            // Re-arms the shared flag in case it was cleared while the page was hidden, so the
            // callback's next check passes.
            ServerDetail.StartTimer = true;
            if (!timerRunning)
            {
                timerRunning = true;
                // Xamarin.Forms runs the callback on the UI thread every 120000 ms (two minutes)
                // and repeats it for as long as it returns true.
                Device.StartTimer(TimeSpan.FromMilliseconds(120000), RefreshSensorDataCallBack);
            }
            // From here on, every appearance of any instance runs its own fetch.
            first = false;
        }

        private async System.Threading.Tasks.Task GetSensorDataAsync()
        {
            // Shows the spinner at once; each exit path below clears it, and the last statement
            // clears it again after a caught exception.
            lstDevices.IsRefreshing = true;
            try
            {
                // With no connection the fetch is skipped without a message and the current list
                // stays as it is.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    lstDevices.IsRefreshing = false;
                    return;
                }
                var service = new SensorService();
                // The result is either a sentinel string such as Unauthorized or GeneralError, or
                // the JSON for the sensor list.
                var response = await service.GetLatestValueFromServerAsync();

                if (!string.IsNullOrEmpty(response))
                {
                    if (response == "Unauthorized")
                    {
                        lstDevices.IsRefreshing = false;
                        await DisplayAlert("Info", "Something went wrong. Please login again", "OK");
                        // Replacing MainPage discards this page's navigation stack, and the return
                        // skips any list update.
                        Application.Current.MainPage = new LoginPage();
                        return;
                    }
                    else if (response == "GeneralError")
                    {
                        lstDevices.IsRefreshing = false;
                        // After the alert, control falls through to the final IsRefreshing reset
                        // and the old list stays shown.
                        await DisplayAlert("Error", "Error occurred while fetching sensor data.", "CANCEL");
                    }
                    else
                    {
                        // The first parse yields a JSON token whose string form is parsed again
                        // into the list, which accepts a body that is a JSON-encoded string as
                        // well as a plain array.
                        var responseresult = JsonConvert.DeserializeObject(response);
                        var result = JsonConvert.DeserializeObject<List<SensorModel>>(responseresult.ToString());

                        //Subscribe/Unsubscribe Sensor Notifications
                        var sensorsNotify = (result.OrderBy(x => x.EqpId).Select(x => "Android_" + x.EqpId).ToArray());
                        // Both arrays are sorted so that SequenceEqual compares them as sets; when
                        // they match, no topic calls are made.
                        var subscribeNotify = (CrossFirebasePushNotification.Current.SubscribedTopics.OrderBy(x => x).ToArray());

                        if (!sensorsNotify.SequenceEqual(subscribeNotify))
                        {
                            // Example: sensors A1 and B2 against subscribed Android_A1 and
                            // Android_C3 subscribe Android_B2 here and unsubscribe Android_C3
                            // below.
                            var newSubscriptions = sensorsNotify.Except(subscribeNotify).ToArray();
                            if (newSubscriptions.Length > 0)
                            {
                                try
                                {
                                    // Failures are swallowed so that the list still refreshes if
                                    // topic registration throws.
                                    CrossFirebasePushNotification.Current.Subscribe(newSubscriptions);
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // Every subscribed topic not built from a current EqpId is dropped,
                            // including topics that this page did not create.
                            var toUnsubscribeNotification = subscribeNotify.Except(sensorsNotify).ToArray();
                            if (toUnsubscribeNotification.Length > 0)
                            {
                                try
                                {
                                    CrossFirebasePushNotification.Current.Unsubscribe(toUnsubscribeNotification);
                                }
                                catch
                                {
                                }
                            }
                        }

                        sensors = new List<SensorModel>();

                        foreach (var sensorModel in result)
                        {
                            // Each row is stamped with the local time of this fetch, in 12-hour
                            // form with AM/PM.
                            DateTime localDate = DateTime.Now;
                            SensorModel sensor = new SensorModel()
                            {
                                DeviceName = sensorModel.DeviceName,
                                Input1 = sensorModel.Input1,
                                Input2 = sensorModel.Input2,
                                Input3 = sensorModel.Input3,
                                Input4 = sensorModel.Input4,
                                MappingDateTime = sensorModel.MappingDateTime,
                                EqpId = sensorModel.EqpId,
                                Value = sensorModel.Value,
                                CurrentDatetime = String.Format("{0:hh:mm:ss tt}", localDate),
                                DeviceStatus = sensorModel.DeviceStatus,
                                ValueColor = "Black",
                            };

                            try
                            {
                                // These defaults hide the badge unless a stored count below says
                                // otherwise.
                                sensor.NumberOfNotifications = "0";
                                sensor.ShowBadgeNotification = "False";

                                try
                                {
                                    if (Settings.GetValueOrDefault("Badges", "") != "")
                                    {
                                        BadgeModel model = new BadgeModel();
                                        model.list = new List<KeyValuePairModel>();
                                        // The stored value is a BadgeModel whose list maps EqpId
                                        // keys to count strings; the default argument only matters
                                        // if the setting vanished after the empty check above.
                                        BadgeModel settingsModel = JsonConvert.DeserializeObject<BadgeModel>(Settings.GetValueOrDefault("Badges", JsonConvert.SerializeObject(model)));
                                        if (settingsModel != null && settingsModel.list != null && settingsModel.list.Count != 0)
                                        {
                                            KeyValuePairModel existingBadge = settingsModel.list.Where(x => x.Key == sensor.EqpId).FirstOrDefault();
                                            if (existingBadge != null && existingBadge.Key != null && existingBadge.Key != "")
                                            {
                                                int count = 0;
                                                if (int.TryParse(existingBadge.Value, out count))
                                                {
                                                    // Example: a stored 5 shows 5, 1200 shows 999, and 0
                                                    // keeps the badge hidden.
                                                    if (count < 1000 && count != 0)
                                                    {
                                                        sensor.NumberOfNotifications = existingBadge.Value;
                                                        sensor.ShowBadgeNotification = "True";
                                                    }
                                                    else if (count == 0)
                                                    {
                                                        sensor.ShowBadgeNotification = "False";
                                                    }
                                                    else
                                                    {
                                                        sensor.NumberOfNotifications = "999";
                                                        sensor.ShowBadgeNotification = "True";
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                catch { }

                                // For ids containing TSCG or TSGC, a numeric reading above 99 is
                                // Red and one from 1 to 98 is Orange, so 150 gives Red and 40
                                // gives Orange. Readings of exactly 99 or 0 then reach the text
                                // checks, and since they hold none of the phrases they end up
                                // Orange.
                                if (sensor.EqpId.Contains("TSCG") || sensor.EqpId.Contains("TSGC"))
                                {
                                    int number;
                                    bool success = Int32.TryParse(sensorModel.Value, out number);
                                    if (success && Convert.ToInt32(sensorModel.Value) > 99)
                                    {
                                        sensor.ValueColor = "Red";
                                    }
                                    else if (success && Convert.ToInt32(sensorModel.Value) > 0 && Convert.ToInt32(sensorModel.Value) < 99)
                                    {
                                        sensor.ValueColor = "Orange";
                                    }
                                    else if (sensorModel.Value.Contains("Fire") || sensorModel.Value.Contains("10%"))
                                    {
                                        sensor.ValueColor = "Red";
                                    }
                                    else if (sensorModel.Value.Contains("System Healthy"))
                                    {
                                        sensor.ValueColor = "Green";
                                    }
                                    else
                                    {
                                        sensor.ValueColor = "Orange";
                                    }
                                }

                                else if ((sensor.EqpId.Contains("TSFC") || sensor.EqpId.Contains("TSCF")) && sensorModel.Value.Contains("Fire"))
                                {
                                    sensor.ValueColor = "Red";
                                }

                                else if ((sensor.EqpId.Contains("TSFC") || sensor.EqpId.Contains("TSCF")) && sensorModel.Value.Contains("System Healthy"))
                                {
                                    sensor.ValueColor = "Green";
                                }

                                else if (sensor.EqpId.Contains("TRUEX") && sensorModel.Value.Contains("System Healthy"))
                                {
                                    sensor.ValueColor = "Green";
                                }

                                else if (sensor.EqpId.Contains("TRUEX") && sensorModel.Value.Contains("System in Alarm"))
                                {
                                    sensor.ValueColor = "Red";
                                }

                                else
                                {
                                    // Any other id, or a TSFC, TSCF or TRUEX reading without the
                                    // matched phrase, is shown Orange.
                                    sensor.ValueColor = "Orange";
                                }
                            }
                            catch { }

                            // The row is added even when the colour checks threw, for example on a
                            // null EqpId or Value; in that case ValueColor stays Black.
                            sensors.Add(sensor);
                        }
                        // OrderBy is lazy, so the list view enumerates this sorted query over the
                        // newly built list.
                        lstDevices.ItemsSource = sensors.OrderBy(x => x.MappingDateTime);
                        lstDevices.IsRefreshing = false;
                    }
                }
                else
                {
                    lstDevices.IsRefreshing = false;
                }
            }
            catch (Exception ex)
            {
                // A parse or network failure is logged and the previous list stays bound.
                ExceptionService.ToLogUnhandledException(ex, "");
            }
            lstDevices.IsRefreshing = false;
        }

        private async void OnNotificationTapped(object sender, EventArgs e)
        {
            // The gesture's parameter serves as the device id through ToString; the cast assumes
            // the event comes from a tap gesture.
            var device = ((TappedEventArgs)e).Parameter;
            if (device == null)
            {
                return;
            }
            await Navigation.PushAsync(new AlertsTab(device.ToString(), true));
        }

        private async void OnMoreTapped(object sender, EventArgs e)
        {
            try
            {
                var device = ((TappedEventArgs)e).Parameter;
                if (device == null)
                {
                    return;
                }

                // The result is the label of the chosen button, or Cancel or null when the sheet
                // is dismissed, in which case neither branch runs.
                var action = await DisplayActionSheet("Actions:", "Cancel", null, "Click here to Remove Device", "Change Network Setting");
                if (action == "Click here to Remove Device")
                {
                    var isConfirmed = await DisplayAlert("Remove this device?", "Device information will be lost", "REMOVE", "CANCEL");
                    if (!isConfirmed)
                    {
                        return;
                    }

                    var sensorService = new SensorService();
                    // The response is matched by substring, so Failure is checked before NotFound,
                    // and any other non-empty text counts as success.
                    var response = await sensorService.RemoveDeviceFromUser(device.ToString());
                    if (!string.IsNullOrEmpty(response))
                    {
                        if (response.Contains("Failure"))
                        {
                            await DisplayAlert("Error", "Error occurred while removing device from user. Please try again.", "OK");
                            return;
                        }
                        else if (response.Contains("NotFound"))
                        {
                            await DisplayAlert("Error", "Device not mapped.", "OK");
                            return;
                        }

                        try
                        {
                            // The topic is "Android_" plus the EqpId, as the list refresh subscribes it.
                            CrossFirebasePushNotification.Current.Unsubscribe("Android_" + device.ToString());
                        }
                        catch
                        {
                        }

                        await DisplayAlert("Success", "Device removed successfully.", "OK");
                        // The refetch rebuilds the list and re-syncs topics, which also drops the
                        // removed device's topic if the unsubscribe above threw.
                        await GetSensorDataAsync();
                    }
                    else
                    {
                        await DisplayAlert("Error", "Error occurred while removing device for user. Please try again.", "OK");
                    }
                }
                else if (action == "Change Network Setting")
                {
                    // Passes the device id to the first network configuration step.
                    await Navigation.PushAsync(new DeviceConfigStep1(device.ToString()));
                }

            }
            catch
            {
                // Exceptions from the dialogs, the service call or navigation all end here with
                // one generic alert.
                await DisplayAlert("Error", "Error occurred whele performing action.", "CANCEL");
                return;
            }
        }

        async void imgButton_ItemTapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Opens the QR scan page; a navigation failure is ignored and the dashboard stays
                // shown.
                await Navigation.PushAsync(new DeviceConfigStepQRScan());
            }
            catch { }
        }
    }
}
