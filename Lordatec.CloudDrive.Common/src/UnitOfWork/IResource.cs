/*
 * A resource prepares first and returns a commit-or-rollback callback; CommitChangesAsync prepares
 * and then invokes that callback with true.
 */
namespace Lordatec.CloudDrive.Common.UnitOfWork
{
    public interface IResource
    {
        Task<CommitOrRollback> PrepareCommitAsync();

        CommitRisk Risk { get; }

        public async Task CommitChangesAsync()
        {
            await (await PrepareCommitAsync()).Invoke(true);
        }
    }
}
