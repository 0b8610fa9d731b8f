/*
 * Public entry point that checks arguments, installs the requested options as the current ones for
 * the length of a call, and asks MapperRepository for the operation to run. Convert and ProxyTo
 * look operations up by the source object's runtime type, while Populate uses the sourceType
 * argument.
 */
using System;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default;

public class ObjectMapper : IMapObjects
{
    private readonly MapperRepository _mappings;

    public ObjectMapper(MapperRepository mappings)
    {
        _mappings = mappings;
    }

    public object Convert(object source, Type targetType, MappingOptions options = null)
    {
        Check.ArgumentNotNull(targetType, "targetType");

        // Passing no options keeps whatever is current, still inside a fresh scope.
        if (options == null)
        {
            options = MappingOptions.Current;
        }

        using (new MappingOptionsScope(options))
        {
            if (source == null)
            {
                // A null source never reaches the repository; the target type's default is
                // returned instead.
                return targetType.CreateDefault();
            }

            var conversionFunc = _mappings.GetConversion(source.GetType(), targetType);

            Check.State(conversionFunc != null, "No conversion found between {0} and {1}", source.GetType().FullName, targetType.FullName);

            return conversionFunc(source);
        }
    }

    public bool HasConversion(Type sourceType, Type targetType)
    {
        Check.ArgumentNotNull(sourceType, "sourceType");
        Check.ArgumentNotNull(targetType, "targetType");

        return _mappings.GetConversion(sourceType, targetType) != null;
    }

    public void Populate(object source, object target, Type sourceType, Type targetType, MappingOptions options = null)
    {
        Check.ArgumentNotNull(sourceType, "sourceType");
        Check.ArgumentNotNull(targetType, "targetType");
        Check.ArgumentNotNull(target, "target");

        Check.Argument(targetType.IsInstanceOfType(target), "Target object is not an instance of targetType");

        // A null source returns before the sourceType check and without touching target.
        if (source == null)
        {
            return;
        }

        Check.Argument(sourceType.IsInstanceOfType(source), "Source object is not an instance of sourceType");

        if (options == null)
        {
            options = MappingOptions.Current;
        }

        using (new MappingOptionsScope(options))
        {
            // This is keyed by the declared types, so a source of a derived type is populated with
            // the operations for sourceType.
            var populateOperations = _mappings.GetPopulateOperations(sourceType, targetType);

            Check.State(populateOperations.Count > 0, "No populate operations found between {0} and {1}", source.GetType().FullName, targetType.FullName);

            foreach (var populateOperation in populateOperations)
            {
                populateOperation(source, target);
            }
        }
    }

    public object ProxyTo(object source, Type proxyType)
    {
        if (source == null)
        {
            return null;
        }

        var fromType = source.GetType();

        // Immutable values and arrays are returned as they are, and no proxy is built for them.
        if (fromType.IsImmutableType() || fromType.IsArray)
        {
            return source;
        }

        // Unlike Convert and Populate, no options scope is opened here.
        var operation = _mappings.GetProxyOperation(fromType, proxyType);
        Check.State(operation != null, "No proxy operation found for {0} to {1}", fromType.FullName, proxyType.FullName);

        return operation(source);
    }
}
