// Stand-in for Unity's legacy UnityEngine.Network: only the local player's IP address (this machine's first IPv4 address).
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine
{
    public struct NetworkPlayer
    {
        public string ipAddress { get; internal set; }
    }

    public static class Network
    {
        public static NetworkPlayer player
        {
            get
            {
                IPAddress ip = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return new NetworkPlayer { ipAddress = (ip ?? IPAddress.Loopback).ToString() };
            }
        }
    }
}
