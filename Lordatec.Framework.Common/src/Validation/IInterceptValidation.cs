/*
 * Hook that is handed a ValidationInvocation to intercept a validation.
 */
namespace Lordatec.Framework.Common.Validation
{
    public interface IInterceptValidation
    {
        void Intercept(ValidationInvocation invocation);
    }
}
