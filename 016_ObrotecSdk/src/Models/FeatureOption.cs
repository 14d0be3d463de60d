namespace Obrotec.Sdk.Models;

/// <summary>
/// An option (feature licence) on the camera: its name and its certificate as text.
/// </summary>
public record FeatureOption(string Name, string Certificate);
