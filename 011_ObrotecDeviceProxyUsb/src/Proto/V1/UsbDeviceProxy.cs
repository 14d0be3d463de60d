#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code
using pb = global::Google.Protobuf;
using grpccore = global::Grpc.Core;

namespace Obrotec.Device.Proxy.Usb.Proto.V1 {
  public static class UsbDeviceProxy
  {
    static readonly string __ServiceName = "obrotec.device.proxy.usb.proto.v1.UsbDeviceProxy";

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpccore::Marshaller<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockRequest> __Marshaller_obrotec_device_proxy_usb_proto_v1_DeviceLockRequest = grpccore::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpccore::Marshaller<global::Google.Protobuf.WellKnownTypes.Empty> __Marshaller_google_protobuf_Empty = grpccore::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Empty.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpccore::Marshaller<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest> __Marshaller_obrotec_device_proxy_usb_proto_v1_DeviceIdRequest = grpccore::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpccore::Marshaller<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockStatusResponse> __Marshaller_obrotec_device_proxy_usb_proto_v1_DeviceLockStatusResponse = grpccore::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockStatusResponse.Parser));

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpccore::Method<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_LockCommand = new grpccore::Method<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpccore::MethodType.Unary,
        __ServiceName,
        "LockCommand",
        __Marshaller_obrotec_device_proxy_usb_proto_v1_DeviceLockRequest,
        __Marshaller_google_protobuf_Empty);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpccore::Method<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_UnlockCommand = new grpccore::Method<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpccore::MethodType.Unary,
        __ServiceName,
        "UnlockCommand",
        __Marshaller_obrotec_device_proxy_usb_proto_v1_DeviceIdRequest,
        __Marshaller_google_protobuf_Empty);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpccore::Method<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockStatusResponse> __Method_LockStatusQuery = new grpccore::Method<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockStatusResponse>(
        grpccore::MethodType.Unary,
        __ServiceName,
        "LockStatusQuery",
        __Marshaller_obrotec_device_proxy_usb_proto_v1_DeviceIdRequest,
        __Marshaller_obrotec_device_proxy_usb_proto_v1_DeviceLockStatusResponse);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpccore::Method<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_ResetCommand = new grpccore::Method<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpccore::MethodType.Unary,
        __ServiceName,
        "ResetCommand",
        __Marshaller_obrotec_device_proxy_usb_proto_v1_DeviceIdRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::Obrotec.Device.Proxy.Usb.Proto.V1.UsbDeviceProxyReflection.Descriptor.Services[0]; }
    }

    /// <summary>Base class for server-side implementations of UsbDeviceProxy</summary>
    [grpccore::BindServiceMethod(typeof(UsbDeviceProxy), "BindService")]
    public abstract class UsbDeviceProxyBase
    {
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> LockCommand(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockRequest request, grpccore::ServerCallContext context)
      {
        throw new grpccore::RpcException(new grpccore::Status(grpccore::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> UnlockCommand(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest request, grpccore::ServerCallContext context)
      {
        throw new grpccore::RpcException(new grpccore::Status(grpccore::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockStatusResponse> LockStatusQuery(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest request, grpccore::ServerCallContext context)
      {
        throw new grpccore::RpcException(new grpccore::Status(grpccore::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Google.Protobuf.WellKnownTypes.Empty> ResetCommand(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest request, grpccore::ServerCallContext context)
      {
        throw new grpccore::RpcException(new grpccore::Status(grpccore::StatusCode.Unimplemented, ""));
      }

    }

    /// <summary>Client for UsbDeviceProxy</summary>
    public class UsbDeviceProxyClient : grpccore::ClientBase<UsbDeviceProxyClient>
    {
      /// <summary>Creates a new client for UsbDeviceProxy</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public UsbDeviceProxyClient(grpccore::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected UsbDeviceProxyClient(grpccore::ClientBase.ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      /// <summary>The call object associated with the RPC.</summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">An optional header containing custom metadata for the call.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> LockCommandAsync(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockRequest request, grpccore::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return LockCommandAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>The call object associated with the RPC.</summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> LockCommandAsync(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockRequest request, grpccore::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_LockCommand, null, options, request);
      }

      /// <summary>The call object associated with the RPC.</summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">An optional header containing custom metadata for the call.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> UnlockCommandAsync(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest request, grpccore::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return UnlockCommandAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>The call object associated with the RPC.</summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> UnlockCommandAsync(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest request, grpccore::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_UnlockCommand, null, options, request);
      }

      /// <summary>The call object associated with the RPC.</summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">An optional header containing custom metadata for the call.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockStatusResponse> LockStatusQueryAsync(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest request, grpccore::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return LockStatusQueryAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>The call object associated with the RPC.</summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockStatusResponse> LockStatusQueryAsync(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest request, grpccore::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_LockStatusQuery, null, options, request);
      }

      /// <summary>The call object associated with the RPC.</summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">An optional header containing custom metadata for the call.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> ResetCommandAsync(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest request, grpccore::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ResetCommandAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>The call object associated with the RPC.</summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> ResetCommandAsync(global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest request, grpccore::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ResetCommand, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected override UsbDeviceProxyClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new UsbDeviceProxyClient(configuration);
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpccore::SerializationContext context)
    {
      #if !GRPC_DISABLE_MESSAGE_ORIGINAL_FORMAT_OPTIMIZATION
      if (message is global::Google.Protobuf.IBufferMessage)
      {
        context.SetPayloadLength(message.CalculateSize());
        global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
        context.Complete();
        return;
      }
      #endif
      context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static class __Helper_MessageCache<T>
    {
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static T __Helper_DeserializeMessage<T>(grpccore::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      #if !GRPC_DISABLE_MESSAGE_ORIGINAL_FORMAT_OPTIMIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

      /// <summary>Creates service definition that can be registered with a server</summary>
      /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public static grpccore::ServerServiceDefinition BindService(UsbDeviceProxyBase serviceImpl)
      {
        return grpccore::ServerServiceDefinition.CreateBuilder()
            .AddMethod(__Method_LockCommand, serviceImpl.LockCommand)
            .AddMethod(__Method_UnlockCommand, serviceImpl.UnlockCommand)
            .AddMethod(__Method_LockStatusQuery, serviceImpl.LockStatusQuery)
            .AddMethod(__Method_ResetCommand, serviceImpl.ResetCommand).Build();
      }

      /// <summary>Register service method with a service binder with or without implementation. Useful when customizing the service binding logic.
      /// Note: this method is part of an experimental API that can change or be removed without any prior notice.</summary>
      /// <param name="serviceBinder">Service methods will be bound by calling <c>AddMethod</c> on this object.</param>
      /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public static void BindService(grpccore::ServiceBinderBase serviceBinder, UsbDeviceProxyBase serviceImpl)
      {
        serviceBinder.AddMethod(__Method_LockCommand, serviceImpl == null ? null : new grpccore::UnaryServerMethod<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.LockCommand));
        serviceBinder.AddMethod(__Method_UnlockCommand, serviceImpl == null ? null : new grpccore::UnaryServerMethod<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.UnlockCommand));
        serviceBinder.AddMethod(__Method_LockStatusQuery, serviceImpl == null ? null : new grpccore::UnaryServerMethod<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceLockStatusResponse>(serviceImpl.LockStatusQuery));
        serviceBinder.AddMethod(__Method_ResetCommand, serviceImpl == null ? null : new grpccore::UnaryServerMethod<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceIdRequest, global::Google.Protobuf.WellKnownTypes.Empty>(serviceImpl.ResetCommand));
      }

  }
}
#endregion
