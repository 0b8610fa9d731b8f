/*
 * Renders the dashboard section for third-party backups: a table of the model's backups with a
 * status cell and action buttons per row, an add button, and, when the model holds one, a
 * configuration wizard or a restore target picker below. Everything shown is read from the model
 * on each render, and every click is handed back to a model method, so the model owns all state
 * changes. The status cell picks one of four states in a fixed priority: restore, synchronization,
 * integrity check, then idle. Restore reports are read from disk and shown in a new browser tab
 * through JS interop. OnInitialized passes the injected dialog service to the model before any of
 * its actions run.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;
using Lordatec.CloudDrive.Agent.Service.CustomBackups.Restore;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

#endregion

namespace Lordatec.CloudDrive.Agent.Service.Dashboard
{
   /// <summary>
   /// Blazor component that builds its render tree in code; every sequence number is a fixed
   /// constant tied to its source position so Blazor can diff renders, and the two branches of each
   /// if use distinct numbers.
   /// </summary>
   public class CustomBackupsView : View<CustomBackupsModel>
   {
      /// <summary>
      /// Markup for openReportInNewTab: it opens a blank window, writes an empty pre element, then
      /// sets its textContent, so the report is shown as plain text and never parsed as markup.
      /// </summary>
      private const string ReportScript =
         "<script>\r\n" +
         "   function openReportInNewTab(title, content) {\r\n" +
         "      const newWindow = window.open();\r\n" +
         "      newWindow.document.write('<pre></pre>');\r\n" +
         "      newWindow.document.close();\r\n" +
         "      newWindow.document.querySelector('pre').textContent = content;\r\n" +
         "      newWindow.document.title = title;\r\n" +
         "   }\r\n" +
         "</script>";

      /// <summary>
      /// Passes the scheduled time in the current culture's short time format as the argument of
      /// the localized "Daily at {0}" template, e.g. 14:30 becomes "Daily at 2:30 PM" under en-US.
      /// </summary>
      private string GetSynchronizationAtText(CustomBackupModel backup) => Nls["Daily at {0}", backup.ScheduledTime.ToShortTimeString()];

      protected override void BuildRenderTree(RenderTreeBuilder builder)
      {
         // With no backups an explanatory paragraph replaces the table; the add button and any
         // open wizard or restore view below are still rendered.
         if (Model.Backups.Count == 0)
         {
            builder.OpenElement(0, "p");
            builder.AddContent(1, Nls["A third-party backup defines a folder that is backed up to the cloud. No third-party backups are yet configured."]);
            builder.CloseElement();
         }
         else
         {
            builder.OpenComponent<DataTable<CustomBackupModel>>(2);
            builder.AddComponentParameter(3, "Items", (IEnumerable<CustomBackupModel>)Model.Backups);
            builder.AddComponentParameter(4, "IsSelectionEnabled", false);
            builder.AddComponentParameter(5, "ColumnReorder", false);
            builder.AddComponentParameter(6, "HeightByRows", true);
            builder.AddComponentParameter(7, "class", "dd-dense");
            builder.AddComponentParameter(8, "style", "max-height: 178px");
            // Columns is a child fragment, so it goes through AddAttribute; the table invokes
            // RenderColumns when it builds itself.
            builder.AddAttribute(9, "Columns", (RenderFragment)RenderColumns);
            builder.CloseComponent();
         }

         // Empty paragraph used only as vertical spacing between the table and the add button.
         builder.AddMarkupContent(10, "<p></p>\r\n");

         // Passing null for isEnabled leaves IsEnabled unset, so the button keeps the component's
         // default state.
         AddIconButton(builder, 11, "plus", null, EventCallback.Factory.Create(this, new Action(Model.ConfigureNewBackup)), Nls["Add new third-party backup"]);

         // The wizard wins over the restore picker; if the model holds both, only the wizard is
         // shown.
         if (Model.ConfigurationWizard != null)
         {
            builder.OpenComponent<ConfigureBackupView>(12);
            builder.AddComponentParameter(13, "Model", Model.ConfigurationWizard);
            builder.CloseComponent();
         }
         else if (Model.RestoreModel != null)
         {
            builder.OpenComponent<SelectTargetPathView>(14);
            builder.AddComponentParameter(15, "Model", Model.RestoreModel);
            builder.CloseComponent();
         }

         // The script is emitted on every render; the browser doesn't run a script that Blazor
         // inserts, so openReportInNewTab comes from wwwroot/cloud-drive.js.
         builder.AddMarkupContent(16, ReportScript);
      }

      /// <summary>
      /// Defines six columns; only Name carries an initial SortDirection, so the table starts
      /// sorted by name ascending.
      /// </summary>
      private void RenderColumns(RenderTreeBuilder builder)
      {
         builder.OpenComponent<DataColumn<CustomBackupModel>>(0);
         builder.AddComponentParameter(1, "Title", Nls["Name"]);
         builder.AddComponentParameter(2, "AutoWidth", true);
         builder.AddComponentParameter(3, "ValueFunc", new Func<CustomBackupModel, string>(m => m.Name));
         // Case-insensitive comparison in the current culture, so "backup" and "Backup" sort as
         // equal.
         builder.AddComponentParameter(4, "SortFunc", new Comparison<CustomBackupModel>((x, y) => string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase)));
         builder.AddComponentParameter(5, "SortDirection", SortDirection.Ascending);
         builder.CloseComponent();

         builder.OpenComponent<DataColumn<CustomBackupModel>>(6);
         builder.AddComponentParameter(7, "Title", Nls["Path"]);
         builder.AddComponentParameter(8, "ValueFunc", new Func<CustomBackupModel, string>(m => m.SourcePath));
         builder.CloseComponent();

         builder.OpenComponent<DataColumn<CustomBackupModel>>(9);
         builder.AddComponentParameter(10, "Title", Nls["Size"]);
         builder.AddComponentParameter(11, "Align", (DataColumnAlignment?)DataColumnAlignment.End);
         builder.AddComponentParameter(12, "AutoWidth", true);
         // Displays the size through ByteSizeDisplay, but the sort below compares raw TotalSize,
         // so a 900-byte backup sorts before a 1200-byte one whatever their display texts are.
         builder.AddComponentParameter(13, "ValueFunc", new Func<CustomBackupModel, string>(m => (string)(ByteSizeDisplay)m.TotalSize));
         builder.AddComponentParameter(14, "SortFunc", new Comparison<CustomBackupModel>((x, y) => x.TotalSize.CompareTo(y.TotalSize)));
         builder.CloseComponent();

         builder.OpenComponent<DataColumn<CustomBackupModel>>(15);
         builder.AddComponentParameter(16, "Title", Nls["Synchronization time"]);
         builder.AddComponentParameter(17, "Align", (DataColumnAlignment?)DataColumnAlignment.Start);
         builder.AddComponentParameter(18, "AutoWidth", true);
         builder.AddComponentParameter(19, "ValueFunc", new Func<CustomBackupModel, string>(GetSynchronizationAtText));
         // Sorts by the ScheduledTime value rather than by the localized text, which would not
         // order times correctly.
         builder.AddComponentParameter(20, "SortFunc", new Comparison<CustomBackupModel>((b1, b2) => b1.ScheduledTime.CompareTo(b2.ScheduledTime)));
         builder.CloseComponent();

         builder.OpenComponent<DataColumn<CustomBackupModel>>(21);
         builder.AddComponentParameter(22, "Title", Nls["Last synchronization / Status"]);
         builder.AddComponentParameter(23, "IsSortable", false);
         // The template receives the row's backup and returns a fragment that renders its status
         // cell.
         builder.AddAttribute(24, "Template", (RenderFragment<CustomBackupModel>)(backup => content => RenderStatus(content, backup)));
         builder.CloseComponent();

         builder.OpenComponent<DataColumn<CustomBackupModel>>(25);
         builder.AddComponentParameter(26, "IsSortable", false);
         builder.AddComponentParameter(27, "AutoWidth", true);
         builder.AddComponentParameter(28, "Align", (DataColumnAlignment?)DataColumnAlignment.End);
         // Untitled, unsortable column holding the row's action buttons, aligned to the end.
         builder.AddAttribute(29, "Template", (RenderFragment<CustomBackupModel>)(backup => content => RenderActions(content, backup)));
         builder.CloseComponent();
      }

      /// <summary>
      /// Each branch returns early, so a row shows exactly one state: a restore (running or
      /// finished) beats a running synchronization, which beats an integrity check, which beats the
      /// idle status.
      /// </summary>
      private void RenderStatus(RenderTreeBuilder builder, CustomBackupModel backup)
      {
         if (backup.RestoreStatus != null)
         {
            var status = backup.RestoreStatus;

            // While a restore runs, the label switches to canceling once cancellation is
            // requested, and the progress bar is hidden from then on.
            if (!status.IsFinished)
            {
               builder.OpenComponent<Toolbar>(0);
               builder.AddComponentParameter(1, "FullWidth", true);
               builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
               {
                  content.OpenElement(0, "span");
                  content.AddContent(1, status.IsCanceled ? Nls["Canceling restore"] : Nls["Restoring"]);
                  content.CloseElement();

                  if (!status.IsCanceled)
                  {
                     AddProgress(content, 2, status.Progress);
                  }

                  // The cancel button is enabled from CanCancel; the click awaits the backup's own
                  // AskForRestoreCancellation.
                  AddIconButton(content, 3, "close", status.CanCancel, EventCallback.Factory.Create(this, new Func<Task>(backup.AskForRestoreCancellation)), Nls["Cancel restore"]);
               }));
               builder.CloseComponent();
               return;
            }

            // A finished restore stays visible as a message until the user dismisses it, which
            // hands the backup to Model.CompleteRestore.
            builder.OpenComponent<InlineMessage>(3);
            builder.AddComponentParameter(4, "Close", EventCallback.Factory.Create(this, () => Model.CompleteRestore(backup)));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(message =>
            {
               message.OpenComponent<Toolbar>(0);
               message.AddComponentParameter(1, "class", "dd-fill");
               message.AddComponentParameter(2, "style", "margin-right: var(--dd-toolbar-icon-button-spacing)");
               message.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
               {
                  // Success shows plain text; failure adds an attention icon. Both outcomes offer
                  // the report button.
                  if (status.Succeeded)
                  {
                     content.OpenElement(0, "span");
                     content.AddAttribute(1, "class", "dd-nowrap");
                     content.AddAttribute(2, "style", "flex: 0 1 auto");
                     content.AddContent(3, Nls["Restore complete"]);
                     content.CloseElement();
                  }
                  else
                  {
                     content.OpenComponent<Icon>(4);
                     content.AddComponentParameter(5, "Name", "attention");
                     content.CloseComponent();

                     content.OpenElement(6, "div");
                     content.AddAttribute(7, "class", "dd-nowrap");
                     content.AddAttribute(8, "style", "flex: 0 1 auto");
                     content.AddContent(9, Nls["Restored with errors"]);
                     content.CloseElement();
                  }

                  AddIconButton(content, 10, "open-report", null, EventCallback.Factory.Create(this, () => OpenReport(status.ReportFilePath)), Nls["Open report"]);
               }));
               message.CloseComponent();
            }));
            builder.CloseComponent();
            return;
         }

         if (backup.IsSynchronizing)
         {
            builder.OpenComponent<Toolbar>(6);
            builder.AddComponentParameter(7, "FullWidth", true);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
            {
               content.OpenElement(0, "span");
               content.AddContent(1, GetSynchronizationStageName(backup));
               content.CloseElement();

               // Progress is shown only when the backup asks for it; a null progress value makes
               // the bar indeterminate.
               if (backup.ShowSynchronizationProgress)
               {
                  AddProgress(content, 2, backup.SynchronizationProgress);
               }
            }));
            builder.CloseComponent();
            return;
         }

         // An integrity check has no measurable progress, so its bar is always indeterminate.
         if (backup.CheckIsRunning)
         {
            builder.OpenComponent<Toolbar>(9);
            builder.AddComponentParameter(10, "FullWidth", true);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
            {
               content.OpenElement(0, "span");
               content.AddContent(1, Nls["Checking integrity"]);
               content.CloseElement();

               content.OpenComponent<LinearProgress>(2);
               content.AddComponentParameter(3, "IsIndeterminate", true);
               content.AddComponentParameter(4, "class", "dd-fill");
               content.CloseComponent();
            }));
            builder.CloseComponent();
            return;
         }

         builder.OpenComponent<Toolbar>(12);
         builder.AddComponentParameter(13, "FullWidth", true);
         builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
         {
            // Unfinished setup and damaged backups both get a warning icon in front of the status
            // text.
            if (!backup.IsInitialized || backup.IsCorrupted)
            {
               content.OpenComponent<Icon>(0);
               content.AddComponentParameter(1, "Name", "warning");
               content.CloseComponent();
            }

            content.OpenElement(2, "span");
            content.AddAttribute(3, "class", "dd-nowrap");
            content.AddContent(4, GetStatusText(backup));
            content.CloseElement();

            // At most one popup is added: an initialization view wins over the damage notice,
            // which wins over the last failure details.
            if (backup.InitializeBackupModel != null)
            {
               content.OpenComponent<RenderView>(5);
               content.AddComponentParameter(6, "Model", backup.InitializeBackupModel);
               content.CloseComponent();
            }
            else if (backup.IsCorrupted)
            {
               AddFailureDetails(content, 7, "resolve", details =>
                  details.AddContent(0, Nls["The backup is damaged and cannot be restored. The problem will be resolved with the next manual or scheduled synchronization."]));
            }
            else if (backup.LastFailedStatus != null)
            {
               AddFailureDetails(content, 8, "warning", details => RenderLastFailure(details, backup));
            }
         }));
         builder.CloseComponent();
      }

      /// <summary>
      /// Called only when LastFailedStatus is set. HasRun needs StartedAt and FailedAt to have
      /// values, and LastHasNotRun needs LastMissedAt, since .Value throws
      /// InvalidOperationException on an empty nullable; both blocks may appear together.
      /// </summary>
      private void RenderLastFailure(RenderTreeBuilder builder, CustomBackupModel backup)
      {
         if (backup.LastFailedStatus.HasRun)
         {
            builder.OpenElement(0, "p");
            builder.AddContent(1, Nls["Last synchronization has failed!"]);
            builder.CloseElement();

            builder.OpenComponent<FormLayout>(2);
            builder.AddComponentParameter(3, "class", "dd-dense");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(form =>
            {
               form.OpenComponent<TextField>(0);
               form.AddComponentParameter(1, "IsReadOnly", true);
               form.AddComponentParameter(2, "Label", Nls["Started on:"]);
               form.AddComponentParameter(3, "Value", GetDateTimeText(backup.LastFailedStatus.StartedAt.Value));
               form.CloseComponent();

               form.OpenComponent<TextField>(4);
               form.AddComponentParameter(5, "IsReadOnly", true);
               form.AddComponentParameter(6, "Label", Nls["Failed on:"]);
               form.AddComponentParameter(7, "Value", GetDateTimeText(backup.LastFailedStatus.FailedAt.Value));
               form.CloseComponent();

               form.OpenComponent<IntegerField>(8);
               form.AddComponentParameter(9, "IsReadOnly", true);
               form.AddComponentParameter(10, "Label", Nls["Total error number:"]);
               // Cast to int? so the value matches the nullable type the field is given.
               form.AddComponentParameter(11, "Value", (int?)backup.LastFailedStatus.SyncErrorCount);
               form.CloseComponent();
            }));
            builder.CloseComponent();

            // Spacer separating the failure form from the text that follows.
            builder.AddMarkupContent(5, "<p></p>");
         }

         if (backup.LastFailedStatus.LastHasNotRun)
         {
            builder.OpenElement(6, "p");
            builder.AddContent(7, Nls["Last scheduled synchronization did not run on {0}", GetDateTimeText(backup.LastFailedStatus.LastMissedAt.Value)]);
            builder.CloseElement();
         }

         // The pointer to the dashboard's error area is shown in every case, even when neither
         // block above applies.
         builder.OpenElement(8, "span");
         builder.AddContent(9, Nls["See description of each error in the top area of the dashboard."]);
         builder.CloseElement();
      }

      /// <summary>
      /// Synchronize, restore and delete are enabled from the backup's flags; settings passes null
      /// and so keeps the button's default state.
      /// </summary>
      private void RenderActions(RenderTreeBuilder builder, CustomBackupModel backup)
      {
         builder.OpenComponent<Toolbar>(0);
         builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
         {
            AddIconButton(content, 0, "cloud-upload", backup.CanSynchronize, EventCallback.Factory.Create(this, () => Model.SynchronizeBackup(backup)), Nls["Synchronize the data in the cloud"]);
            AddIconButton(content, 1, "settings", null, EventCallback.Factory.Create(this, () => Model.ConfigureBackup(backup)), Nls["Change settings"]);
            AddIconButton(content, 2, "cloud-download", backup.CanRestore, EventCallback.Factory.Create(this, () => Model.RestoreBackup(backup)), Nls["Restore data from the cloud"]);
            AddIconButton(content, 3, "delete", backup.CanDelete, EventCallback.Factory.Create(this, () => Model.DeleteBackup(backup)), Nls["Delete configuration and backups"]);
         }));
         builder.CloseComponent();
      }

      /// <summary>
      /// The region gives the progress bar its own sequence space, so callers can place it at any
      /// sequence. A null progress passes Progress 0 with IsIndeterminate true; 0.4 passes 0.4 with
      /// IsIndeterminate false.
      /// </summary>
      private void AddProgress(RenderTreeBuilder builder, int sequence, double? progress)
      {
         builder.OpenRegion(sequence);
         builder.OpenComponent<LinearProgress>(0);
         builder.AddComponentParameter(1, "Progress", progress.GetValueOrDefault());
         builder.AddComponentParameter(2, "IsIndeterminate", !progress.HasValue);
         builder.AddComponentParameter(3, "class", "dd-fill");
         builder.CloseComponent();
         builder.CloseRegion();
      }

      /// <summary>
      /// Wraps the button in a region so several calls can share one parent with their own sequence
      /// numbers; a null isEnabled omits the IsEnabled parameter entirely.
      /// </summary>
      private void AddIconButton(RenderTreeBuilder builder, int sequence, string icon, bool? isEnabled, EventCallback click, string tooltip)
      {
         builder.OpenRegion(sequence);
         builder.OpenComponent<IconButton>(0);
         builder.AddComponentParameter(1, "Icon", icon);

         if (isEnabled.HasValue)
         {
            builder.AddComponentParameter(2, "IsEnabled", isEnabled.Value);
         }

         builder.AddComponentParameter(3, "Click", click);
         builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
         {
            content.OpenComponent<Tooltip>(0);
            content.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, tooltip)));
            content.CloseComponent();
         }));
         builder.CloseComponent();
         builder.CloseRegion();
      }

      /// <summary>
      /// Shows the details fragment in a popup behind an icon, with a fixed localized tooltip.
      /// </summary>
      private void AddFailureDetails(RenderTreeBuilder builder, int sequence, string icon, RenderFragment details)
      {
         builder.OpenRegion(sequence);
         builder.OpenComponent<PopupDetails>(0);
         builder.AddComponentParameter(1, "Icon", icon);
         builder.AddAttribute(2, "ChildContent", details);
         builder.AddAttribute(3, "Tooltip", (RenderFragment)(text => text.AddContent(0, Nls["Show failure details"])));
         builder.CloseComponent();
         builder.CloseRegion();
      }

      /// <summary>
      /// NotInitialized and NotCompleted map to the same text. Initialized shows "Backup damaged"
      /// if corrupted, otherwise the last synchronization time, or "Not synchronized yet" when none
      /// is recorded; any other stage throws.
      /// </summary>
      private string GetStatusText(CustomBackupModel backup)
      {
         switch (backup.Stage)
         {
            case CustomBackupModel.CustomBackupInitStage.NotInitialized:
               return (Nls["Setup incomplete"]);

            case CustomBackupModel.CustomBackupInitStage.NotCompleted:
               return (Nls["Setup incomplete"]);

            case CustomBackupModel.CustomBackupInitStage.Initialized:
               return backup.IsCorrupted
                  ? Nls["Backup damaged"]
                  : backup.Info.LastSynchronizedAt.HasValue
                     ? GetDateTimeText(backup.Info.LastSynchronizedAt.Value)
                     : Nls["Not synchronized yet"];

            default:
               throw new ArgumentOutOfRangeException();
         }
      }

      /// <summary>
      /// "d" and "t" are the current culture's short date and short time patterns, filled into the
      /// localized "{0} at {1}" template.
      /// </summary>
      private string GetDateTimeText(DateTime dateTime) => Nls["{0} at {1}", $"{dateTime:d}", $"{dateTime:t}"];

      /// <summary>
      /// Stages without a case return null, which leaves the stage label empty.
      /// </summary>
      private string GetSynchronizationStageName(CustomBackupModel backup)
      {
         switch (backup.SynchronizationStage)
         {
            case CustomBackups.Synchronization.SynchronizationStage.Starting:
               return (Nls["Starting"]);

            case CustomBackups.Synchronization.SynchronizationStage.Preparing:
               return Nls["Preparing"];

            case CustomBackups.Synchronization.SynchronizationStage.Synchronizing:
               return Nls["Synchronizing"];

            case CustomBackups.Synchronization.SynchronizationStage.Cleanup:
               return Nls["Cleaning up"];

            case CustomBackups.Synchronization.SynchronizationStage.Canceled:
               return Nls["Canceling"];
         }

         return null;
      }

      /// <summary>
      /// Any failure while reading, including a missing file, is turned into the shown text, so a
      /// report tab is still opened with the error message in it.
      /// </summary>
      private async Task OpenReport(string filePath)
      {
         string fileText;

         try
         {
            using (var reader = new StreamReader(filePath))
            {
               fileText = await reader.ReadToEndAsync();
            }
         }
         catch (Exception exception)
         {
            fileText = "Error occured while loading the file '" + filePath + "': " + exception.Message;
         }

         // Uses openReportInNewTab of wwwroot/cloud-drive.js. The tab title is just the file name,
         // without the directory.
         await JsRuntime.InvokeVoidAsync("openReportInNewTab", Path.GetFileName(filePath), fileText);
      }

      /// <summary>
      /// The dialog service is injected before OnInitialized runs; handing it to the model here
      /// lets model actions show dialogs.
      /// </summary>
      protected override void OnInitialized()
      {
         Model.ShowDialog
            = ShowDialog;

         base.OnInitialized();
      }

      /// <summary>
      /// Injected by Blazor; used only to pass on to the model.
      /// </summary>
      [Inject]
      private IShowDialogs ShowDialog { get; set; }

      /// <summary>
      /// Injected by Blazor; used by OpenReport to call into the page script.
      /// </summary>
      [Inject]
      private IJSRuntime JsRuntime { get; set; }
   }
}
