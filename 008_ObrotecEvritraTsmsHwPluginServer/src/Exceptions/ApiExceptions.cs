/*
 * Exception types built on framework bases. In ToTsmsReturnCode, ArgumentNotProvidedException
 * falls under the ArgumentException case, and DeviceNotFoundException is matched before the
 * IOException case.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer.Exceptions;

public sealed class ArgumentNotProvidedException(string message) : ArgumentException(message);

public sealed class DeviceNotFoundException(string message) : IOException(message);

public sealed class InvalidStateException(string message) : InvalidOperationException(message);

public sealed class RpcMethodNotImplementedException(string methodName) : NotImplementedException($"RPC method '{methodName}' not implemented.");
