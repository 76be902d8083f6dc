// Stand-in for the Xamarin.Essentials package (the served build throws from every device call):
// network state of a device that is online unless the host or tests set otherwise.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static readonly object Gate = new object();
        private static NetworkAccess access = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess
        {
            get { lock (Gate) return access; }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Stand-in knob: the device's network changes; raises ConnectivityChanged if it differs.</summary>
        public static void SetNetworkAccess(NetworkAccess value)
        {
            lock (Gate)
            {
                if (access == value)
                    return;
                access = value;
            }
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
        }
    }
}
