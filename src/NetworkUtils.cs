using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

public static class NetworkUtils
{
    /// <summary>
    /// This machine's IPv4 addresses on interfaces that are up, loopback left out, for the host to
    /// read out to the players who join.
    /// </summary>
    public static string GetLocalIPAddresses()
    {
        List<string> addresses = new List<string>();
        foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (nic.OperationalStatus != OperationalStatus.Up)
                continue;

            foreach (UnicastIPAddressInformation info in nic.GetIPProperties().UnicastAddresses)
            {
                if (info.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(info.Address))
                    addresses.Add(info.Address.ToString());
            }
        }

        if (addresses.Count == 0)
            return "No local IP address found.";
        return "Local IP: " + string.Join(", ", addresses);
    }
}
