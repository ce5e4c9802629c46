using System;

namespace SmartSensor.Models
{
    public class AlertModel
    {
        public string DeviceNumber { get; set; }
        public string DeviceName { get; set; }
        public string AlarmValue { get; set; }
        public string AlarmValueColor { get; set; }
        public string MappingDateTime { get; set; }
        public DateTime CurrentTimeStamp { get; set; }
        public string StringCurrentTimeStamp { get; set; }

        /// <summary>
        /// The device's type name, by the same rule as the device list.
        /// </summary>
        public string EqpTypeName
        {
            get { return new SensorModel { EqpId = DeviceNumber }.EqpTypeName; }
        }
    }
}
