/*
 * Renders the restore progress screen from a RestoreScreen model. It always shows a localized
 * title. When the model asks to go home, it emits only a navigation to the empty route. Otherwise
 * it shows a card page with three parts: general information (the read-only target path plus
 * optional info and warning notices), a progress list with one row per stage, and a footer with
 * either a Cancel or an OK button. Each row's icon and extra content come from the helper methods
 * at the end, which read stage and model state. OnInitialized gives the injected dialog service to
 * the model before the first render, and OnOk awaits the model's Ok before leaving the page.
 */
#pragma warning disable 1591
#pragma warning disable 1574

namespace Lordatec.CloudDrive.Agent.Service.Restore
{
    #line hidden
    using global::System;
    using global::System.Collections.Generic;
    using Microsoft.AspNetCore.Components;
    using global::System.Linq;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using Microsoft.AspNetCore.Components.Rendering;
#nullable restore
#line 1 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
using Lordatec.CloudDrive.Agent.Service.UI;

#nullable enable
#nullable restore
#line 2 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
using Lordatec.CloudDrive.Agent.Service.Restore.Processor;

#nullable enable
#nullable restore
#line 3 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
using Lordatec.Framework.Presentation.Razor;

#nullable enable
    public class RestoreScreenView : global::Lordatec.Framework.Presentation.Razor.View<global::Lordatec.CloudDrive.Agent.Service.Restore.RestoreScreen>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole tree on each render. The integer passed to each builder call is a
        /// sequence number tied to its position in the markup, and the renderer diffs frames by it.
        /// These numbers must stay unique and must not be reused for different content when the
        /// markup is edited.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
#nullable restore
#line 4 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
// The title comes before the NavigateHome branch, so it is rendered in both branches.
__builder.OpenComponent<global::Lordatec.CloudDrive.Agent.Service.UI.UiTitle>(0);
__builder.AddComponentParameter(1, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(Nls["Restore"]));
__builder.CloseComponent();

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
 // When NavigateHome is true, the card page below is skipped entirely and only a Navigate
 // component is emitted. It targets the empty route with Replace set.
 if (Model.NavigateHome)
{

#line default
#line hidden
#nullable disable
            __builder.OpenComponent<global::Lordatec.CloudDrive.Agent.Service.UI.Navigate>(2);
            __builder.AddComponentParameter(3, "To", "");
            __builder.AddComponentParameter(4, "Replace", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
            __builder.CloseComponent();
#nullable restore
#line 7 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
}
else
{

#line default
#line hidden
#nullable disable
            // The same CardPage receives both a ChildContent fragment and a Footer fragment. Its
            // fixed width and minimum height are inline styles.
            __builder.OpenComponent<global::Lordatec.CloudDrive.Agent.Service.UI.CardPage>(5);
            __builder.AddComponentParameter(6, "style", "width: 1100px; min-height: 620px;");
            // These lambdas run when CardPage renders its child content, not while this method
            // executes. They read Model at that moment through the captured component.
            __builder.AddAttribute(7, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::Lordatec.Framework.Presentation.Razor.ColumnLayout>(8);
                __builder2.AddComponentParameter(9, "FullHeight", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
                __builder2.AddAttribute(10, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenElement(11, "section");
                    __builder3.OpenElement(12, "h1");
                    __builder3.AddContent(13, 
#nullable restore
#line 10 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                              Nls["General information"]

#line default
#line hidden
#nullable disable
                    );
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(14, "\r\n            ");
                    // The target path is shown but cannot be edited here, because IsReadOnly is
                    // passed as true.
                    __builder3.OpenComponent<global::Lordatec.Framework.Presentation.Razor.DirectoryField>(15);
                    __builder3.AddComponentParameter(16, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(
#nullable restore
#line 12 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                    Nls["Target path:"]

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddComponentParameter(17, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(
#nullable restore
#line 12 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                                      Model.TargetPath

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddComponentParameter(18, "IsReadOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
                    __builder3.CloseComponent();
                    // The empty paragraph separates the directory field from the optional notice
                    // card.
                    __builder3.AddMarkupContent(19, "\r\n            <p></p>");
#nullable restore
#line 14 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
             // The notice card is emitted only if at least one notice exists, so an empty card
             // frame never appears. Inside, each notice is tested again on its own, so both can
             // show together.
             if (Model.HasInfoMessage || Model.HasWarning)
            {

#line default
#line hidden
#nullable disable
                    __builder3.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Card>(20);
                    __builder3.AddComponentParameter(21, "style", "padding: var(--dd-card-padding); width: fit-content;");
                    __builder3.AddAttribute(22, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
#nullable restore
#line 16 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                     // The info notice renders Model.InfoMessage as plain content with the "info"
                     // icon.
                     if (Model.HasInfoMessage)
                    {

#line default
#line hidden
#nullable disable
                        __builder4.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Attention>(23);
                        __builder4.AddComponentParameter(24, "Icon", "info");
                        __builder4.AddAttribute(25, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.AddContent(26, 
#nullable restore
#line 18 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                          Model.InfoMessage

#line default
#line hidden
#nullable disable
                            );
                        }
                        ));
                        __builder4.CloseComponent();
#nullable restore
#line 20 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                     // The spacer paragraph comes before the warning even when no info notice
                     // precedes it. The warning text sits in a pre element, which keeps its line
                     // breaks, and user-select:text lets the user select and copy it.
                     if (Model.HasWarning)
                    {

#line default
#line hidden
#nullable disable
                        __builder4.AddMarkupContent(27, "<p></p>\r\n                     ");
                        __builder4.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Attention>(28);
                        __builder4.AddComponentParameter(29, "Icon", "warning");
                        __builder4.AddAttribute(30, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(31, "pre");
                            __builder5.AddAttribute(32, "style", "user-select:text");
                            // Model.Warning is dereferenced only inside the HasWarning branch.
                            __builder5.AddContent(33, 
#nullable restore
#line 24 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                                        Model.Warning.GetMessage()

#line default
#line hidden
#nullable disable
                            );
                            __builder5.CloseElement();
                        }
                        ));
                        __builder4.CloseComponent();
#nullable restore
#line 26 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                    }

#line default
#line hidden
#nullable disable
                }
                ));
                    __builder3.CloseComponent();
#nullable restore
#line 28 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
            }

#line default
#line hidden
#nullable disable
                    // Closes the general-information section. The notice card above sits inside
                    // it.
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(34, "\r\n\r\n         ");
                    // The second section lists the progress of each stage.
                    __builder3.OpenElement(35, "section");
                    __builder3.OpenElement(36, "h1");
                    __builder3.AddContent(37, 
#nullable restore
#line 31 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                              Nls["Progress"]

#line default
#line hidden
#nullable disable
                    );
                    __builder3.CloseElement();
#nullable restore
#line 32 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                 // Every element of Model.Stages gets one paragraph holding an Item, in
                 // enumeration order. Sequence numbers repeat on each iteration and no key is
                 // given, so rows are matched to earlier renders by position.
                 foreach (var stage in Model.Stages)
                {

#line default
#line hidden
#nullable disable
                    __builder3.OpenElement(38, "p");
                    __builder3.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Item>(39);
                    // "align-items: start" is applied only when the stage has a download card or
                    // notice below its name. Plain rows get an empty style.
                    __builder3.AddComponentParameter(40, "style", 
#nullable restore
#line 34 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                      StageHasAdditionalContent(stage) ? "align-items: start" : string.Empty

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddAttribute(41, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
#nullable restore
#line 35 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                         // The current stage always shows a circular progress indicator with an
                         // "In progress" tooltip. GetStageResultIconAndTooltip is called only for
                         // non-current stages, so its throwing arm cannot be reached for the
                         // current one.
                         if (stage.IsCurrent)
                        {

#line default
#line hidden
#nullable disable
                            __builder4.OpenComponent<global::Lordatec.Framework.Presentation.Razor.CircularProgress>(42);
                            __builder4.AddComponentParameter(43, "slot", "icon");
                            __builder4.AddAttribute(44, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                __builder5.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Tooltip>(45);
                                __builder5.AddAttribute(46, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    __builder6.AddContent(47, 
#nullable restore
#line 37 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                        Nls["In progress"]

#line default
#line hidden
#nullable disable
                                    );
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
#nullable restore
#line 38 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                        }
                        else
                        {
                            // For example, a stage with State Completed and a null Error yields
                            // ("task-completed", Nls["Completed"]). The same state with an error
                            // yields "task-faulted". A state the switch does not list throws
                            // ArgumentOutOfRangeException here and aborts the render.
                            var (icon, tooltip) = GetStageResultIconAndTooltip(stage);

#line default
#line hidden
#nullable disable
                            __builder4.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Icon>(48);
                            __builder4.AddComponentParameter(49, "Name", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(
#nullable restore
#line 40 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                      icon

#line default
#line hidden
#nullable disable
                            ));
                            // Both the state icon and the progress indicator go into the Item's
                            // "icon" slot, so they occupy the same place in the row.
                            __builder4.AddComponentParameter(50, "slot", "icon");
                            __builder4.AddAttribute(51, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                __builder5.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Tooltip>(52);
                                __builder5.AddAttribute(53, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    __builder6.AddContent(54, 
#nullable restore
#line 42 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                        tooltip

#line default
#line hidden
#nullable disable
                                    );
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
#nullable restore
#line 43 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                        }

#line default
#line hidden
#nullable disable
                        // The column stacks the localized stage name above any download card or
                        // notice for that stage.
                        __builder4.OpenComponent<global::Lordatec.Framework.Presentation.Razor.ColumnLayout>(55);
                        __builder4.AddAttribute(56, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenElement(57, "div");
                            // The 4px top margin is applied under the same condition as the row's
                            // "align-items: start". Rows without extra content get neither style.
                            __builder5.AddAttribute(58, "style", 
#nullable restore
#line 46 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                     StageHasAdditionalContent(stage) ? "margin-top: 4px" : string.Empty

#line default
#line hidden
#nullable disable
                            );
                            // The displayed name comes from Model.LocalizeStageName, not from the
                            // stage object itself.
                            __builder5.AddContent(59, 
#nullable restore
#line 46 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                                                                                                 Model.LocalizeStageName(stage)

#line default
#line hidden
#nullable disable
                            );
                            __builder5.CloseElement();
#nullable restore
#line 47 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                             // The download view binds to the single Model.Download. It appears
                             // under each stage that is current while ShowDownloadProgress holds.
                             // Otherwise the else branch shows at most one card, for either an
                             // error or an info message.
                             if (StageShowsDownloadProgress(stage))
                            {

#line default
#line hidden
#nullable disable
                                __builder5.AddMarkupContent(60, "<p></p>\r\n                           ");
                                __builder5.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Card>(61);
                                // This card spans the full width, unlike the notice cards below,
                                // which use fit-content.
                                __builder5.AddComponentParameter(62, "FullWidth", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
                                __builder5.AddComponentParameter(63, "style", "padding: var(--dd-card-padding)");
                                __builder5.AddAttribute(64, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                    __builder6.OpenComponent<global::Lordatec.Framework.Presentation.Razor.FormLayout>(65);
                                    __builder6.AddComponentParameter(66, "class", "dd-dense");
                                    __builder6.AddAttribute(67, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                        __builder7.OpenComponent<global::Lordatec.CloudDrive.Agent.Service.FileTransfer.FileTransferView>(68);
                                        __builder7.AddComponentParameter(69, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Lordatec.CloudDrive.Agent.Service.FileTransfer.FileTransferModel>(
#nullable restore
#line 50 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                                                                                      Model.Download

#line default
#line hidden
#nullable disable
                                        ));
                                        __builder7.CloseComponent();
                                    }
                                    ));
                                    __builder6.CloseComponent();
#nullable restore
#line 51 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                     // A stage error shown inside the download card always uses
                                     // the "warning" icon, whatever the value of IsCanceled.
                                     if (stage.HasError)
                                    {

#line default
#line hidden
#nullable disable
                                        __builder6.AddMarkupContent(70, "<p></p>\r\n                                 ");
                                        __builder6.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Attention>(71);
                                        __builder6.AddComponentParameter(72, "Icon", "warning");
                                        __builder6.AddAttribute(73, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            __builder7.AddContent(74, 
#nullable restore
#line 53 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                              stage.Error.GetMessage()

#line default
#line hidden
#nullable disable
                                            );
                                        }
                                        ));
                                        __builder6.CloseComponent();
#nullable restore
#line 55 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                    }

#line default
#line hidden
#nullable disable
                                }
                                ));
                                __builder5.CloseComponent();
#nullable restore
#line 58 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                            }
                            else
                            {
                                // Without download progress, an error takes precedence over
                                // InfoMessage. When HasError is true, the info message is not
                                // rendered.
                                if (stage.HasError)
                                {

#line default
#line hidden
#nullable disable
                                    __builder5.AddMarkupContent(75, "<p></p>\r\n                           ");
                                    __builder5.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Card>(76);
                                    __builder5.AddComponentParameter(77, "style", "padding: var(--dd-card-padding); width: fit-content;");
                                    __builder5.AddAttribute(78, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Attention>(79);
                                        // The same stage error is shown with the "error" icon when
                                        // Model.IsCanceled is true, and with "warning" otherwise.
                                        __builder6.AddComponentParameter(80, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(
#nullable restore
#line 63 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                      Model.IsCanceled ? "error" : "warning"

#line default
#line hidden
#nullable disable
                                        ));
                                        __builder6.AddAttribute(81, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            __builder7.AddContent(82, 
#nullable restore
#line 65 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                          stage.Error.GetMessage()

#line default
#line hidden
#nullable disable
                                            );
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
#nullable restore
#line 67 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                }
                                else if (stage.InfoMessage != null)
                                {

#line default
#line hidden
#nullable disable
                                    // InfoMessage is invoked as a call below, so the null test
                                    // here guards that call. When it is null, no card is emitted.
                                    __builder5.AddMarkupContent(83, "<p></p>\r\n                           ");
                                    __builder5.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Card>(84);
                                    __builder5.AddComponentParameter(85, "style", "padding: var(--dd-card-padding); width: fit-content;");
                                    __builder5.AddAttribute(86, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Attention>(87);
                                        __builder6.AddComponentParameter(88, "Icon", "warning");
                                        __builder6.AddAttribute(89, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                            __builder7.AddContent(90, 
#nullable restore
#line 69 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                          stage.InfoMessage()

#line default
#line hidden
#nullable disable
                                            );
                                        }
                                        ));
                                        __builder6.CloseComponent();
                                    }
                                    ));
                                    __builder5.CloseComponent();
#nullable restore
#line 71 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                }
                            }

#line default
#line hidden
#nullable disable
                        }
                        ));
                        __builder4.CloseComponent();
#nullable restore
#line 73 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                    }

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.CloseComponent();
                    // Closes the stage's Item and then its paragraph. Each iteration opens and
                    // closes its own pair.
                    __builder3.CloseElement();
#nullable restore
#line 75 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                }

#line default
#line hidden
#nullable disable
                    // Closes the progress section after the last stage.
                    __builder3.CloseElement();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            // The footer is a second fragment on the same CardPage. It holds a toolbar whose first
            // child is Fill, followed by exactly one button.
            __builder.AddAttribute(91, "Footer", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Toolbar>(92);
                __builder2.AddAttribute(93, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Fill>(94);
                    __builder3.CloseComponent();
#nullable restore
#line 81 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
             // While the restore is not completed, the button is Cancel. After completion, it is
             // OK.
             if (Model.IsCompleted == false)
            {

#line default
#line hidden
#nullable disable
                    __builder3.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Button>(95);
                    // Cancel is enabled only while CanAskForCancellation is true. Passing this to
                    // EventCallback.Factory.Create makes the component re-render after
                    // AskForCancellation finishes, so the button's state updates.
                    __builder3.AddComponentParameter(96, "IsEnabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(
#nullable restore
#line 83 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                Model.CanAskForCancellation

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddComponentParameter(97, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, 
#nullable restore
#line 82 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                 Model.AskForCancellation

#line default
#line hidden
#nullable disable
                    )));
                    __builder3.AddAttribute(98, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(99, 
#nullable restore
#line 85 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                Nls["Cancel"]

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder3.CloseComponent();
#nullable restore
#line 86 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable
                    __builder3.OpenComponent<global::Lordatec.Framework.Presentation.Razor.Button>(100);
                    // OK is marked as the primary button, and its click goes through OnOk.
                    __builder3.AddComponentParameter(101, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, 
#nullable restore
#line 88 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                 OnOk

#line default
#line hidden
#nullable disable
                    )));
                    __builder3.AddComponentParameter(102, "IsPrimary", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
                    __builder3.AddAttribute(103, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(104, 
#nullable restore
#line 89 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
                                                       Nls["OK"]

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder3.CloseComponent();
#nullable restore
#line 90 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
            }

#line default
#line hidden
#nullable disable
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            // Closes the CardPage. Both of its fragment attributes were added first, because
            // Blazor requires attributes to come directly after OpenComponent.
            __builder.CloseComponent();
#nullable restore
#line 93 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
}

#line default
#line hidden
#nullable disable
        }

#line 94 "C:\Users\devuser\source\repos\clouddrive\Client\Agent.Service\Restore\RestoreScreenView.cshtml"
      
    (string Icon, String Tooltip) GetStageResultIconAndTooltip(StageStatus stage)
    {
        // Maps a non-current stage's state to an icon name and a localized tooltip. Only a
        // Completed stage is checked for an error. Any state value not listed throws.
        return stage.State switch
        {
            RestoreStageState.NotCompleted => ("task-waiting", (String)Nls["Pending"]),
            RestoreStageState.Completed => stage.Error == null ? ("task-completed", (String)Nls["Completed"]) : ("task-faulted", (String)Nls["Faulted"]),
            RestoreStageState.Canceled => ("task-canceled", (String)Nls["Canceled"]),
            _ => throw new ArgumentOutOfRangeException(nameof(stage.State), stage.State, null)
        };
    }

    /// <summary>
    /// True only for the current stage, and only while the model reports download progress.
    /// </summary>
    bool StageShowsDownloadProgress(StageStatus stage) => stage.IsCurrent && Model.ShowDownloadProgress;

    /// <summary>
    /// Mirrors exactly the three cases that add content under a stage name: download view, error
    /// card and info card. For example, a finished stage with HasError true returns true. Changing
    /// one side without the other misaligns rows.
    /// </summary>
    bool StageHasAdditionalContent(StageStatus stage) => StageShowsDownloadProgress(stage) || stage.HasError || stage.InfoMessage != null;

    /// <summary>
    /// Awaits Model.Ok before navigating, so an exception from Ok leaves the user on this screen.
    /// NavigateTo("", false, true) goes to the base route without a full reload and replaces the
    /// current history entry.
    /// </summary>
    async Task OnOk()
    {
        await this.Model.Ok();
        NavigationManager.NavigateTo("", false, true);
    }

    /// <summary>
    /// Injected only to be given to the model in OnInitialized.
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject]
    global::Lordatec.Framework.Presentation.Dialogs.IShowDialogs ShowDialogs { get; set; }

    /// <summary>
    /// Used by OnOk to leave the restore screen.
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject]
    NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Injected properties are set before OnInitialized, and this runs before the first
    /// BuildRenderTree. The model therefore has ShowDialogs before any render or button click.
    /// </summary>
    protected override void OnInitialized()
    {
        this.Model.ShowDialogs = this.ShowDialogs;
        base.OnInitialized();
    }

#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
