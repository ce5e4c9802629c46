/*
 * Shows one sensor's details and lets the user rename it, edit TRUEX inputs, remove it, change its
 * network settings or view its do's and don'ts. The constructor fills the labels from the
 * SensorModel it is given, and each tap handler either opens a dialog or calls SensorService with
 * that model's EqpId. Renaming passes through a popup whose Save handler calls SaveDeviceName.
 * Input editing shares state with ChangeInputsPage through the static DeviceInputsStaticModel: the
 * tap handler clears it before navigating, and OnAppearing reads it back.
 */
using SmartSensor.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Plugin.FirebasePushNotification;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace SmartSensor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInfoPage : ContentPage
    {
        /// <summary>
        /// Holds the most recently created rename popup; each rename request replaces it with a new
        /// instance.
        /// </summary>
        Page1 _deviceNamePopup;
        /// <summary>
        /// Replaced by the constructor argument, so every handler works on the model that was
        /// passed in.
        /// </summary>
        SensorModel sensorModel = new SensorModel();

        public DeviceInfoPage(SensorModel model)
        {
            InitializeComponent();
            sensorModel = model;
            // A null or empty DeviceName falls back to the equipment type name, so the header is
            // never left with no name.
            if (string.IsNullOrEmpty(sensorModel.DeviceName))
            {
                lblDeviceName.Text = sensorModel.EqpTypeName;
            }
            else
            {
                lblDeviceName.Text = sensorModel.DeviceName;
            }

            // Both type codes count as gas detectors; TRUEX alone reveals the input-editing rows;
            // any other code, including null, is labelled a fire detector.
            if (model.EqpType == "TSCG230" || model.EqpType == "TSGC230")
            {
                lblDeviceInformation.Text = "Gas Detector Information";
            }
            else if (model.EqpType == "TRUEX")
            {
                lblDeviceInformation.Text = "WiFi Extender Device Information";
                layoutEditDeviceInputs.IsVisible     = true;
                layoutEditDeviceInputsLine.IsVisible = true;
            }
            else
            {
                lblDeviceInformation.Text = "Fire Detector Information";
            }
                       
            lblDeviceType.Text  = model.EqpType;
            imgSensorImage.Source = model.ImageSource;
        }

        protected override void OnAppearing()
        {
            try
            {
                // A non-empty static EqpId means new input names are waiting to be read, so they
                // are copied into this page's model; otherwise the static inputs are blanked.
                if (!string.IsNullOrEmpty(DeviceInputsStaticModel.EqpId))
                {
                    sensorModel.Input1 = DeviceInputsStaticModel.Input1;
                    sensorModel.Input2 = DeviceInputsStaticModel.Input2;
                    sensorModel.Input3 = DeviceInputsStaticModel.Input3;
                    sensorModel.Input4 = DeviceInputsStaticModel.Input4;
                }
                else
                {
                    // No inputs are available. Clear inputs names.
                    DeviceInputsStaticModel.Input1 = "";
                    DeviceInputsStaticModel.Input2 = "";
                    DeviceInputsStaticModel.Input3 = "";
                    DeviceInputsStaticModel.Input4 = "";
                }
            }
            catch (Exception exe)
            {

            }
        }

        async void OnLayoutEditDeviceTapped(object sender, EventArgs e)
        {
            try
            {
                // Stops before any popup opens when there is no connection, since saving the name
                // needs the service.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await DisplayAlert("Info", "No active internet connection found, Please try again.", "CANCEL");
                    return;
                }

                await OpenCancellableTextInputAlertDialog();
            }
            catch (Exception exe)
            {
                // Hides the activity indicator in case an exception left it running.
                actInd.IsVisible = false;
                actInd.IsRunning = false;

                await DisplayAlert("Error", "Error occurred while updating device name.", "OK");
                ExceptionService.ToLogUnhandledException(exe, "");
            }
        }

        async void OnLayoutEditDeviceInputsTapped(object sender, EventArgs e)
        {
            try
            {
                // Clears EqpId together with the inputs, so OnAppearing copies nothing back unless
                // EqpId is set again before this page reappears.
                DeviceInputsStaticModel.EqpId = "";

                // Clear inputs fields
                DeviceInputsStaticModel.Input1 = "";
                DeviceInputsStaticModel.Input2 = "";
                DeviceInputsStaticModel.Input3 = "";
                DeviceInputsStaticModel.Input4 = "";

                await Navigation.PushAsync(new ChangeInputsPage(sensorModel));
            }
            catch
            {
                await DisplayAlert("Error", "Error occurred while opening TRUEX device inputs page.", "OK");
            }
        }

        /// <summary>
        /// Completes once the popup has been pushed and both handlers are attached, without waiting
        /// for the user, and always returns an empty string; the save itself happens later in the
        /// Save handler.
        /// </summary>
        async System.Threading.Tasks.Task<string> OpenCancellableTextInputAlertDialog()
        {
            // Initialize a new Popup and pass the appropriate parameters
            _deviceNamePopup = new Page1(
             "Enter device name:",
             sensorModel.EqpTypeName,
             "Save",
             "Cancel",
             "Ops! Can't leave this empty!");

            // The popup is pushed before the handlers are attached, so the handlers exist only
            // once this await has finished.
            await PopupNavigation.Instance.PushAsync(_deviceNamePopup, true);

            // Subscribe to the Save Button event on the Popup
            _deviceNamePopup.SaveButtonEventHandler += (sender, obj) =>
             {
                 string inputData = ((Page1)sender).TextInputResult;
                 // A null or empty entry keeps the popup open with the validation label showing;
                 // only non-empty text closes it and starts the save.
                 if (!string.IsNullOrEmpty(inputData))
                 {
                     ((Page1)sender).IsValidationLabelVisible = false;
                     ((Page1)sender).CloseAllPopup();

                     // SaveDeviceName is async void, so this handler does not wait for the service
                     // call or its alerts.
                     SaveDeviceName(inputData);
                 }
                 else if (string.IsNullOrEmpty(inputData))
                 {
                     ((Page1)sender).IsValidationLabelVisible = true;
                 }
             };

            // Subscribe to the Cancel Button event on the Popup
            _deviceNamePopup.CancelButtonEventHandler += (sender, obj) =>
            {
                ((Page1)sender).CloseAllPopup();
            };

            return "";
        }

        async void OnLayoutRemoveDeviceTapped(object sender, EventArgs e)
        {
            try
            {
                // DisplayAlert returns true only for the REMOVE button, so cancelling leaves the
                // device untouched.
                bool result = await DisplayAlert("Remove this device?", "Device information will be lost", "REMOVE", "CANCEL");
                if (!result)
                {
                    return;
                }

                SensorService service = new SensorService();
                string removeDeviceFromUserResult = await service.RemoveDeviceFromUser(sensorModel.EqpId);
                if (!string.IsNullOrEmpty(removeDeviceFromUserResult))
                {
                    // "Failure" is checked before "NotFound", so a reply containing both counts as
                    // a failure; any other non-empty reply counts as success.
                    if (removeDeviceFromUserResult.Contains("Failure"))
                    {
                        await DisplayAlert("Error", "Error occurred while removing device from user. Please try again.", "OK");
                    }
                    else if (removeDeviceFromUserResult.Contains("NotFound"))
                    {
                        await DisplayAlert("Error", "Device not mapped.", "OK");
                        // Replacing MainPage with a fresh NavigationPage drops the whole
                        // navigation stack, so the user cannot go back to the removed device.
                        Application.Current.MainPage = new NavigationPage(new IndexPage());
                    }
                    else
                    {
                        try
                        {
                            // Builds the topic name from the EqpId, e.g. EqpId "42" gives
                            // "Android_42"; any error here is swallowed so a successful removal is
                            // still reported.
                            CrossFirebasePushNotification.Current.Unsubscribe("Android_" + sensorModel.EqpId);
                        }
                        catch
                        {
                        }
                        await DisplayAlert("Success", "Device removed successfully.", "OK");
                        Application.Current.MainPage = new NavigationPage(new IndexPage());
                    }
                }
                else
                {
                    // A null or empty reply is treated as an error, and the user stays on this
                    // page.
                    await DisplayAlert("Error", "Error occurred while removing device for user. Please try again.", "OK");
                }
            }
            catch (Exception exe)
            {
                await DisplayAlert("Error", "Error occurred while removing device from user.", "OK");
                ExceptionService.ToLogUnhandledException(exe, "");
            }
        }

        async void OnLayoutChangeNetWorkTapped(object sender, EventArgs e)
        {
            // Only the CHANGE button continues; this handler has no try/catch, so a navigation
            // exception is not caught here.
            bool result = await DisplayAlert("Change Network Setting?", "Change Device Network Setting", "CHANGE", "CANCEL");
            if (!result)
            {
                return;
            }

            await Navigation.PushAsync(new DeviceConfigStep1(sensorModel.EqpId));
        }

        async void OnLayoutDosAndDontsTapped(object sender, EventArgs e)
        {
            // The do's and don'ts page receives the equipment type code, not the device id.
            await Navigation.PushAsync(new DeviceDosAndDontsPage(sensorModel.EqpType));
        }

        /// <summary>
        /// Runs from the popup's Save handler; the name is trimmed both when it is sent and when it
        /// is displayed, e.g. "  Kitchen " becomes "Kitchen".
        /// </summary>
        async void SaveDeviceName(string deviceName)
        {
            try
            {
                // The indicator is shown before the service call, and the finally block hides it
                // on every exit path.
                actInd.IsVisible = true;
                actInd.IsRunning = true;

                SensorService service = new SensorService();
                string updateDeviceNameResult = await service.UpdateDeviceNameForUser(sensorModel.EqpId, deviceName.Trim());
                if (!string.IsNullOrEmpty(updateDeviceNameResult))
                {
                    // Reply strings are classified the same way as for removal: "Failure" first,
                    // then "NotFound", and any other non-empty reply means success.
                    if (updateDeviceNameResult.Contains("Failure"))
                    {
                        await DisplayAlert("Error", "Error occurred while updating device name. Please try again.", "OK");
                    }
                    else if (updateDeviceNameResult.Contains("NotFound"))
                    {
                        await DisplayAlert("Error", "No device found. Please try again.", "OK");
                        // The early return still runs the finally block, so the indicator stops.
                        return;
                    }
                    else
                    {
                        // The label is updated only after the service accepts the name; the
                        // model's DeviceName is not changed here.
                        lblDeviceName.Text = deviceName.Trim();
                        await DisplayAlert("Success", "Device name updated successfully.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Error occurred while updating device name. Please try again.", "OK");
                }
            }
            catch (Exception exe)
            {
                // A failed save shows the error alert; the finally block still stops the indicator.
                await DisplayAlert("Error", "Error occurred while updating device name. Please try again.", "OK");
                ExceptionService.ToLogUnhandledException(exe, "");
                return;
            }
            finally
            {
                actInd.IsVisible = false;
                actInd.IsRunning = false;
            }
        }
    }
}
