using System.Globalization;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.PasswordEval;

/// <summary>
/// A password field that shows, below the text typed, how strong the password is (zxcvbn score 0
/// to 4, as a bar and a word).
/// </summary>
public class PasswordEvalField : PasswordField
{
  private ITranslateString? _nls;

  private ITranslateString Nls => _nls ??= (ITranslateString)TranslatorRegistry.Creator.Invoke(GetType());

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    base.BuildRenderTree(builder);

    // Nothing typed, nothing to rate.
    if (string.IsNullOrEmpty(CurrentValue))
      return;

    var score = Zxcvbn.Zxcvbn.MatchPassword(CurrentValue).Score;
    builder.OpenComponent<LinearProgress>(15);
    builder.AddComponentParameter(16, "Progress", (score + 1) / 5d);
    builder.AddComponentParameter(17, "Label", StrengthText(score));
    builder.AddComponentParameter(18, "class", "dd-password-strength dd-password-strength-" + score.ToString(CultureInfo.InvariantCulture));
    builder.CloseComponent();
  }

  private string StrengthText(int score) => score switch
  {
    0 => Nls["Very weak password"],
    1 => Nls["Weak password"],
    2 => Nls["Fair password"],
    3 => Nls["Strong password"],
    _ => Nls["Very strong password"]
  };
}
