namespace Obrotec.Sdk.Models.Exceptions;

public class FirmwareUpdateFlashRebootException(string message) : Exception(message);
