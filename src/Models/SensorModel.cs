using System.Linq;

namespace SmartSensor.Models
{
    /// <summary>
    /// One device as the server reports it, plus what the list shows for it. The type, its name
    /// and the pictures follow from EqpId and DeviceStatus, so a copy of the server's fields is
    /// enough to show a row.
    /// </summary>
    public class SensorModel
    {
        static readonly string[] EqpTypes = { "TSCG230", "TSGC230", "TSFC122", "TSCF122", "TSFC242", "TSCF242", "TSFC244", "TSCF244", "TRUEX" };

        public string DeviceName { get; set; }
        public string EqpId { get; set; }
        public string Value { get; set; }
        public string DeviceStatus { get; set; }
        public string MappingDateTime { get; set; }
        public string Input1 { get; set; }
        public string Input2 { get; set; }
        public string Input3 { get; set; }
        public string Input4 { get; set; }
        public string CurrentDatetime { get; set; }
        public string ValueColor { get; set; }
        public string NumberOfNotifications { get; set; }
        public string ShowBadgeNotification { get; set; }

        /// <summary>
        /// The type code that the id holds, e.g. "TSCG230" for "TSCG230-0001"; empty when none.
        /// </summary>
        public string EqpType
        {
            get { return EqpTypes.FirstOrDefault(x => (EqpId ?? "").Contains(x)) ?? ""; }
        }

        /// <summary>
        /// Named as DeviceInfoPage heads the types: gas, Wi-Fi extender, and fire for the rest.
        /// </summary>
        public string EqpTypeName
        {
            get
            {
                if (EqpType == "TSCG230" || EqpType == "TSGC230")
                {
                    return "Gas Detector";
                }
                return EqpType == "TRUEX" ? "WiFi Extender" : "Fire Detector";
            }
        }

        public string ImageSource
        {
            get { return "ic_" + EqpTypeName.ToLower().Replace(' ', '_') + ".png"; }
        }

        public string StatusImageSource
        {
            get { return DeviceStatus == "Online" ? "ic_online.png" : "ic_offline.png"; }
        }
    }
}
