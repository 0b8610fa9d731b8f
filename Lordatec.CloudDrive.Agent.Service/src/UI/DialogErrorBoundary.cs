/*
 * Wraps child content in an ErrorBoundary and, when the children throw, shows a non-modal error
 * HintDialog built from the caught exception in their place. DialogFor builds the dialog model.
 * Title and Message pick a network text or a generic translated text through IsNetworkError, which
 * reads the HttpRequestError carried by HTTP exceptions. GetTechnicalDetails turns the exception
 * chain into text. Closing the dialog reloads the application root instead of retrying the failed
 * content.
 */
using System;
using Lordatec.CloudDrive.Agent.Common.NativeLanguageSupport;
using Lordatec.Framework;
using Lordatec.Framework.Common;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;


namespace Lordatec.CloudDrive.Agent.Service.UI;

public class DialogErrorBoundary : ComponentBase
{
   protected override void BuildRenderTree(RenderTreeBuilder __builder)
   {
      __builder.OpenComponent<ErrorBoundary>(0);
      __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
      {
         __builder2.AddContent(2, ChildContent);
      }
));
      // The ErrorContent fragment receives the caught exception as its context, and a new dialog
      // model is built each time this fragment renders.
      __builder.AddAttribute(3, "ErrorContent", (RenderFragment<Exception>)((context) => __builder3 =>
      {
         __builder3.OpenComponent<HintDialog>(4);
         __builder3.AddComponentParameter(5, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<HintDialogModel>(DialogFor(context)));
         __builder3.AddComponentParameter(6, "IsModal", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
         __builder3.CloseComponent();
      }
));
      __builder.CloseComponent();
   }

   [Parameter]
   public RenderFragment ChildContent { get; set; }

   [Inject]
   private ITranslateFor<DialogErrorBoundary> Nls { get; set; }

   [Inject]
   private NavigationManager Nav { get; set; }

   /// <summary>
   /// Only e itself is classified, not its inner exceptions, so an HTTP error wrapped in another
   /// exception type gets the generic title and message.
   /// </summary>
   private string Title(Exception e)
   {
      if (IsNetworkError(e))
         return Nls["A network error occurred"];
      else
         return Nls["An error occured"];
   }

   private string Message(Exception e)
   {
      if (IsNetworkError(e))
         return Nls["A network error occurred while trying to connect to the cloud. Please check your network connection and try again."];
      else
         return Nls["Unfortunately an internal error occurred."]; 
   }

   /// <summary>
   /// Gives the HttpRequestError of the two HTTP exception types that carry one, and null for any
   /// other exception, which IsNetworkError counts as not a network error.
   /// </summary>
   private static System.Net.Http.HttpRequestError? HttpError(Exception e) 
   {
      if (e is System.Net.Http.HttpRequestException http_excpt) 
         return http_excpt.HttpRequestError;
      else if (e is System.Net.Http.HttpIOException io_excpt)
         return io_excpt.HttpRequestError;
      else 
         return null;
   }

   /// <summary>
   /// True only for the five listed connection-level failures. Other HttpRequestError values and
   /// non-HTTP exceptions give false, so an HttpRequestException whose HttpRequestError is Unknown
   /// shows the generic texts.
   /// </summary>
   private static bool IsNetworkError(Exception e) 
   {
      var httpError = HttpError(e);
      if (httpError is not null) 
      {
         var err = httpError.GetValueOrDefault();
         switch (err) 
         {
            case System.Net.Http.HttpRequestError.NameResolutionError:
            case System.Net.Http.HttpRequestError.ConnectionError:
            case System.Net.Http.HttpRequestError.SecureConnectionError:
            case System.Net.Http.HttpRequestError.ProxyTunnelError:
            case System.Net.Http.HttpRequestError.ResponseEnded:
               return true;
            default:
               return false;
         }
      }
      return false; 
   }

   /// <summary>
   /// Builds the message and stack trace, then recursively appends inner exceptions, each after a
   /// "---&gt; " marker. Inner exceptions are followed only for HttpRequestException,
   /// TargetInvocationException and AggregateException; for any other type the text ends with the
   /// outer exception.
   /// </summary>
   private static string GetTechnicalDetails(Exception ex) 
   {
      // An exception that was never thrown has no stack trace, so only its message is used.
      string result = ex.StackTrace is null ? ex.Message : ex.Message + "\r\n" + ex.StackTrace;
      switch (ex) 
      {
         case System.Net.Http.HttpRequestException http_excpt when http_excpt.InnerException is not null:
            return result + "\r\n---> " + GetTechnicalDetails(http_excpt.InnerException);
         case System.Reflection.TargetInvocationException ti_excpt when ti_excpt.InnerException is not null:
            return result + "\r\n---> " + GetTechnicalDetails(ti_excpt.InnerException);
         case AggregateException aggr_excpt:
            // Flatten unwraps nested AggregateExceptions, so each leaf appears at one level. An
            // aggregate of two exceptions gives its own text followed by two "---> " sections.
            foreach (var innerEx in aggr_excpt.Flatten().InnerExceptions)
               result += "\r\n---> " + GetTechnicalDetails(innerEx);
            return result;
         default:
            return result;
      }
   }

   private HintDialogModel DialogFor(Exception e)
   {
      var result = new HintDialogModel()
      {
         Title = Title(e),
         Message = Message(e),
         TechnicalDetails = GetTechnicalDetails(e),
         ButtonCaption = Nls["Ok"],
         Severity = DialogSeverity.Error,
      };
      // Close is hidden by OkDialogModelBase.Close(), which calls this delegate.
      ((DialogModelBase<Lordatec.Framework.Unit>)result).Close = _ => Nav.NavigateTo("", true, true);
      return result;
   }
}
