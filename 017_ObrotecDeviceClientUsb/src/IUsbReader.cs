/*
 * Declares a disposable USB reader that fills a given buffer and reports a UsbIOResult.
 */
using System;

namespace Obrotec.Device.Client.Usb
{
    public interface IUsbReader : IDisposable
    {
        UsbIOResult Read(byte[] buffer);
    }
}
