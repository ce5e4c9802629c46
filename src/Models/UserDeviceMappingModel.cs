/*
 * Carries a single EqpId string naming one device.
 */
namespace SmartSensor.Models
{
    public class UserDeviceMappingModel
    {
        public string EqpId { get; set; }
    }
}
