/*
 * Shows a Slider bound to a SliderModel: the model supplies range, step and value, and user
 * changes go back through its ChangeValue. OnParametersSet keeps one PropertyChanged subscription
 * on the current model, so any model change triggers a re-render, and Dispose removes it.
 */
using Microsoft.AspNetCore.Components;

using Lordatec.Framework;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.DataModels;

namespace Lordatec.Framework.Presentation.Razor {
  public partial class SliderView : RazorComponent, IDisposable {
    /// <summary>
    /// The model instance currently subscribed to, kept apart from Model so the old instance can be
    /// unsubscribed when a different one arrives.
    /// </summary>
    private SliderModel? _model;

    [Parameter]
    public SliderModel? Model { get; set; }

    [Parameter]
    public bool HideButtons { get; set; }

    [Parameter]
    public bool HideValue { get; set; }

    [Parameter]
    public string MeasuringUnit { get; set; } = default!;

    [Parameter]
    public int? InteractionDelay { get; set; }

    [Parameter]
    public bool IsEnabled { get; set; } = true;

    protected override void OnParametersSet() {
      base.OnParametersSet();

      if (Model != _model) {
        if (_model != null) {
          _model.PropertyChanged -= OnModelChanged;
        }

        _model = Model;

        if (_model != null) {
          _model.PropertyChanged += OnModelChanged;
        }
      }
    }

    private void OnModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
      StateHasChanged();
    }

    // Visual properties
    private double Minimum => Model?.Minimum ?? 0;
    /// <summary>
    /// With no model the slider falls back to a range of 0 to 100 in steps of 1.
    /// </summary>
    private double Maximum => Model?.Maximum ?? 100;
    private double Step => Model?.Step ?? 1;
    private bool HasIcon => Model?.Icon.IsNotNullOrEmpty() ?? false;
    private bool HasIconTooltip => Model?.IconTooltip.IsNotNullOrEmpty() ?? false;
    private string IconId => Id + "SliderIcon";

    void IDisposable.Dispose() {
      if (_model != null) {
        _model.PropertyChanged -= OnModelChanged;
        _model = null;
      }
      Model = null;
    }
  }
}
