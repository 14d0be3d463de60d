using System.Text.Json.Serialization;
using Obrotec.Sdk.Upgraders.Usb.Hpk;

namespace Obrotec.Sdk
{
    [JsonSerializable(typeof(HpkHeader))]
    internal partial class ObrotecSdkJsonContext : JsonSerializerContext
    {
    }
}
