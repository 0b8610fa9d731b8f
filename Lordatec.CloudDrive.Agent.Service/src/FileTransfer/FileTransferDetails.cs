/*
 * Mutable holder for the current file's name, size and file-count progress, filled by
 * FileTransferModel.
 */
#region

using System;

#endregion

namespace Lordatec.CloudDrive.Agent.Service.FileTransfer;

public sealed class FileTransferDetails
{
   public double Progress { get; set; }

   public string Filename { get; set; }

   public ByteSizeDisplay FileSize { get; set; } = 0L;
}
