/*
 * Runs IpUpgrader against a StandInCamera on loopback and against a port where nothing listens.
 * Each test writes a gzipped cpio package into a temporary file that Dispose deletes. The first
 * test checks the new version ends up Verified and that an empty file is rejected when the
 * upgrader is created. The second checks that a failed connection gives Unavailable.
 */
using System.Net;
using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Model;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders.Ip;
using ObrotecCamera;

namespace Obrotec.Sdk.Tests;

public sealed class IpUpgraderTests : IDisposable
{
    private readonly string _path = Path.GetTempFileName();
    /// <summary>
    /// This file stays empty, so IpUpgrader.Create rejects it.
    /// </summary>
    private readonly string _junkPath = Path.GetTempFileName();

    public void Dispose()
    {
        File.Delete(_path);
        File.Delete(_junkPath);
    }

    [Fact]
    public async Task Upgrade_flashes_the_package_reboots_the_camera_and_commits_the_new_version()
    {
        await using var camera = new StandInCamera(new CameraOptions { Model = DeviceModel.L1, GrpcPort = 0, RtspPort = -1, RebootTime = TimeSpan.FromMilliseconds(500) });
        await camera.StartAsync();
        File.WriteAllBytes(_path, FirmwarePackages.IpPackage("2.6.0-rel.1+sha.1111111"));
        // The factory uses the port the camera reports after starting.
        var factory = new GrpcClientFactory(camera.GrpcPort, 3000);

        var result = await IpUpgrader.Create(_path, IPAddress.Loopback, factory).Execute().WaitAsync(TimeSpan.FromSeconds(60));

        Assert.True(result.IsSuccess, result.ToString());
        Assert.Equal(("2.6.0-rel.1+sha.1111111", "Verified"), (camera.State.FirmwareVersion, camera.State.VersionState.ToString()));
        Assert.Throws<ArgumentException>(() => IpUpgrader.Create(_junkPath, IPAddress.Loopback, factory));
    }

    [Fact]
    public async Task Upgrade_of_an_unreachable_camera_fails_as_unavailable()
    {
        File.WriteAllBytes(_path, FirmwarePackages.IpPackage("2.6.0-rel.1+sha.1111111"));
        // Binding to port 0 takes a free port; stopping the listener leaves nothing listening
        // there.
        using var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var result = await IpUpgrader.Create(_path, IPAddress.Loopback, new GrpcClientFactory(closedPort, 1000)).Execute().WaitAsync(TimeSpan.FromSeconds(30));

        // With nothing listening, the upgrade fails as Unavailable, not as an internal error.
        Assert.Equal(StatusCode.Unavailable, result.StatusCode);
    }
}
