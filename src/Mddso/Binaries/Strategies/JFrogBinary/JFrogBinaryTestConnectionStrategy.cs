/*
 * Tests a JFrog connection by fetching repositories with the supplied credential. The test passes
 * only when at least one repository comes back. TestConnection checks the credential type and the
 * request's Service, then delegates to ValidateJFrogCredentials, which turns its own errors into
 * false.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Jalridex.Mddso.Binaries.Exceptions;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.Services;
using static jalridex.mdss.eventbus.common.RpcResponse;

namespace Jalridex.Mddso.Binaries.Strategies.JFrogBinary;
internal class JFrogBinaryTestConnectionStrategy : ITestConnectionStrategy
{
    private readonly IRepositoryClient _jFrogRepositoryService;
    private readonly ILogger<JFrogBinaryTestConnectionStrategy> _logger;

    public JFrogBinaryTestConnectionStrategy(IRepositoryClient jFrogRepositoryService, ILogger<JFrogBinaryTestConnectionStrategy> logger)
    {
        _jFrogRepositoryService = jFrogRepositoryService;
        _logger = logger;
    }

    public async Task<TestConnectionCommandResponse> TestConnection(TestConnectionCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A credential that is not a JFrogCredentialsMessage throws here, before the try block, so
        // the caller gets the exception instead of a response.
        var jFrogCredentials = request.Credentials as JFrogCredentialsMessage ?? throw new InvalidOperationException("Invalid credentials type for JFrog.");
        try
        {
            if (request.Service == null)
            {
                _logger.LogError("Could not retrieve Service name based on the given credentials during connection update");
                return new TestConnectionCommandResponse
                {
                    Result = ResultType.Error,
                    ResponseMessage = "Could not retrieve Service name based on the given credentials during connection update"
                };
            }

            var isValid = await ValidateJFrogCredentials(jFrogCredentials, cancellationToken);
            // A failed validation returns Error with no ResponseMessage.
            return new TestConnectionCommandResponse
            {
                Result = isValid ? ResultType.Success : ResultType.Error,
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error occured when trying to validate JFrog service credentials.");
            // Failure is kept separate from the Error used for bad credentials. It is reached, for
            // example, when the cancellation check in ValidateJFrogCredentials throws, since that
            // check sits outside its try block.
            return new TestConnectionCommandResponse
            {
                Result = ResultType.Failure,
                ResponseMessage = "Unexpected error occured when trying to validate JFrog service credentials. Error: " + ex.Message
            };
        }
    }

    public async Task<bool> ValidateJFrogCredentials(JFrogCredentialsMessage jFrogCredentials, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // The JFrogHandlerException thrown here is caught by this method's own catch and
            // becomes false. A JFrog credential of another subtype therefore reports Error rather
            // than Failure.
            if (jFrogCredentials is not JFrogAccessTokenTypeCredentialsMessage jfrogCredential)
            {
                _logger.LogError("Invalid credentials type for JFrog.");
                throw new JFrogHandlerException("Invalid credentials type for JFrog");
            }
            var result = await _jFrogRepositoryService.GetRepositories(jfrogCredential, cancellationToken);

            // A null or empty repository list counts as invalid credentials.
            return result?.Count > 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while validating JFrog credentials. Exception details: {ExceptionDetails}", ex.Message);
            return false;
        }
    }
}
