/*
 * Fetches terms-and-conditions entries from the account service each time the page appears and
 * renders them as one HTML document in the Browser web view. Before the request it checks network
 * connectivity. The service's reply is either a marker string ("Unauthorized" or "GeneralError")
 * or JSON for a list of TermsAndConditionViewModel. The actInd activity indicator is switched on
 * at the start and off again on every exit path. The cancel button closes the page as a modal.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using SmartSensor.Models;
using SmartSensor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartSensor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsPage : ContentPage
    {
        public TermsAndConditionsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every appearance, so the terms are fetched again each time the page is shown.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                // Not awaited: GetTermsAndConditions catches its own errors, shows the alert and
                // hides the indicator itself.
                GetTermsAndConditions();
            }
            catch
            {
                await DisplayAlert("Error", "Error occurred while getting the Terms And Conditions from server.", "CANCEL");
            }
        }

        protected async void GetTermsAndConditions()
        {
            try
            {
                actInd.IsRunning = true;
                actInd.IsVisible = true;

                // Exits before creating the service, with the indicator already hidden.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    actInd.IsRunning = false;
                    actInd.IsVisible = false;

                    await DisplayAlert("Info", "No active internet connection found.", "CANCEL");
                    return;
                }

                AccountService accountService = new AccountService();
                var content = await accountService.GetTermsAndConditions();

                if (!string.IsNullOrEmpty(content))
                {
                    // On this marker, MainPage is replaced with a new LoginPage, so the whole
                    // current navigation stack is discarded.
                    if (content == "Unauthorized")
                    {
                        await DisplayAlert("Info", "Something went wrong. Please login again.", "CANCEL");
                        actInd.IsRunning = false;
                        actInd.IsVisible = false;
                        App.Current.MainPage = new LoginPage();
                        return;
                    }
                    else if (content == "GeneralError")
                    {
                        await DisplayAlert("Error", "Error occurred while fetching Terms And Conditions from server.", "CANCEL");
                        actInd.IsRunning = false;
                        actInd.IsVisible = false;
                        return;
                    }

                    // First parse into a token whose ToString gives JSON text again. If the reply
                    // is a JSON string holding the array, this unwraps it; if it is already an
                    // array, it is just re-serialized.
                    object json = JsonConvert.DeserializeObject(content);
                    List<TermsAndConditionViewModel> termsAndConditions = JsonConvert.DeserializeObject<List<TermsAndConditionViewModel>>(json.ToString());

                    HtmlWebViewSource htmlWebViewSource = new HtmlWebViewSource();

                    StringBuilder sb = new StringBuilder();
                    sb.Append("<html>");
                    sb.Append("<body  style=\"text-align: justify;\">");
                    // Each item's ValueText is inserted unescaped as HTML markup, in list order.
                    foreach (TermsAndConditionViewModel item in termsAndConditions)
                    {
                        sb.AppendLine(item.ValueText);
                    }
                    sb.Append("</body>");
                    sb.Append("</html>");

                    htmlWebViewSource.Html = sb.ToString();
                    Browser.Source = htmlWebViewSource;
                }

                // Also reached when content is null or empty, leaving the web view unchanged.
                actInd.IsRunning = false;
                actInd.IsVisible = false;
            }
            catch
            {
                actInd.IsRunning = false;
                actInd.IsVisible = false;
                await DisplayAlert("Error", "Error occurred while getting the Terms And Conditions from server.", "CANCEL");
            }
        }

        /// <summary>
        /// The page is expected to be shown modally, so closing pops the modal stack.
        /// </summary>
        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
