/*
 * Turns Values into one space-separated string of invariant-culture numbers and rebuilds it each
 * time parameters are set.
 */
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lordatec.Framework.Presentation.Razor;

public partial class Series : RazorComponent
{
    private string _stringValues;

    [Parameter] public IReadOnlyList<double> Values { get; set; }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        // For example, [1.5, 2.123456] becomes "1.5 2.1235", since at most four decimals are kept;
        // a null list leaves the string null.
        _stringValues = Values is null ? null : string.Join(' ', Values.Select(v => v.ToString("0.####", CultureInfo.InvariantCulture)));
    }
}
