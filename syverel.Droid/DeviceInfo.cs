using syverel.Dependencies;

namespace syverel.Droid
{
    public class DeviceInfo : IDeviceInfo
    {
        /// <summary>The head assembly's version, e.g. "1.0.0".</summary>
        public string AppVersionName => typeof(DeviceInfo).Assembly.GetName().Version.ToString(3);
    }
}
