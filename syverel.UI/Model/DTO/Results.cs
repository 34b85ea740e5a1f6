/*
 * Shapes of a test result and its GPS fix. The lower-case property names are kept exactly as the
 * server's field names.
 */
namespace syverel.UI.Model.DTO
{
    /// <summary>
    /// A test result as the results server keeps it.
    /// </summary>
    public class Results
    {
        public string comment { get; set; }
        public int finalResult { get; set; }
        public string resultData { get; set; }
        public string timestamp { get; set; }
        public string userId { get; set; }
        public string unit { get; set; }
        public string testLocation { get; set; }
        public GpsLocation gpsLocation { get; set; }
    }

    public class GpsLocation
    {
        public double accuracy { get; set; }
        public double lat { get; set; }
        public double lng { get; set; }
    }
}
