/*
 * Stream over a fresh temporary file that other handles can read and that is deleted when the
 * stream closes.
 */
namespace Obrotec.Device.Proxy.Usb.Helpers;

internal class TempFileStream : FileStream
{
    public TempFileStream() : base(
        path: Path.GetTempFileName(),
        mode: FileMode.Create,
        access: FileAccess.ReadWrite,
        share: FileShare.Read,
        bufferSize: 4096,
        options: FileOptions.DeleteOnClose)
    {
    }
}
