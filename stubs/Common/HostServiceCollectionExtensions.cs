// Stand-in for the host framework: registers the host's part (in-memory stores and shared services).
using Mddso.Common.Data.Repositories;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common;

public static class HostServiceCollectionExtensions
{
    public static IServiceCollection AddHostStandIns(this IServiceCollection services)
    {
        services.AddSingleton<IHttpClientProvider>(new HttpClientProvider(new HttpClient()));
        services.AddSingleton<IReadCachedProvider<AccountDto>, ReadCachedProvider<AccountDto>>();
        services.AddSingleton<RepositoryHelper>();
        services.AddSingleton<InMemoryWorkflowRepository>();
        services.AddSingleton<IWorkflowRepository>(provider => provider.GetRequiredService<InMemoryWorkflowRepository>());
        services.AddSingleton<InMemoryStorageClient>();
        services.AddSingleton<IStorageClient>(provider => provider.GetRequiredService<InMemoryStorageClient>());
        services.AddSingleton<InMemoryScanFiles>();
        services.AddSingleton(typeof(IRemediationHelper<>), typeof(InMemoryRemediationHelper<>));
        return services;
    }
}
