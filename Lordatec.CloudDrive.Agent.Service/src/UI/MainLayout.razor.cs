/*
 * Lays out the application page. A header row shows the title, an account menu screen and a help
 * link, the body hosts the routed page, and a footer shows a vendor line and the version. The
 * layout cascades itself as UiTitle.IDisplay to the body, so UiTitle components in pages call
 * SetTitle, which stores the text and re-renders both the browser tab title and the header. The
 * body sits inside a DialogErrorBoundary, so a page that throws while rendering is replaced by an
 * error dialog and the header and footer keep rendering.
 */
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Common;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public class MainLayout : LayoutComponentBase, UiTitle.IDisplay
{
   /// <summary>
   /// The help button in the header opens this address in a new browser tab.
   /// </summary>
   private const string HelpUrl = "https://help.product-docs.example/cloud-drive/index.html";

   /// <summary>
   /// The translator is resolved lazily for the runtime type and then cached in _nls.
   /// </summary>
   protected ITranslateString Nls => _nls ??= (ITranslateString)TranslatorRegistry.Creator.Invoke(GetType());
   private ITranslateString? _nls;

   private string? _title;
   /// <summary>
   /// A null or whitespace title shows the translated base name alone. Otherwise the title is put
   /// into the translated format as {0}, so SetTitle("Settings") gives the base name followed by "
   /// - Settings".
   /// </summary>
   private string Title => string.IsNullOrWhiteSpace(_title) ? Nls["VistaSoft Cloud Drive Agent"] : Nls["VistaSoft Cloud Drive Agent - {0}", _title];

   /// <summary>
   /// UiTitle calls this through the cascaded IDisplay. The call comes from a child's parameter
   /// update, not from an event of this layout, so StateHasChanged is needed; without it the header
   /// and tab title would stay stale until the next render.
   /// </summary>
   public void SetTitle(string? val)
   {
      _title = val;
      StateHasChanged();
   }

   /// <summary>
   /// Returns a fixed string written in the source, which the footer shows as the version.
   /// </summary>
   private static string GetAssemblyVersion() 
      => "26.10.2+ecac1a8a27";

   protected override void BuildRenderTree(RenderTreeBuilder __builder)
   {
      __builder.OpenComponent<PageTitle>(0);
      __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) =>
      {
         // The tab title uses the raw _title without the header's prefix. Only null falls back to
         // the short translated name, so an empty string gives an empty tab title, while the
         // header's Title treats a blank title as absent.
         __builder2.AddContent(2, _title ?? Nls["VistaSoft Cloud Drive"]);
      }
));
      __builder.CloseComponent();
      __builder.AddMarkupContent(3, "\r\n\r\n");
      __builder.OpenComponent<ColumnLayout>(4);
      __builder.AddComponentParameter(5, "FullHeight", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
      __builder.AddAttribute(6, "ChildContent", (RenderFragment)((__builder2) =>
      {
         __builder2.OpenComponent<RowLayout>(7);
         __builder2.AddComponentParameter(8, "class", "main-layout-header");
         __builder2.AddAttribute(9, "ChildContent", (RenderFragment)((__builder3) =>
         {
            __builder3.OpenComponent<Fill>(10);
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(11, "\r\n      ");
            __builder3.OpenElement(12, "span");
            __builder3.AddAttribute(13, "class", "page-title");
            __builder3.AddContent(14, Title);
            __builder3.CloseElement();
            __builder3.AddMarkupContent(15, "\r\n      ");
            __builder3.OpenComponent<Fill>(16);
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(17, "\r\n      ");
            __builder3.OpenComponent<Toolbar>(18);
            __builder3.AddAttribute(19, "ChildContent", (RenderFragment)((__builder4) =>
            {
               // ScreenHost resolves and attaches the account menu screen separately from the page
               // in the body.
               __builder4.OpenComponent<ScreenHost<Home.AccountMenuScreen>>(20);
               __builder4.CloseComponent();
               __builder4.AddMarkupContent(21, "\r\n         ");
               __builder4.OpenElement(22, "a");
               __builder4.AddAttribute(23, "class", "dd-icon-button");
               __builder4.AddAttribute(24, "href", HelpUrl);
               __builder4.AddAttribute(25, "target", "_blank");
               __builder4.OpenComponent<Icon>(26);
               __builder4.AddComponentParameter(27, "Name", "help");
               __builder4.CloseComponent();
               __builder4.AddMarkupContent(28, "\r\n            ");
               __builder4.OpenComponent<Tooltip>(29);
               __builder4.AddAttribute(30, "ChildContent", (RenderFragment)((__builder5) =>
               {
                  __builder5.AddContent(31, Nls["Help"]);
               }
));
               __builder4.CloseComponent();
               __builder4.CloseElement();
            }
));
            __builder3.CloseComponent();
         }
));
         __builder2.CloseComponent();
         __builder2.AddMarkupContent(32, "\r\n\r\n   ");
         __builder2.OpenElement(33, "div");
         __builder2.AddAttribute(34, "class", "main-layout-body");
         __builder2.OpenComponent<CascadingValue<UiTitle.IDisplay>>(35);
         __builder2.AddComponentParameter(36, "Value", (UiTitle.IDisplay)this);
         // IsFixed lets consumers skip change tracking, since the cascaded value is this layout
         // for its whole lifetime.
         __builder2.AddComponentParameter(37, "IsFixed", true);
         __builder2.AddComponentParameter(38, "ChildContent", (RenderFragment)((__builder3) =>
         {
            // The boundary sits inside the cascading value, so the pages it wraps still receive
            // the title host.
            __builder3.OpenComponent<DialogErrorBoundary>(39);
            __builder3.AddAttribute(40, "ChildContent", (RenderFragment)((__builder4) =>
            {
               __builder4.AddContent(41, Body);
            }
));
            __builder3.CloseComponent();
         }
));
         __builder2.CloseComponent();
         __builder2.CloseElement();
         __builder2.AddMarkupContent(42, "\r\n\r\n   ");
         __builder2.OpenComponent<Toolbar>(43);
         __builder2.AddComponentParameter(44, "class", "main-layout-footer");
         __builder2.AddAttribute(45, "ChildContent", (RenderFragment)((__builder3) =>
         {
            __builder3.OpenComponent<Fill>(46);
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(47, "\r\n      ");
            __builder3.OpenElement(48, "span");
            __builder3.AddContent(49, Nls["Powered by Dürr Dental SE"]);
            __builder3.CloseElement();
            __builder3.AddMarkupContent(50, "\r\n      ");
            __builder3.OpenComponent<Divider>(51);
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(52, "\r\n      ");
            __builder3.OpenElement(53, "span");
            // The version string is put into the translated text as {0}.
            __builder3.AddContent(54, Nls["Version {0}", GetAssemblyVersion()]);
            __builder3.CloseElement();
            __builder3.AddMarkupContent(55, "\r\n      ");
            __builder3.OpenComponent<Fill>(56);
            __builder3.CloseComponent();
         }
));
         __builder2.CloseComponent();
      }
));
      __builder.CloseComponent();
   }
}
