/*
 * Edits the backup name, combining the attribute rules (required, at most 64 characters) with
 * checks of its own. ValidateName runs on every assignment and stores any extra error in _error.
 * Intercept then adds that error to the standard validation results under Name. These checks
 * compare the trimmed name without regard to case.
 */
using Lordatec.Framework.Common.Validation;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration;

public sealed class EditBackupNameModel : EditModel, ConfigureBackupModel.IPage, ConfigureBackupModel.INormalizable,
                                          IInterceptValidation
{
   private readonly string _initialName;

   private readonly IValidateBackupName _validator;

   private string _name;

   private ErrorDescription? _error;


   public EditBackupNameModel(string? initialName, IValidateBackupName validator)
   {
      _initialName = initialName ?? string.Empty;
      _name = _initialName;

      _validator = validator;

      StartChangeTracking();
   }


   [IsRequired]
   [MaxLength(64)]
   public string Name
   {
      get => _name;
      set
      {
         _name = value;
         ValidateName();
         NotifyChanges();
      }
   }


   void ConfigureBackupModel.INormalizable.NormalizeData()
   {
      // Trimming writes the field directly, so it neither re-validates nor raises a change
      // notification.
      _name = _name.Trim();
   }


   private void ValidateName()
   {
      _error = null;

      // The custom checks are skipped while attribute errors exist, so an empty or overlong name
      // gets only those errors.
      if (GetValidationErrors().Any(e => e.MemberNames.Contains(nameof(Name))))
         return;

      var trimmedName = _name.Trim();
      // Keeping the initial name is not treated as a duplicate; for example, with initial "Docs",
      // the entry " docs " trims to "docs", matches, and skips the uniqueness check.
      if (AreEqualBackupNames(trimmedName, _initialName))
         return;

      if (!_validator.IsUniqueBackupName(trimmedName))
      {
         _error = new ErrorDescription(GetType().Name, MarkForNls.Nls["Name already used for another backup"]);
         return;
      }

      if (string.Equals(trimmedName, "VistaSoft", StringComparison.InvariantCultureIgnoreCase))
         _error = new ErrorDescription(GetType().Name, MarkForNls.Nls["Name must not be 'VistaSoft'"]);
   }


   public static bool AreEqualBackupNames(string name1, string name2)
   {
      return string.Equals(name1, name2, StringComparison.InvariantCultureIgnoreCase);
   }


   void IInterceptValidation.Intercept(ValidationInvocation invocation)
   {
      // Standard validation runs first, then the stored custom error is appended for Name.
      invocation.Proceed();

      if (_error is not null)
         invocation.Errors.Add(new ValidationError(_error, [nameof(Name)]));
   }


   public interface IValidateBackupName
   {
      bool IsUniqueBackupName(string backupName);
   }
}
