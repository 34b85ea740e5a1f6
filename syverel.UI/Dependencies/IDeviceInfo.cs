/*
 * App version contract; the Android implementation returns its assembly's three-part version.
 */
namespace syverel.Dependencies
{
    public interface IDeviceInfo
    {
        string AppVersionName { get; }
    }
}
