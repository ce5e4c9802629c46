// Stand-in server: the safety advice for one device type.
namespace SmartSensor.Server;

public class DosAndDonts
{
    public List<string> Dos { get; set; } = new();
    public List<string> Donts { get; set; } = new();
}
