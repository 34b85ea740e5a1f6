/*
 * Holds one chart sample, an elapsed minute and its reading value, filled by
 * ResultsTestingViewModel.
 */
namespace syverel.ViewModel
{
    public class DataPoint
    {
        public float minute { get; set; }
        public float value { get; set; }
    }
}
