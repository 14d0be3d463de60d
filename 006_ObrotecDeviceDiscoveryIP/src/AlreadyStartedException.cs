/*
 * Thrown by discovery Start when a run is already active.
 */
using System;

namespace Obrotec.Device.Discovery.IP;

public class AlreadyStartedException : InvalidOperationException
{
    public AlreadyStartedException(string message) : base(message)
    {
    }
}
