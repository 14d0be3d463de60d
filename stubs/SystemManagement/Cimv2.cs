// Stand-in for the WMI classes of root\CIMV2 that 002 queries, read from this machine instead of Windows:
//   Win32_Processor          LoadPercentage: busy share of all processors (/proc/stat) over SampleInterval
//   Win32_OperatingSystem    TotalVisibleMemorySize, FreePhysicalMemory in KB (/proc/meminfo MemTotal, MemAvailable)
//   Win32_PerfFormattedData_PerfDisk_LogicalDisk   per volume, named by its mount point as DriveInfo names the drive:
//                            DiskReadBytesPersec, DiskWriteBytesPersec over SampleInterval (/proc/mounts, /proc/diskstats)
//   Win32_PerfFormattedData_Tcpip_NetworkInterface per interface, named by its description (on Linux its name) with
//                            ( ) # / \ replaced as the performance data does: BytesReceivedPersec, BytesSentPersec
//                            over SampleInterval (/proc/net/dev)
//   Win32_PnPEntity, Win32_USBHub, Win32_USBController: the devices plugged into the stand-in USB bus of this process
//                            (stubs/UsbDotNet, UsbBus.Shared) as USB\VID_xxxx&PID_xxxx\<serial>, its root hub and its
//                            host controller
using System.Text.RegularExpressions;
using UsbDotNet;
using UsbDotNet.Bus;

namespace System.Management;

internal static class Cimv2
{
    private static readonly TimeSpan SampleInterval = TimeSpan.FromMilliseconds(250);
    private const string RootHubId = @"USB\ROOT_HUB30\" + UsbBus.Number;
    private const string ControllerId = @"ROOT\USB_STAND_IN\" + UsbBus.Number;

    /// <summary>The instances of a class, each property by name; null for a class this stand-in does not know.</summary>
    internal static List<Dictionary<string, object?>>? Instances(string className) => className.ToLowerInvariant() switch
    {
        "win32_processor" => [Row(("DeviceID", "CPU0"), ("LoadPercentage", ProcessorLoad()))],
        "win32_operatingsystem" => [Row(("TotalVisibleMemorySize", MemInfoKb("MemTotal")), ("FreePhysicalMemory", MemInfoKb("MemAvailable")))],
        "win32_perfformatteddata_perfdisk_logicaldisk" => Rates(VolumeBytes)
            .Select(r => Row(("Name", r.Key), ("DiskReadBytesPersec", r.Value.A), ("DiskWriteBytesPersec", r.Value.B))).ToList(),
        "win32_perfformatteddata_tcpip_networkinterface" => Rates(InterfaceBytes)
            .Select(r => Row(("Name", r.Key), ("BytesReceivedPersec", r.Value.A), ("BytesSentPersec", r.Value.B))).ToList(),
        "win32_pnpentity" => [RootHub(), .. UsbBus.Shared.Devices.Select(UsbDevice)],
        "win32_usbhub" => [RootHub()],
        "win32_usbcontroller" => [Row(("Name", $"Stand-in USB Host Controller (bus {UsbBus.Number})"), ("DeviceID", ControllerId),
            ("PNPDeviceID", ControllerId), ("Manufacturer", "stubs/UsbDotNet"), ("Status", "OK"))],
        _ => null,
    };

