/*
 * Caches one IPv4 address per host name, filled by background lookups and read by getIp; every
 * access takes a lock on the dictionary because lookups finish on a thread-pool thread.
 * getHostName pulls the host from an absolute URL so it can serve as the key.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// 域名解析缓存：预先解析接口域名，网络出错时用 IP 重试
/// </summary>
public class HttpDNSTool : Singleton<HttpDNSTool>
{
    readonly Dictionary<string, string> domainIps = new Dictionary<string, string>();

    public void QueryDomainIfNoExist(string domain)
    {
        lock (domainIps)
        {
            // A null or empty name, or one already cached, starts no lookup.
            if (string.IsNullOrEmpty(domain) || domainIps.ContainsKey(domain))
                return;
        }
        // The method returns before the lookup ends, and two calls made before it ends both query;
        // the later write wins.
        Task.Run(async () =>
        {
            try
            {
                foreach (IPAddress address in await Dns.GetHostAddressesAsync(domain))
                {
                    // IPv6 addresses are skipped, and only the first IPv4 address is stored.
                    if (address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    lock (domainIps)
                        domainIps[domain] = address.ToString();
                    return;
                }
            }
            catch (Exception)
            {
                // 解析失败：不缓存，下次再查
            }
        });
    }

    public string getHostName(string url)
    {
        Uri uri;
        // A string that is not an absolute URL comes back unchanged.
        return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host : url;
    }

    public string getIp(string host)
    {
        lock (domainIps)
        {
            string ip;
            // An empty result means not yet resolved, failed or never requested.
            return host != null && domainIps.TryGetValue(host, out ip) ? ip : string.Empty;
        }
    }
}
