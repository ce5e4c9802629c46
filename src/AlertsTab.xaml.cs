/*
 * Shows a pull-to-refresh list of alert messages, either for all of the user's devices or for one
 * equipment id, and resets the stored badge counts once the page has loaded. OnAppearing wires the
 * list's refresh command to GetAlertsDataAsync, loads once, then runs ChangeBadgeStatus.
 * GetAlertsDataAsync gets a JSON string from AlertService, maps each alert to a display model with
 * a formatted timestamp and a colour chosen from the device id and alarm text, and binds the list.
 * Badge counts are kept as a serialized BadgeModel under the "Badges" setting, and resetting
 * writes "0" values rather than removing keys.
 */
using Newtonsoft.Json;
using Plugin.Badge;
using Plugin.Connectivity;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using SmartSensor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartSensor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertsTab : ContentPage
    {
        /// <summary>
        /// Shared settings store; this page reads and rewrites only the "Badges" entry.
        /// </summary>
        private static ISettings Settings => CrossSettings.Current;

        /// <summary>
        /// Empty in the all-alerts mode; in device mode it picks both the service call and the
        /// badge entry to reset.
        /// </summary>
        private string equipmentId = "";
        /// <summary>
        /// Rebuilt from scratch on every fetch and then bound as the list's item source.
        /// </summary>
        List<AlertModel> alerts;
        private bool IsEquipmentSpecific;

        /// <summary>
        /// A call with no arguments binds here, because overload resolution prefers a candidate
        /// that needs no default arguments.
        /// </summary>
        public AlertsTab()
        {
            InitializeComponent();
            IsEquipmentSpecific = false;
            equipmentId = "";
            lblDeviceInformation.Text = "All Alert Messages";
        }

        /// <summary>
        /// When IsEqpSpecific is true, eqpId must not be null, since Contains is called on it.
        /// </summary>
        public AlertsTab(string eqpId = "", bool IsEqpSpecific = false)
        {
            InitializeComponent();
            IsEquipmentSpecific = IsEqpSpecific;
            equipmentId = eqpId;

            if (IsEqpSpecific)
            {
                // Only ids holding these two codes get the gas heading. Any other id is labelled
                // as a fire sensor.
                if (eqpId.Contains("TSCG") || eqpId.Contains("TSGC"))
                {
                    lblDeviceInformation.Text = "Gas Sensor Alert Messages";
                }
                else
                {
                    lblDeviceInformation.Text = "Fire Sensor Alert Messages";
                }
            }
            else
            {
                lblDeviceInformation.Text = "All Alert Messages";
            }
        }

        /// <summary>
        /// Resets badge counts in settings and on the app icon: every key in the all-alerts mode,
        /// only equipmentId's entry in device mode.
        /// </summary>
        private async Task ChangeBadgeStatus()
        {
            try
            {
                if (!IsEquipmentSpecific)
                {
                    BadgeModel badgeKeyValues = new BadgeModel();
                    badgeKeyValues.list = new List<KeyValuePairModel>();

                    // With no stored entry, the default is a serialized empty list, so nothing is
                    // written back but the icon badge is still cleared.
                    BadgeModel data = JsonConvert.DeserializeObject<BadgeModel>(Settings.GetValueOrDefault("Badges", JsonConvert.SerializeObject(badgeKeyValues)));

                    if (data != null && data.list != null && data.list.Count != 0)
                    {
                        foreach (var item in data.list)
                        {
                            KeyValuePairModel badge = new KeyValuePairModel();
                            badge.Key = item.Key;
                            badge.Value = "0";
                            badgeKeyValues.list.Add(badge);
                        }
                        Settings.AddOrUpdateValue("Badges", JsonConvert.SerializeObject(badgeKeyValues));
                    }

                    Device.BeginInvokeOnMainThread(() => { CrossBadge.Current.ClearBadge(); });
                }
                else
                {
                    // Device mode acts only when a "Badges" entry already exists.
                    if (Settings.GetValueOrDefault("Badges", "") != "")
                    {
                        BadgeModel badgeKeyValues = new BadgeModel();
                        badgeKeyValues.list = new List<KeyValuePairModel>();

                        BadgeModel data = JsonConvert.DeserializeObject<BadgeModel>(Settings.GetValueOrDefault("Badges",
                                              JsonConvert.SerializeObject(badgeKeyValues)));

                        if (data != null && data.list != null && data.list.Count != 0)
                        {
                            // The found entry is the deserialized object itself, changed in place.
                            // If the key appears more than once, only the first is kept, since
                            // skipItems drops every entry with that key.
                            KeyValuePairModel whereItem = data.list.Where(x => x.Key == equipmentId).FirstOrDefault();
                            List<KeyValuePairModel> skipItems = data.list.Where(x => x.Key != equipmentId).ToList();

                            if (whereItem != null)
                            {
                                whereItem.Value = "0";
                                // The reset entry goes to the front, so the stored order can
                                // change. Example: [{B,"2"},{A,"3"}] with equipmentId A becomes
                                // [{A,"0"},{B,"2"}].
                                badgeKeyValues.list.Add(whereItem);
                            }

                            foreach (var item in skipItems)
                            {
                                KeyValuePairModel badge = new KeyValuePairModel();
                                badge.Key = item.Key;
                                badge.Value = item.Value;
                                badgeKeyValues.list.Add(badge);
                            }

                            Settings.AddOrUpdateValue("Badges", JsonConvert.SerializeObject(badgeKeyValues));
                            // The icon shows the sum of the remaining counts, 0 + 2 = 2 in that
                            // example. A value that is not an integer makes int.Parse throw into
                            // the catch below.
                            int totalBadgeCount = badgeKeyValues.list.Select(x => int.Parse(x.Value)).Sum();
                            Device.BeginInvokeOnMainThread(() => { CrossBadge.Current.SetBadge(totalBadgeCount); });
                        }
                    }
                }
            }
            catch
            {
                // Any failure, including bad JSON in settings, shows the same message used for
                // fetch errors.
                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Error", "Error occurred while fetching alerts data.", "CANCEL"));
            }
        }

        /// <summary>
        /// Because this is async void, an exception thrown outside the called methods' own try
        /// blocks cannot be awaited by any caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            ServerDetail.StartTimer = false;
            lstAlerts.IsPullToRefreshEnabled = true;
            lstAlerts.SelectedItem = null;
            // The command is recreated on every appearance; pulling the list reloads alerts but
            // does not reset badges.
            lstAlerts.RefreshCommand = new Command(async () => await GetAlertsDataAsync());
            // Badges are reset only after the first load has finished.
            await GetAlertsDataAsync();
            // ChangeBadgeStatus runs on a pool thread, so its badge calls and its alert are sent to
            // the main thread.
            await Task.Run(async () => { await ChangeBadgeStatus(); });
        }

        /// <summary>
        /// Clears the selection so a row keeps no highlight and can be tapped again. Setting
        /// SelectedItem to null raises the event again, which the null check ends.
        /// </summary>
        void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem == null)
                {
                    return;
                }
                lstAlerts.SelectedItem = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the refresh indicator while loading. A failed or empty load leaves the list empty,
        /// because the old items are cleared before the call.
        /// </summary>
        private async Task GetAlertsDataAsync()
        {
            lstAlerts.IsRefreshing = true;

            try
            {
                // Offline, it returns without a message and the previous items stay bound.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    lstAlerts.IsRefreshing = false;
                    return;
                }

                alerts = new List<AlertModel>();
                lstAlerts.ItemsSource = null;

                Task<string> alertsResult;
                AlertService alertService = new AlertService();
                // Picks the service task by mode, then awaits it once below.
                if (!IsEquipmentSpecific)
                {
                    alertsResult = alertService.GetAllAlertsForUser();
                }
                else
                {
                    alertsResult = alertService.GetAlertsForUserDevice(equipmentId);
                }

                string AlertsJson = await alertsResult;

                if (!string.IsNullOrEmpty(AlertsJson))
                {
                    // The service signals auth and general failures with these exact strings
                    // instead of JSON.
                    if (AlertsJson == "Unauthorized")
                    {
                        await DisplayAlert("Info", "Something went wrong. Please login again.", "CANCEL");
                        // Replaces the whole page; the early return skips the reset of
                        // IsRefreshing at the end.
                        Application.Current.MainPage = new LoginPage();
                        return;
                    }
                    else
                    if (AlertsJson == "GeneralError")
                    {
                        await DisplayAlert("Error", "Error occurred while fetching alerts data.", "CANCEL");
                    }
                    else
                    {
                        // Parsed twice: if the body is a JSON string holding JSON, the first pass
                        // unwraps it, and if it is already an array, ToString turns it back into
                        // JSON text for the typed pass.
                        var res = JsonConvert.DeserializeObject(AlertsJson);
                        List<AlertModel> allAlerts = JsonConvert.DeserializeObject<List<AlertModel>>(res.ToString());

                        foreach (AlertModel item in allAlerts)
                        {
                            // AlarmValue.Trim throws when the value is null, which ends the whole
                            // load in the outer catch. The time text is weekday, day, month name,
                            // year and 12-hour time, in the current culture.
                            AlertModel model = new AlertModel()
                            {
                                DeviceNumber = item.DeviceNumber,
                                AlarmValue = item.AlarmValue.Trim(),
                                DeviceName = item.DeviceName,
                                MappingDateTime = item.MappingDateTime,
                                StringCurrentTimeStamp = $"{item.CurrentTimeStamp:dddd, dd MMMM yyyy, hh:mm tt}",
                                CurrentTimeStamp = item.CurrentTimeStamp,
                                AlarmValueColor = "Orange"
                            };

                            // Colour defaults to Orange; errors in these checks, such as a null
                            // DeviceNumber, are swallowed and leave Orange.
                            try
                            {
                                if (item.DeviceNumber.Contains("TSCG") || item.DeviceNumber.Contains("TSGC"))
                                {
                                    //Assuming alarm value as integer percentage
                                    bool isAlarmInt = int.TryParse(item.AlarmValue, out int alarmInt);
                                    // Example: "120" is a whole number above 99, so Red; "80"
                                    // falls through to the text checks. "10%" is tested before
                                    // "5%", so it stays Red.
                                    if (isAlarmInt && Convert.ToInt32(item.AlarmValue) > 99)
                                    {
                                        model.AlarmValueColor = "Red";
                                    }
                                    else if (item.AlarmValue.Contains("Fire") || item.AlarmValue.Contains("10%"))
                                    {
                                        model.AlarmValueColor = "Red";
                                    }
                                    else if (item.AlarmValue.Contains("System Healthy"))
                                    {
                                        model.AlarmValueColor = "Green";
                                    }
                                    else if (item.AlarmValue.Contains("2.5%") || item.AlarmValue.Contains("5%") || item.AlarmValue.Contains("7.5%"))
                                    {
                                        // Matches "2.5%", "5%" or "7.5%" and sets the same Orange
                                        // as the default.
                                        model.AlarmValueColor = "Orange";
                                    }
                                }
                                else if ((item.DeviceNumber.Contains("TSFC") || item.DeviceNumber.Contains("TSCF")) && item.AlarmValue.Contains("Fire"))
                                {
                                    model.AlarmValueColor = "Red";
                                }
                                else if ((item.DeviceNumber.Contains("TSFC") || item.DeviceNumber.Contains("TSCF")) && item.AlarmValue.Contains("System Healthy"))
                                {
                                    model.AlarmValueColor = "Green";
                                }
                                else if (item.DeviceNumber.Contains("TRUEX"))
                                {
                                    // An id holding TRUEX is Red for any text except "Restored" or
                                    // "System Healthy". Ids that also hold a gas code take the gas
                                    // branch first.
                                    if (item.AlarmValue.Contains("Restored") || item.AlarmValue.Contains("System Healthy"))
                                    {
                                        model.AlarmValueColor = "Green";
                                    }
                                    else
                                    {
                                        model.AlarmValueColor = "Red";
                                    }
                                }
                            }
                            catch
                            {
                            }

                            alerts.Add(model);
                        }

                        // A valid but empty array ends here with "No data found".
                        if (alerts.Count == 0)
                        {
                            await DisplayAlert("Info", "No data found.", "CANCEL");
                        }
                        else
                        {
                            lstAlerts.ItemsSource = alerts;
                        }
                    }
                }
                else
                {
                    // An empty or null response string is reported the same way as an empty array.
                    await DisplayAlert("Info", "No data found.", "CANCEL");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Error occurred while fetching alerts data.", "CANCEL");
                // The exception is logged after the message is dismissed.
                ExceptionService.ToLogUnhandledException(ex, "");
            }

            // Reached on every path except the offline and Unauthorized returns.
            lstAlerts.IsRefreshing = false;
        }
    }
}
