/*
 * Lets callers queue work to run on commit; the Action overload wraps the delegate in an already
 * completed task.
 */
namespace Lordatec.CloudDrive.Common.UnitOfWork
{
    public interface IExecuteOnCommit
    {
        void OnCommit(Func<Task> action);

        public void OnCommit(Action action)
        {
            OnCommit(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }
    }
}
