namespace Lordatec.Framework.Common.Validation
{
    /// <summary>
    /// Validates objects, single properties and data against schemas.
    /// </summary>
    public interface IValidate : IValidateObject, IValidateProperty, IValidateData
    {
    }
}
