namespace DataViewer
{
    /// <summary>
    /// One Field/Description row of the host's system, battery or power details.
    /// </summary>
    public class SystemInfo
    {
        public string Field { get; set; } = "";
        public string Description { get; set; } = "";
    }
}
