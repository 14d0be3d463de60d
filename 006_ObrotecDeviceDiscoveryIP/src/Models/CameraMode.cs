/*
 * Lists camera modes; Normal is zero, so it is the default.
 */
namespace Obrotec.Device.Discovery.IP.Models
{
    public enum CameraMode
    {
        Normal,
        CrewSecondary,
        CrewPrimary
    }
}
