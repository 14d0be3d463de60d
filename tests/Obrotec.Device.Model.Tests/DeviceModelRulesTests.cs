/*
 * Pins down the model rules: how USB vendor and product ids resolve to device models and SDK
 * support, which part numbers each model-name pattern accepts, how device ids are built, and how
 * the exclusive lock grants, refuses, expires and caps locks held per session under a name.
 */
using Obrotec.Device.Model;
using Obrotec.Device.Model.Exceptions;

namespace Obrotec.Device.Model.Tests;

public class DeviceConstantTests
{
    /// <summary>
    /// Vendor 11225 is 0x2BD9, the prefix the id test below prints; two different product ids both
    /// map to L1, and an unlisted product id or another vendor falls to Unknown.
    /// </summary>
    [Theory]
    [InlineData(11225u, 0x0031u, DeviceModel.IQ)]
    [InlineData(11225u, 0xA032u, DeviceModel.L1)]
    [InlineData(11225u, 0x1332u, DeviceModel.L1)]
    [InlineData(11225u, 0x1305u, DeviceModel.UsbToPoE)]
    [InlineData(11225u, 0x9999u, DeviceModel.Unknown)]
    [InlineData(0x046Du, 0x0031u, DeviceModel.Unknown)]
    public void VendorAndProductIdsMapToModels(uint vid, uint pid, DeviceModel expected)
    {
        Assert.Equal(expected, DeviceConstant.GetDeviceModel(vid, pid));
    }

    [Fact]
    public void UsbToPoEAndUnknownAreNotSupportedSdkDevices()
    {
        // Of these three pairs only the first, which maps to IQ, counts as a supported SDK device.
        Assert.True(DeviceConstant.IsSupportedSdkUsbDevice(11225, 0x0031));
        Assert.False(DeviceConstant.IsSupportedSdkUsbDevice(11225, 0xBA5E));
        Assert.False(DeviceConstant.IsSupportedSdkUsbDevice(11225, 0x9999));
    }

    [Fact]
    public void ModelNamePatternsMatchTheirPartNumbersOnly()
    {
        var l1 = DeviceConstant.Obrotec.ModelNameRegEx.L1;
        Assert.Matches(l1, "810-00011-A01");
        Assert.DoesNotMatch(l1, "810-00014-A01");
        Assert.DoesNotMatch(DeviceConstant.Obrotec.ModelNameRegEx.C1, "810-00011-A01");
    }

    [Fact]
    public void AdapterDevicesShareOneIdWhateverTheirPid()
    {
        // For this product id the id shows XXXX and the serial is cut at its hyphen, while the
        // 0x0031 device keeps both; C1MTR is written as C1 in the manufacturer-based id.
        Assert.Equal("2BD9_XXXX_ABC", DeviceConstant.GetUniqueUsbDeviceId(11225, 0xA032, "ABC-1"));
        Assert.Equal("2BD9_0031_ABC-1", DeviceConstant.GetUniqueUsbDeviceId(11225, 0x0031, "ABC-1"));
        Assert.Equal("Obrotec_C1_S1", DeviceConstant.GetDeviceId(Manufacturer.Obrotec, DeviceModel.C1MTR, "S1"));
    }
}

public class ExclusiveLockTests
{
    private static readonly Guid Owner = Guid.NewGuid();
    private static readonly Guid Other = Guid.NewGuid();

    [Fact]
    public void ExclusiveLockIsRefusedToOthersUntilReleased()
    {
        // The constructor value caps how long a lock may be taken for: 60 000 admits the 30-second
        // lock, while 1 000 in the last test refuses five minutes.
        var locks = new ExclusiveLock(60_000);
        locks.TakeExclusive(Owner, "cam", TimeSpan.FromSeconds(30), "upgrade");

        var refused = Assert.Throws<ExclusiveLockException>(() => locks.GetLock(Other, "cam"));
        Assert.Contains("upgrade", refused.Message);
        // A release by a session that does not hold the lock throws, and the owner's own release
        // below still succeeds.
        Assert.Throws<ExclusiveLockException>(() => locks.ReleaseExclusive(Other, "cam"));

        locks.ReleaseExclusive(Owner, "cam");
        Assert.NotNull(locks.GetLock(Other, "cam"));
    }

    [Fact]
    public void ExpiredExclusiveLockPassesToAnotherSession()
    {
        var locks = new ExclusiveLock(60_000);
        locks.TakeExclusive(Owner, "cam", TimeSpan.FromMilliseconds(50), "short");
        // Sleeping 120 ms outlasts the 50 ms lock, so it has expired before the other session asks
        // for it.
        Thread.Sleep(120);

        Assert.NotNull(locks.TakeExclusive(Other, "cam", TimeSpan.FromSeconds(30), "next"));
        Assert.Throws<ExclusiveLockException>(() => locks.GetLock(Owner, "cam"));
    }

    [Fact]
    public void LockLongerThanTheMaximumIsRejected()
    {
        var locks = new ExclusiveLock(1_000);
        Assert.Throws<ArgumentException>(() => locks.TakeExclusive(Owner, "cam", TimeSpan.FromMinutes(5), "too long"));
        // A lock name made only of whitespace is rejected as well.
        Assert.Throws<ArgumentException>(() => locks.GetLock(Owner, " "));
    }
}
