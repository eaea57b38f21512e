/*
 * Builds a service provider the way the host wires the module, and starts repository servers
 * seeded with one fixed user, password and token. Tests can therefore build matching JFrog or
 * Nexus credentials from the constants alone. Each started server is kept in a list and disposed
 * after the provider when the harness is disposed.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Mddso.Common;
using Jalridex.Mddso.Binaries;
using Jalridex.Mddso.Binaries.Models.JFrogBinary;
using Jalridex.Mddso.Binaries.Models.NexusBinary;
using RepositoryServer;

namespace Binaries.Tests;

/// <summary>
/// The module as the host joins it (AddHostStandIns and AddBinaries), beside repository servers
/// started in-process on free loopback ports.
/// </summary>
internal sealed class Harness : IAsyncDisposable
{
    /// <summary>
    /// Every server started here is seeded with these three values, and the JFrog and Nexus helpers
    /// default to them, so credentials match without extra setup.
    /// </summary>
    public const string User = "admin", Password = "secret", Token = "token";

    private readonly List<WebApplication> _servers = [];
    /// <summary>
    /// Built once per harness, so a test that creates its own harness gets its own set of in-memory
    /// host stores.
    /// </summary>
    private readonly ServiceProvider _provider = new ServiceCollection().AddLogging().AddHostStandIns().AddBinaries().BuildServiceProvider();

    public IServiceProvider Services => _provider;

    public T Get<T>() where T : notnull => _provider.GetRequiredService<T>();

    public T Get<T>(object key) where T : notnull => _provider.GetRequiredKeyedService<T>(key);

    /// <summary>Starts a server holding these repositories and gives its url, ending in '/'.</summary>
    public async Task<string> StartServer(params SeedRepository[] repositories)
    {
        var server = await RepositoryServerApp.StartAsync(new Seed(User, Password, Token, [.. repositories]));
        _servers.Add(server);
        // The slash is appended so callers can join relative paths such as "repository/name/path"
        // straight onto the url.
        return server.Urls.First() + "/";
    }

    public static SeedRepository Repository(string name, string format = "raw", params string[] files)
        => new(name, format, "hosted", files.ToDictionary(file => file, file => "content of " + file));

    public static JFrogAccessTokenTypeCredentialsMessage JFrog(string url, string token = Token) => new(url, token);

    public static NexusBasicAuthCredentialsMessage Nexus(string url, string password = Password) => new(url, User, new NexusBasicAuthSecret(password));

    public async ValueTask DisposeAsync()
    {
        // The provider is disposed first, then each server in the order it was started.
        await _provider.DisposeAsync();
        foreach (var server in _servers) await server.DisposeAsync();
    }
}
