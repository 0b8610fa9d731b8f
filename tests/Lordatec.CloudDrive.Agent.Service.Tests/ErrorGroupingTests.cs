/*
 * Checks how a list of error groupings gathers upload errors. AddErrors files each error under its
 * type's full name, and each group counts its errors. A group keeps a single message only while it
 * holds one error. Removing errors can empty a group, which then leaves the list.
 */
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.Upload;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

public sealed class ErrorGroupingTests
{
    [Fact]
    public void ErrorsOfOneCauseShareAGroupThatCountsThem()
    {
        var groupings = new List<ErrorGrouping>();
        var missing = new PathError("/data/missing");
        var locked = new FileIoError(new IOException("locked"), "a.dcm");

        groupings.AddErrors<UploadError>([missing, new PathError("/data/gone"), locked]);

        // The two path errors share one group and the file error has its own, so there are two
        // groups.
        Assert.Equal(2, groupings.Count);
        var paths = groupings.Single(g => g.ErrorType == typeof(PathError).FullName);
        Assert.Equal(2, paths.ErrorCount);
        Assert.Null(paths.SingleErrorMessage);
        Assert.Equal(locked.GetMessage(), groupings.Single(g => g.ErrorCount == 1).SingleErrorMessage);

        // Removing both path errors drops their group.
        Assert.True(groupings.RemoveError(missing));
        Assert.True(groupings.RemoveError(missing));
        Assert.Equal([typeof(FileIoError).FullName], groupings.Select(g => g.ErrorType));
    }
}
