/*
 * Keeps a sorted list of error groups for a dashboard, drawn from two sources: groups flagged
 * IsVistaSoft, and custom backup groups built from synchronization failures. Each update method
 * replaces only its own source's groups, leaves the other source's groups in place, refreshes any
 * open details panel, then raises change notifications. Details and single-error messages are
 * fetched through the injected getDetails delegate, using the group's source flag and error type.
 * ShownDetails and IsLoading are the state a view reads.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Synchronization;
using Lordatec.Framework;
using Lordatec.Framework.Presentation;

namespace Lordatec.CloudDrive.Agent.Service.Dashboard;

public sealed class DashboardErrorsModel : DataModel
{
    private readonly Func<bool, string, Task<IEnumerable<BackupErrorBase>>> _getDetails;
    private readonly SortedObservableCollection<ErrorGroup> _groups;

    public DashboardErrorsModel(Func<bool, string, Task<IEnumerable<BackupErrorBase>>> getDetails)
    {
        _getDetails = getDetails;
        // The collection stays ordered by ErrorGroup.Compare, so the group with the latest
        // occurrence comes first.
        _groups = new SortedObservableCollection<ErrorGroup>(ErrorGroup.Compare);
    }

    public bool HasErrors => _groups.Count > 0;

    public IReadOnlyCollection<ErrorGroup> Groups => _groups;

    public int VistaSoftUploadErrorCount =>
        _groups
            .Where(g => g.IsVistaSoft)
            .Sum(g => g.Count);

    public bool HasVistaSoftUploadErrors => VistaSoftUploadErrorCount > 0;

    public ErrorDetails? ShownDetails { get; private set; }
    public bool IsLoading { get; private set; }

    public async Task UpdateVistaSoftErrors(List<ErrorGrouping> errorGroupings)
    {
        // Only VistaSoft groups are swapped out, so custom backup groups survive this update.
        _groups.RemoveAll(g => g.IsVistaSoft);

        foreach (ErrorGroup? group in errorGroupings.Select(grouping => new ErrorGroup(grouping, true)))
        {
            // A one-error group that arrived without a message has it fetched before insertion, so
            // DisplayText shows the message rather than the group name.
            if (group is { Count: 1, SingleErrorMessage: null })
                await LoadSingleErrorMessage(group);
                
            _groups.Add(group);
        }
        
        await UpdateShownDetails();
        NotifyChanges();
    }

    public async Task UpdateCustomBackupErrors(IEnumerable<SynchronizationFailure> failures)
    {
        var errorGroupings = failures
            .SelectMany(failure => failure.Errors)
            .GroupBy(error => error.ErrorType)
            .Select(grouping =>
            {
                // Groups errors from every failure by ErrorType. For example, three errors of one
                // type become a grouping with count 3 and the newest OccurredAt, while a lone
                // error is passed whole to the ErrorGrouping constructor that takes a single
                // error.
                int count = grouping.Count();
                if (count != 1)
                    return new ErrorGrouping(grouping.Key, grouping.First().GroupName, count, grouping.Max(e => e.OccurredAt));
                
                return new ErrorGrouping(grouping.First());
            })
            .Select(g => new ErrorGroup(g, false));

        _groups.RemoveAll(g => !g.IsVistaSoft);
        _groups.AddRange(errorGroupings);
        
        await UpdateShownDetails();
        NotifyChanges();
    }

    public async Task ShowDetails(ErrorGroup errorGroup)
    {
        IsLoading = true;
        NotifyChanges();
        // Yielding lets the loading notification reach the caller before the fetch runs.
        await Task.Yield();

        try
        {
            // If the fetch throws, finally still clears IsLoading, the exception propagates, and
            // ShownDetails keeps its old value.
            var errors = await _getDetails(errorGroup.IsVistaSoft, errorGroup.ErrorType);
            ShownDetails = new ErrorDetails(errorGroup, errors);
        }
        finally
        {
            IsLoading = false;
            NotifyChanges();
        }
    }

    private async Task LoadSingleErrorMessage(ErrorGroup errorGroup)
    {
        errorGroup.IsLoadingSingleMessage = true;
        NotifyChanges();
        await Task.Yield();

        try
        {
            BackupErrorBase[] errors = (await _getDetails(true, errorGroup.ErrorType)).ToArray();

            if (errors.Length == 1)
            {
                errorGroup.SingleErrorMessage = errors.Single().GetMessage();
             
                // The group now shows its message inline and CanShowDetails turns false, so an
                // open panel for this group is closed.
                if (ShownDetails?.Group == errorGroup)
                    ShownDetails = null;
            }
        }
        finally
        {
            errorGroup.IsLoadingSingleMessage = false;
            NotifyChanges();
        }

    }
    
    private async Task UpdateShownDetails()
    {
        // Matches by ErrorType rather than by reference because updates create new group objects;
        // when nothing is shown, the comparison is against null.
        ErrorGroup? errorGroup = _groups.FirstOrDefault(g => g.ErrorType == ShownDetails?.Group.ErrorType);
        if (errorGroup == null)
        {
            CloseDetails();
            
            return;
        }

        // Reloads the errors for the matching new group object.
        await ShowDetails(errorGroup);
    }

    public void CloseDetails()
    {
        ShownDetails = null;
        NotifyChanges();
    }

    public record struct ErrorDetails(ErrorGroup Group, IEnumerable<BackupErrorBase> Errors);

    public sealed class ErrorGroup
    {
        public ErrorGroup(ErrorGrouping grouping, bool isVistaSoft)
        {
            IsVistaSoft = isVistaSoft;
            ErrorType = grouping.ErrorType;
            Name = grouping.GroupName;
            LastErrorOccurredAt = grouping.LastOccurredAt;
            // A message is kept only for a group of exactly one error.
            SingleErrorMessage = grouping.ErrorCount == 1 ? grouping.SingleErrorMessage : null;
            Count = grouping.ErrorCount;
        }

        public bool IsVistaSoft { get; }
        public string ErrorType { get; }
        public string Name { get; }
        public DateTime? LastErrorOccurredAt { get; }
        
        public string? SingleErrorMessage { get; set; }

        public int Count { get; }
        public string DisplayText => SingleErrorMessage ?? Name;
        public bool CanShowDetails => SingleErrorMessage == null && !IsLoadingSingleMessage;
        public bool IsLoadingSingleMessage { get; set; }
        /// <summary>
        /// A count of 250 displays as "200+", while 200 displays as "200".
        /// </summary>
        public string DisplayCount => Count > 200 ? $"{200}+" : $"{Count}";

        /// <summary>
        /// The arguments are swapped so later times sort first; Nullable.Compare ranks null below
        /// any value, so groups without a time go last.
        /// </summary>
        public static int Compare(ErrorGroup x, ErrorGroup y) =>
            Nullable.Compare(y.LastErrorOccurredAt, x.LastErrorOccurredAt);
    }
}
