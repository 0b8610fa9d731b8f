/*
 * Wraps a token string so Value is never null: null input is stored as an empty string. Implicit
 * conversions turn strings into tokens and tokens back into strings, and a null token gives null.
 */
namespace Lordatec.CloudDrive.Agent.Service.LordatecId
{
    public record EncryptedToken(string Value)
    {
        public static readonly EncryptedToken Empty = new(string.Empty);

        public string Value { get; } = string.IsNullOrEmpty(Value) ? string.Empty : Value;

        public static implicit operator EncryptedToken(string? value) => new(value ?? string.Empty);

        [return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull(nameof(token))]
        public static implicit operator string?(EncryptedToken? token) => token?.Value;

        public bool IsEmpty => string.IsNullOrEmpty(Value);
    }
}
