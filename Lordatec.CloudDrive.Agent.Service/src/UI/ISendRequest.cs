using MediatR;

namespace Lordatec.CloudDrive.Common.UnitOfWork;

/// <summary>
/// Sends requests from screens, each in its own scope and unit of work.
/// </summary>
public interface ISendRequest : ISender;
