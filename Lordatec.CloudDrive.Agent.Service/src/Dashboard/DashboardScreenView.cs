/*
 * Renders the dashboard page as a Blazor render tree driven by the DashboardScreen instance
 * exposed as Model. When the model asks to navigate home, only the title and a navigation
 * component are emitted. Otherwise a fixed-size card holds sections in a set order: setup hints,
 * errors, general quota information, the database backup status, third-party backups, the
 * integrity check and data restore. Buttons and the visibility observer call back into model
 * methods, and each render reads the model's current state again. The view itself keeps only the
 * error details dialog bounds; it also maps the quota fill level to a colour and clamps the cloud
 * data size at zero before display.
 */
using System;
using System.Linq;
using Lordatec.CloudDrive.Agent.Service.BackupErrors;
using Lordatec.CloudDrive.Agent.Service.FileTransfer;
using Lordatec.CloudDrive.Agent.Service.Integrity;
using Lordatec.CloudDrive.Agent.Service.Restore.Wizard;
using Lordatec.CloudDrive.Agent.Service.Upload;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.Dashboard
{

   /// <summary>
   /// Dashboard view bound to a DashboardScreen model through View&lt;T&gt;, which supplies Model
   /// and Nls as used below; every visible string is looked up through Nls by its English wording.
   /// </summary>
   public class DashboardScreenView : View<DashboardScreen>
   {
      /// <summary>
      /// Colour for the Low fill level in QuotaFilledStateColor; WarningColor and ErrorColor serve
      /// Medium and High and are also passed to QuotaUsageView for its warning and error limits.
      /// </summary>
      private const string GoodColor = "#76b925";
      private const string WarningColor = "#baa925";
      private const string ErrorColor = "#ba2d25";

      /// <summary>
      /// Last bounds reported by the error details dialog through BoundsChanged. They are passed
      /// back in as Bounds on the next render, so a moved or resized dialog keeps its place while
      /// the view re-renders. The field holds the default Rectangle until the dialog first reports
      /// a change, and it is not reset when the dialog closes.
      /// </summary>
      private Rectangle _errorDetailsBounds;

      /// <summary>
      /// The integer passed as the first argument of each builder call is a sequence number that
      /// Blazor uses to match frames between renders. Keep them as unique, increasing literals, and
      /// give any added frames new numbers rather than reusing or computing them, or the diff may
      /// reuse the wrong frames. Frames inside each ChildContent lambda are built later on their
      /// own nested builder.
      /// </summary>
      protected override void BuildRenderTree(RenderTreeBuilder __builder)
      {
         // The title is emitted before the NavigateHome check, so it is rendered in both branches.
         __builder.OpenComponent<UI.UiTitle>(0);
         __builder.AddComponentParameter(1, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Nls["Dashboard"]));
         __builder.CloseComponent();

         // The early return means nothing below is built while NavigateHome is set: the page
         // consists of the title plus a Navigate component pointing at the empty route with
         // Replace set to true.
         if (this.Model.NavigateHome)
         {
            __builder.OpenComponent<UI.Navigate>(2);
            __builder.AddComponentParameter(3, "To", "");
            __builder.AddComponentParameter(4, "Replace", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder.CloseComponent();
            return;
         }

         // Everything else sits inside a single CardPage whose ChildContent lambda builds all
         // sections in the order they appear on screen.
         __builder.OpenComponent<UI.CardPage>(5);
         __builder.AddComponentParameter(6, "style", "width: 1100px; min-height: 500px;");
         __builder.AddAttribute(7, "ChildContent", (RenderFragment)(__builder2 =>
         {
            // Calls Model.OnVisible through VisibilityStateObserver's Visible callback; the quota
            // refresh button further down calls the same method.
            __builder2.OpenComponent<VisibilityStateObserver>(8);
            __builder2.AddComponentParameter(9, "Visible", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(this.Model.OnVisible))));
            __builder2.CloseComponent();

            // The null-conditional comparison is false both when SetupHints is null and when it is
            // empty, because null > 0 evaluates to false, so the Hints section appears only for
            // one or more hints.
            if (this.Model.SetupHints?.Count > 0)
            {
               __builder2.OpenElement(10, "section");
               __builder2.OpenElement(11, "h1");
               __builder2.AddContent(12, this.Nls["Hints"]);
               __builder2.CloseElement();
               __builder2.AddMarkupContent(13, "\r\n         ");
               // Builds a message list over SetupHints, passing the "info" argument and a template
               // that renders each hint string as plain text content.
               __Blazor.Lordatec.CloudDrive.Agent.Service.Dashboard.DashboardScreenView.TypeInference.CreateMessageList_0<string>(__builder2, 14, 15, this.Model.SetupHints, 16, "info", 17, (RenderFragment<string>)(context => (__builder3 => {
                                                           __builder3.AddContent(18, context); })));
               __builder2.CloseElement();
            }

            // The errors section, including the details dialog, is rendered only while
            // Errors.HasErrors is true.
            if (this.Model.Errors.HasErrors)
            {
               __builder2.OpenElement(19, "section");
               __builder2.OpenElement(20, "h1");
               __builder2.AddContent(21, this.Nls["Errors"]);
               __builder2.CloseElement();
               __builder2.AddMarkupContent(22, "\r\n         ");
               // Each ErrorGroup in Errors.Groups is rendered by this template as one full-width
               // toolbar row: its display text, then, depending on the group's flags, a count
               // badge with a Details link or a loading spinner.
               __Blazor.Lordatec.CloudDrive.Agent.Service.Dashboard.DashboardScreenView.TypeInference.CreateMessageList_1<DashboardErrorsModel.ErrorGroup>(__builder2, 23, 24, this.Model.Errors.Groups, 25, (RenderFragment<DashboardErrorsModel.ErrorGroup>)(item => (RenderFragment)(__builder3 =>
               {
                  __builder3.OpenComponent<Toolbar>(26);
                  __builder3.AddComponentParameter(27, "FullWidth", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                  __builder3.AddAttribute(28, "ChildContent", (RenderFragment)(__builder4 =>
                  {
                     __builder4.OpenElement(29, "span");
                     // flex-shrink 1 lets long error text give up width to the link next to it,
                     // which has flex-shrink 0; user-select text lets users select and copy the
                     // message.
                     __builder4.AddAttribute(30, "style", "flex-shrink: 1; user-select: text;");
                     __builder4.AddContent(31, item.DisplayText);
                     __builder4.CloseElement();

                     // The badge and the Details link check the same flag, so a group shows either
                     // both or neither.
                     if (item.CanShowDetails)
                     {
                        __builder4.OpenComponent<Badge>(32);
                        __builder4.AddComponentParameter(33, "style", "position: relative");
                        __builder4.AddAttribute(34, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                           __builder5.AddContent(35, item.DisplayCount); }));
                        __builder4.CloseComponent();
                     }

                     if (item.CanShowDetails)
                     {
                        __builder4.OpenComponent<LinkButton>(36);
                        // The lambda captures this row's item, so each Details link passes its own
                        // group to Errors.ShowDetails.
                        __builder4.AddComponentParameter(37, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, (Func<System.Threading.Tasks.Task>)(() => this.Model.Errors.ShowDetails(item)))));
                        __builder4.AddComponentParameter(38, "style", "flex-shrink: 0");
                        __builder4.AddAttribute(39, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                           __builder5.AddContent(40, this.Nls["Details"]); }));
                        __builder4.CloseComponent();
                     }
                     else if (item.IsLoadingSingleMessage)
                     {
                        __builder4.OpenComponent<CircularProgress>(41);
                        __builder4.AddComponentParameter(42, "density", "-7");
                        __builder4.CloseComponent();
                     }
                  }
                     ));
                  __builder3.CloseComponent();

               })));

               // ShownDetails is a nullable value. The dialog exists only while it holds a group
               // and reads that group's Errors list; IsLoading and the Close callback come from
               // the errors model, so CloseDetails is expected to clear ShownDetails and remove
               // the dialog.
               if (this.Model.Errors.ShownDetails.HasValue)
               {
                  __builder2.OpenComponent<ErrorDetailsDialog>(43);
                  __builder2.AddComponentParameter(44, "Errors", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<BackupErrorBase>>(this.Model.Errors.ShownDetails.Value.Errors));
                  __builder2.AddComponentParameter(45, "IsLoading", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(this.Model.Errors.IsLoading));
                  __builder2.AddComponentParameter(46, "Close", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new System.Action(this.Model.Errors.CloseDetails))));
                  __builder2.AddComponentParameter(47, "Bounds", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Rectangle>(this._errorDetailsBounds));
                  __builder2.AddComponentParameter(48, "BoundsChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Rectangle>>(EventCallback.Factory.Create<Rectangle>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<Rectangle>(this, __value => this._errorDetailsBounds = __value, this._errorDetailsBounds))));
                   __builder2.CloseComponent();
               }
               
               __builder2.CloseElement();
            }

            __builder2.OpenElement(49, "section");
            __builder2.OpenElement(50, "h1");
            __builder2.AddContent(51, this.Nls["General information"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(52, "\r\n      ");

            // The general information form shows quota, total data size and quota usage as
            // read-only fields, an optional quota warning row, and the subscription link.
            __builder2.OpenComponent<FormLayout>(53);
            __builder2.AddComponentParameter(54, "FullWidth", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddComponentParameter(55, "class", "dd-dense");
            __builder2.AddAttribute(56, "ChildContent", (RenderFragment)(__builder3 =>
            {
               __builder3.OpenComponent<TextField>(57);
               __builder3.AddComponentParameter(58, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Nls["Quota:"]));
               // The explicit string conversion of QuotaBytes decides how the quota value is
               // formatted for display.
               __builder3.AddComponentParameter(59, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)this.Model.QuotaBytes));
               __builder3.AddComponentParameter(60, "IsReadOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
               __builder3.CloseComponent();
               __builder3.AddMarkupContent(61, "\r\n         ");

               __builder3.OpenComponent<TextField>(62);
               __builder3.AddComponentParameter(63, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Nls["Total data size:"]));
               // Uses the view's own TotalDataSizeCloud property rather than the model's value, so
               // the size is clamped at zero before the ByteSizeDisplay conversion to string.
               __builder3.AddComponentParameter(64, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)this.TotalDataSizeCloud));
               __builder3.AddComponentParameter(65, "IsReadOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
               __builder3.CloseComponent();
               __builder3.AddMarkupContent(66, "\r\n         ");

               __builder3.OpenComponent<FormItem>(67);
               __builder3.AddComponentParameter(68, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Nls["Quota usage:"]));
               __builder3.AddAttribute(69, "ChildContent", (RenderFragment)(__builder4 =>
               {
                  __builder4.OpenComponent<RowLayout>(70);
                  __builder4.AddComponentParameter(71, "style", "gap: var(--dd-row-spacing)");
                  __builder4.AddAttribute(72, "ChildContent", (RenderFragment)(__builder5 =>
                  {
                     __builder5.OpenElement(73, "div");
                     // The textual percentage from the model sits next to the graphical indicator,
                     // so the text and the bar each reflect model values.
                     __builder5.AddContent(74, this.Model.PercentageUsedString);
                     __builder5.CloseElement();
                     __builder5.AddMarkupContent(75, "\r\n               ");

                     __builder5.OpenElement(76, "div");
                     __builder5.OpenComponent<QuotaUsageView>(77);
                     __builder5.AddComponentParameter(78, "PercentageUsed", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(this.Model.PercentageUsed));
                     // The indicator colour comes from the model's QuotaFilledLevel mapped through
                     // QuotaFilledStateColor. An unmapped level throws there, so the exception
                     // would surface while this tree is being built.
                     __builder5.AddComponentParameter(79, "DoseIndicatorColor", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(QuotaFilledStateColor(this.Model.QuotaFilledLevel())));
                     // The WarningLimit and ErrorLimit values are passed together with the colours
                     // of the matching levels, so the indicator receives both the thresholds and
                     // the colours to use for them.
                     __builder5.AddComponentParameter(80, "WarningLimit", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(85));
                     __builder5.AddComponentParameter(81, "WarningColor", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(WarningColor));
                     __builder5.AddComponentParameter(82, "ErrorLimit", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(95));
                     __builder5.AddComponentParameter(83, "ErrorColor", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ErrorColor));
                     __builder5.CloseComponent();
                     __builder5.CloseElement();

                     }));
                  __builder4.CloseComponent();
               }));
               __builder3.CloseComponent();

               // The warning row is shown only when ShowQuotaWarningText is true; its text comes
               // from QuotaWarningText, which is called on each render of the row.
               if (this.Model.ShowQuotaWarningText)
               {
                  __builder3.OpenComponent<FormItem>(84);
                  __builder3.AddAttribute(85, "ChildContent", (RenderFragment)(__builder4 =>
                  {
                     __builder4.OpenComponent<RowLayout>(86);
                     __builder4.AddComponentParameter(87, "style", "gap: var(--dd-row-spacing)");
                     __builder4.AddAttribute(88, "ChildContent", (RenderFragment)(__builder5 =>
                     {
                        __builder5.OpenComponent<Attention>(89);
                        __builder5.AddComponentParameter(90, "class", "dd-fill");
                        __builder5.AddAttribute(91, "ChildContent", (RenderFragment)(__builder6 =>
                        {
                           __builder6.AddContent(92, this.Model.QuotaWarningText()); }));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(93, "\r\n                  ");

                        __builder5.OpenComponent<IconButton>(94);
                        __builder5.AddComponentParameter(95, "Icon", "refresh");
                        __builder5.AddComponentParameter(96, "class", "dd-smaller");
                        // The refresh button reuses Model.OnVisible, the same callback the
                        // visibility observer fires, to reload the shown values on demand.
                        __builder5.AddComponentParameter(97, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(this.Model.OnVisible))));
                        __builder5.AddAttribute(98, "ChildContent", (RenderFragment)(__builder6 =>
                        {
                           __builder6.OpenComponent<Tooltip>(99);
                           __builder6.AddAttribute(100, "ChildContent", (RenderFragment)(__builder7 =>
                           {
                              __builder7.AddContent(101, this.Nls["Refresh"]); }));
                           __builder6.CloseComponent();

                        }));
                        __builder5.CloseComponent();
                     }));
                     __builder4.CloseComponent();
                  }));
                  __builder3.CloseComponent();
               }

               __builder3.OpenComponent<FormItem>(102);
               __builder3.AddAttribute(103, "ChildContent", (RenderFragment)(__builder4 =>
               {
                  __builder4.OpenElement(104, "a");
                  // The link target comes from the model, and target _blank opens it outside the
                  // current page.
                  __builder4.AddAttribute(105, "href", this.Model.ManageSubscriptionUrl);
                  __builder4.AddAttribute(106, "target", "_blank");
                  __builder4.AddContent(107, this.Nls["Manage subscription"]);
                  __builder4.CloseElement();
               }));
               __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();

            __builder2.CloseElement();
            __builder2.AddMarkupContent(108, "\r\n\r\n   ");


            __builder2.OpenElement(109, "section");
            __builder2.OpenElement(110, "h1");
            __builder2.AddContent(111, this.Nls["VistaSoft"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(112, "\r\n\r\n      ");

            __builder2.OpenComponent<FormLayout>(113);
            __builder2.AddComponentParameter(114, "FullWidth", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddComponentParameter(115, "class", "dd-dense");
            __builder2.AddAttribute(116, "ChildContent", (RenderFragment)(__builder3 =>
            {
               // Read-only directory field showing the model's BaseDataPath, with a popup
               // explaining which data is included in the backup.
               __builder3.OpenComponent<DirectoryField>(117);
               __builder3.AddComponentParameter(118, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Nls["Database path:"]));
               __builder3.AddComponentParameter(119, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Model.BaseDataPath));
               __builder3.AddComponentParameter(120, "IsReadOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
               __builder3.AddAttribute(121, "ChildContent", (RenderFragment)(__builder4 =>
               {
                  __builder4.OpenComponent<PopupDetails>(122);
                  __builder4.AddComponentParameter(123, "style", "margin-left: var(--dd-toolbar-spacing)");
                  __builder4.AddAttribute(124, "ChildContent", (RenderFragment)(__builder5 =>
                  {
                     __builder5.OpenElement(125, "p");
                     __builder5.AddContent(126, this.Nls["Only data relevant to VistaSoft is backed up from the VistaSoftData directory. Manually created directories are not included and must be added manually as a third-party backup if necessary. If a DBSWIN migration has taken place for the database, the relevant data (XrayImg and VidImg) is automatically backed up (even if it is located outside the VistaSoftData directory)."]);
                     __builder5.CloseElement();

                  }));
                  __builder4.CloseComponent();
               }));
               __builder3.CloseComponent();
               __builder3.AddMarkupContent(127, "\r\n         <p></p>");

               // Only one status line is rendered, and the first true condition wins: paused, then
               // backup UID mismatch, then upload progress, then the no-errors message, otherwise
               // the not-synchronised message. For example, if IsPaused and ShowUploadProgress are
               // both true, only the paused text appears.
               if (this.Model.IsPaused)
               {
                  __builder3.OpenElement(128, "p");
                  __builder3.AddContent(129, this.Nls["Cloud Drive is paused, waiting for VistaSoft."]);
                  __builder3.CloseElement();

               }
               else if (this.Model.BackupUidMismatch)
               {
                  // The mismatch view receives BackupUidMismatchInfo rather than the whole screen
                  // model.
                  __builder3.OpenComponent<BackupUidMismatchView>(130);
                  __builder3.AddComponentParameter(131, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BackupUidMismatchInfo>(this.Model.BackupUidMismatchInfo));
                  __builder3.CloseComponent();

               }
               else if (this.Model.ShowUploadProgress)
               {
                  // The transfer view is driven by the model's Upload FileTransferModel.
                  __builder3.OpenComponent<FileTransferView>(132);
                  __builder3.AddComponentParameter(133, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<FileTransferModel>(this.Model.Upload));
                  __builder3.CloseComponent();

               }
               else if (this.Model.NoUploadErrors) 
               {
                  __builder3.OpenElement(134, "p");
                  __builder3.AddContent(135, this.Nls["All files are synchronised with the cloud. There are no local changes."]);
                  __builder3.CloseElement();

               }
               else
               {
                  __builder3.OpenElement(136, "p");
                  __builder3.AddContent(137, this.Nls["Not all files are synchronised with the cloud."]);
                  __builder3.CloseElement();
               }
            }));
            __builder2.CloseComponent();

            __builder2.CloseElement();
            __builder2.AddMarkupContent(138, "\r\n\r\n   ");


            __builder2.OpenElement(139, "section");
            __builder2.OpenElement(140, "h1");
            __builder2.AddContent(141, this.Nls["Third-party backups"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(142, "\r\n\r\n      ");

            // Third-party backups are delegated entirely to CustomBackupsView with the model's
            // CustomBackups.
            __builder2.OpenComponent<CustomBackupsView>(143);
            __builder2.AddComponentParameter(144, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<CustomBackupsModel>(this.Model.CustomBackups));
            __builder2.CloseComponent();

            __builder2.CloseElement();
            __builder2.AddMarkupContent(145, "\r\n\r\n   ");


            __builder2.OpenElement(146, "section");
            __builder2.OpenElement(147, "h1");
            __builder2.AddContent(148, this.Nls["Integrity check"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(149, "\r\n\r\n      ");

            __builder2.OpenElement(150, "p");
            __builder2.OpenComponent<FormLayout>(151);
            __builder2.AddComponentParameter(152, "FullWidth", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddComponentParameter(153, "class", "dd-dense");
            __builder2.AddAttribute(154, "ChildContent", (RenderFragment)(__builder3 =>
            {
               // While a check runs, a spinner replaces the last-check information; the next-check
               // field below is rendered in both cases.
               if (this.Model.IsCurrentCheckRunning)
               {
                  __builder3.OpenComponent<FormItem>(155);
                  __builder3.AddComponentParameter(156, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Nls["Current check:"]));
                  __builder3.AddAttribute(157, "ChildContent", (RenderFragment)(__builder4 =>
                  {
                     __builder4.OpenComponent<Toolbar>(158);
                     __builder4.AddAttribute(159, "ChildContent", (RenderFragment)(__builder5 =>
                     {
                        __builder5.OpenElement(160, "span");
                        __builder5.AddContent(161, this.Nls["is running..."]);
                        __builder5.CloseElement();
                        __builder5.AddMarkupContent(162, "\r\n                     ");

                        __builder5.OpenComponent<CircularProgress>(163);
                        __builder5.AddComponentParameter(164, "style", "--dd-circular-progress-size: 20px");
                        __builder5.CloseComponent();

                     }));
                     __builder4.CloseComponent();
                  }));
                  __builder3.CloseComponent();

               }
               else
               {
                  __builder3.OpenComponent<FormItem>(165);
                  __builder3.AddComponentParameter(166, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Nls["Last check:"]));
                  __builder3.AddAttribute(167, "ChildContent", (RenderFragment)(__builder4 =>
                  {
                     __builder4.OpenComponent<Toolbar>(168);
                     __builder4.AddAttribute(169, "ChildContent", (RenderFragment)(__builder5 =>
                     {
                        __builder5.OpenElement(170, "span");
                        __builder5.AddContent(171, this.Model.GetLastIntegrityCheckInfo());
                        __builder5.CloseElement();

                        // The property pattern matches only when LastIntegrityCheckState is
                        // non-null and its LastFindingsCount is above zero. A null state or zero
                        // findings shows the check info without the explanatory popup.
                        if (this.Model.LastIntegrityCheckState is { LastFindingsCount: > 0 })
                        {
                           __builder5.OpenComponent<PopupDetails>(172);
                           __builder5.AddAttribute(173, "ChildContent", (RenderFragment)(__builder6 =>
                           {
                              __builder6.OpenElement(174, "p");
                              __builder6.AddContent(175, this.Nls["This is normal while file uploading is in progress. Usually, this will be solved automatically. Permanent errors are listed in section 'Errors'."]);
                              __builder6.CloseElement();
                           }));
                           __builder5.CloseComponent();

                        }
                     }));
                     __builder4.CloseComponent();
                  }));
                  __builder3.CloseComponent();

               }

               __builder3.OpenComponent<TextField>(176);
               __builder3.AddComponentParameter(177, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Nls["Next check:"]));
               // GetNextIntegrityCheckTime is called on each render, so the shown time follows the
               // model's current schedule.
               __builder3.AddComponentParameter(178, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Model.GetNextIntegrityCheckTime()));
               __builder3.AddComponentParameter(179, "IsReadOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
               __builder3.CloseComponent();

            }));
            __builder2.CloseComponent();

            __builder2.CloseElement();
            __builder2.AddMarkupContent(180, "\r\n\r\n      ");

            __builder2.OpenElement(181, "p");
            __builder2.AddContent(182, this.Nls["With this function you can make an integrity check, synchronize and repair your VistaSoft database on the Cloud Drive in background."]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(183, "\r\n\r\n      ");

            __builder2.OpenComponent<Button>(184);
            // The button starts the check through the model's async StartIntegrityCheck and is
            // enabled only while CanStartIntegrityCheck is true.
            __builder2.AddComponentParameter(185, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(this.Model.StartIntegrityCheck))));
            __builder2.AddComponentParameter(186, "IsEnabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(this.Model.CanStartIntegrityCheck));
            __builder2.AddAttribute(187, "ChildContent", (RenderFragment)(__builder3 =>
            {
               __builder3.AddContent(188, this.Nls["Start integrity check"]);
            }));
            __builder2.CloseComponent();

            __builder2.CloseElement();
            __builder2.AddMarkupContent(189, "\r\n\r\n   ");

            __builder2.OpenElement(190, "section");
            __builder2.OpenElement(191, "h1");
            __builder2.AddContent(192, this.Nls["Data restore"]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(193, "\r\n      ");

            __builder2.OpenElement(194, "p");
            __builder2.AddContent(195, this.Nls["With this function you can restore your VistaSoft database from the Cloud Drive. This process may take several hours depending on the size of your database and connection speed."]);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(196, "\r\n\r\n      ");

            __builder2.OpenComponent<Button>(197);
            // RestoreData is bound as a synchronous Action and is enabled only while
            // CanRestoreData is true.
            __builder2.AddComponentParameter(198, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new System.Action(this.Model.RestoreData))));
            __builder2.AddComponentParameter(199, "IsEnabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(this.Model.CanRestoreData));
            __builder2.AddComponentParameter(200, "class", "dd-ellipsis");
            __builder2.AddAttribute(201, "ChildContent", (RenderFragment)(__builder3 =>
            {
               __builder3.AddContent(202, this.Nls["Restore"]);
            }));
            __builder2.CloseComponent();

            // The restore wizard is rendered whenever the model holds a RestoreWizard instance, so
            // setting or clearing that property opens or removes it on the next render. It is
            // placed inside the Data restore section after the button.
            if (this.Model.RestoreWizard != null)
            {
               __builder2.OpenComponent<Restore.Wizard.RestoreWizardView>(203);
               __builder2.AddComponentParameter(204, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<RestoreWizardModel>(this.Model.RestoreWizard));
               __builder2.CloseComponent();
            }
            __builder2.CloseElement();
         }));

         __builder.CloseComponent();
      }


      /// <summary>
      /// Maps the model's quota fill level to one of the three colour constants: Low gives
      /// GoodColor, Medium gives WarningColor and High gives ErrorColor. Any other enum value
      /// throws ArgumentOutOfRangeException carrying that value.
      /// </summary>
      private static string QuotaFilledStateColor(QuotaFilledState filledState)
      {
         return filledState switch
         {
            QuotaFilledState.Low => GoodColor,
            QuotaFilledState.Medium => WarningColor,
            QuotaFilledState.High => ErrorColor,
            _ => throw new ArgumentOutOfRangeException(nameof(filledState), filledState, null)
         };
      }

      /// <summary>
      /// Display form of the model's cloud data size. Math.Max clamps negative values to zero
      /// before the conversion to ByteSizeDisplay: a model value of -1 is shown as 0 bytes, while
      /// 5000 passes through unchanged as 5000.
      /// </summary>
      private ByteSizeDisplay TotalDataSizeCloud
      {
         get
         {
            long bytesLocal = Math.Max(this.Model.TotalDataSizeCloud, 0L);
            return (ByteSizeDisplay)bytesLocal;
         }
      }
   }
}
