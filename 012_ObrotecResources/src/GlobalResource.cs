/*
 * Name constants shared across Obrotec code: the company and camera service application.
 */
namespace Obrotec.Resources;

public static class GlobalResource
{
    public const string CompanyName = "Obrotec";
    public const string CameraServiceAppName = "RalroTia";
}
