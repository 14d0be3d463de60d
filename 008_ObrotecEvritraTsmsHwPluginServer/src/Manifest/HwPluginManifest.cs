/*
 * Models a hardware plugin manifest read from JSON: the functions it offers with their input
 * parameters and output response, the events it raises with their output parameters, and a table
 * of error codes for each function. The event, requirement and function error types here are also
 * reused inside the API response models, so renaming or reshaping them changes those JSON replies
 * too.
 */
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

public class HwPluginManifest
{
    public List<HwPluginFunction> Functions { get; set; }
    public List<HwPluginEvent> Events { get; set; }
    // Indexed by function name and returns a Dictionary of error code and description for that specific function
    public Dictionary<string, Dictionary<string, string>> FunctionErrors { get; set; }
}

public class HwPluginFunction
{
    public string Name { get; set; }
    public List<HwPluginParameter> InputParameters { get; set; }
    public HwPluginFunctionResponse OutputResponse { get; set; }
    
    /// <summary>
    /// Optional list; a function with no conditions leaves it null.
    /// </summary>
    public List<HwPluginRequiredParamCondition>? RequiredParamConditions { get; set; }
}

public class HwPluginEvent
{
    public string Name { get; set; }
    public List<HwPluginParameter> OutputParameters { get; set; }
}

public class HwPluginFunctionRequirements
{
    public string Name { get; set; }
    public Dictionary<string, string>? Params { get; set; }
}

public class HwPluginParameter
{
    /// <summary>
    /// Read from and written to the JSON key basename, not name.
    /// </summary>
    [JsonPropertyName("basename")]
    public string Name { get; set; }
    
    [JsonPropertyName("type")]
    public string Type { get; set; }
}

/// <summary>
/// Groups a parameter name and value with a list of further parameter names; each JSON key matches
/// its property name exactly.
/// </summary>
public class HwPluginRequiredParamCondition
{
    [JsonPropertyName("ifName")]
    public string ifName { get; set; }
    [JsonPropertyName("ifValue")]
    public string ifValue { get; set; }
    [JsonPropertyName("thenNames")]
    public List<string> thenNames { get; set; }
}

public class HwPluginFunctionResponse
{
    [JsonPropertyName("type")]
    public required string Type { get; set; }
    
    /// <summary>
    /// Maps the singular JSON key error onto this list.
    /// </summary>
    [JsonPropertyName("error")]
    public List<HwPluginFunctionErrorInfo> Errors  { get; set; }
}

public class HwPluginFunctionErrorInfo
{
    [JsonPropertyName("name")]
    public string Name { get; set; }
    
    [JsonPropertyName("description")]
    public string Description { get; set; }
    
    [JsonPropertyName("event")]
    public string Event { get; set; }
}
