/*
 * Device families whose firmware can be looked up; each EnumMember string is the serialized name,
 * not the member name.
 */
using System.Runtime.Serialization;

namespace Obrotec.Sdk.Gateways;

public enum FirmwareTarget
{
    [EnumMember(Value = "l1")]
    L1,
    [EnumMember(Value = "s1")]
    S1,
    [EnumMember(Value = "iq")]
    IQ,
    [EnumMember(Value = "canvas")]
    Canvas,
    [EnumMember(Value = "go")]
    Go,
    [EnumMember(Value = "crew")]
    Crew,
    /// <summary>
    /// Serializes as smartbase rather than its member name.
    /// </summary>
    [EnumMember(Value = "smartbase")]
    UsbAdapter,
    [EnumMember(Value = "c1")]
    C1,
}