    private static Dictionary<string, object?> Row(params (string Name, object? Value)[] properties) =>
        properties.ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);

    private static ushort ProcessorLoad()
    {
        var (busy, total) = CpuTimes();
        Thread.Sleep(SampleInterval);
        var (busyNow, totalNow) = CpuTimes();
        return totalNow > total ? (ushort)Math.Round(100.0 * (busyNow - busy) / (totalNow - total)) : (ushort)0;
    }

    /// <summary>Busy and total time of all processors: user nice system idle iowait irq softirq steal.</summary>
    private static (long Busy, long Total) CpuTimes()
    {
        var times = File.ReadLines("/proc/stat").First(l => l.StartsWith("cpu "))
            .Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(8).Select(long.Parse).ToArray();
        var total = times.Sum();
        return (total - times[3] - times[4], total);
    }

    private static ulong MemInfoKb(string field) =>
        ulong.Parse(File.ReadLines("/proc/meminfo").First(l => l.StartsWith(field + ":"))
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);

    /// <summary>Two readings of each instance's byte counters SampleInterval apart, as bytes per second.</summary>
    private static Dictionary<string, (ulong A, ulong B)> Rates(Func<Dictionary<string, (ulong A, ulong B)>> read)
    {
        var before = read();
        Thread.Sleep(SampleInterval);
        return read().Where(r => before.ContainsKey(r.Key)).ToDictionary(r => r.Key, r => (
            (ulong)((r.Value.A - before[r.Key].A) / SampleInterval.TotalSeconds),
            (ulong)((r.Value.B - before[r.Key].B) / SampleInterval.TotalSeconds)));
    }

    /// <summary>Bytes read and written of the block device under each mounted volume (sectors of 512 bytes).</summary>
    private static Dictionary<string, (ulong A, ulong B)> VolumeBytes()
    {
        var devices = File.ReadLines("/proc/diskstats").Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .ToDictionary(f => f[2], f => (ulong.Parse(f[5]) * 512, ulong.Parse(f[9]) * 512));
        var volumes = new Dictionary<string, (ulong A, ulong B)>();
        foreach (var mount in File.ReadLines("/proc/mounts").Select(l => l.Split(' ')).Where(f => f[0].StartsWith("/dev/")))
        {
            var device = Path.GetFileName(File.ResolveLinkTarget(mount[0], true)?.FullName ?? mount[0]);
            var mountPoint = Regex.Replace(mount[1], @"\\([0-7]{3})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 8)).ToString());
            if (devices.TryGetValue(device, out var bytes)) volumes[mountPoint] = bytes;
        }
        return volumes;
    }

    /// <summary>Bytes received and sent of each network interface.</summary>
    private static Dictionary<string, (ulong A, ulong B)> InterfaceBytes() =>
        File.ReadLines("/proc/net/dev").Skip(2).Select(l => l.Split(':', 2)).ToDictionary(
            l => l[0].Trim().Replace('(', '[').Replace(')', ']').Replace('#', '_').Replace('/', '_').Replace('\\', '_'),
            l => l[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) is var f ? (ulong.Parse(f[0]), ulong.Parse(f[8])) : default);

    private static Dictionary<string, object?> RootHub() =>
        Row(("Name", "USB Root Hub"), ("DeviceID", RootHubId), ("PNPDeviceID", RootHubId), ("Manufacturer", "(Standard USB HUBs)"),
            ("Status", "OK"), ("PNPClass", "USB"), ("Service", "USBHUB3"), ("Present", true));

    /// <summary>A device as Windows lists it with the driver its interfaces get: a composite device, or by the one interface's class.</summary>
    private static Dictionary<string, object?> UsbDevice(UsbDeviceSpec spec)
    {
        var id = $@"USB\VID_{spec.VendorId:X4}&PID_{spec.ProductId:X4}\{spec.Serial}";
        var (name, pnpClass, service) = spec.Interfaces.Count != 1 ? ("USB Composite Device", "USB", "usbccgp") : spec.Interfaces[0].Class switch
        {
            UsbClass.Video => ("USB Video Device", "Camera", "usbvideo"),
            UsbClass.Audio => ("USB Audio Device", "MEDIA", "usbaudio"),
            UsbClass.Hid => ("USB Input Device", "HIDClass", "HidUsb"),
            _ => ("WinUsb Device", "USBDevice", "WINUSB"),
        };
        return Row(("Name", name), ("DeviceID", id), ("PNPDeviceID", id), ("Manufacturer", null), ("Status", "OK"),
            ("PNPClass", pnpClass), ("Service", service), ("Present", true));
    }
}
