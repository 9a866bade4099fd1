// Stands in for Unity's legacy UnityEngine.Network / NetworkPlayer (removed from Unity): the local IPv4 address of this machine.
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

public static class Network
{
    public static NetworkPlayer player
    {
        get { return new NetworkPlayer(); }
    }
}

public struct NetworkPlayer
{
    public string ipAddress
    {
        get
        {
            IPAddress address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            return (address ?? IPAddress.Loopback).ToString();
        }
    }
}
