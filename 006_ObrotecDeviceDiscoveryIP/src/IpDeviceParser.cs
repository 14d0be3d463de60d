/*
 * Works out a discovered device's maker from its MAC address, falling back to the model-name
 * patterns. It also turns raw MAC or WS-Discovery endpoint text into a PhysicalAddress, giving
 * PhysicalAddress.None when the text is null or cannot be parsed.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Obrotec.Device.Discovery.IP.Models;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Extensions;

namespace Obrotec.Device.Discovery.IP;

internal class IpDeviceParser
{
    public static Manufacturer ManufacturerFromMacOrModel(PhysicalAddress mac, string modelName)
    {
        return !mac.IsObrotecDevice() 
            ? IpDeviceModelParser.FromFalconModelName(modelName).Manufacturer 
            : Manufacturer.Obrotec;
    }

    public static PhysicalAddress MacFromString(string mac)
    {
        if (mac == null)
        {
            return PhysicalAddress.None;
        }

        try
        {
            var index = mac.IndexOf("NetworkCamera#urn:uuid:", StringComparison.InvariantCulture);
            if (index > -1)
            {
                // The UUID after the marker is cut at the next '#', and its last '-' group is
                // treated as the MAC.
                mac = mac[(index + "NetworkCamera#urn:uuid:".Length)..];
                mac = mac.Split("#").First();
                mac = mac.Split("-").Last();
            }
            return PhysicalAddress.Parse(mac.ToUpperInvariant().Replace(":", string.Empty));
        }
        catch
        {
            return PhysicalAddress.None;
        }
    }
}
