/*
 * Builds one ObjectMapper from a fixed, ordered list of mapping selectors and installs it as the
 * resolver that the Map extension methods call. Tests call Use before they map anything.
 */
using Lordatec.Framework.Common.ObjectMapping;
using Lordatec.Framework.Common.ObjectMapping.Internal.DataMapping;
using Lordatec.Framework.Common.ObjectMapping.Internal.Default;
using Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;
using Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;
using Lordatec.Framework.DataSchema;

namespace Lordatec.Framework.Common.Tests;

/// <summary>
/// The object mapper put together the way the service registers it (selectors in the same order).
/// </summary>
internal static class Mapper
{
    /// <summary>
    /// The DataMapper resolves only the "DataType/Text" name and throws NotSupportedException for
    /// any other; it builds interface proxies through DataInterceptor.
    /// </summary>
    private static readonly IMapObjects Instance = new ObjectMapper(new MapperRepository(new ISelectMappingOperation[]
    {
        new AnonymousSelector(),
        new DictionarySelector(),
        new BuiltInMappingsSelector(),
        new DeepCopySelector(),
        new CollectionSelector(),
        new DataMapper(s => s == "DataType/Text" ? new DataType<string>() : throw new NotSupportedException(s),
                       (data, isDicom, proxyType) => DataInterceptor.CreateInterfaceProxyForData(data, proxyType)),
    }));

    /// <summary>
    /// Sets a resolver that returns the one shared instance; calling it again only replaces the
    /// delegate.
    /// </summary>
    public static void Use() => Map.ResolveObjectMapper = () => Instance;
}
