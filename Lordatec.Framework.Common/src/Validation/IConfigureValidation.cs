/*
 * Implemented by classes that register rule validators on a validation configuration.
 */
namespace Lordatec.Framework.Common.Validation
{
    public interface IConfigureValidation
    {
        void Configure(IValidationConfiguration configuration);
    }
}
