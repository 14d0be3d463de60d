/*
 * Builds the protobuf file descriptor for four message types: HLinkCommandRequest,
 * HLinkQueryRequest, HLinkSubscribeRequest and HLinkResponse. The static constructor decodes
 * embedded Base64 bytes and links them to the descriptor of the Empty well-known type. It then
 * registers each CLR type with its parser and property names, and Descriptor exposes the result.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Obrotec.Device.Proxy.Usb.Proto.V1 {
  /// <summary>
  /// Static, so all of its state is the one descriptor field filled in by the type initializer.
  /// </summary>
  public static class HlinkTransportProxyReflection {
    #region Descriptor
    /// <summary>File descriptor for Protos/hlink_transport_proxy.proto</summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs the static constructor before this getter's first use, so callers get the built
    /// descriptor, not null.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// Runs once per process; if decoding or building throws, every later access to this class
    /// fails with a TypeInitializationException.
    /// </summary>
    static HlinkTransportProxyReflection() {
      // The chunks are joined into one Base64 string of serialized descriptor bytes; a malformed
      // string makes this call throw FormatException.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiJQcm90b3MvaGxpbmtfdHJhbnNwb3J0X3Byb3h5LnByb3RvEiBodWRkbHku",
            "ZGV2aWNlLnByb3h5LnVzYi5wcm90by52MRobZ29vZ2xlL3Byb3RvYnVmL2Vt",
            "cHR5LnByb3RvIl0KE0hMaW5rQ29tbWFuZFJlcXVlc3QSEQoJZGV2aWNlX2lk",
            "GAEgASgJEgwKBG5hbWUYAiABKAkSFAoMcGF5bG9hZF9zaXplGAMgASgDEg8K",
            "B3BheWxvYWQYBCABKAwiowEKEUhMaW5rUXVlcnlSZXF1ZXN0EhEKCWRldmlj",
            "ZV9pZBgBIAEoCRISCgpxdWVyeV9uYW1lGAIgASgJEhIKCnJlcGx5X25hbWUY",
            "AyABKAkSFAoMcGF5bG9hZF9zaXplGAQgASgDEg8KB3BheWxvYWQYBSABKAwS",
            "GgoNcmVwbHlfdGltZW91dBgGIAEoBUgAiAEBQhAKDl9yZXBseV90aW1lb3V0",
            "IjkKFUhMaW5rU3Vic2NyaWJlUmVxdWVzdBIRCglkZXZpY2VfaWQYASABKAkS",
            "DQoFdG9waWMYAiABKAkiNgoNSExpbmtSZXNwb25zZRIUCgxwYXlsb2FkX3Np",
            "emUYASABKAMSDwoHcGF5bG9hZBgCIAEoDDLdAgoTSExpbmtUcmFuc3BvcnRQ",
            "cm94eRJaCgdDb21tYW5kEjUuaHVkZGx5LmRldmljZS5wcm94eS51c2IucHJv",
            "dG8udjEuSExpbmtDb21tYW5kUmVxdWVzdBoWLmdvb2dsZS5wcm90b2J1Zi5F",
            "bXB0eSgBEnEKBVF1ZXJ5EjMuaHVkZGx5LmRldmljZS5wcm94eS51c2IucHJv",
            "dG8udjEuSExpbmtRdWVyeVJlcXVlc3QaLy5odWRkbHkuZGV2aWNlLnByb3h5",
            "LnVzYi5wcm90by52MS5ITGlua1Jlc3BvbnNlKAEwARJ3CglTdWJzY3JpYmUS",
            "Ny5odWRkbHkuZGV2aWNlLnByb3h5LnVzYi5wcm90by52MS5ITGlua1N1YnNj",
            "cmliZVJlcXVlc3QaLy5odWRkbHkuZGV2aWNlLnByb3h5LnVzYi5wcm90by52",
            "MS5ITGlua1Jlc3BvbnNlMAFiBnByb3RvMw=="));
      // Entries pair by position with the message types in the bytes, and each name array follows
      // field order. ReplyTimeout is also passed as a oneof name, so that field carries presence.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Obrotec.Device.Proxy.Usb.Proto.V1.HLinkCommandRequest), global::Obrotec.Device.Proxy.Usb.Proto.V1.HLinkCommandRequest.Parser, new[]{ "DeviceId", "Name", "PayloadSize", "Payload" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Obrotec.Device.Proxy.Usb.Proto.V1.HLinkQueryRequest), global::Obrotec.Device.Proxy.Usb.Proto.V1.HLinkQueryRequest.Parser, new[]{ "DeviceId", "QueryName", "ReplyName", "PayloadSize", "Payload", "ReplyTimeout" }, new[]{ "ReplyTimeout" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Obrotec.Device.Proxy.Usb.Proto.V1.HLinkSubscribeRequest), global::Obrotec.Device.Proxy.Usb.Proto.V1.HLinkSubscribeRequest.Parser, new[]{ "DeviceId", "Topic" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Obrotec.Device.Proxy.Usb.Proto.V1.HLinkResponse), global::Obrotec.Device.Proxy.Usb.Proto.V1.HLinkResponse.Parser, new[]{ "PayloadSize", "Payload" }, null, null, null, null)
          }));
    }
    #endregion
  }
}
#endregion
