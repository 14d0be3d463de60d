/*
 * An RpcException built from a raw integer code and message, undefined codes included.
 */
using Grpc.Core;

namespace Obrotec.Device.Client.Grpc.Exceptions
{
    public class RpcTunnelException : RpcException
    {
        public RpcTunnelException(int statusCode, string message) : base(new Status((StatusCode)statusCode, message)) { }
    }
}
