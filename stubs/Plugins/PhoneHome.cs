// Stand-in: where the phone keeps an app's saved state. SMARTSENSOR_HOME names the folder;
// by default it is the user's local application-data folder + /SmartSensor.
using System;
using System.IO;

namespace Plugin.Settings
{
    public static class PhoneHome
    {
        public static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SMARTSENSOR_HOME");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmartSensor");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }
}
