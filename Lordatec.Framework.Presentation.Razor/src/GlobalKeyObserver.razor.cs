/*
 * Bridges browser key presses to Blazor callbacks and renders no markup of its own. After the
 * first render it creates a .NET object reference and registers it with script under a
 * per-instance id. Script then calls OnKeyDown or OnKeyUp, which pass through Raise to the
 * matching callback. Raise filters by Key when Key is set. Disposal unregisters the id and
 * releases the reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

public class GlobalKeyObserver : ComponentBase, IAsyncDisposable
{

   #region Fields

   /// <summary>
   /// A hex GUID without dashes, so each instance registers under its own id and can be removed
   /// alone.
   /// </summary>
   private readonly string _observerId = Guid.NewGuid().ToString("N");
   /// <summary>
   /// Stays null until the first render, and DisposeAsync reads null as nothing having been
   /// registered.
   /// </summary>
   private DotNetObjectReference<GlobalKeyObserver>? _dotNetRef;

   #endregion
   #region Properties

   [Parameter]
   public EventCallback<KeyboardEventArgs> KeyDown { get; set; }

   [Parameter]
   public EventCallback<KeyboardEventArgs> KeyUp { get; set; }

   /// <summary>
   /// When null, every key is passed on.
   /// </summary>
   [Parameter]
   public string? Key { get; set; }

   [Inject]
   private IJSRuntime JsRuntime { get; set; } = default!;

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override async Task OnAfterRenderAsync(bool firstRender)
   {
      await base.OnAfterRenderAsync(firstRender);

      if(firstRender)
      {
         // Created only on the first render, so script holds one reference per instance.
         _dotNetRef = DotNetObjectReference.Create(this);
         await JsRuntime.InvokeVoidAsync("lordatecAddGlobalKeyObserver",
            _observerId, _dotNetRef);
      }
   }

   #endregion
   #region Methods implementing IAsyncDisposable

   async ValueTask IAsyncDisposable.DisposeAsync()
   {
      // Disposed before the first render, so there is no registration to remove and no reference
      // to release.
      if(_dotNetRef == null)
      {
         return;
      }

      try
      {
         await JsRuntime.InvokeVoidAsync("lordatecRemoveGlobalKeyObserver", _observerId);
      }
      catch(JSDisconnectedException)
      {
         // client disconnected – nothing to clean up anymore
      }
      finally
      {
         // Placed in finally so the reference is released even if unregistering fails.
         _dotNetRef.Dispose();
      }
   }

   #endregion
   #region General methods

   [JSInvokable]
   public Task OnKeyDown(KeyboardEventArgs args)
   {
      return Raise(KeyDown, args);
   }

   [JSInvokable]
   public Task OnKeyUp(KeyboardEventArgs args)
   {
      return Raise(KeyUp, args);
   }

   private Task Raise(EventCallback<KeyboardEventArgs> callback, KeyboardEventArgs args)
   {
      if(!callback.HasDelegate)
      {
         return Task.CompletedTask;
      }

      // The comparison is ordinal and case-sensitive, so Key "Escape" drops an event whose
      // args.Key is "Enter".
      if(Key != null && args.Key != Key)
      {
         return Task.CompletedTask;
      }

      return callback.InvokeAsync(args);
   }

   #endregion

}
