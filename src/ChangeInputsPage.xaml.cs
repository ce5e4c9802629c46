/*
 * Lets the user rename a sensor device's four inputs and save the names to a server. The
 * constructor fills the text boxes from the passed model and wires both buttons. Save checks
 * connectivity and a 255-character limit per field, sends the names with the device's EqpId
 * through SensorService, and maps the returned string to an alert. On success the values are
 * copied to the static DeviceInputsStaticModel and the page is popped. Cancel pops without saving.
 */
using SmartSensor.Models;
using Plugin.Connectivity;
using System;
using Xamarin.Forms;

namespace SmartSensor
{
    public partial class ChangeInputsPage : ContentPage
    {
        /// <summary>
        /// The instance created here is replaced by the constructor's argument; Save reads only its
        /// EqpId.
        /// </summary>
        SensorModel sensorModel = new Models.SensorModel();

        public ChangeInputsPage(SensorModel model)
        {
            InitializeComponent();
            sensorModel = model;

            // A null or empty model value leaves the entry's text as the XAML set it.
            if (!string.IsNullOrEmpty(model.Input1))
            {
                txtInput1.Text = model.Input1;
            }

            if (!string.IsNullOrEmpty(model.Input2))
            {
                txtInput2.Text = model.Input2;
            }

            if (!string.IsNullOrEmpty(model.Input3))
            {
                txtInput3.Text = model.Input3;
            }

            if (!string.IsNullOrEmpty(model.Input4))
            {
                txtInput4.Text = model.Input4;
            }

            btnSave.Clicked += BtnSave_Clicked;
            btnCancel.Clicked += BtnCancel_Clicked;
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                actInd.IsVisible = true;
                actInd.IsRunning = true;

                // Connectivity is checked before length, so an offline user gets the connection
                // alert even if a field is too long.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    actInd.IsVisible = false;
                    actInd.IsRunning = false;
                    await DisplayAlert("Info", "No active internet connection found, Please try again.", "CANCEL");
                    return;
                }

                // With the null-conditional, an empty entry whose Text is null compares as false
                // and passes. A 256-character Input3 fails, while a null Input1 does not.
                if (txtInput1.Text?.Length > 255 || txtInput2.Text?.Length > 255 || txtInput3.Text?.Length > 255 || txtInput4.Text?.Length > 255)
                {
                    actInd.IsVisible = false;
                    actInd.IsRunning = false;
                    await DisplayAlert("Error", "Device input length can not be more than 255 characters!", "CANCEL");
                    return;
                }

                var service = new SensorService();

                DeviceInputsModel deviceInputs = new DeviceInputsModel()
                {
                    EqpId = sensorModel.EqpId,
                    Input1 = txtInput1.Text,
                    Input2 = txtInput2.Text,
                    Input3 = txtInput3.Text,
                    Input4 = txtInput4.Text
                };

                var updateDeviceNameResult = await service.UpdateDeviceInputsNameForUser(deviceInputs);

                // The reply is matched by substring. Any non-empty reply without "Failure" or
                // "NotFound" counts as success. "Failure" is tested first, so a reply containing
                // both gets the generic error.
                if (!string.IsNullOrEmpty(updateDeviceNameResult))
                {
                    if (updateDeviceNameResult.Contains("Failure"))
                    {
                        await DisplayAlert("Error", "Error occurred while updating device inputs name. Please try again.", "OK");
                    }
                    else if (updateDeviceNameResult.Contains("NotFound"))
                    {
                        await DisplayAlert("Error", "No device found. Please try again.", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Success", "Device inputs name updated successfully.", "OK");

                        // The static copy is written only after a successful reply, taking the
                        // text boxes' values; this method leaves sensorModel's Input fields
                        // unchanged.
                        DeviceInputsStaticModel.EqpId = sensorModel.EqpId;
                        DeviceInputsStaticModel.Input1 = txtInput1.Text;
                        DeviceInputsStaticModel.Input2 = txtInput2.Text;
                        DeviceInputsStaticModel.Input3 = txtInput3.Text;
                        DeviceInputsStaticModel.Input4 = txtInput4.Text;

                        actInd.IsVisible = false;
                        actInd.IsRunning = false;

                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Error occurred while updating device inputs name. Please try again.", "OK");
                }

                actInd.IsVisible = false;
                actInd.IsRunning = false;
            }
            catch (Exception)
            {
                // Exceptions from the service call or navigation end here; the indicator is hidden
                // before the alert is awaited.
                actInd.IsVisible = false;
                actInd.IsRunning = false;

                await DisplayAlert("Error", "Error occurred while updating DRADEFEN device inputs.", "OK");
            }
        }
    }
}
