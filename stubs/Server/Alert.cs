// Stand-in server: one alarm a device sent.
namespace SmartSensor.Server;

public class Alert
{
    public string DeviceNumber { get; set; } = "";
    public string AlarmValue { get; set; } = "";
    public DateTime CurrentTimeStamp { get; set; }
}
