/*
 * Checks that the unit of work a new scope runs commits when the work succeeds and rolls back when
 * it throws. A first upsert of the link status is kept. A second upsert, in a scope whose work
 * then throws, is dropped. A third scope reads the stored status back and finds the first email
 * and the access token as given.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Common.Documents;
using Lordatec.CloudDrive.Common.UnitOfWork;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

public sealed class LiteDbSessionTests
{
    [Fact]
    public async Task WorkIsCommittedWhenItSucceedsAndRolledBackWhenItThrows()
    {
        await using var cloud = new FakeCloud(_ => { });
        using var service = new ServiceHarness(cloud);
        await service.Scopes.RunInNewScopeAsync<IRepository<LinkStatus>>(repository => repository.UpsertAsync(LoggedIn("first@example.org")));

        // ThrowsAsync needs exactly InvalidOperationException, so the scope must let the work's
        // own exception through.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            service.Scopes.RunInNewScopeAsync<IRepository<LinkStatus>>(async repository =>
            {
                await repository.UpsertAsync(LoggedIn("second@example.org"));
                throw new InvalidOperationException("work failed");
            }));

        LinkStatus? stored = null;
        await service.Scopes.RunInNewScopeAsync<IRepository<LinkStatus>>(async repository => stored = await repository.GetAsync(LinkStatus.DefaultId));
        Assert.Equal("first@example.org", stored!.Email);
        // The tokens went through the protector and back.
        Assert.Equal("access", (string)stored.AccessToken);
    }

    private static LinkStatus LoggedIn(string email)
    {
        var linkStatus = new LinkStatus();
        linkStatus.Login(email, "access", "identity", "refresh");
        return linkStatus;
    }
}
