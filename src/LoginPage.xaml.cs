using Xamarin.Forms;

namespace SmartSensor
{
[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
public partial class LoginPage : global::Xamarin.Forms.ContentPage {
    
    private static Plugin.Settings.Abstractions.ISettings Settings => Plugin.Settings.CrossSettings.Current;
    
    public LoginPage() {
        this.InitializeComponent();
    }
    
    void btnForgotPassword_Clicked(object sender, System.EventArgs e) {
        App.Current.MainPage = new ForgotPasswordPage();
    }
    
    void btnShowPassword_Clicked(object sender, System.EventArgs e) {
        if (this.txtPassword.IsPassword)
        {
            this.txtPassword.IsPassword = false;
        }
        else
        {
            this.txtPassword.IsPassword = true;
        }
    }
    
    async void btnSignIn_Clicked(object sender, System.EventArgs e) {
        try
        {
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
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
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Clear();

                //Basic Authentication
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(txtPassword.Text + ":" + txtUsername.Text)));
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                System.Collections.Generic.Dictionary<string, string> values = new System.Collections.Generic.Dictionary<string, string> {{ "Content", "value" }};
                System.Net.Http.FormUrlEncodedContent content = new System.Net.Http.FormUrlEncodedContent(values);
                System.Net.Http.HttpResponseMessage response = await client.PostAsync(ServerDetail.RestUrl, content);

                if (response.IsSuccessStatusCode == false)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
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

              
                try
                {
                    Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.UnsubscribeAll();
                }
                catch { }

                App.Current.MainPage = new NavigationPage(new SmartSensor.IndexPage());
            }
            this.actInd.IsVisible = false;
            this.actInd.IsRunning = false;
        }
        catch (global::System.Exception ex)
        {
            this.actInd.IsVisible = false;
            this.actInd.IsRunning = false;
            await this.DisplayAlert("Error", "Error occurred while login.", "OK");
            SmartSensor.ExceptionService.ToLogUnhandledException(ex, "");
        }
    }
    
    void btnSignUp_Clicked(object sender, System.EventArgs e) {
        App.Current.MainPage = new SignUpPage();
    }
}
}
