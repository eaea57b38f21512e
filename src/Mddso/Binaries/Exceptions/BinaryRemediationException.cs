/*
 * Exception that carries only a message and can be caught apart from other exceptions.
 */
namespace Jalridex.Mddso.Binaries.Exceptions;

public class BinaryRemediationException(string message) : Exception(message);
