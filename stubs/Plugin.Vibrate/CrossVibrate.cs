// Stand-in for Plugin.Vibrate: Vibration writes "(vibrate n ms)" to the trace, which the host prints.
using System;
using System.Diagnostics;

namespace Plugin.Vibrate
{
    public interface IVibrate
    {
        void Vibration(TimeSpan? duration = null);
    }

    public class VibrateImplementation : IVibrate
    {
        public void Vibration(TimeSpan? duration = null) =>
            Trace.WriteLine($"(vibrate {(duration ?? TimeSpan.FromMilliseconds(500)).TotalMilliseconds} ms)");
    }

    public static class CrossVibrate
    {
        public static IVibrate Current { get; } = new VibrateImplementation();
    }
}
