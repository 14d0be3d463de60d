/*
 * Auto is the first member, so it is the default value (0).
 */
namespace Obrotec.Sdk;

internal enum UsbClientMode
{
  Auto,
  Native,
  Proxy
}
