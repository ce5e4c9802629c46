/*
 * Settings tab page. It shows the stored user name and keeps a sound on/off switch in
 * cross-platform settings as an uppercase "TRUE"/"FALSE" string. It also opens the About page and
 * the online user manual, and handles logout. On confirmed logout while online, it POSTs to the
 * server; a 200 reply then clears push subscriptions, app properties and settings, and swaps the
 * root page for the login page. ServerDetail.StartTimer is set false on construction and on every
 * appearance.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using SmartSensor.Models;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace SmartSensor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingTab : ContentPage
	{
		public SettingTab()
		{
			InitializeComponent();
			ServerDetail.StartTimer = false;

			switchSound.Toggled += SwitchSound_Toggled;

            if (Application.Current.Properties.ContainsKey("UserName"))
            {
                lblUserName.Text = Application.Current.Properties["UserName"].ToString();
            }
            else
            {
                lblUserName.IsVisible = false;
            }

            // The handler is attached before this point, so setting IsToggled to true raises
            // Toggled and writes the value back as "TRUE"; Convert.ToBoolean parses any casing.
            if (Settings.Contains("Sound"))
            {

                switchSound.IsToggled = Convert.ToBoolean(Settings.GetValueOrDefault("Sound", "False"));
            }
            else
            {
                // The first run seeds the key so later Contains checks succeed, and the switch
                // keeps its XAML default.
                Settings.AddOrUpdateValue("Sound", "FALSE");
            }
		}

		protected override void OnAppearing()
		{
			ServerDetail.StartTimer = false;
		}

		static ISettings Settings => CrossSettings.Current;

        async void SwitchSound_Toggled(object sender, ToggledEventArgs e)
        {
            try
			{
				// A toggle to true gives "True", which is stored as "TRUE".
				var value = e.Value.ToString().ToUpper();
				Settings.AddOrUpdateValue("Sound", value);
			}
			catch (Exception ex)
			{
				await DisplayAlert("Error", "Error occurred while switcing sound.", "CANCEL");
				ExceptionService.ToLogUnhandledException(ex, "");
			}
        }

		async void OnAboutUsTapped(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new AboutUsPage());
			}
			catch
			{
			}
		}

		void OnUserManualTapped(object sender, EventArgs e)
		{
			try
			{
				Device.OpenUri(new System.Uri(@"https://sensorvendor.example/Usermanuals/"));
			}
			catch
			{

			}
		}

		async void OnLogOutTapped(object sender, EventArgs e)
		{
			try
			{
				var res = await DisplayAlert("Confirm", "Do you really want to logout?", "Yes", "No");
				if (!res)
					return;

				// When offline, no request is made, the activity indicator is never shown and only
				// an info alert appears.
				if (CrossConnectivity.Current.IsConnected)
				{
					string UserName = "";
					string Password = "";
					// Missing credentials leave empty strings, and the request is still sent with
					// them.
					if (Application.Current.Properties.ContainsKey("UserName"))
					{
						UserName = Application.Current.Properties["UserName"].ToString();
					}
					if (Application.Current.Properties.ContainsKey("Password"))
					{
						Password = Application.Current.Properties["Password"].ToString();
					}
					actInd.IsVisible = true;
					actInd.IsRunning = true;

					using (var client = new HttpClient())
					{
						client.DefaultRequestHeaders.Accept.Clear();
						client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
						client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Password}:{UserName}")));

						var content = new Dictionary<string, string>();
						content.Add("Content", "Value");
						var entity = new FormUrlEncodedContent(content);
						HttpResponseMessage postResult = await client.PostAsync(ServerDetail.LogOutUrl, entity);

						// Only HTTP 200 counts as a successful logout; any other status leaves
						// stored properties, settings and subscriptions untouched.
						if (postResult.StatusCode == HttpStatusCode.OK)
						{
							// Each cleanup step has its own try, so a failure in one does not
							// block the next or the switch to LoginPage.
							try
							{
								CrossFirebasePushNotification.Current.UnsubscribeAll();
							}
							catch
							{
							}

							try
							{
								Application.Current.Properties.Clear();
							}
							catch
							{
							}

							try
							{
								Settings.Clear();
							}
							catch
							{
							}

							// Replacing MainPage discards the current navigation stack, so the
							// user cannot navigate back into the tabs.
							Application.Current.MainPage = new LoginPage();
						}
						else
						{
							await DisplayAlert("Error", "Error occurred while logout.", "CANCEL");
						}
					}
				}
				else
				{
					await DisplayAlert("Info", "No active internet connection found, Please try again.", "CANCLE");
				}

				actInd.IsVisible = false;
				actInd.IsRunning = false;

			}
			catch (Exception ex)
			{
				// Failures such as a network error from PostAsync hide the indicator and are
				// logged, with no alert to the user.
				actInd.IsVisible = false;
				actInd.IsRunning = false;

				ExceptionService.ToLogUnhandledException(ex, "");
			}
		}
	}
}
