/*
 * Asynchronously creates a camera gRPC client for the device at a given IP address.
 */
using System.Net;
using Grpc.Core;
using Grpc.Net.Client;

namespace Obrotec.Device.Client.Grpc
{
    public interface IGrpcClientFactory
    {
        public Task<ICameraGrpcClient> CreateCameraGrpcClient(IPAddress address, CancellationToken ct = default);
    }
}
