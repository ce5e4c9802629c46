/*
 * Holds a string Key and a string Value; BadgeModel keeps a list of these.
 */
namespace SmartSensor.Models
{
    public class KeyValuePairModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
