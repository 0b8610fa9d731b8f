/*
 * Holds one institution's settings: a Guid, a name and an address, plus image and database paths
 * and two optional paths that are null when unset.
 */
namespace Lordatec.CloudDrive.Agent.Service.VistaSoft;

public sealed class InstitutionConfig
{
    public InstitutionInfo Institution { get; set; } = null!;
    public string ImagesPath { get; set; } = string.Empty;
    public string DatabasePath { get; set; } = string.Empty;
    public string? DbswinVideoPath { get; set; }
    public string? DbswinXrayPath { get; set; }
}

public class InstitutionInfo
{
    public virtual Guid Uid { get; init; }
    public virtual string Name { get; set; } = string.Empty;
    public virtual string Address { get; init; } = string.Empty;
}
