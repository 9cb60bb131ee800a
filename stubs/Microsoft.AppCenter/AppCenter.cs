// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes: a reporting service that can't be had
// here. Start records the services it was given and reports nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static IList<Type> StartedServices { get; } = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            foreach (var service in services)
                StartedServices.Add(service);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes { }
}
