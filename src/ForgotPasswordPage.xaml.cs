/*
 * Runs a Xamarin.Forms page where a user asks for a password reset by username, or goes back to
 * sign-in. The verify handler checks connectivity and input first. It then posts the username as
 * JSON to the forgot-password endpoint and reports the outcome in an alert. The actInd spinner is
 * shown only after validation passes, and each later exit path hides it again.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SmartSensor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartSensor {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : ContentPage {

        public ForgotPasswordPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Both validation checks return before the spinner starts, so these early exits have
        /// nothing to reset.
        /// </summary>
        private async void btnVerify_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await DisplayAlert("Info", "No active internet connection found, Please try again.", "CANCEL");
                    return;
                }

                if (string.IsNullOrEmpty(txtUserName.Text))
                {
                    await DisplayAlert("Error", "Please enter username.", "CANCEL");
                    return;
                }

                // From here on, the success path and both catch blocks each switch the spinner
                // off.
                actInd.IsVisible = true;
                actInd.IsRunning = true;

                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // Create the Dto
                    ForgotPasswordModel model = new ForgotPasswordModel();

                    // The username box's text goes into the model's Email property. Null or empty
                    // text was already rejected above.
                    model.Email = txtUserName.Text;

                    // Serialize our Dto to a string containing JSON.
                    string json = JsonConvert.SerializeObject(model);

                    // Wrap our JSON inside a StringContent which then can be used by the HttpClient class
                    // -- a HttpContent-derived class. Also, you must change the media-type header of the
                    // content. Since PostAsync sets it to "text/plain" when creating the internal 
                    // StringContent instance.
                    StringContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");

                    // Actually perform the request and obtain the response.
                    HttpResponseMessage response = await client.PostAsync(new Uri(string.Format(ServerDetail.Path_ForgotPassword, "")), httpContent);

                    // The spinner is hidden before throwing. The exception then lands in one of
                    // the catch blocks below, which hide it again.
                    if (!response.IsSuccessStatusCode)
                    {
                        actInd.IsVisible = false;
                        actInd.IsRunning = false;

                        throw CommonService.CreateApiException(response);
                    }

                    // The alert is awaited before the spinner is hidden, so the spinner keeps
                    // running until the user dismisses it.
                    await DisplayAlert("Success", "A reset password link is sent to the registered email id.", "OK");
                    actInd.IsVisible = false;
                    actInd.IsRunning = false;
                }
            }
            catch (ApiException apiEx)
            {
                StringBuilder builder = new StringBuilder();

                builder.AppendLine("An Error Occurred:");
                builder.AppendLine("Errors:");

                // Each error is added on its own indented line. For example, two errors produce
                // the two header lines followed by two indented lines.
                foreach (var error in apiEx.Errors)
                {
                    builder.AppendLine("      " + error);
                }

                await DisplayAlert("Error", builder.ToString(), "OK");
                actInd.IsVisible = false;
                actInd.IsRunning = false;
            }
            catch (Exception ex)
            {
                actInd.IsVisible = false;
                actInd.IsRunning = false;
                await DisplayAlert("Error", "Error occurred while Sign Up.", "OK");
                // The exception is logged only after the user dismisses the alert.
                ExceptionService.ToLogUnhandledException(ex, "");
            }
        }

        private void btnSignIn_Clicked(object sender, EventArgs e)
        {
            // Replaces the root page instead of pushing onto a navigation stack, so there is no
            // back navigation to this page.
            Application.Current.MainPage = new LoginPage();
        }
    }
}
