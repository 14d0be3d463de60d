using System.Runtime.Serialization;

namespace Obrotec.Sdk.Models;

/// <summary>
/// Release channels for a partners specific device
/// </summary>
public enum FirmwareChannel
{
    /// <summary>
    /// Channel for official release procedure of Obrotec devices.
    /// </summary>
    [EnumMember(Value = "wu")]
    WU,
    /// <summary>
    /// Channel after the Partner has qualified the release candidate. The partner will push their releases to their own home automation portals.
    /// </summary>
    [EnumMember(Value = "partner")]
    Partner,
    /// <summary>
    /// Obsolete: Use the 'Partner' channel instead. This value will be removed in SDK version 3.
    /// </summary>
    [Obsolete("Use the 'Partner' channel instead. Value will be removed in SDK version 3.", false)]
    [EnumMember(Value = "crestron")]
    Crestron,
    /// <summary>
    /// General Area Testing (GA) software. Equivalent to a release candidate.
    /// </summary>
    [EnumMember(Value = "ga")]
    GA,
    /// <summary>
    /// Only for stable partners, early release but still 'verified' firmware releases
    /// </summary>
    [EnumMember(Value = "stable")]
    Stable,
    /// <summary>
    /// Release candidate channel. Will normally be leading the external channels ('beta', 'wu', ...) by 2-4 weeks.
    /// </summary>
    [EnumMember(Value = "rc")]
    Rc,
    /// <summary>
    /// Obrotec Beta channel for bleeding edge software. This software build is not completely regression tested and there will be occasional bugs/changes. 
    /// </summary>
    [EnumMember(Value = "beta")]
    Beta
}
