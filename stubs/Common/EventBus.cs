// Stand-in for the host framework: the event bus's response base and its infrastructure types.
namespace jalridex.mdss.eventbus.common
{
    public class RpcResponse
    {
        public enum ResultType
        {
            Success,
            Error,
            Failure,
            Unknown
        }

        public ResultType Result { get; set; }

        public string? ResponseMessage { get; set; }
    }
}

namespace jalridex.mdss.core.infrastructure
{
    /// <summary>A cached, read-only source of <typeparamref name="T"/> that the host provides.</summary>
    public interface IReadCachedProvider<T>;

    public sealed class ReadCachedProvider<T> : IReadCachedProvider<T>;
}
