using syverel.Dependencies;
using syverel.UI;

namespace syverel.Droid
{
    /// <summary>
    /// Debug builds talk to the development servers, release builds to production.
    /// </summary>
    public class Settings : ISettings
    {
        public BackendEnvironment GetBackendEnvironment()
        {
#if DEBUG
            return BackendEnvironment.Development;
#else
            return BackendEnvironment.Production;
#endif
        }
    }
}
