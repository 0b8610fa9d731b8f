using Lordatec.Framework.Validation;

namespace Lordatec.Framework;

/// <summary>
///     Common properties of all address classes.
/// </summary>
public interface IAddressProperties : ITypedDataAccess
{
    /// <summary>Country (maximum length = 48 characters)</summary>
    [MaxLength(48)]
    string? Country { get; set; }

    /// <summary>Postal code (maximum length = 24 characters)</summary>
    [MaxLength(24)]
    string? PostalCode { get; set; }

    /// <summary>City (maximum length = 48 characters)</summary>
    [MaxLength(48)]
    string? City { get; set; }

    /// <summary>Street (maximum length = 48 characters)</summary>
    [MaxLength(48)]
    string? Street { get; set; }
}
