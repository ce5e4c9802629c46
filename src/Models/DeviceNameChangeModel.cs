/*
 * Pairs an EqpId with a DeviceName string, with no checks on either.
 */
namespace SmartSensor.Models
{
    public class DeviceNameChangeModel
    {
        public string EqpId { get; set; }
        public string DeviceName { get; set; }
    }
}
