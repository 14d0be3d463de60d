/*
 * Holds one firmware release's version, plus optional related version and download links, parsed
 * from JSON.
 */
namespace Obrotec.Sdk.Gateways;
public record FirmwareInfoResponse(
string Version, 
string? Smartbase_Version, 
Uri? Url, 
Uri? Url_Hpk
);
