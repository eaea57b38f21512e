/*
 * Exception holding just a message, distinct by type from other exceptions.
 */
namespace Jalridex.Mddso.Binaries.Exceptions;

public class JFrogHandlerException(string message) : Exception(message);
