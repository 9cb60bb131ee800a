// Stand-in for Plugin.DeviceInfo: the host machine is the device. Id and DeviceName come from the
// machine's name, so they stay the same across runs.
using System;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Id { get; }
        string DeviceName { get; }
    }
}

namespace Plugin.DeviceInfo
{
    using Plugin.DeviceInfo.Abstractions;

    public static class CrossDeviceInfo
    {
        class HostDeviceInfo : IDeviceInfo
        {
            public string Id => "host-" + Environment.MachineName.ToLowerInvariant();
            public string DeviceName => Environment.MachineName;
        }

        public static IDeviceInfo Current { get; } = new HostDeviceInfo();
    }
}
