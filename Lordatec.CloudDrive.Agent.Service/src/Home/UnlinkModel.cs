/*
 * Confirms and performs unlinking of the account for UnlinkView. A warning yes/no dialog comes
 * first, and only when it is not cancelled does the injected unlink delegate run.
 */
#region

using System;
using System.Threading.Tasks;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.Dialogs;

#endregion

namespace Lordatec.CloudDrive.Agent.Service.Home;

public sealed class UnlinkModel : DataModel
{
   public UnlinkModel(Func<string, Task<string>> unlink)
   {
      _unlink = unlink;
      StartChangeTracking();
   }

   /// <summary>
   /// Must be set before Unlink is called; UnlinkView assigns it in OnInitialized.
   /// </summary>
   public IShowDialogs ShowDialogs { private get; set; }

   private readonly Func<string, Task<string>> _unlink;

   public async Task Unlink(string redirectUri, Action<string> onUnlinked)
   {
      QuestionDialogResult defaultButton = QuestionDialogResult.Yes;
      const DialogSeverity severity = DialogSeverity.Warning;
      bool cancel = await ShowDialogs.AskYesNoAsync(Nls["Unlink account"],
                                                    Nls["If you unlink from the account, your images and data will no longer be backed up to the cloud."],
                                                    Nls["Cancel"],
                                                    Nls["Unlink"],
                                                    defaultButton,
                                                    severity);
      // The code treats a true answer, with Yes as the default button, as cancel and returns
      // without unlinking.
      if (cancel)
      {
         return;
      }

      Action<string> callOnUnlinked = onUnlinked;
      // The delegate receives the redirect URI and returns the URI passed to the callback, which
      // UnlinkView navigates to.
      string result = await _unlink(redirectUri);
      callOnUnlinked(result);
   }
}
