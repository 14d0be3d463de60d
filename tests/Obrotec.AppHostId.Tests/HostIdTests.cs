/*
 * Checks that, after Initialize, HostIdResolver gives the first 32 hex characters of the SHA-256
 * of the trimmed /etc/machine-id, and that manufacturer and model are empty strings.
 */
using System.Security.Cryptography;
using System.Text;
using Obrotec.AppHostId;

namespace Obrotec.AppHostId.Tests;

public class HostIdTests
{
    [Fact]
    public void HostIdIsTheHashOfTheMachineIdTheOsKeeps()
    {
        var machineId = File.ReadAllText("/etc/machine-id").Trim();
        var expected = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machineId)))[..32];

        HostIdResolver.Initialize();

        Assert.Equal(expected, HostIdResolver.GetHostId());
        Assert.Equal("", HostInformation.GetManufacturer());
        Assert.Equal("", HostInformation.GetModel());
    }
}
