/*
 * Render tree for the restore target dialog over SelectTargetPathModel. A draggable dialog holds a
 * page whose content sits under a busy indicator, with the path input form and a read-only panel
 * of disk space and file counts; a footer holds Cancel and Restore. The dialog's close request and
 * Cancel both call Model.Cancel. Restore calls Model.StartRestore and is enabled only while
 * Model.CanRestore holds.
 */
using System.Linq.Expressions;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;

public class SelectTargetPathView : View<SelectTargetPathModel>
{
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      // Blazor matches frames across renders by these sequence numbers, so each must stay tied to
      // its code position and rise through the builder.
      builder.OpenComponent<Dialog>(0);
      builder.AddComponentParameter(1, "CloseRequest", EventCallback.Factory.Create(this, Model.Cancel));
      builder.AddComponentParameter(2, "IsOpen", true);
      builder.AddComponentParameter(3, "IsDraggable", true);
      builder.AddComponentParameter(4, "style", "min-height: 300px");
      builder.AddAttribute(5, "Header", (RenderFragment)(header => header.AddContent(6, Nls["Select target directory"])));
      builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildDialogContent);
      builder.CloseComponent();
   }

   private void BuildDialogContent(RenderTreeBuilder builder)
   {
      builder.OpenComponent<Page>(8);
      builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildPageContent);
      builder.AddAttribute(60, "Footer", (RenderFragment)BuildFooter);
      builder.CloseComponent();
   }

   private void BuildPageContent(RenderTreeBuilder builder)
   {
      builder.OpenComponent<BusyIndicator>(10);
      builder.AddComponentParameter(11, "Description", Nls["Checking target path..."]);
      // Bound to AccessingTargetPath, so the indicator covers the form while StartRestore creates
      // and checks the directory.
      builder.AddComponentParameter(12, "IsOpen", Model.AccessingTargetPath);
      builder.AddComponentParameter(13, "FullHeight", true);
      builder.AddAttribute(14, "ChildContent", (RenderFragment)(busy =>
      {
         busy.OpenComponent<InputForm>(15);
         busy.AddComponentParameter(16, "Model", Model);
         busy.AddAttribute(17, "ChildContent", (RenderFragment)BuildInputForm);
         busy.CloseComponent();
         busy.AddMarkupContent(31, "<p></p>");
         busy.OpenComponent<FormLayout>(32);
         busy.AddComponentParameter(33, "class", "dd-dense");
         // The fixed height keeps the dialog size steady when the rows switch between spinners and
         // values or the available-space row appears.
         busy.AddComponentParameter(34, "style", "height: 86px");
         busy.AddAttribute(35, "ChildContent", (RenderFragment)BuildDiskSpace);
         busy.CloseComponent();
      }));
      builder.CloseComponent();
   }

   private void BuildInputForm(RenderTreeBuilder builder)
   {
      builder.OpenElement(18, "p");
      builder.AddContent(19, Nls["Select a new data root folder where data should be restored:"]);
      builder.CloseElement();
      builder.OpenComponent<DirectoryField>(21);
      builder.AddComponentParameter(22, "Placeholder", Nls["Select new or empty folder path"]);
      builder.AddComponentParameter(23, "FullWidth", true);
      builder.AddComponentParameter(24, "AutoFocus", true);
      builder.AddComponentParameter(25, "Value", Model.TargetPath);
      // Each edit sets TargetPath, whose setter revalidates without UNC checks and raises a
      // change.
      builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.TargetPath = value));
      // ValueExpression names the bound property so the field can look up validation messages for
      // TargetPath.
      builder.AddComponentParameter(27, "ValueExpression", (Expression<Func<string>>)(() => Model.TargetPath));
      builder.AddAttribute(28, "ChildContent", (RenderFragment)(field =>
      {
         // Focus fires when the model invokes FocusTargetPath, which happens after a failed
         // directory check in StartRestore.
         field.OpenComponent<Focus>(29);
         field.AddComponentParameter(30, "On", Model.FocusTargetPath);
         field.CloseComponent();
      }));
      builder.CloseComponent();
   }

   private void BuildDiskSpace(RenderTreeBuilder builder)
   {
      // Spinners show until InitializeBackupStats finishes, whether or not fetching stats
      // succeeded.
      if( Model.Initializing )
      {
         builder.OpenComponent<FormItem>(36);
         builder.AddComponentParameter(37, "Label", Nls["Needed disk space:"]);
         builder.AddAttribute(38, "ChildContent", (RenderFragment)(item =>
         {
            item.OpenComponent<CircularProgress>(39);
            item.AddComponentParameter(40, "density", "-7");
            item.CloseComponent();
         }));
         builder.CloseComponent();
         builder.OpenComponent<FormItem>(41);
         builder.AddComponentParameter(42, "Label", Nls["Number of files to download:"]);
         builder.AddAttribute(43, "ChildContent", (RenderFragment)(item =>
         {
            item.OpenComponent<CircularProgress>(44);
            item.AddComponentParameter(45, "density", "-7");
            item.CloseComponent();
         }));
         builder.CloseComponent();
      }
      else
      {
         // If fetching stats threw, these fields receive null values.
         builder.OpenComponent<LongIntegerField>(46);
         builder.AddComponentParameter(47, "Label", Nls["Needed disk space:"]);
         builder.AddComponentParameter(48, "Value", ToMegabytes(Model.NeededDiskSpace));
         builder.AddComponentParameter(49, "IsReadOnly", true);
         builder.AddComponentParameter(50, "Unit", Nls["MB"]);
         builder.CloseComponent();
         builder.OpenComponent<LongIntegerField>(51);
         builder.AddComponentParameter(52, "Label", Nls["Number of files to download:"]);
         builder.AddComponentParameter(53, "Value", Model.NumberOfFiles);
         builder.AddComponentParameter(54, "IsReadOnly", true);
         builder.CloseComponent();
      }

      // Available space is set only once the path passes DataPathValidation, and for UNC paths
      // only during a validation with UNC checks.
      if( Model.AvailableDiskSpace.HasValue )
      {
         builder.OpenComponent<LongIntegerField>(55);
         builder.AddComponentParameter(56, "Label", Nls["Available disk space:"]);
         builder.AddComponentParameter(57, "Value", ToMegabytes(Model.AvailableDiskSpace));
         builder.AddComponentParameter(58, "IsReadOnly", true);
         builder.AddComponentParameter(59, "Unit", Nls["MB"]);
         builder.CloseComponent();
      }
   }

   private void BuildFooter(RenderTreeBuilder builder)
   {
      builder.OpenComponent<Toolbar>(61);
      builder.AddAttribute(62, "ChildContent", (RenderFragment)(toolbar =>
      {
         toolbar.OpenComponent<Fill>(63);
         toolbar.CloseComponent();
         toolbar.OpenComponent<Button>(65);
         toolbar.AddComponentParameter(66, "Click", EventCallback.Factory.Create(this, Model.Cancel));
         toolbar.AddAttribute(67, "ChildContent", (RenderFragment)(button => button.AddContent(68, Nls["Cancel"])));
         toolbar.CloseComponent();
         toolbar.OpenComponent<Button>(70);
         // EventCallback awaits the async StartRestore and rerenders the component afterwards.
         toolbar.AddComponentParameter(71, "Click", EventCallback.Factory.Create(this, Model.StartRestore));
         // Re-read on each render, so the button follows validation and stats loading.
         toolbar.AddComponentParameter(72, "IsEnabled", Model.CanRestore);
         toolbar.AddComponentParameter(73, "IsPrimary", true);
         toolbar.AddAttribute(74, "ChildContent", (RenderFragment)(button => button.AddContent(75, Nls["Restore"])));
         toolbar.CloseComponent();
      }));
      builder.CloseComponent();
   }

   private static long? ToMegabytes(long? bytes)
   {
      // Truncates to whole MiB and narrows through uint: 1,610,612,736 bytes gives 1536.
      return bytes.HasValue ? (long)(uint)(bytes.Value / (1024L * 1024)) : null;
   }
}
