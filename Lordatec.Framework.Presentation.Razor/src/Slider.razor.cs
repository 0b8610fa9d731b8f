/*
 * Single-value or range slider that receives its thumb positions from browser events and reports
 * them through bound callbacks. HandleInput expects a "lower|upper" string, marks the start of an
 * interaction on its first call, and updates Lower, Upper and Value. HandleChange ends the
 * interaction when it receives "interaction-end". IsInteracting is the state shared by these
 * handlers and DisposeAsync, which raises InteractionEnd if the component is disposed during an
 * interaction.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Lordatec.Framework.Presentation.Razor;

public partial class Slider : FocusTarget, IAsyncDisposable
{
    /// <summary>
    /// Value reads Lower, and setting it also moves Upper, so in single-value mode both positions
    /// stay together.
    /// </summary>
    [Parameter] public double Value { get => Lower; set { Lower = value; Upper = value; } }
    [Parameter] public double Lower { get; set; } = 50.0;
    [Parameter] public EventCallback<double> ValueChanged { get; set; }
    [Parameter] public EventCallback<double> LowerChanged { get; set; }
    [Parameter] public double Upper { get; set; } = 50.0;
    [Parameter] public EventCallback<double> UpperChanged { get; set; }
    [Parameter] public double Minimum { get; set; } = 0.0;
    [Parameter] public double Maximum { get; set; } = 100.0;
    [Parameter] public double? Begin { get; set; }
    [Parameter] public double? End { get; set; }
    [Parameter] public double Step { get; set; } = 1.0;
    [Parameter] public double? Page { get; set; }
    [Parameter] public double? Tick { get; set; }
    [Parameter] public double? Discrete { get; set; }
    [Parameter] public bool Invert { get; set; }
    [Parameter] public bool Range { get; set; }
    [Parameter] public bool IsEnabled { get; set; } = true;
    [Parameter] public int? InteractionDelay { get; set; }
    [Parameter] public int? Repeat { get; set; }
    [Parameter] public EventCallback InteractionStart { get; set; }
    [Parameter] public EventCallback InteractionEnd { get; set; }
    [Parameter] public bool HideButtons { get; set; }
    [Parameter] public RenderFragment Prefix { get; set; }
    [Parameter] public RenderFragment Suffix { get; set; }

    public bool IsInteracting { get; set; }

    protected virtual async Task HandleInput(ChangeEventArgs args)
    {
        var values = (args.Value as string)?.Split('|');

        // The string must split into exactly two parts: "10|20" is accepted, while "10" or "1|2|3"
        // throws.
        if (values is null || values.Length != 2)
        {
            throw new ArgumentException("Expected format '<lower>|<upper>'");
        }

        if (!IsInteracting)
        {
            IsInteracting = true;
            // InteractionStart fires only on the first input of an interaction; later inputs skip
            // it until HandleChange clears IsInteracting.
            await InteractionStart.InvokeAsync(true);
        }

        var lower = ParseDouble(values[0]);
        var upper = ParseDouble(values[1]);

        // double.Epsilon is the smallest positive double, so this test passes for any change and
        // skips only identical values.
        if (Math.Abs(lower - Lower) >= double.Epsilon)
        {
            Lower = lower;
            await LowerChanged.InvokeAsync(Lower);

            // Outside range mode Upper follows Lower, so input "30|70" sets both to 30 and the 70
            // is ignored.
            if (!Range)
            {
                Upper = Lower;
                await UpperChanged.InvokeAsync(Upper);
            }

            // ValueChanged fires only when Lower moves, because Value reads Lower.
            await ValueChanged.InvokeAsync(Value);
        }

        if (Range && Math.Abs(upper - Upper) >= double.Epsilon)
        {
            Upper = upper;
            await UpperChanged.InvokeAsync(Upper);
        }
    }

    protected virtual async Task HandleChange(ChangeEventArgs arg)
    {
        if (IsInteracting && Equals(arg.Value, "interaction-end"))
        {
            IsInteracting = false;
            await InteractionEnd.InvokeAsync(false);
        }
    }

    private double ParseDouble(string value)
    {
        // Parsing uses the invariant culture without thousands separators, so "12.5" parses while
        // "12,5" throws FormatException.
        if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
        {
            throw new FormatException($"Failed to parse double from '{value}'");
        }

        return result;
    }

    public async ValueTask DisposeAsync()
    {
        if (IsInteracting)
        {
            // Closes an unfinished interaction so InteractionEnd listeners still see it end when
            // the component is removed.
            await InteractionEnd.InvokeAsync();
        }
    }
}
