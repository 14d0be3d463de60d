namespace Obrotec.Sdk.Models.Exceptions;

public class UnavailableException(string message) : Exception(message);
