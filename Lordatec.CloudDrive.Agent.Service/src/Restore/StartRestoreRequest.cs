using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.Restore;

/// <summary>
/// Used by VistaSoft to start a restore
/// </summary>
public sealed class StartRestoreRequest : IRequest
{
	// Absolute path to the folder containing .RST1 and the other RST folders
	public required string TargetPath { get; init; }
}
