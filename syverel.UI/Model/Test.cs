namespace syverel.UI.Model
{
    public enum TestStatus
    {
        New,
        Reading,
        Completed
    }

    public enum TestMode
    {
        Current,
        Previous
    }

    /// <summary>
    /// One test location and, once read, its probe measurement.
    /// </summary>
    public class Test
    {
        public string Room { get; set; }
        public string LocationDescription { get; set; }
        public string Comments { get; set; }
        public string Date { get; set; }
        /// <summary>The probe's measurement frame.</summary>
        public byte[] Data { get; set; }
        /// <summary>Data as a hex string, as the results server keeps it.</summary>
        public string ConvertedData { get; set; }
        /// <summary>The probe's final score.</summary>
        public int Calc { get; set; }
        public double Accuracy { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public TestStatus Status { get; set; }
        public TestMode Mode { get; set; }
        public bool InValid { get; set; }
        public bool IsInfested { get; set; }
    }
}
