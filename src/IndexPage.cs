using Xamarin.Forms;

namespace SmartSensor
{
    /// <summary>
    /// The signed-in user's home: the device list, the alerts and the settings as tabs.
    /// </summary>
    public class IndexPage : TabbedPage
    {
        public IndexPage()
        {
            Children.Add(new DashboardTab());
            Children.Add(new AlertsTab());
            Children.Add(new SettingTab());
        }
    }
}
