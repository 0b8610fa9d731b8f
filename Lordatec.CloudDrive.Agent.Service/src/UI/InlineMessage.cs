/*
 * Renders a Toolbar holding the child content, a Fill, and a close IconButton with a tooltip. The
 * component's id, extra attributes, classes and styles are passed on to that toolbar. Clicking the
 * button invokes the required Close callback. Nothing here hides the message, so removing it is up
 * to the parent.
 */
using System.Collections.Generic;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;


namespace Lordatec.CloudDrive.Agent.Service.UI;

public class InlineMessage : RazorComponent
{
   [Parameter]
   [EditorRequired]
   public EventCallback Close { get; set; } = default;

   /// <summary>
   /// The translator is created on first use for the runtime type, so a subclass gets its own. The
   /// hard cast throws if the registry returns something other than an ITranslateString.
   /// </summary>
   protected ITranslateString Nls => _nls ??= (ITranslateString)TranslatorRegistry.Creator.Invoke(GetType());
   private ITranslateString? _nls;

   [Parameter]
   public string CloseIcon { get; set; } = "close";

   [Parameter]
   public string CloseButtonTooltip { get; set; } = MarkForNls.Nls["Close"];

   protected override void BuildRenderTree(RenderTreeBuilder __builder)
   {
      __builder.OpenComponent<Toolbar>(0);
      __builder.AddComponentParameter(1, "Id", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Id));
      __builder.AddMultipleAttributes(2, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IEnumerable<KeyValuePair<string, object>>>(AdditionalAttributes));
      // "inline-message" always comes first, followed by a space and AdditionalClasses. A null
      // AdditionalClasses leaves just "inline-message ".
      __builder.AddComponentParameter(3, "class", "inline-message " + AdditionalClasses);
      __builder.AddComponentParameter(4, "style", AdditionalStyles);
      __builder.AddAttribute(5, "ChildContent", (RenderFragment)((__builder2) =>
      {
         __builder2.AddContent(6, ChildContent);
         __builder2.AddMarkupContent(7, "\r\n   ");
         __builder2.OpenComponent<Fill>(8);
         __builder2.CloseComponent();
         __builder2.AddMarkupContent(9, "\r\n   ");
         __builder2.OpenComponent<IconButton>(10);
         __builder2.AddComponentParameter(11, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(CloseIcon));
         // The button click invokes the parent's Close callback.
         __builder2.AddComponentParameter(12, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, Close)));
         __builder2.AddAttribute(13, "ChildContent", (RenderFragment)((__builder3) =>
         {
            __builder3.OpenComponent<Tooltip>(14);
            __builder3.AddAttribute(15, "ChildContent", (RenderFragment)((__builder4) =>
            {
               __builder4.AddContent(16, CloseButtonTooltip);
            }
));
            __builder3.CloseComponent();
         }
));
         __builder2.CloseComponent();
      }
));
      __builder.CloseComponent();
   }
}
