// Stand-in for the JFrog Artifactory and Nexus Repository Manager servers: serves from memory the
// endpoints that the binaries module calls. Start: dotnet run -- --urls http://127.0.0.1:PORT --seed seed.json
using RepositoryServer;

var builder = WebApplication.CreateBuilder(args);
var seedPath = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
RepositoryServerApp.Build(builder, Seed.Load(seedPath)).Run();
