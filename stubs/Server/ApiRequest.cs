// Stand-in server: the body of any of the app's POST requests; each reads the fields it needs.
namespace SmartSensor.Server;

public class ApiRequest
{
    public string? Email { get; set; }
    public string? Password { get; set; }
    public string? ConfirmPassword { get; set; }
    public string? EqpId { get; set; }
    public string? DeviceName { get; set; }
    public string? Input1 { get; set; }
    public string? Input2 { get; set; }
    public string? Input3 { get; set; }
    public string? Input4 { get; set; }
}
