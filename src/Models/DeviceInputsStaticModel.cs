namespace SmartSensor.Models
{
    /// <summary>
    /// The input names last saved by ChangeInputsPage, read back by DeviceInfoPage.
    /// </summary>
    public static class DeviceInputsStaticModel
    {
        public static string EqpId { get; set; }
        public static string Input1 { get; set; }
        public static string Input2 { get; set; }
        public static string Input3 { get; set; }
        public static string Input4 { get; set; }
    }
}
