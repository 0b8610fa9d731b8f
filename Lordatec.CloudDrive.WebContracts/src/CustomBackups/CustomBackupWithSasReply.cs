/*
 * Pairs one custom backup reply with a shared access signature URI.
 */
namespace Lordatec.CloudDrive.WebContracts.CustomBackups;

public sealed record CustomBackupWithSasReply(CustomBackupReply Backup, Uri SasUri);
