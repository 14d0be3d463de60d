namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels
{
	// Last updated 30 December 2025 for TSMS 2.21 - Version 1
	public enum UpdateMode
	{
		/// <summary>
		/// The order sets the written numbers, 0 then 1, because enums are written as integers;
		/// reordering changes the JSON.
		/// </summary>
		quality,
		performance
	}
}
