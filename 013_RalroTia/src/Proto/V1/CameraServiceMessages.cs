#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace RalroTia.Proto.V1 {

#region Enums
/// <summary>
/// Severity rises from Trace (0) to Critical (5); an unset field reads as Trace.
/// </summary>
public enum LogLevel {
  [pbr::OriginalName("Trace")] Trace = 0,
  [pbr::OriginalName("Debug")] Debug = 1,
  [pbr::OriginalName("Information")] Information = 2,
  [pbr::OriginalName("Warning")] Warning = 3,
  [pbr::OriginalName("Error")] Error = 4,
  [pbr::OriginalName("Critical")] Critical = 5,
  [pbr::OriginalName("None")] None = 6,
}

/// <summary>
/// An unset field reads as Unknown (0).
/// </summary>
public enum FwUpdateScheduleStatusCodes {
  [pbr::OriginalName("Unknown")] Unknown = 0,
  [pbr::OriginalName("Success")] Success = 1,
  [pbr::OriginalName("Failed")] Failed = 2,
}

#endregion Enums
}
#endregion Designer generated code
