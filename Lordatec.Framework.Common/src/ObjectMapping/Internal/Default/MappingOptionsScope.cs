/*
 * Swaps MappingOptions.Current for the given options and puts the previous value back on Dispose,
 * so nested scopes must be disposed in reverse order.
 */
using System;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default;

public readonly struct MappingOptionsScope : IDisposable
{
    private readonly MappingOptions _previousOptions;

    public MappingOptionsScope(MappingOptions options)
    {
        _previousOptions = MappingOptions.Current;
        MappingOptions.Current = options;
    }

    public void Dispose()
    {
        MappingOptions.Current = _previousOptions;
    }
}
