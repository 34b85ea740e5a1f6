namespace syverel.UI.Model
{
    /// <summary>
    /// A test location the results server offers.
    /// </summary>
    public class Location
    {
        public string description { get; set; }
    }
}
