namespace Obrotec.Sdk.Models.Exceptions;

public class InternalErrorException(string message) : Exception(message);
