/*
 * Shows a list of dos and a list of don'ts for one device category. The constructor turns the
 * equipment type string into that category once. Each time the page appears, it checks
 * connectivity, asks SensorService for the category's list, and rebuilds both layouts with one
 * label per non-empty entry. The activity indicator is shown during the fetch and hidden on each
 * exit path, and an "Unauthorized" reply replaces the main page with the login page.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using SmartSensor.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartSensor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceDosAndDontsPage : ContentPage
    {
        /// <summary>
        /// Category passed to the service; set once in the constructor and read by every fetch.
        /// </summary>
        private string gasOrFireType = "";
        public DeviceDosAndDontsPage(string eqpType)
		{
			InitializeComponent ();
            gasOrFireType = GetGasOrFireType(eqpType);
		}

        protected string GetGasOrFireType(string eqpType)
        {
            // Starts as "GAS", so types matching no code, and a null input whose Contains call
            // throws into the empty catch, both fall back to gas.
            string gasOrFireType = "GAS";
            try
            {
                // Matching is a case-sensitive substring test checked in this order, so
                // "XTSCF242-A" yields "FIRE" and a string holding both a gas and a fire code
                // yields "GAS".
                if (eqpType.Contains("TSCG230") || eqpType.Contains("TSGC230"))
                {
                    gasOrFireType = "GAS";
                }
                else if (eqpType.Contains("TSFC122") || eqpType.Contains("TSCF122") || eqpType.Contains("TSFC242") 
                    || eqpType.Contains("TSCF242") || eqpType.Contains("TSFC244") || eqpType.Contains("TSCF244"))
                {
                    gasOrFireType = "FIRE";
                }
                else if (eqpType.Contains("TRUEX"))
                {
                    gasOrFireType = "TRUE";
                }
            }
            catch
            {
                //catch is silently handled
            }

            return gasOrFireType;
        }

        /// <summary>
        /// Runs on every appearance, so the lists are fetched again each time the page comes into
        /// view.
        /// </summary>
        protected async override void OnAppearing()
        {
            //Get the Dos and Donts List
            try
            {
                GetDosAndDontsList();
            }
            catch
            {
                await DisplayAlert("Error", "Error occurred while getting the Dos and Donts from server.", "CANCEL");
            }
            
        }

        protected async void GetDosAndDontsList()
        {
            try
            {
                actInd.IsRunning = true;
                actInd.IsVisible = true;

                //Check for internet connection if not found, throw appropriate message
                if (!CrossConnectivity.Current.IsConnected)
                {
                    actInd.IsRunning = false;
                    actInd.IsVisible = false;

                    await DisplayAlert("Info", "No active internet connection found.", "CANCEL");
                    return;
                }

                SensorService service = new SensorService();
                // The reply is raw text, either one of the two sentinel strings checked below or
                // JSON.
                string result = await service.GetDosAndDontsList(gasOrFireType);

                if (!string.IsNullOrEmpty(result))
                {
                    if (result == "Unauthorized")
                    {
                        await DisplayAlert("Info", "Something went wrong. Please login again.", "CANCEL");

                        actInd.IsRunning = false;
                        actInd.IsVisible = false;
                        Application.Current.MainPage = new LoginPage();
                        return;
                    }

                    if (result == "GeneralError")
                    {
                        await DisplayAlert("Error", "Error occurred while fetching Dos and Donts from server.", "CANCEL");

                        actInd.IsRunning = false;
                        actInd.IsVisible = false;
                        return;
                    }

                    // Clearing first keeps repeated appearances from stacking duplicate labels; it
                    // happens only after a usable reply, so errors leave the previous lists on
                    // screen.
                    layoutDoList.Children.Clear();
                    layoutDontsList.Children.Clear();

                    // Parses the text into a generic object, then parses that object's string form
                    // into the model.
                    var obj = JsonConvert.DeserializeObject(result);
                    DosAndDontsModel model = JsonConvert.DeserializeObject<DosAndDontsModel>(obj.ToString());

                    foreach(string dosData in model.Dos)
                    {
                        // Null or empty entries are skipped so no blank labels are added.
                        if (!string.IsNullOrEmpty(dosData))
                        {
                            Label lblData = new Label();
                            lblData.FontSize = 18;
                            lblData.Margin = new Thickness(2, 1, 2, 1);
                            lblData.Text = dosData;

                            layoutDoList.Children.Add(lblData);
                        }
                    }

                    foreach (string dontsData in model.Donts)
                    {
                        if (!string.IsNullOrEmpty(dontsData))
                        {
                            Label lblData = new Label();
                            lblData.FontSize = 18;
                            lblData.Margin = new Thickness(2, 1, 2, 1);
                            lblData.Text = dontsData;

                            layoutDontsList.Children.Add(lblData);
                        }
                    }
                }

                // Also reached when the reply is null or empty, which leaves both layouts
                // unchanged.
                actInd.IsRunning = false;
                actInd.IsVisible = false;
            }
            catch
            {
                // Any failure, including a reply that is not valid JSON, ends here with the
                // indicator hidden.
                actInd.IsRunning = false;
                actInd.IsVisible = false;

                await DisplayAlert("Error", "Error occurred while getting the Dos and Donts from server.", "CANCEL");
            }
        }
    }
}
