/*
 * Outcome of a USB upgrade; RebootNeeded is neither Done nor Error.
 */
namespace Obrotec.Sdk.Upgraders.Usb;

internal enum UsbUpgradeStatus { Done, RebootNeeded, Error };
