using Lordatec.Framework;

namespace Lordatec.CloudDrive.Agent.Service.BackupErrors;

/// <summary>
/// One grouping summarises every error of a single ErrorType. SingleErrorMessage is set only while
/// the grouping was built from exactly one error; adding a second error clears it.
/// </summary>
public sealed class ErrorGrouping
{
    public ErrorGrouping(string errorType, string groupName, int errorCount, DateTime? lastOccurredAt)
    {
        ErrorType = errorType;
        GroupName = groupName;
        ErrorCount = errorCount;
        LastOccurredAt = lastOccurredAt;
    }
    
    
    public ErrorGrouping(BackupErrorBase error)
    {
        ErrorType = error.ErrorType;
        GroupName = error.GroupName;
        ErrorCount = 1;
        LastOccurredAt = error.OccurredAt;
        SingleErrorMessage = error.GetMessage();
    }

    public string ErrorType { get; }
    public string GroupName { get; }
    public int ErrorCount { get; private set; }
    public DateTime? LastOccurredAt { get; private set; }
    public string? SingleErrorMessage { get; private set; }

    /// <summary>
    /// Remove a single error from the group.  The error count will be decremented by 1.
    /// </summary>
    /// <param name="error">the error to remove</param>
    /// <returns>true if the group was changed, or false if it was unchanged</returns>
    public bool RemoveError(BackupErrorBase error)
    {
        // Decrements by one and clamps at zero, so removing from an empty group returns false.
        // LastOccurredAt and SingleErrorMessage stay as they are.
        Check.Argument(error.ErrorType == ErrorType, "Error type must match the grouping type");
        var originalErrors = ErrorCount;
        ErrorCount = int.Max(ErrorCount - 1, 0);
        return ErrorCount < originalErrors;
    }

    public bool RemoveErrors(ErrorGrouping removed)
    {
        Check.Argument(removed.ErrorType == ErrorType, "Error type must match the grouping type");
        var originalErrors = ErrorCount;
        // Subtracts the whole count of the other grouping and clamps at zero. For example, a count
        // of 3 minus a removed count of 5 gives 0 and returns true.
        ErrorCount = int.Max(ErrorCount - removed.ErrorCount, 0);
        return ErrorCount < originalErrors;
    }

    /// <summary>
    /// Adds an error to the list, incrementing the error count and updating the last occurred at timestamp.
    /// </summary>
    /// <param name="error">the error to add to the grouping</param>
    public void AddError(BackupErrorBase error)
    {
        Check.Argument(error.ErrorType == ErrorType, "Error type must match the grouping type");
        // A count of zero here means the grouping was emptied by a removal. It is then refilled as
        // if it had been newly created from this error.
        if (ErrorCount == 0)
        {
            ErrorCount = 1;
            LastOccurredAt = error.OccurredAt;
            SingleErrorMessage = error.GetMessage();
        }
        else
        {
            ErrorCount++;
            SingleErrorMessage = null;
            // Keeps the newest timestamp. An older error arriving later does not move
            // LastOccurredAt back.
            if (LastOccurredAt == null || error.OccurredAt > LastOccurredAt)
            {
                LastOccurredAt = error.OccurredAt;
            }
        }
    }
}

public static class ErrorGroupingListExtensions
{
    /// <summary>
    /// Add an error to the list of error groupings, either merging it with an existing grouping with the same type,
    /// or creating a new grouping.
    /// </summary>
    /// <param name="errorGroupings">the list of existing error groupings</param>
    /// <param name="error">the error to add</param>
    public static void AddError(this List<ErrorGrouping> errorGroupings, BackupErrorBase error)
    {
        // Merging into the first grouping with the same type keeps at most one grouping per
        // ErrorType, as long as the list is only built through these methods.
        var matchingGrouping = errorGroupings.FirstOrDefault(g => g.ErrorType == error.ErrorType);

        if (matchingGrouping != null)
        {
            matchingGrouping.AddError(error);
        }
        else
        {
            errorGroupings.Add(new(error));
        }
    }

    /// <summary>
    /// Adds a set of errors to the list of error groupings, either merging them into existing groupings with the same type,
    /// or creating new groupings.
    /// </summary>
    /// <param name="errorGroupings">the list of existing error groupings</param>
    /// <param name="errors">the errors to add</param>
    /// <typeparam name="TError">the type of the errors</typeparam>
    public static void AddErrors<TError>(this List<ErrorGrouping> errorGroupings, IEnumerable<TError> errors)
        where TError : BackupErrorBase
    {
        foreach (var error in errors)
        {
            errorGroupings.AddError(error);
        }
    }

    /// <summary>
    /// Removes an error from the existing group errors
    /// </summary>
    /// <param name="errorGroupings">the list of existing error groups</param>
    /// <param name="error">the error to be removed</param>
    /// <returns>true if any changes were made otherwise false if no errors changed</returns>
    public static bool RemoveError(this List<ErrorGrouping> errorGroupings, BackupErrorBase error)
    {
        var existingGrouping = errorGroupings.FirstOrDefault(g => g.ErrorType == error.ErrorType);

        // Returns false both when no grouping of this type exists and when that grouping was
        // already at zero.
        if (existingGrouping is null || !existingGrouping.RemoveError(error))
        {
            return false;
        }

        // Empty groupings are dropped, so the list never shows a zero count after a removal
        // through this method.
        if (existingGrouping.ErrorCount == 0)
        {
            errorGroupings.Remove(existingGrouping);
        }

        return true;
    }

    /// <summary>
    /// Removes a collection of errors from the existing error groupings
    /// </summary>
    /// <param name="errorGroupings">the list of existing error groupings</param>
    /// <param name="removedErrors">the list of existing error groups to be removed</param>
    /// <returns>true if any changes were made otherwise false if no errors changed</returns>
    public static bool RemoveErrors(this List<ErrorGrouping> errorGroupings, List<ErrorGrouping> removedErrors)
    {
        var hasChanges = false;
        foreach (var grouping in errorGroupings)
        {
            // Only the first removed grouping of each type is applied. A removed type that has no
            // grouping in the list is ignored.
            var removedGrouping = removedErrors.FirstOrDefault(removedError => removedError.ErrorType == grouping.ErrorType);
            if (removedGrouping is not null)
            {
                var wasChanged = grouping.RemoveErrors(removedGrouping);
                if (wasChanged)
                {
                    hasChanges = true;
                }
            }
        }

        if (hasChanges)
        {
            // Empty groupings are removed after the loop because removing them inside the foreach
            // would change the list while it is being enumerated.
            errorGroupings.RemoveAll(g => g.ErrorCount == 0);
        }
            
        return hasChanges;
    }
}
