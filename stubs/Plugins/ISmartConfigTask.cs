// Stand-in for the smart-config library's task: hands a device the Wi-Fi's name and password.
namespace EspTouchMultiPlatformLIbrary
{
    public interface ISmartConfigTask
    {
        void SetSmartConfigTask(string ssid, string bssid, string password);

        ISmartConfigResult executeForResult();
    }
}
