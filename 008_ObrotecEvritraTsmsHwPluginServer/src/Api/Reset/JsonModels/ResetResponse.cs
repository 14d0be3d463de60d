namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public class ResetResponse : GenericResponse
	{
	}
}
