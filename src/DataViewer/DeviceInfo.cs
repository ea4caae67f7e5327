namespace DataViewer
{
    /// <summary>
    /// One Field/Description row of a device, as DataManager fills it and InfoContentGrid shows it.
    /// </summary>
    public class DeviceInfo
    {
        public string Field { get; set; } = "";
        public string Description { get; set; } = "";
    }
}
