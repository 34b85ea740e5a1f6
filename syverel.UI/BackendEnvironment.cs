namespace syverel.UI
{
    /// <summary>
    /// The servers the app talks to.
    /// </summary>
    public enum BackendEnvironment
    {
        Production,
        PreProd,
        Quality,
        Development,
        Custom
    }
}
