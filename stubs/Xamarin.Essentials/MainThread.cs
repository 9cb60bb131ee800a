// Stand-in for Xamarin.Essentials' MainThread, whose netstandard build throws off a device. It hands
// on to Xamarin.Forms' Device, so the host's main thread (its platform services) runs the action.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }
}
