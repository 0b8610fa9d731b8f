/*
 * Hosts a screen model of type TScreen. On initialization the ScreenLocator attaches a screen to
 * this view, receiving any unmatched attributes. AttachModel stores the model and re-renders. A
 * busy indicator stays open while there is neither a screen nor a failure. An attached screen is
 * rendered through RenderView, started after the first render, and released to the locator on
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;
using Lordatec.Framework;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public class ScreenHost<TScreen> : View, IScreenView<TScreen>, IDisposable where TScreen: IScreen
{
   [Inject]
   private NavigationManager Nav { get; set; }

   [Inject]
   private ScreenLocator Locator { get; set; }


   [Parameter(CaptureUnmatchedValues = true)]
   public Dictionary<string, object> AdditionalAttributes { private get; set; }

   private TScreen Screen { get; set; }
   private Exception? AttachFailure { get; set; }

   /// <summary>
   /// These explicit implementations give the screen the base InvokeAsync, which runs work on this
   /// component's renderer context.
   /// </summary>
   Task IScreenView<TScreen>.InvokeAsync(Func<Task> toInvoke) => base.InvokeAsync(toInvoke);
   Task IScreenView<TScreen>.InvokeAsync(Action toInvoke) => base.InvokeAsync(toInvoke);

   void IScreenView<TScreen>.AttachModel(TScreen model)
   {
      Screen = model;
      // The re-render closes the busy indicator and hands the model to RenderView.
      StateHasChanged();
   }

   protected override async Task OnInitializedAsync()
   {
      try 
      {
         await Locator.AttachScreenTo(this, AdditionalAttributes);
      }
      catch (Exception ex) 
      {
         // The exception is stored rather than rethrown, so initialization completes; it is
         // rethrown during rendering inside the error boundary.
         AttachFailure = ex;
      }
   }

   protected override Task OnAfterRenderAsync(bool firstRender)
   {
      // StartAsync runs at most once, and only if a screen is already attached when the first
      // render completes; after a failed attach it is never called.
      if (firstRender && Screen != null && AttachFailure is null)
         return Screen.StartAsync();
      return Task.CompletedTask;
   }

   public void Dispose()
   {
      if (Screen != null)
         Locator.ReleaseScreen(Screen);
   }


   protected override void BuildRenderTree(RenderTreeBuilder __builder)
   {
      __builder.OpenComponent<BusyIndicator>(0);
      __builder.AddComponentParameter(1, "IsOpen", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Screen == null && AttachFailure is null));
      __builder.AddComponentParameter(2, "Description", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Nls["Loading ..."]));
      __builder.AddComponentParameter(3, "FullHeight", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
      __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) =>
      {
         __builder2.OpenComponent<DialogErrorBoundary>(5);
         __builder2.AddAttribute(6, "ChildContent", (RenderFragment)((__builder3) =>
         {
            // Throwing inside the boundary's child content lets DialogErrorBoundary catch the
            // stored attach failure and show its dialog instead of the view.
            if (AttachFailure != null)
               throw AttachFailure;

            __builder3.OpenComponent<RenderView>(7);
            __builder3.AddComponentParameter(8, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(Screen));
            __builder3.CloseComponent();
         }
));
         __builder2.CloseComponent();
      }
));
      __builder.CloseComponent();
   }
}
