/*
 * Exception with only a message, typed separately so handlers can target it.
 */
namespace Jalridex.Mddso.Binaries.Exceptions;

public class DiscoveryException(string message) : Exception(message);
