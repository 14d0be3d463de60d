/*
 * Pairs a manufacturer and device model with a compiled, case-insensitive regex; the extra
 * constructor builds that regex from a pattern string.
 */
using System.Text.RegularExpressions;
using Obrotec.Device.Model;

namespace Obrotec.Device.Discovery.IP.Models
{
    internal record IpDeviceModelInfo(Manufacturer Manufacturer, DeviceModel Model, Regex Pattern)
    {
        public IpDeviceModelInfo(Manufacturer manufacturer, DeviceModel model, string pattern) : this(manufacturer, model, new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase))
        {
        }
    }
}
