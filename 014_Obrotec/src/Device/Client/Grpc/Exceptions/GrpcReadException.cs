/*
 * Exception type that carries only a message, passed straight to Exception.
 */
using System;

namespace Obrotec.Device.Client.Grpc.Exceptions
{
    public class GrpcReadException : Exception
    {
        public GrpcReadException(string message) : base(message)
        {
            
        }
    }
}
