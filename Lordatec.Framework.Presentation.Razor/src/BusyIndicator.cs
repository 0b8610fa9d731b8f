/*
 * Nested busy indicators coordinate through a State object: each indicator cascades its own State
 * to its content, listens to its parent's State and reports a description upward. An indicator
 * counts as open when it or any ancestor is open, but only the outermost open one draws the
 * overlay and passes IsEnabled false to its Form. An open indicator offers its own Description,
 * otherwise the first one its children report, and the overlay shows that or a translated
 * fallback.
 */
namespace __Blazor.Lordatec.Framework.Presentation.Razor.BusyIndicator
{
    #pragma warning disable 219
    internal static class TypeInference
    {
        /// <summary>
        /// Builds a CascadingValue&lt;T&gt; from the given IsFixed flag, value and child content at
        /// the sequence numbers passed in.
        /// </summary>
        public static void CreateCascadingValue_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, T __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.CascadingValue<T>>(seq);
            __builder.AddComponentParameter(__seq0, "IsFixed", __arg0);
            __builder.AddComponentParameter(__seq1, "Value", (T)__arg1);
            __builder.AddAttribute(__seq2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)(__builder2 => __arg2(__builder2)));
            __builder.CloseComponent();
        }
    }
    #pragma warning restore 219
}
namespace Lordatec.Framework.Presentation.Razor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.AspNetCore.Components;
    #pragma warning disable 1591
    public class BusyIndicator : RazorComponent, IDisposable
    {
        /// <summary>
        /// The parent State this instance is subscribed to, kept so the subscription and the
        /// reported description can be withdrawn when the cascaded parent changes or on dispose.
        /// </summary>
        private State _lastParent;
        private string _description;
        /// <summary>
        /// State cascaded to child indicators; created once and never replaced, which is what
        /// allows it to be cascaded as fixed.
        /// </summary>
        private State _state = new State();

        [Parameter]
        public bool IsOpen { get; set; }

        [Parameter]
        public string Description { get; set; }

        [Parameter]
        public bool HideContent { get; set; }

        [Parameter]
        public RenderFragment OverlayContent { get; set; }

        [Parameter]
        public TimeSpan? Delay { get; set; } = TimeSpan.FromMilliseconds(1000);

        [CascadingParameter]
        public State ParentState { get; set; }

        private bool IsOpenAndNoParentIsOpen { get; set; }

        /// <summary>
        /// Truncates to whole milliseconds, so 1.5 ms becomes 1; a null Delay gives null.
        /// </summary>
        private int? DelayMilliseconds => (int?)Delay?.TotalMilliseconds;

        /// <summary>
        /// With the default 1000 ms this yields "--dd-busy-indicator-delay: 1000ms;"; with no delay
        /// the style attribute is left out.
        /// </summary>
        private string OverlayStyle => DelayMilliseconds.HasValue ? $"--dd-busy-indicator-delay: {DelayMilliseconds}ms;" : null;

        private string OwnDescription => IsOpen ? Description : null;

        public BusyIndicator()
        {
            _state.ChildDescriptionChanged += OnChildDescriptionChanged;
        }

        public void Dispose()
        {
            _state.ChildDescriptionChanged -= OnChildDescriptionChanged;
            if (_lastParent != null)
                _lastParent.IsOpenChanged -= OnParentStateChanged;
            ParentState?.UpdateChildDescription(this, null);
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // When the cascaded parent changes, detach from the old one, including the description
            // stored there, before subscribing to the new one.
            if (_lastParent != ParentState)
            {
                if (_lastParent != null)
                {
                    _lastParent.IsOpenChanged -= OnParentStateChanged;
                    _lastParent.UpdateChildDescription(this, null);
                }

                _lastParent = ParentState;

                if (ParentState != null)
                {
                    ParentState.IsOpenChanged += OnParentStateChanged;
                }
            }

            // Propagates the combined open state to children; State raises IsOpenChanged only when
            // the value actually flips.
            _state.ChangeState(IsOpen || (ParentState?.IsOpen ?? false));
            // Example: own IsOpen true with the parent open gives false, so the parent draws the
            // overlay and this one does not.
            IsOpenAndNoParentIsOpen = IsOpen && !(ParentState?.IsOpen ?? false);
            _description = OwnDescription ?? _state.ChildDescription;
            // Reported on every parameter set; the parent State raises an event only when its
            // first description changes.
            ParentState?.UpdateChildDescription(this, _description);
        }

        /// <summary>
        /// Runs when the parent's State flips: children are updated first, then a re-render happens
        /// only if overlay visibility changed.
        /// </summary>
        private void OnParentStateChanged(bool newParentState)
        {
            _state.ChangeState(IsOpen || newParentState);
            if ((IsOpen && !newParentState) == IsOpenAndNoParentIsOpen)
                return;

            IsOpenAndNoParentIsOpen = IsOpen && !newParentState;
            StateHasChanged();
        }

        /// <summary>
        /// Runs when a child's reported description changes; this indicator's own description while
        /// open takes priority, otherwise the child's is passed up the chain and rendered.
        /// </summary>
        private void OnChildDescriptionChanged(string newChildDescription)
        {
            var description = OwnDescription ?? newChildDescription;

            if (_description == description)
                return;

            _description = description;
            ParentState?.UpdateChildDescription(this, _description);
            StateHasChanged();
        }

        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Form>(0);
            __builder.AddMultipleAttributes(1, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
            __builder.AddComponentParameter(2, "Id", (string)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Id));
            __builder.AddComponentParameter(3, "IsEnabled", (bool)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!IsOpenAndNoParentIsOpen));
            __builder.AddComponentParameter(4, "class", (global::System.String)("dd-busy-indicator " + AdditionalClasses));
            __builder.AddAttribute(5, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __Blazor.Lordatec.Framework.Presentation.Razor.BusyIndicator.TypeInference.CreateCascadingValue_0<global::Lordatec.Framework.Presentation.Razor.BusyIndicator.State>(__builder2, 6, 7, true, 8, _state, 9, (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(10, ChildContent);
                }));
                if (IsOpenAndNoParentIsOpen)
                {
                    if (OverlayContent != null)
                    {
                        __builder2.AddContent(11, OverlayContent);
                    }
                    else
                    {
                        __builder2.OpenElement(12, "div");
                        __builder2.AddAttribute(13, "class", "dd-busy-indicator-overlay");
                        __builder2.AddAttribute(14, "hide-content", HideContent);
                        // The delay attribute is true whenever any Delay is set, while the style
                        // carries its length.
                        __builder2.AddAttribute(15, "delay", Delay.HasValue);
                        __builder2.AddAttribute(16, "style", OverlayStyle);
                        __builder2.AddMarkupContent(17, "<dd-linear-progress class=\"dd-busy-indicator-progress\" indeterminate></dd-linear-progress>\r\n            ");
                        __builder2.OpenElement(18, "div");
                        __builder2.AddAttribute(19, "class", "dd-busy-indicator-description");
                        // Falls back to translated text when neither this indicator nor any child
                        // has a description.
                        __builder2.AddContent(20, _description ?? ComponentInitializer.Translations.BusyFallbackText);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                }
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998

        /// <summary>
        /// Shared by one indicator and its direct children: the owner sets the open flag, and the
        /// children store their descriptions keyed by instance.
        /// </summary>
        public sealed class State
        {
            private readonly Dictionary<BusyIndicator, string> _childDescriptions = new Dictionary<BusyIndicator, string>();

            public bool IsOpen { get; private set; }

            public string ChildDescription => _childDescriptions.Values.FirstOrDefault();

            public event Action<bool> IsOpenChanged;

            public event Action<string> ChildDescriptionChanged;

            public void ChangeState(bool isOpen)
            {
                if (IsOpen == isOpen)
                    return;

                IsOpen = isOpen;
                IsOpenChanged?.Invoke(isOpen);
            }

            public void UpdateChildDescription(BusyIndicator busyIndicator, string description)
            {
                var previous = ChildDescription;

                // Null, empty or whitespace descriptions remove the child's entry instead of
                // storing a blank value.
                if (string.IsNullOrWhiteSpace(description))
                {
                    _childDescriptions.Remove(busyIndicator);
                }
                else
                {
                    _childDescriptions[busyIndicator] = description;
                }

                var current = ChildDescription;

                // Only a change in the first value raises an event: if "Saving" is enumerated
                // first, a second child switching to "Loading" fires nothing.
                if (previous != current)
                {
                    ChildDescriptionChanged?.Invoke(current);
                }
            }
        }
    }
}
#pragma warning restore 1591
