// Stand-in for the sensor device taking the Wi-Fi's name and password by smart config. The
// device joins only the phone's Wi-Fi (SMARTSENSOR_WIFI_SSID) with its real password
// (SMARTSENSOR_WIFI_PASSWORD) and then answers with its address; otherwise it never answers
// and the setup fails.
using System;
using EspTouchMultiPlatformLIbrary;

namespace SmartSensor.Phone
{
    public class SensorDeviceSetup : ISmartConfigHelper, ISmartConfigTask, ISmartConfigResult
    {
        private bool joined;

        public ISmartConfigTask CreatePlatformTask()
        {
            return new SensorDeviceSetup();
        }

        public void SetSmartConfigTask(string ssid, string bssid, string password)
        {
            string wifi = Environment.GetEnvironmentVariable("SMARTSENSOR_WIFI_SSID");
            joined = !string.IsNullOrEmpty(wifi) && ssid == wifi && password == Environment.GetEnvironmentVariable("SMARTSENSOR_WIFI_PASSWORD");
        }

        public ISmartConfigResult executeForResult()
        {
            return this;
        }

        public bool isSuc()
        {
            return joined;
        }

        public string getInetAddress()
        {
            return joined ? "192.0.2.10" : null;
        }
    }
}
