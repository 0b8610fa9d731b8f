using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.Dashboard;

/// <summary>
/// A movable dialog listing the errors of one group with the time each occurred; a progress
/// indicator stands in for them while they load.
/// </summary>
public class ErrorDetailsDialog : RazorComponent
{
   private ITranslateString? _nls;

   /// <summary>
   /// Created once per instance on first use; the creator gets the runtime type, so a derived
   /// dialog gets the translator for its own type.
   /// </summary>
   protected ITranslateString Nls => _nls ??= (ITranslateString)TranslatorRegistry.Creator.Invoke(GetType());

   [Parameter]
   public IEnumerable<BackupErrorBase> Errors { get; set; } = [];

   [Parameter]
   public bool IsLoading { get; set; }

   [Parameter]
   public EventCallback Close { get; set; }

   [Parameter]
   public Rectangle? Bounds { get; set; }

   [Parameter]
   public EventCallback<Rectangle> BoundsChanged { get; set; }

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<Dialog>(0);
      builder.AddComponentParameter(1, "IsOpen", true);
      builder.AddComponentParameter(2, "IsDraggable", true);
      builder.AddComponentParameter(3, "IsResizable", true);
      builder.AddComponentParameter(4, "CloseRequest", EventCallback.Factory.Create(this, Close));
      builder.AddComponentParameter(5, "Bounds", Bounds);
      builder.AddComponentParameter(6, "BoundsChanged", BoundsChanged);
      builder.AddComponentParameter(7, "style", "min-width: 600px; min-height: 300px");
      builder.AddComponentParameter(8, "Header", (RenderFragment)(header => header.AddContent(9, Nls["Error details"])));
      builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(content =>
      {
         // While loading, Errors is not enumerated at all; only the progress indicator is
         // rendered.
         if (IsLoading)
         {
            content.OpenComponent<CircularProgress>(11);
            content.CloseComponent();
            return;
         }

         content.OpenElement(12, "ul");
         // The list text stays selectable so messages can be copied out of a draggable dialog.
         content.AddAttribute(13, "style", "user-select: text");
         foreach (var error in Errors)
         {
            content.OpenElement(14, "li");
            // The "g" format gives the current culture's short date and short time before each
            // message.
            content.AddContent(15, $"{error.OccurredAt:g}: {error.GetMessage()}");
            content.CloseElement();
         }
         content.CloseElement();
      }));
      builder.CloseComponent();
   }
}
