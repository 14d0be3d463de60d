using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders.Ip;
using Obrotec.Sdk.Upgraders.Usb;

namespace Obrotec.Sdk.Upgraders;

/// <summary>
/// The values follow the order of the sequence documented for Execute. Success and Failed are the
/// terminal states. Inserting a value changes the numbers of every state after it.
/// </summary>
public enum UpgradeState
{
    Started,
    RebootPreFlashExecute,
    RebootPreFlashReconnect,
    FlashUpload,
    Flash,
    RebootExecute,
    RebootReconnect,
    CommitUpload,
    CommitVerify,
    Success,
    Failed
};

/// <summary>
/// A firmware upgrader instance to help speak to gateways, explore the HPK, run an application
/// or Decode. Those are helper functions when executing the HPK upgrade.
/// </summary>
public interface IFirmwareUpgrader
{
    /// <summary>
    /// Executes the firmware upgrader sequentially
    /// </summary>
    /// <returns></returns>
    /// <remarks>
    /// <para>
    /// The firmware upgrader will perform sequential operations against a device for
    /// completing a device upgrade.
    /// </para>
    /// <para>
    /// The underlying operation sequence is (with update notifications in parenthesis):
    /// <list type="number">
    /// <item>Verify hpk target hash against gateway (Started)</item>
    /// <item>Execute pre-reboot action against gateway (RebootPreFlashExecute)</item>
    /// <item>Wait for gateway to reboot and reconnect (RebootPreFlashReconnect)</item> 
    /// <item>Upload payload image to gateway (FlashUpload)</item>
    /// <item>Flash image to axon (Flash)</item>
    /// <item>Wait for gateway to reboot (RebootExecute, RebootReconnect)</item>
    /// <item>Upload credential image to gateway (CommitUpload)</item>
    /// <item>Commit credentials to gateway (CommitVerify)</item>
    /// <item>Success or Failed</item>
    /// </list>
    /// </para>
    /// </remarks>
    Task<Result> Execute(CancellationToken ct = default);
}
