namespace SmartSensor
{
    /// <summary>
    /// The Wi-Fi the phone is on; the platform implements it.
    /// </summary>
    public interface IWifi
    {
        string getSsid();
        string getBssid();
    }
}
