// Stand-in phone: the Wi-Fi the phone is on, from SMARTSENSOR_WIFI_SSID and _BSSID; empty
// when it is on none.
using System;

namespace SmartSensor.Phone
{
    public class PhoneWifi : IWifi
    {
        public string getSsid()
        {
            return Environment.GetEnvironmentVariable("SMARTSENSOR_WIFI_SSID") ?? "";
        }

        public string getBssid()
        {
            return Environment.GetEnvironmentVariable("SMARTSENSOR_WIFI_BSSID") ?? "";
        }
    }
}
