/*
 * Reports validity; the property carries a DoNotValidate attribute.
 */
namespace Lordatec.Framework.Presentation
{
    public interface IValidatable
    {
        [DoNotValidate]
        bool IsValid { get; }
    }
}
