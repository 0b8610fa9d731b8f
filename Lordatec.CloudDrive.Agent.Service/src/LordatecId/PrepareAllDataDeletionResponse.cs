/*
 * Immutable record that carries one required confirmation URL string back to the caller.
 */
using MediatR;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed record PrepareAllDataDeletionResponse
{
    public required string ConfirmationUrl { get; init; }
}
