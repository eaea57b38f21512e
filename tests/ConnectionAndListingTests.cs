/*
 * Tests the JFrog and Nexus strategies that test a connection and list repositories, each test on
 * a fresh harness. The theories run once for each protocol. Credentials builds the right
 * credentials message for a protocol, with a wrong token or password on request. Enumerate runs
 * the content strategy registered for that protocol, and Names reads the repository names out of
 * the returned JSON. The paging test builds each request only from the Pagination and
 * PrioritizedRepositories of the previous response, so it follows the pages as a client would.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Helpers;
using Mddso.Common.Mediator.Integrations.Discovery.EnumerateReferences;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using jalridex.mdss.eventbus.common;

namespace Binaries.Tests;

public class ConnectionAndListingTests
{
    /// <summary>
    /// Enumerate puts this id on every storage message, and the paging test keys its scanned
    /// repositories by the same id, so the two must match for the scanned ones to come first.
    /// </summary>
    private const string StorageId = "storage-1";

    /// <summary>
    /// Chooses JFrog or Nexus credentials by protocol. With wrong set, the token or password
    /// becomes "wrong", which the tests expect the server to refuse.
    /// </summary>
    private static CredentialsMessage Credentials(ProtocolType protocol, string url, bool wrong = false)
        => protocol == ProtocolType.JFrog ? Harness.JFrog(url, wrong ? "wrong" : Harness.Token) : Harness.Nexus(url, wrong ? "wrong" : Harness.Password);

    private static Task<EnumerateStorageContentRpcResponse> Enumerate(Harness harness, ProtocolType protocol, CredentialsMessage credentials, EnumerateStorageContentEvent contentEvent)
        => harness.Get<IEnumerateStorageContentStrategy>(protocol).EnumerateStorageContent(new StorageMessage { Id = StorageId, Name = "connection" }, contentEvent, credentials);

    /// <summary>
    /// Reads Content.Repositories[*].Name. A missing Content, array or name throws a
    /// NullReferenceException that fails the test, rather than giving an empty list.
    /// </summary>
    private static List<string> Names(EnumerateStorageContentRpcResponse response)
        => [.. response.Content!["Repositories"]!.AsArray().Select(repository => repository!["Name"]!.GetValue<string>())];

    [Theory]
    [InlineData(ProtocolType.JFrog)]
    [InlineData(ProtocolType.Nexus)]
    public async Task TestConnection_GoodCredentialsSucceed_WrongOnesGiveError(ProtocolType protocol)
    {
        await using var harness = new Harness();
        var url = await harness.StartServer(Harness.Repository("libs"));
        var strategy = harness.Get<ITestConnectionStrategy>(protocol);

        // Both requests are alike except for their credentials, so the Success and Error results
        // differ only by authentication.
        var good = await strategy.TestConnection(new TestConnectionCommandRequest { Credentials = Credentials(protocol, url), Service = "svc" }, default);
        var wrong = await strategy.TestConnection(new TestConnectionCommandRequest { Credentials = Credentials(protocol, url, wrong: true), Service = "svc" }, default);

        Assert.Equal(RpcResponse.ResultType.Success, good.Result);
        Assert.Equal(RpcResponse.ResultType.Error, wrong.Result);
    }

    [Theory]
    [InlineData(ProtocolType.JFrog, ProtocolType.Nexus)]
    [InlineData(ProtocolType.Nexus, ProtocolType.JFrog)]
    public async Task TestConnection_WithoutService_GivesError_AndOtherProtocolCredentialsThrow(ProtocolType protocol, ProtocolType other)
    {
        await using var harness = new Harness();
        var strategy = harness.Get<ITestConnectionStrategy>(protocol);

        // No server is started here. The address only fills the credentials, and the assertion
        // pins the exact message returned for a request without a Service.
        var noService = await strategy.TestConnection(new TestConnectionCommandRequest { Credentials = Credentials(protocol, "http://127.0.0.1:1/") }, default);

        Assert.Equal(RpcResponse.ResultType.Error, noService.Result);
        Assert.Equal("Could not retrieve Service name based on the given credentials during connection update", noService.ResponseMessage);
        // Credentials of the other protocol make the strategy throw InvalidOperationException
        // instead of answering with an error result.
        await Assert.ThrowsAsync<InvalidOperationException>(() => strategy.TestConnection(
            new TestConnectionCommandRequest { Credentials = Credentials(other, "http://127.0.0.1:1/"), Service = "svc" }, default));
    }

    [Theory]
    [InlineData(ProtocolType.JFrog)]
    [InlineData(ProtocolType.Nexus)]
    public async Task Listing_WithoutPaging_GivesEveryRepositoryOrTheSearchMatches(ProtocolType protocol)
    {
        await using var harness = new Harness();
        // The third name differs in case, and the listing keeps the server's order rather than
        // sorting. An ordinal sort would put LIBS-snapshot first. The search for "libs" also
        // matches it, so the search ignores case.
        var url = await harness.StartServer(Harness.Repository("libs-release"), Harness.Repository("npm-local"), Harness.Repository("LIBS-snapshot"));

        var all = await Enumerate(harness, protocol, Credentials(protocol, url), new EnumerateStorageContentEvent());
        var matches = await Enumerate(harness, protocol, Credentials(protocol, url), new EnumerateStorageContentEvent { Search = "libs" });
        var none = await Enumerate(harness, protocol, Credentials(protocol, url), new EnumerateStorageContentEvent { Search = "absent" });

        Assert.Equal(["libs-release", "npm-local", "LIBS-snapshot"], Names(all));
        Assert.Equal(["libs-release", "LIBS-snapshot"], Names(matches));
        // A search that matches nothing still succeeds, with an empty list. An empty account,
        // tested below, gives an error instead.
        Assert.Equal(RpcResponse.ResultType.Success, none.Result);
        Assert.Empty(Names(none));
        // Nexus carries the message inside the content, JFrog on the response.
        Assert.Equal("No repositories match your search criteria. Please try different search terms.",
            none.ResponseMessage ?? none.Content!["ResponseMessage"]!.GetValue<string>());
    }

    [Theory]
    [InlineData(ProtocolType.JFrog)]
    [InlineData(ProtocolType.Nexus)]
    public async Task Paging_PutsScannedRepositoriesFirst_AndGivesEveryRepositoryOnce(ProtocolType protocol)
    {
        await using var harness = new Harness();
        var url = await harness.StartServer([.. new[] { "r1", "r2", "r3", "r4", "r5" }.Select(name => Harness.Repository(name))]);
        // Marks r4 and r2 as already scanned for this storage, in that order. The expected first
        // page keeps that order.
        harness.Get<RepositoryHelper>().ScannedRepositories[StorageId] = ["r4", "r2"];

        var pages = new List<List<string>>();
        var contentEvent = new EnumerateStorageContentEvent { Pagination = new Pagination { PageSize = 2 } };
        // The loop ends on the last page. The cap of ten pages stops a strategy that never sets
        // IsLastPage from looping forever.
        for (var isLastPage = false; !isLastPage && pages.Count < 10;)
        {
            var response = await Enumerate(harness, protocol, Credentials(protocol, url), contentEvent);
            pages.Add(Names(response));
            // The next request is built only from what this response returned: its pagination with
            // cursor and page size, and its prioritized repositories.
            var pagination = response.Content!["Pagination"].Deserialize<Pagination>()!;
            isLastPage = pagination.IsLastPage;
            contentEvent = new EnumerateStorageContentEvent
            {
                Pagination = pagination,
                PrioritizedRepositories = response.Content!["PrioritizedRepositories"].Deserialize<List<PrioritizedRepositories>>()
            };
        }

        // With a page size of 2, the scanned r4 and r2 fill page one in their given order. The
        // rest follow in server order, r1 and r3, and r5 stands alone on the last page. No name
        // appears twice.
        Assert.Equal([["r4", "r2"], ["r1", "r3"], ["r5"]], pages);
    }

    [Theory]
    [InlineData(ProtocolType.JFrog)]
    [InlineData(ProtocolType.Nexus)]
    public async Task Paging_FromACursorPastTheEnd_GivesAnEmptyLastPage(ProtocolType protocol)
    {
        await using var harness = new Harness();
        var url = await harness.StartServer(Harness.Repository("r1"), Harness.Repository("r2"));

        // Cursor 7 lies past the two repositories. WaitAsync limits the call to ten seconds, so a
        // strategy that keeps asking past the end fails the test instead of hanging it.
        var response = await Enumerate(harness, protocol, Credentials(protocol, url),
            new EnumerateStorageContentEvent { Pagination = new Pagination { PageSize = 2, Cursor = "7" } }).WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Empty(Names(response));
        Assert.True(response.Content!["Pagination"]!["IsLastPage"]!.GetValue<bool>());
    }

    [Theory]
    [InlineData(ProtocolType.JFrog)]
    [InlineData(ProtocolType.Nexus)]
    public async Task Listing_AnEmptyAccountOrAFailedListing_GivesErrorWithItsMessage(ProtocolType protocol)
    {
        await using var harness = new Harness();
        // A server with no repositories. The same empty server with wrong credentials gives the
        // failed-listing case.
        var url = await harness.StartServer();

        var empty = await Enumerate(harness, protocol, Credentials(protocol, url), new EnumerateStorageContentEvent());
        var failed = await Enumerate(harness, protocol, Credentials(protocol, url, wrong: true), new EnumerateStorageContentEvent());

        // An empty account and a failed listing are both errors, but each has its own message.
        Assert.Equal(RpcResponse.ResultType.Error, empty.Result);
        Assert.Equal("No repositories found in the connected account. Please verify the account has accessible repositories.", empty.ResponseMessage);
        Assert.Equal(RpcResponse.ResultType.Error, failed.Result);
        Assert.Equal("Failed to retrieve repositories. Please check your connection and try again.", failed.ResponseMessage);
    }

    [Fact]
    public async Task WorkspacesAndReferences_AreRefused()
    {
        await using var harness = new Harness();

        // Both workspace strategies, and the JFrog reference strategy, must refuse with
        // NotSupportedException. No server is started for them.
        await Assert.ThrowsAsync<NotSupportedException>(() => harness.Get<IEnumerateWorkspaceStrategy>(ProtocolType.JFrog).EnumerateWorkspaces(Harness.JFrog("http://127.0.0.1:1/")));
        await Assert.ThrowsAsync<NotSupportedException>(() => harness.Get<IEnumerateWorkspaceStrategy>(ProtocolType.Nexus).EnumerateWorkspaces(Harness.Nexus("http://127.0.0.1:1/")));
        await Assert.ThrowsAsync<NotSupportedException>(() => harness.Get<IEnumerateReferencesStrategy>(ProtocolType.JFrog)
            .EnumerateReferences(new EnumerateRepositositoryReferencesQueryRequest(), Harness.JFrog("http://127.0.0.1:1/"), default));
    }
}
