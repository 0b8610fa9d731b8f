/*
 * Holds two independent flags that mark a medical domain as dental or veterinary.
 */
namespace Lordatec.Framework
{
    public class MedicalDomain : ICustomizableDefaults
    {
        public bool IsDental { get; set; }

        public bool IsVeterinary { get; set; }
    }
}
