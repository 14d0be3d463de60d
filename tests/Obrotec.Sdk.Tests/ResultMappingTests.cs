/*
 * Checks that ToSdkResult turns each listed exception into a failed SDK result whose status code
 * matches the kind of exception and which carries that same exception object. Each row of Cases
 * goes through both the untyped and the typed overload, so the two must agree on every mapping.
 */
using Grpc.Core;
using Obrotec.Device.Model.Exceptions;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models.Exceptions;
using SdkStatus = Obrotec.Sdk.Models.StatusCode;

namespace Obrotec.Sdk.Tests;

public class ResultMappingTests
{
    /// <summary>
    /// Several exceptions share one status. OperationCanceledException counts as Timeout, like
    /// TimeoutException and a DeadlineExceeded RPC status. ObjectDisposedException counts as
    /// Unavailable, and InvalidOperationException falls to InternalError.
    /// </summary>
    public static TheoryData<Exception, SdkStatus> Cases => new()
    {
        { new TimeoutException(), SdkStatus.Timeout },
        { new OperationCanceledException(), SdkStatus.Timeout },
        { new RpcException(new Status(StatusCode.DeadlineExceeded, "")), SdkStatus.Timeout },
        { new UnavailableException("gone"), SdkStatus.Unavailable },
        { new ObjectDisposedException("client"), SdkStatus.Unavailable },
        { new RpcException(new Status(StatusCode.Unavailable, "")), SdkStatus.Unavailable },
        { new NotSupportedException(), SdkStatus.NotSupported },
        { new RpcException(new Status(StatusCode.Unimplemented, "")), SdkStatus.NotSupported },
        { new ExclusiveLockException("locked"), SdkStatus.PermissionDenied },
        { new RpcException(new Status(StatusCode.PermissionDenied, "")), SdkStatus.PermissionDenied },
        { new RpcException(new Status(StatusCode.Internal, "")), SdkStatus.InternalError },
        { new InvalidOperationException(), SdkStatus.InternalError },
    };

    [Theory]
    [MemberData(nameof(Cases))]
    public void A_failed_device_call_becomes_the_result_of_its_kind_and_keeps_the_exception(Exception error, SdkStatus expected)
    {
        var result = error.ToSdkResult();
        var typed = error.ToSdkResult<double>();
        Assert.Equal((expected, error, false), (result.StatusCode, result.Error, result.IsSuccess));
        // A failed typed result holds no value, so Value is default(double), which is 0.
        Assert.Equal((expected, error, 0d), (typed.StatusCode, typed.Error, typed.Value));
    }
}
