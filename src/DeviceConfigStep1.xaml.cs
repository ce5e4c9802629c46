/*
 * Runs the first of three device setup screens. The constructor starts a location permission
 * check, draws a step indicator and wires the Continue button. Continue moves on to
 * DeviceConfigStep2 with the same device id only when the phone is connected and a Wi-Fi SSID can
 * be read. CheckPermissions is used by GetPermission to request a permission that is not granted
 * and to offer the app settings when it stays ungranted.
 */
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartSensor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceConfigStep1 : ContentPage
    {
        /// <summary>
        /// Together with currentIndex, this is given to PageIndicator, so this screen shows as step
        /// 0 of 3.
        /// </summary>
        private int totalPages = 3;
        private int currentIndex = 0;
        /// <summary>
        /// Set from the constructor argument and passed unchanged to DeviceConfigStep2.
        /// </summary>
        private string deviceId = "";

        public DeviceConfigStep1(string eqpId)
        {
            InitializeComponent();
            // GetPermission is async void and is not awaited, so the rest of the constructor runs
            // while the permission check and any prompt are still pending.
            GetPermission("Location");

            deviceId = eqpId;

            layoutStep1.Children.Add(new PageIndicator(this.currentIndex, this.totalPages));

            btnContinue.Clicked += BtnContinue_Clicked;

            //// Add home button
            ToolbarItems.Add(new ToolbarItem("Home", "ic_home.png",() => {
                // Replaces the whole main page with a new navigation stack rooted at IndexPage,
                // which drops every configuration page instead of popping back.
                Application.Current.MainPage = new NavigationPage(new IndexPage());
            }));

        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, including a return from step 2, so the shared step value
            // is reset to this page's index, 0.
            ServerDetail.Config_Step = currentIndex;
        }


        private async void BtnContinue_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The SSID is read through the platform IWifi service before the connectivity
                // check, so an exception from that service also ends up in the catch below.
                string ssid = DependencyService.Get<IWifi>().getSsid();

                if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    await DisplayAlert("Error", "Please connect to wifi and try again.","OK");
                    return;
                }
                 
                if (String.IsNullOrEmpty(ssid))
                {
                    await DisplayAlert("Error", "Please select valid wifi and try again.", "OK");
                    return;
                }
                if (!string.IsNullOrEmpty(ssid))
                    await Navigation.PushAsync(new DeviceConfigStep2(this.deviceId));
            }
            catch(Exception bex)
            {
                // Every failure in the checks or in the navigation push shows the same generic
                // alert and is then logged.
                await DisplayAlert("Error", "Error occurred while navigating to next config screen. Please try again.", "OK");
                ExceptionService.ToLogUnhandledException(bex, "");
            }
        }

        private async void GetPermission(String permissionName)
        {
            // Nothing is checked or requested on iOS.
            if (Device.RuntimePlatform != "iOS")
            {
                var permissionStatus = PermissionStatus.Unknown;

                // "Phone" has no case here, so its status stays Unknown and it goes straight to a
                // request. A name that matches no case in either switch does nothing.
                switch (permissionName)
                {
                    case "Storage":
                        permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                        break;
                    case "Camera":
                        permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                        break;
                    case "Location":
                        permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                        break;

                }

                if (permissionStatus != PermissionStatus.Granted)
                {
                    switch (permissionName)
                    {
                        case "Storage":
                            permissionStatus = await CheckPermissions(Permission.Storage);
                            break;
                        case "Camera":
                            permissionStatus = await CheckPermissions(Permission.Camera);
                            break;
                        case "Phone":
                            permissionStatus = await CheckPermissions(Permission.Phone);
                            break;
                        case "Location":
                            permissionStatus = await CheckPermissions(Permission.Location);
                            break;

                    }
                }
            }
        }

        private async System.Threading.Tasks.Task<PermissionStatus> CheckPermissions(Permission permission)
        {
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

            var shouldShowRationale = false;


            // On iOS a denied permission is not requested again. The user is only offered a jump
            // to the app settings, and Denied is returned.
            if (status == PermissionStatus.Denied)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var title = $"{permission} Permission";
                    var question = $"To use this plugin the {permission} permission is required. Please go into Settings and turn on {permission} for the app.";
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    // The alert task is null when there is no current application or main page. In
                    // that case the status is returned without prompting.
                    var task = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                        return status;

                    var result = await task;
                    if (result)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                    return status;
                }

                shouldShowRationale = true;
            }

            // Any status other than Granted, such as Denied or Unknown, leads to a runtime
            // request.
            if (shouldShowRationale || status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                // If the results have no entry for the requested permission, the status from
                // before the request is returned.
                if (!results.ContainsKey(permission))
                    return status;
                status = results[permission];

                if (status != PermissionStatus.Granted)
                {
                    status = results[permission];
                    var title = $"{permission} Permission";
                    var question = $"To use the plugin the {permission} permission is required.";
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    var task = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                        return status;

                    // The result is true when the user taps "Settings". The returned status is
                    // still the one from the request, not a value read after the settings page is
                    // opened.
                    var result = await task;
                    if (result)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    return status;
                }
            }

            return status;
        }
    }
}
