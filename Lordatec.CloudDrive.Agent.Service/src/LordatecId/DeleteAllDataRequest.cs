/*
 * Holds the OIDC callback state and URL plus the deletion id; DeleteAllDataHandler uses State,
 * FullUrl and DeletionUid, not RedirectUri.
 */
using MediatR;
using System;

namespace Lordatec.CloudDrive.Agent.Service.LordatecId;

public sealed class DeleteAllDataRequest(string state, string fullUrl, string redirectUri, Guid deletionUid)
    : IRequest
{
    public string State { get; } = state;

    public string FullUrl { get; } = fullUrl;

    public string RedirectUri { get; } = redirectUri;

    public Guid DeletionUid { get; } = deletionUid;
}
