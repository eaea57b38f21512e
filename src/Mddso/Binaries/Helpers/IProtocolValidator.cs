/*
 * Contract that reports whether a protocol type is accepted, with an error message.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Binaries.Helpers;

public interface IProtocolValidator
{
    ProtocolValidatorResult IsValid(ProtocolType protocolType);
}
