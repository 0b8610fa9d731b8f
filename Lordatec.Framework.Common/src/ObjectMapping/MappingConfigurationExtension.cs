using System;

namespace Lordatec.Framework.Common.ObjectMapping;

public static class MappingConfigurationExtension
{
  /// <summary>
  /// Registers a function that will be called when the target has to be created during a conversion
  /// because no matching by-reference target property has been found.
  /// </summary>
  /// <param name="configuration">The mapping configuration on which to register the factory method.</param>
  /// <param name="factory">The factory method to register.</param>
  public static void UsingFactory<TSource, TTarget>(this IMappingConfiguration<TSource, TTarget> configuration, Func<TSource, TTarget> factory)
  {
    Check.ArgumentNotNull(configuration, nameof(configuration));

    // The factory creates the target; the following step returns that target unchanged.
    configuration.WithFactory(factory).Do((_, t) => t);
  }
}
