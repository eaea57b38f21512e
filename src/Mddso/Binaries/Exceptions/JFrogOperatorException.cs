/*
 * Message-only exception, separately typed so a catch clause can select it.
 */
namespace Jalridex.Mddso.Binaries.Exceptions;

public class JFrogOperatorException(string message) : Exception(message);
