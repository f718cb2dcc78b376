// Stand-in for Xam.Plugin.Connectivity's CrossConnectivity: only the members the app calls.
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        /// <summary>True while the machine has a network interface that is up (loopback counts).</summary>
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        private static readonly IConnectivity current = new ConnectivityImplementation();

        public static IConnectivity Current => current;

        private sealed class ConnectivityImplementation : IConnectivity
        {
            public bool IsConnected
            {
                get
                {
                    try
                    {
                        // The plugin asks the platform's connection service instead, which does
                        // not count loopback.
                        return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up);
                    }
                    catch (NetworkInformationException)
                    {
                        return false;
                    }
                }
            }
        }
    }
}
