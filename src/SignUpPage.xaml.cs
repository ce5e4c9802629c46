/*
 * Runs a sign-up screen. A toggle shows or hides both password fields together. The sign-up
 * handler checks connectivity and the form in order, stops with an alert at the first failure,
 * then posts the credentials as JSON and reports success or server errors. A failed response is
 * thrown as an exception, so the catch blocks do all error reporting: ApiException errors are
 * listed one per line, and anything else gets a generic alert and is logged. The other buttons
 * replace the app's main page with the login page or open the terms page modally.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using SmartSensor.Models;

namespace SmartSensor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignUpPage : ContentPage
    {
		public SignUpPage()
		{
			this.InitializeComponent();
		}
        private void btnShowPassword_Clicked(object sender, EventArgs e)
        {
            // The confirm field always takes the password field's new state, so the two stay in
            // step.
            if (txtPassword.IsPassword == true)
            {
                txtPassword.IsPassword = false;
                txtConfirmPassword.IsPassword = false;
            }
            else
            {
                txtPassword.IsPassword = true;
                txtConfirmPassword.IsPassword = true;
            }
        }
        private async void btnSignUp_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Connectivity is checked before the input, so an offline user sees only this
                // alert.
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
                if (string.IsNullOrEmpty(txtPassword.Text))
                {
                    await DisplayAlert("Error", "Please enter password.", "CANCEL");
                    return;
                }
                // The password is already known to be non-empty here, so an empty or null
                // confirmation always fails this check.
                if (txtConfirmPassword.Text != txtPassword.Text)
                {
                    await DisplayAlert("Error", "Password and confirm password must be same! ", "CANCEL");
                    return;
                }
                if (switchTermsAndConditions.IsToggled == false)
                {
                    await DisplayAlert("Error", "Please accept Terms And Conditions! ", "CANCEL");
                    return;
                }
                // From here on, every exit path hides the indicator again: success, ApiException
                // and any other exception.
                actInd.IsVisible = true;
                actInd.IsRunning = true;
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    ApplicationUser user = new ApplicationUser();
                    user.Email = txtUserName.Text;
                    user.Password = txtPassword.Text;
                    // ConfirmPassword is filled from the password field, which the check above
                    // already required to equal the confirm field.
                    user.ConfirmPassword = txtPassword.Text;
                    string json = JsonConvert.SerializeObject(user);
                    StringContent contentPost = new StringContent(json, Encoding.UTF8, "application/json");

                    // HTTP POST
                    var uri = new Uri(string.Format(ServerDetail.SignUpUrl, string.Empty));
                    var response = await client.PostAsync(uri, contentPost);
                    if (!response.IsSuccessStatusCode)
                    {
                        actInd.IsVisible = false;
                        actInd.IsRunning = false;
                        // Throwing hands the failure to the catch blocks below, and which one runs
                        // depends on the exception type returned.
                        throw CommonService.CreateApiException(response);
                    }
                    else
                    {
                        // The indicator stays visible until the user dismisses this alert, because
                        // hiding it comes after the await.
                        await DisplayAlert("Success", "Welcome to TrueSafeConnect! You will receive a verification email to the registered email address. Please follow the instructions given in the mail to complete the verification process.", "OK");
                        actInd.IsVisible = false;
                        actInd.IsRunning = false;
                    }
                }
            }
            catch (ApiException ex)
            {
                StringBuilder strErrors = new StringBuilder();
                foreach (var err in ex.Errors)
                {
                    // Any error containing "already taken" is reworded to name the entered
                    // username. Other errors are shown unchanged, each on its own line with a
                    // leading space.
                    if (err.Contains("already taken"))
                    {
                        strErrors.AppendLine(" Username " + txtUserName.Text + " is already taken.");
                    }
                    else
                    {
                        strErrors.AppendLine(" " + err);
                    }
                }
                await DisplayAlert("Error", strErrors.ToString(), "OK");
                actInd.IsVisible = false;
                actInd.IsRunning = false;
            }
            catch (Exception ex)
            {
                actInd.IsVisible = false;
                actInd.IsRunning = false;
                await DisplayAlert("Error", "Error occurred while Sign Up.", "OK");
                // Logging happens after the user has dismissed the alert.
                ExceptionService.ToLogUnhandledException(ex,"");
            }
        }
        private void btnSignIn_Clicked(object sender, EventArgs e)
        {
            // This replaces the main page instead of pushing onto a stack, so there is no back
            // navigation to this page.
            Application.Current.MainPage = new LoginPage();
        }
        private async void btnTermsAndConditions_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Wrapping the page in a NavigationPage gives the modal its own navigation stack
                // and bar.
                await this.Navigation.PushModalAsync(new NavigationPage(new TermsAndConditionsPage()));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Error occurred. Please try again.", "OK");
                ExceptionService.ToLogUnhandledException(ex, "");
            }
        }
    }
}
