/*
 * Message-only exception type that catch clauses can single out by type.
 */
namespace Jalridex.Mddso.Binaries.Exceptions;

public class BinaryServiceException(string message) : Exception(message);
