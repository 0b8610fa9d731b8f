using System.Collections;
using System.Collections.Generic;
using Lordatec.Framework.Common.ObjectMapping;
using Lordatec.Framework.Common.ObjectMapping.Internal.Default;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

/// <summary>
/// Configures default mappings for the application.
/// </summary>
public class Mappings : IConfigureMapping {
  /// <summary>
  /// Configures the mappings.
  /// </summary>
  /// <param name="config">The mapping configuration to be populated.</param>
  public void Configure(IMappingConfiguration config) {
    // The factory builds the whole value, so the populate step just returns the target unchanged.
    config.Map<IEnumerable>().To<Size2D?>().WithFactory(ConvertToSize2D).Do((s, t) => t);
  }

  static Size2D? ConvertToSize2D(IEnumerable enumerable) {
    var values = enumerable.ConvertTo<List<int>>();
    // Only exactly two numbers give a size, e.g. [3, 4] becomes Size2D(3, 4); any other count
    // gives null.
    return values is {Count: 2} ? new(values[0], values[1]) : null;
  }
}
