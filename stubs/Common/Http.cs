// Stand-in for the host framework: HTTP helpers and the shared client provider.
namespace jalridex.mdcs.common
{
    public static class UriUtils
    {
        /// <summary>Joins the two parts with exactly one '/' between them.</summary>
        public static string Combine(Uri baseUri, string path)
            => baseUri.ToString().TrimEnd('/') + "/" + path.TrimStart('/');
    }

    public class RestRequest(HttpMethod method, string url) : HttpRequestMessage(method, url);
}

namespace Mddso.Common
{
    public interface IHttpClientProvider
    {
        HttpClient GetHttpClient();
    }

    public sealed class HttpClientProvider(HttpClient httpClient) : IHttpClientProvider
    {
        public HttpClient GetHttpClient() => httpClient;
    }
}

namespace Mddso.Common.Constants
{
    public static class CommonEnvironmentVariables
    {
        public static bool IsSslCertificateValidationIgnored =>
            bool.TryParse(Environment.GetEnvironmentVariable("IGNORE_SSL_CERTIFICATE_VALIDATION"), out var ignored) && ignored;
    }
}

namespace Pritenex.Common.Extensions
{
    public static class StringExtensions
    {
        public static string EncodeToBase64(this string value) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
    }
}

namespace Mddso.Common.Exceptions
{
    public class InvalidCredentialsPayloadException(Type payloadType, string memberName)
        : Exception($"Credentials payload {payloadType.Name} has no {memberName}.");
}
