// Stand-in server: a device the vendor made, and who it is mapped to.
namespace SmartSensor.Server;

public class Device
{
    public string EqpId { get; set; } = "";
    public string Value { get; set; } = "";
    public string DeviceStatus { get; set; } = "";
    public bool Online { get; set; }
    public string? Owner { get; set; }
    public string? DeviceName { get; set; }
    public string? MappingDateTime { get; set; }
    public string? Input1 { get; set; }
    public string? Input2 { get; set; }
    public string? Input3 { get; set; }
    public string? Input4 { get; set; }
}
