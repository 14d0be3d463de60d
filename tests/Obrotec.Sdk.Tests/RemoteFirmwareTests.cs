// 016 FirmwareChecker against the stand-in update server (stubs/UpdateServer) on loopback, reached through the setting
// the service sets (FirmwareChecker.FirmwareApiUrlSetting); the packages are downloaded the way 009 SoftwareUpdater does.
using Obrotec.Device.Model;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders;
using UpdateServer;

namespace Obrotec.Sdk.Tests;

public sealed class RemoteFirmwareTests : IDisposable
{
    /// <summary>
    /// The server is told to offer this version, and the checks expect it back.
    /// </summary>
    private const string Offered = "2.6.0-rel.3+sha.1a2b3c4";
    /// <summary>
    /// Downloads go into this directory, which Dispose removes with its contents.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("sdk-remote-").FullName;
    /// <summary>
    /// One 30-second token bounds every server call and download in a test.
    /// </summary>
    private readonly CancellationTokenSource _timeout = new(TimeSpan.FromSeconds(30));

    public void Dispose()
    {
        // The setting is a process-wide environment variable, so it is cleared for the tests that
        // follow.
        Environment.SetEnvironmentVariable(FirmwareChecker.FirmwareApiUrlSetting, null);
        _timeout.Dispose();
        Directory.Delete(_dir, true);
    }

    private static async Task<StandInUpdateServer> StartServer(bool damaged)
    {
        // Port 0 lets the server pick a free port; Damaged makes it serve packages that fail their
        // checks.
        var server = new StandInUpdateServer(new UpdateServerOptions { Port = 0, Version = Offered, SmartbaseVersion = "1.8.0", Damaged = damaged });
        await server.StartAsync();
        // FirmwareChecker reads its server URL from this variable, so it must be set before any
        // checker call.
        Environment.SetEnvironmentVariable(FirmwareChecker.FirmwareApiUrlSetting, server.BaseUrl.ToString());
        return server;
    }

    private async Task<string> Download(Uri url)
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        // The local file takes the last segment of the URL's path as its name.
        var path = Path.Combine(_dir, Path.GetFileName(url.LocalPath));
        await File.WriteAllBytesAsync(path, await http.GetByteArrayAsync(url, _timeout.Token));
        return path;
    }

    [Fact]
    public async Task Latest_remote_version_is_the_release_the_server_offers_and_its_package_verifies_as_that_version()
    {
        await using var server = await StartServer(damaged: false);

        var ip = new FirmwareChecker(ConnectionType.IP, DeviceModel.L1);
        var remote = (await ip.GetLatestRemoteVersion(FirmwareChannel.Beta, new() { ["hostApplication"] = "tests" }, _timeout.Token)).Value!;
        Assert.Equal(Offered, remote.FirmwareVersion.MainDevice.ToString());
        // The downloaded package must carry the same main version the server advertised.
        Assert.Equal(remote.FirmwareVersion.MainDevice, (await ip.GetVersion(await Download(remote.DownloadUrl), _timeout.Token)).Value!.MainDevice);

        var usb = new FirmwareChecker(ConnectionType.Usb, DeviceModel.UsbAdapter);
        var adapter = (await usb.GetLatestRemoteVersion(FirmwareChannel.GA, new(), _timeout.Token)).Value!;
        // For the USB adapter the main version is the server's SmartbaseVersion and the sub-device
        // version is the offered camera release.
        Assert.Equal(("1.8.0", Offered), (adapter.FirmwareVersion.MainDevice.ToString(), adapter.FirmwareVersion.SubDevice?.ToString()));
        var package = (await usb.GetVersion(await Download(adapter.DownloadUrl), _timeout.Token)).Value!;
        // The HPK package must yield both versions the server advertised.
        Assert.Equal((adapter.FirmwareVersion.MainDevice, adapter.FirmwareVersion.SubDevice), (package.MainDevice, package.SubDevice));
    }

    [Fact]
    public async Task Damaged_downloads_fail_the_package_checks()
    {
        await using var server = await StartServer(damaged: true);
        var usb = new FirmwareChecker(ConnectionType.Usb, DeviceModel.IQ);
        var ip = new FirmwareChecker(ConnectionType.IP, DeviceModel.S1);

        var hpk = await usb.GetVersion(await Download((await usb.GetLatestRemoteVersion(FirmwareChannel.Stable, new(), _timeout.Token)).Value!.DownloadUrl), _timeout.Token);
        // A damaged HPK fails its hash check, so the result is InternalError with FileHashMismatch
        // in the message.
        Assert.Equal(StatusCode.InternalError, hpk.StatusCode);
        Assert.Contains("FileHashMismatch", hpk.Message);
        var cpio = await ip.GetVersion(await Download((await ip.GetLatestRemoteVersion(FirmwareChannel.Stable, new(), _timeout.Token)).Value!.DownloadUrl), _timeout.Token);
        // A damaged cpio package also fails as InternalError.
        Assert.Equal(StatusCode.InternalError, cpio.StatusCode);
    }

    [Fact]
    public async Task Unreachable_release_server_is_unavailable()
    {
        // Points the checker at port 1 on loopback, where this test expects the request to fail.
        Environment.SetEnvironmentVariable(FirmwareChecker.FirmwareApiUrlSetting, "http://127.0.0.1:1/");
        var result = await new FirmwareChecker(ConnectionType.IP, DeviceModel.L1).GetLatestRemoteVersion(FirmwareChannel.Beta, new(), _timeout.Token);
        // A failed connection to the release server is reported as Unavailable.
        Assert.Equal(StatusCode.Unavailable, result.StatusCode);
    }
}
