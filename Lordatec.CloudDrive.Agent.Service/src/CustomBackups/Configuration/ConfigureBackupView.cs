/*
 * Renders the dialog for adding or changing a third-party backup as a multi-step wizard. The
 * dialog holds a busy overlay, then a form that renders whichever step model is current, then a
 * footer with Back, Cancel and either Next or Save. The view keeps no state of its own. It reads
 * the model's flags on each render and sends every click, the dialog's close request and the Enter
 * key to the model's async Back, Next, Save and Cancel methods. Which buttons appear depends on
 * HasPreviousPage and HasNextPage, so the last step shows Save where the others show Next.
 */
using System.Threading.Tasks;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration
{
public class ConfigureBackupView : View<ConfigureBackupModel>
{
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<Dialog>(0);
      // A close request from the dialog runs Model.Cancel, the same handler as the Cancel button.
      builder.AddComponentParameter(1, "CloseRequest", EventCallback.Factory.Create(this, Model.Cancel));
      // IsOpen is always true, so the view never closes the dialog itself; the dialog is shown for
      // as long as this view is rendered.
      builder.AddComponentParameter(2, "IsOpen", true);
      builder.AddComponentParameter(3, "IsDraggable", true);
      builder.AddComponentParameter(4, "TopMost", false);
      builder.AddComponentParameter(5, "style", "min-height: 350px; min-width: 600px");
      builder.AddAttribute(6, "Header", (RenderFragment)(header =>
         header.AddContent(7, Model.IsNewBackup ? Nls["Add third-party backup"] : Nls["Change third-party backup settings"])));

      builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
      {
         content.OpenComponent<Page>(9);
         // The handler is attached at page level, so Enter pressed in any input of the current
         // step reaches OnKeyDown unless a child stops the event.
         content.AddComponentParameter(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
         content.AddAttribute(11, "ChildContent", (RenderFragment)(page =>
         {
            page.OpenComponent<BusyIndicator>(12);
            page.AddComponentParameter(13, "Description", Model.ProcessingText);
            // The overlay shows ProcessingText and covers the form while IsProcessing is true.
            page.AddComponentParameter(14, "IsOpen", Model.IsProcessing);
            page.AddComponentParameter(15, "FullHeight", true);
            page.AddAttribute(16, "ChildContent", (RenderFragment)(busy =>
            {
               busy.OpenComponent<InputForm>(17);
               busy.AddComponentParameter(18, "FullHeight", true);
               busy.AddComponentParameter(19, "Model", Model);
               busy.AddAttribute(20, "ChildContent", (RenderFragment)(form =>
               {
                  form.OpenComponent<RenderView>(21);
                  // RenderView draws whatever model CurrentPage holds, so when the model changes
                  // CurrentPage, the next render shows a different step inside the same dialog.
                  form.AddComponentParameter(22, "Model", Model.CurrentPage);
                  form.CloseComponent();
               }));
               busy.CloseComponent();
            }));
            page.CloseComponent();
         }));

         content.AddAttribute(23, "Footer", (RenderFragment)(footer =>
         {
            footer.OpenComponent<Toolbar>(24);
            footer.AddAttribute(25, "ChildContent", (RenderFragment)(toolbar =>
            {
               if (Model.HasPreviousPage)
               {
                  toolbar.OpenComponent<Button>(26);
                  // Back and Cancel are disabled while processing. Next and Save are gated only by
                  // CanProceed and CanSave.
                  toolbar.AddComponentParameter(27, "IsEnabled", !Model.IsProcessing);
                  toolbar.AddComponentParameter(28, "Click", EventCallback.Factory.Create(this, Model.Back));
                  toolbar.AddAttribute(29, "ChildContent", (RenderFragment)(text => text.AddContent(30, Nls["Back"])));
                  toolbar.CloseComponent();
               }

               toolbar.OpenComponent<Fill>(31);
               toolbar.CloseComponent();
               toolbar.AddMarkupContent(32, "\r\n               ");
               toolbar.OpenComponent<Button>(33);
               toolbar.AddComponentParameter(34, "IsEnabled", !Model.IsProcessing);
               toolbar.AddComponentParameter(35, "Click", EventCallback.Factory.Create(this, Model.Cancel));
               toolbar.AddAttribute(36, "ChildContent", (RenderFragment)(text => text.AddContent(37, Nls["Cancel"])));
               toolbar.CloseComponent();

               // Without a next page this is the last step, so Save replaces Next and CanSave
               // decides whether it is enabled.
               if (Model.HasNextPage)
               {
                  toolbar.OpenComponent<Button>(38);
                  toolbar.AddComponentParameter(39, "Click", EventCallback.Factory.Create(this, Model.Next));
                  toolbar.AddComponentParameter(40, "IsEnabled", Model.CanProceed);
                  toolbar.AddComponentParameter(41, "IsPrimary", Model.IsProceedingRecommended);
                  toolbar.AddAttribute(42, "ChildContent", (RenderFragment)(text => text.AddContent(43, Nls["Next"])));
                  toolbar.CloseComponent();
               }
               else
               {
                  toolbar.OpenComponent<Button>(44);
                  toolbar.AddComponentParameter(45, "Click", EventCallback.Factory.Create(this, Model.Save));
                  toolbar.AddComponentParameter(46, "IsEnabled", Model.CanSave);
                  toolbar.AddComponentParameter(47, "IsPrimary", Model.IsProceedingRecommended);
                  toolbar.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, Nls["Save"])));
                  toolbar.CloseComponent();
               }
            }));
            footer.CloseComponent();
         }));
         content.CloseComponent();
      }));
      builder.CloseComponent();
   }

   /// <summary>
   /// Enter does the same as the primary button, and only when IsProceedingRecommended is true;
   /// every other key is ignored. If a next page exists and CanProceed is true, Enter calls Next.
   /// Otherwise it calls Save when CanSave is true. So on the last step, with CanSave true, Enter
   /// saves. When a next page exists but CanProceed is false, the else branch still calls Save if
   /// CanSave is true.
   /// </summary>
   private async Task OnKeyDown(KeyboardEventArgs args)
   {
      if (args.Key == "Enter" && Model.IsProceedingRecommended)
      {
         if (Model is {HasNextPage: true, CanProceed: true})
         {
            await Model.Next();
         }
         else if (Model.CanSave)
         {
            await Model.Save();
         }
      }
   }
}
}
