#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace Obrotec.Device.Proxy.Usb.Proto.V1 {
  public static class UsbDiscoveryProxy
  {
    static readonly string __ServiceName = "obrotec.device.proxy.usb.proto.v1.UsbDiscoveryProxy";

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoRequest> __Marshaller_obrotec_device_proxy_usb_proto_v1_EchoRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoResponse> __Marshaller_obrotec_device_proxy_usb_proto_v1_EchoResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoResponse.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Protobuf.WellKnownTypes.Empty> __Marshaller_google_protobuf_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Empty.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo> __Marshaller_obrotec_device_proxy_usb_proto_v1_DeviceInfo = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo.Parser));

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static class __Helper_MessageCache<T>
    {
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      #if !GRPC_DISABLE_FAST_SERIALIZATION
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

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      #if !GRPC_DISABLE_FAST_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoRequest, global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoResponse> __Method_Echo = new grpc::Method<global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoRequest, global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "Echo",
        __Marshaller_obrotec_device_proxy_usb_proto_v1_EchoRequest,
        __Marshaller_obrotec_device_proxy_usb_proto_v1_EchoResponse);

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo> __Method_DeviceConnect = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "DeviceConnect",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_obrotec_device_proxy_usb_proto_v1_DeviceInfo);

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo> __Method_DeviceDisconnect = new grpc::Method<global::Google.Protobuf.WellKnownTypes.Empty, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo>(
        grpc::MethodType.ServerStreaming,
        __ServiceName,
        "DeviceDisconnect",
        __Marshaller_google_protobuf_Empty,
        __Marshaller_obrotec_device_proxy_usb_proto_v1_DeviceInfo);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::Obrotec.Device.Proxy.Usb.Proto.V1.UsbDiscoveryProxyReflection.Descriptor.Services[0]; }
    }

    /// <summary>Base class for server-side implementations of UsbDiscoveryProxy</summary>
    [grpc::BindServiceMethod(typeof(UsbDiscoveryProxy), "BindService")]
    public abstract class UsbDiscoveryProxyBase
    {
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task<global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoResponse> Echo(global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task DeviceConnect(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::IServerStreamWriter<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo> responseStream, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::System.Threading.Tasks.Task DeviceDisconnect(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::IServerStreamWriter<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo> responseStream, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

    }

    /// <summary>Client for UsbDiscoveryProxy</summary>
    public class UsbDiscoveryProxyClient : grpc::ClientBase<UsbDiscoveryProxyClient>
    {
      /// <summary>Creates a new client for UsbDiscoveryProxy</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public UsbDiscoveryProxyClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      protected UsbDiscoveryProxyClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoResponse Echo(global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return Echo(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoResponse Echo(global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_Echo, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoResponse> EchoAsync(global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return EchoAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoResponse> EchoAsync(global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_Echo, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncServerStreamingCall<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo> DeviceConnect(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return DeviceConnect(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncServerStreamingCall<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo> DeviceConnect(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncServerStreamingCall(__Method_DeviceConnect, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncServerStreamingCall<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo> DeviceDisconnect(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return DeviceDisconnect(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncServerStreamingCall<global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo> DeviceDisconnect(global::Google.Protobuf.WellKnownTypes.Empty request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncServerStreamingCall(__Method_DeviceDisconnect, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      protected override UsbDiscoveryProxyClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new UsbDiscoveryProxyClient(configuration);
      }
    }

    /// <summary>Creates service definition that can be registered with a server</summary>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public static grpc::ServerServiceDefinition BindService(UsbDiscoveryProxyBase serviceImpl)
    {
      return grpc::ServerServiceDefinition.CreateBuilder()
          .AddMethod(__Method_Echo, serviceImpl.Echo)
          .AddMethod(__Method_DeviceConnect, serviceImpl.DeviceConnect)
          .AddMethod(__Method_DeviceDisconnect, serviceImpl.DeviceDisconnect).Build();
    }

    /// <summary>Register service method with a service binder with or without implementation. Useful when customizing the service binding logic.
    /// Note: this method is part of an experimental API that can change or be removed without any prior notice.</summary>
    /// <param name="serviceBinder">Service methods will be bound by calling <c>AddMethod</c> on this object.</param>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public static void BindService(grpc::ServiceBinderBase serviceBinder, UsbDiscoveryProxyBase serviceImpl)
    {
      serviceBinder.AddMethod(__Method_Echo, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoRequest, global::Obrotec.Device.Proxy.Usb.Proto.V1.EchoResponse>(serviceImpl.Echo));
      serviceBinder.AddMethod(__Method_DeviceConnect, serviceImpl == null ? null : new grpc::ServerStreamingServerMethod<global::Google.Protobuf.WellKnownTypes.Empty, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo>(serviceImpl.DeviceConnect));
      serviceBinder.AddMethod(__Method_DeviceDisconnect, serviceImpl == null ? null : new grpc::ServerStreamingServerMethod<global::Google.Protobuf.WellKnownTypes.Empty, global::Obrotec.Device.Proxy.Usb.Proto.V1.DeviceInfo>(serviceImpl.DeviceDisconnect));
    }

  }
}
#endregion
