namespace SmartSensor
{
    /// <summary>
    /// The server's addresses and the state the pages share. Every address is built from BaseUrl
    /// when it is read, so a new BaseUrl applies from the next request on.
    /// </summary>
    public static class ServerDetail
    {
        public static string BaseUrl { get; set; } = "http://127.0.0.1:5080/";

        public static string RestUrl => BaseUrl + "api/Account/Login";
        public static string LogOutUrl => BaseUrl + "api/Account/Logout";
        public static string SignUpUrl => BaseUrl + "api/Account/Register";
        public static string Path_ForgotPassword => BaseUrl + "api/Account/ForgotPassword";
        public static string Path_GetTermsAndConditions => BaseUrl + "api/Account/TermsAndConditions";
        public static string Path_GetLatestValue => BaseUrl + "api/Sensor/GetLatestValue";
        public static string Path_AddDeviceToUser => BaseUrl + "api/Sensor/AddDeviceToUser";
        public static string Path_RemoveDeviceFromUser => BaseUrl + "api/Sensor/RemoveDeviceFromUser";
        public static string Path_UpdateDeviceNameForUser => BaseUrl + "api/Sensor/UpdateDeviceNameForUser";
        public static string Path_CheckDeviceForConfig => BaseUrl + "api/Sensor/CheckDeviceForConfig";
        public static string Path_UpdateDeviceInputsNameForUser => BaseUrl + "api/Sensor/UpdateDeviceInputsNameForUser";
        public static string Path_GetDoAndDontsList => BaseUrl + "api/Sensor/GetDosAndDontsList";
        public static string Path_GetAllAlertsForUser => BaseUrl + "api/Alert/GetAllAlertsForUser";
        public static string Path_GetAlertsForUserDevice => BaseUrl + "api/Alert/GetAlertsForUserDevice";

        /// <summary>
        /// While true, the device list refreshes every two minutes.
        /// </summary>
        public static bool StartTimer { get; set; }

        /// <summary>
        /// While true, the last setup step keeps asking the server for the new device.
        /// </summary>
        public static bool StartCallbackTimer { get; set; }

        public static string ScannedQRCodeResult { get; set; } = "";

        public static int Config_Step { get; set; }
    }
}
