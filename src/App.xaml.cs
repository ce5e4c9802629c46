

/*
 * Picks the start page by whether saved credentials exist in the application properties, and keeps
 * the latest push-notification token in the settings store.
 */
using Plugin.FirebasePushNotification;

using Xamarin.Forms;

using Plugin.Settings.Abstractions;
using Plugin.Settings;
namespace SmartSensor
{
    public partial class App : Application
    {
        private static ISettings Settings
        {
            get => CrossSettings.Current;
        }

        public App()
        {

            InitializeComponent();
            // Both keys must exist; if either is missing the login page is shown, without a
            // navigation stack.
            if ((Application.Current.Properties.ContainsKey("UserName")) && Application.Current.Properties.ContainsKey("Password"))
            {
                MainPage = new NavigationPage(new IndexPage());
            }
            else
            {
                MainPage = new LoginPage();
            }
        }

        protected override void OnStart()
        {
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                // Overwrites any earlier token, so only the newest one is kept.
                Settings.AddOrUpdateValue("FCM_Token", p.Token, null);
            };
        }

        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {
        }
    }
}
