/*
 * Reports whether a protocol type is one the binary handler supports. It returns a flag and, when
 * the type is unsupported, a message that lists the supported types.
 */
using Mddso.Common.Models;
namespace Jalridex.Mddso.Binaries.Helpers;

public class ProtocolValidatorResult
{
    public ProtocolValidatorResult(bool isValid, string errorMessage)
    {
        IsValid = isValid;
        ErrorMessage = errorMessage;
    }

    public bool IsValid { get; }
    public string ErrorMessage { get; }
}

public class ProtocolValidator : IProtocolValidator
{
    /// <summary>
    /// The order in this list sets the order in the error message, for example "JFrog, Nexus".
    /// </summary>
    private static readonly IEnumerable<ProtocolType> ExpectedProtocolsType =
    [
        ProtocolType.JFrog,
        ProtocolType.Nexus
    ];

    public ProtocolValidatorResult IsValid(ProtocolType protocolType)
    {
        // Stays empty when the type is valid, so callers get an empty string rather than null.
        var errorMessage = "";
        var isValid = ExpectedProtocolsType.Contains(protocolType);

        if (!isValid)
            errorMessage =
                $"The handler supports only the {string.Join(", ", ExpectedProtocolsType)} protocols type. Provided protocol type: {protocolType}.";

        return new ProtocolValidatorResult(isValid, errorMessage);
    }
}
