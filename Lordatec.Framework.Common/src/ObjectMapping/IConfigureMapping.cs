/*
 * Implemented by classes that register object mappings on a mapping configuration.
 */
namespace Lordatec.Framework.Common.ObjectMapping
{
    public interface IConfigureMapping
    {
        void Configure(IMappingConfiguration config);
    }
}
