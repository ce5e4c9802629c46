/*
 * Pairs a device's EqpId with four input names, each a plain string property.
 */
namespace SmartSensor.Models
{
    public class DeviceInputsModel
    {
        public string EqpId { get; set; }
        public string Input1 { get; set; }
        public string Input2 { get; set; }
        public string Input3 { get; set; }
        public string Input4 { get; set; }
    }
}
