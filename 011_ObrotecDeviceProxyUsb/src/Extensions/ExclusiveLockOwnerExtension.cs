/*
 * Translates lock-owner values one to one between the SDK model enum and the proto V1 enum,
 * matching None, Caller and Other by name. Neither switch has a discard arm, so any other value
 * throws SwitchExpressionException.
 */
using Obrotec.Device.Model.Models;
using ExclusiveLockOwnerV1 = Obrotec.Device.Proxy.Usb.Proto.V1.ExclusiveLockOwner;

namespace Obrotec.Device.Proxy.Usb.Extensions;

internal static class ExclusiveLockOwnerExtension
{
    public static ExclusiveLockOwner ToSdkModel(this ExclusiveLockOwnerV1 owner) => owner switch
    {
        ExclusiveLockOwnerV1.None => ExclusiveLockOwner.None,
        ExclusiveLockOwnerV1.Caller => ExclusiveLockOwner.Caller,
        ExclusiveLockOwnerV1.Other => ExclusiveLockOwner.Other
    };

    public static ExclusiveLockOwnerV1 ToProtoV1(this ExclusiveLockOwner owner) => owner switch
    {
        ExclusiveLockOwner.None => ExclusiveLockOwnerV1.None,
        ExclusiveLockOwner.Caller => ExclusiveLockOwnerV1.Caller,
        ExclusiveLockOwner.Other => ExclusiveLockOwnerV1.Other
    };
}
