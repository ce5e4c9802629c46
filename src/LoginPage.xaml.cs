/*
 * Runs the login screen. Sign-in first checks for a connection and for non-empty username and
 * password, then shows the busy indicator and posts to ServerDetail.RestUrl with a Basic
 * Authorization header built from both text boxes. On success it saves the entered values in
 * Application.Current.Properties, clears push subscriptions and makes an IndexPage inside a
 * NavigationPage the main page. On failure it shows an alert and hides the indicator. The other
 * buttons toggle password masking or replace the main page with the forgot-password or sign-up
 * page.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartSensor
{
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LoginPage : ContentPage {
    
    private static ISettings Settings => CrossSettings.Current;
    
    public LoginPage() {
        this.InitializeComponent();
    }
    
    void btnForgotPassword_Clicked(object sender, EventArgs e) {
        App.Current.MainPage = new ForgotPasswordPage();
    }
    
    /// <summary>
    /// Each press flips masking, so a masked entry becomes readable and the next press masks it
    /// again.
    /// </summary>
    void btnShowPassword_Clicked(object sender, EventArgs e) {
        if (this.txtPassword.IsPassword)
        {
            this.txtPassword.IsPassword = false;
        }
        else
        {
            this.txtPassword.IsPassword = true;
        }
    }
    
    /// <summary>
    /// This is async void because it is an event handler, so the outer catch must handle every
    /// exception: it hides the indicator, shows a generic alert and logs the exception. The early
    /// returns all happen before the indicator is shown, so they need no cleanup.
    /// </summary>
    async void btnSignIn_Clicked(object sender, EventArgs e) {
        try
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                await this.DisplayAlert("Info", "No active internet connection found, Please try again.", "CANCEL");
                return;
            }
            if (string.IsNullOrEmpty(this.txtUsername.Text))
            {
                await this.DisplayAlert("Error", "Please enter username.", "CANCEL");
                return;
            }
            if (string.IsNullOrEmpty(this.txtPassword.Text))
            {
                await this.DisplayAlert("Error", "Please enter password.", "CANCEL");
                return;
            }
            this.actInd.IsVisible = true;
            this.actInd.IsRunning = true;
            // A new client is created for each attempt and disposed when this block ends.
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Clear();

                //Basic Authentication
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(txtPassword.Text + ":" + txtUsername.Text)));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The body is a single fixed form field, Content=value; the entered credentials
                // travel only in the header.
                Dictionary<string, string> values = new Dictionary<string, string> {{ "Content", "value" }};
                FormUrlEncodedContent content = new FormUrlEncodedContent(values);
                HttpResponseMessage response = await client.PostAsync(ServerDetail.RestUrl, content);

                // Any non-success status ends the attempt. A 401 gets the credentials message and
                // every other status gets the generic one. The indicator is hidden here because
                // the return skips the reset after the using block.
                if (response.IsSuccessStatusCode == false)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        await this.DisplayAlert("Error", "Username or password is incorrect!", "OK");
                    }
                    else
                    {
                        await this.DisplayAlert("Error", "Could not complete the request.", "OK");
                    }
                    this.actInd.IsVisible = false;
                    this.actInd.IsRunning = false;
                    return;
                }

                // Each key is added when missing and overwritten otherwise. The later
                // SavePropertiesAsync call writes both values to storage.
                if (Application.Current.Properties.ContainsKey("Password") == false)
                {
                    Application.Current.Properties.Add("Password", txtPassword.Text);
                }
                else
                {
                    Application.Current.Properties["Password"] = txtPassword.Text;
                }
                if (Application.Current.Properties.ContainsKey("UserName") == false)
                {
                    Application.Current.Properties.Add("UserName", txtUsername.Text);
                }
                else
                {
                    Application.Current.Properties["UserName"] = txtUsername.Text;
                }
                await Application.Current.SavePropertiesAsync();

              
                // Any exception from unsubscribing is discarded so that it cannot stop the
                // navigation below.
                try
                {
                    CrossFirebasePushNotification.Current.UnsubscribeAll();
                }
                catch { }

                // MainPage is replaced rather than a page pushed, so the login page does not stay
                // on a back stack.
                App.Current.MainPage = new NavigationPage(new IndexPage());
            }
            // Only the success path reaches this line, after MainPage has already been replaced.
            this.actInd.IsVisible = false;
            this.actInd.IsRunning = false;
        }
        catch (Exception ex)
        {
            this.actInd.IsVisible = false;
            this.actInd.IsRunning = false;
            await this.DisplayAlert("Error", "Error occurred while login.", "OK");
            ExceptionService.ToLogUnhandledException(ex, "");
        }
    }
    
    void btnSignUp_Clicked(object sender, EventArgs e) {
        App.Current.MainPage = new SignUpPage();
    }
}
}
