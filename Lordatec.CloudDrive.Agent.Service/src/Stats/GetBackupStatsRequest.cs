/*
 * Setting Refresh makes the handler refetch stats and retry quota-blocked files.
 */
using Lordatec.CloudDrive.WebContracts.Stats;
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Stats;

public sealed class GetBackupStatsRequest : IRequest<BackupStatsInfo>
{
    public bool Refresh { get; init; }
}
