// Stand-in for Unity's UnityEngine.Ping: sends a real ICMP echo in the background (to the host of GUITAR_SERVER when that is set,
// as every outgoing request of the app); time is the round trip in ms, -1 until done or on failure.
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        volatile bool done;
        volatile int ms = -1;

        public string ip { get; }
        public bool isDone => done;
        public int time => done ? ms : -1;

        public Ping(string address)
        {
            ip = address;
            string server = System.Environment.GetEnvironmentVariable("GUITAR_SERVER");
            if (!string.IsNullOrEmpty(server)) address = new System.Uri(server).Host;
            Task.Run(async () =>
            {
                try
                {
                    using var p = new System.Net.NetworkInformation.Ping();
                    var reply = await p.SendPingAsync(address, 2000);
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) ms = (int)reply.RoundtripTime;
                }
                catch (System.Exception) { }
                done = true;
            });
        }

        public void DestroyPing() { }
    }
}
