/*
 * Backend choice; Android returns Development in debug builds, Production otherwise.
 */
using syverel.UI;

namespace syverel.Dependencies
{
    public interface ISettings
    {
        BackendEnvironment GetBackendEnvironment();
    }
}
