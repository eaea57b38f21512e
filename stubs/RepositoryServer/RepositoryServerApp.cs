// Stand-in for the JFrog Artifactory and Nexus Repository Manager servers: the routes, with their
// Bearer (JFrog) and Basic (Nexus) authentication.
using System.Text;

namespace RepositoryServer;

public static class RepositoryServerApp
{
    private const int ComponentsPerPage = 2;

    /// <summary>Starts a server on a free loopback port; its address is in the returned app's Urls.</summary>
    public static async Task<WebApplication> StartAsync(Seed seed)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        var app = Build(builder, seed);
        await app.StartAsync();
        return app;
    }

    public static WebApplication Build(WebApplicationBuilder builder, Seed seed)
    {
        var app = builder.Build();
        var store = new RepositoryStore(seed);
        var basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{seed.User}:{seed.Password}"));

        var jFrog = app.MapGroup("/artifactory/api").AddEndpointFilter(RequireAuthorization("Bearer " + seed.AccessToken));
        jFrog.MapGet("/repositories", (HttpRequest request) => store.Repositories().Select(repository => new
        {
            key = repository.Name,
            type = repository.Type,
            packageType = repository.Format,
            url = $"{BaseUrl(request)}artifactory/{repository.Name}"
        }));
        // A path that names a file, not a folder, gives 404 here, while Artifactory answers it
        // with the file's own information.
        jFrog.MapGet("/storage/{repo}/{**path}", (string repo, string? path) =>
            store.ListFolder(repo, path ?? "") is { } children
                ? Results.Ok(new { repo, path = "/" + path, children = children.Select(child => new { uri = "/" + child.Name, folder = child.Folder }) })
                : Results.NotFound());

        var nexus = app.MapGroup("").AddEndpointFilter(RequireAuthorization(basic));
        nexus.MapGet("/service/rest/v1/repositories", (HttpRequest request) => store.Repositories().Select(repository => new
        {
            name = repository.Name,
            format = repository.Format,
            type = repository.Type,
            url = $"{BaseUrl(request)}repository/{repository.Name}"
        }));
        nexus.MapGet("/service/rest/v1/components", (HttpRequest request, string repository, string? continuationToken) =>
        {
            var components = store.Components(repository);
            if (components is null) return Results.NotFound();
            // The continuation token here is the index of the next component written as a number,
            // and a page holds two components. Nexus hands out an opaque token instead.
            var start = int.TryParse(continuationToken, out var index) ? index : 0;
            var next = start + ComponentsPerPage;
            return Results.Ok(new
            {
                items = components.Skip(start).Take(ComponentsPerPage).Select(assets => new
                {
                    assets = assets.Select(path => new
                    {
                        id = RepositoryStore.AssetId(repository, path),
                        path,
                        downloadUrl = $"{BaseUrl(request)}repository/{repository}/{path}",
                        repository
                    })
                }),
                continuationToken = next < components.Count ? next.ToString() : null
            });
        });
        nexus.MapGet("/service/rest/v1/search/assets", (string repository, string name) => new
        {
            items = store.SearchAssets(repository, name).Select(path => new { id = RepositoryStore.AssetId(repository, path), path })
        });
        nexus.MapDelete("/service/rest/v1/assets/{id}", (string id) => store.DeleteAsset(id) ? Results.NoContent() : Results.NotFound());
        nexus.MapGet("/repository/{repo}/{**path}", (string repo, string path) =>
            store.Read(repo, path) is { } bytes ? Results.Bytes(bytes, "application/octet-stream") : Results.NotFound());
        nexus.MapPost("/service/rest/v1/components", async (string repository, HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var format = store.Format(repository);
            // The file comes in the field named after the repository's format, such as "raw.asset1" or "maven2.asset".
            if (form.Files.FirstOrDefault(file => file.Name.StartsWith(format + ".asset", StringComparison.Ordinal)) is not { } file)
                return Results.BadRequest();
            // A raw repository takes the directory and file name fields; any other stores the file under its name.
            var path = format == "raw"
                ? $"{form["raw.directory"].ToString().Trim('/')}/{form["raw.asset1.filename"]}".TrimStart('/')
                : file.FileName;
            using var content = new MemoryStream();
            await file.CopyToAsync(content);
            return store.Write(repository, path, content.ToArray()) ? Results.NoContent() : Results.NotFound();
        }).DisableAntiforgery();
        return app;
    }

    private static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}/";

    private static Func<EndpointFilterInvocationContext, EndpointFilterDelegate, ValueTask<object?>> RequireAuthorization(string expected)
        => async (context, next) => context.HttpContext.Request.Headers.Authorization == expected
            ? await next(context)
            : Results.Unauthorized();
}
