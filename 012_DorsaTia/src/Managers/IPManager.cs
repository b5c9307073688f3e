/*
 * Reads the local machine's network state through static helpers: whether any network is
 * available, the first IPv4 address of the host's DNS entry, and the MAC of the first active
 * non-loopback adapter.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace DorsaTia.Managers
{
    internal class IPManager
    {
        public static bool IsNetworkAvailable => NetworkInterface.GetIsNetworkAvailable();

        public static string GetLocalIPAddress()
        {
            // Addresses are checked in DNS order and only the first InterNetwork (IPv4) one is
            // returned. If the host has only IPv6 addresses, the method throws instead of
            // returning null.
            foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                    return ip.ToString();

            throw new Exception("No network adapters with an IPv4 address found!");
        }

        public static string GetFirstMacAddress()
        {
            // Returns null when no adapter other than loopback is up.
            return NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up 
                && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
        }
    }
}
