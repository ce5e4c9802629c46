using System.Collections.Generic;

namespace SmartSensor.Models
{
    /// <summary>
    /// The unread alert counts per device, kept as JSON under the "Badges" setting.
    /// </summary>
    public class BadgeModel
    {
        public List<KeyValuePairModel> list { get; set; }
    }
}
