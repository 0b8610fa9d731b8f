/*
 * Extension methods that give any IEditModel commit, discard, change queries, a nested change
 * dictionary and validation messages. Each public method first passes the model through getImpl,
 * which fails unless it is non-null and implements IEditModelImpl. It then fetches the change
 * tracker, notifier or validator through a getter that fails when the component is null. Commit
 * and discard update the tracker before notifying, so listeners read the new state.
 */
using System.Diagnostics;
using System.Linq.Expressions;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Common.ObjectMapping;

namespace Lordatec.Framework.Presentation.DataModels
{
    [DebuggerStepThrough]
    public static class EditModelExtension
    {
        /// <summary>
        /// The tracker commits first and notification follows, so bound views see the committed
        /// values.
        /// </summary>
        public static void CommitChanges(this IEditModel editModel)
        {
            var implementation = getImpl(editModel);
            getTracker(implementation).CommitChanges();
            getNotifier(implementation).NotifyChanges();
        }

        /// <summary>
        /// The tracker reverts first, then the notifier publishes the restored values.
        /// </summary>
        public static void DiscardChanges(this IEditModel editModel)
        {
            var implementation = getImpl(editModel);
            getTracker(implementation).DiscardChanges();
            getNotifier(implementation).NotifyChanges();
        }

        public static IDataDictionary GetHierarchicChanges(this IEditModel editModel)
        {
            return GetHierarchicChangesIntern(getImpl(editModel));
        }

        /// <summary>
        /// Turns the property lambda into a path string with Property&lt;TModel&gt;.Path and defers
        /// to the string overload.
        /// </summary>
        public static bool IsPropertyChanged<TModel>(this TModel editModel, Expression<Func<TModel, object>> propertyExpression)
            where TModel : class, IEditModel
        {
            return editModel.IsPropertyChanged(Property<TModel>.Path(propertyExpression));
        }

        /// <summary>
        /// Compares names with ==, so the match is exact and case-sensitive; an empty change list
        /// yields false.
        /// </summary>
        public static bool IsPropertyChanged(this IEditModel editModel, string propertyName)
        {
            return getTracker(getImpl(editModel)).GetChanges().Any(pc => pc.Name == propertyName);
        }

        public static PropertyChange[] GetChanges(this IEditModel editModel)
        {
            return getTracker(getImpl(editModel)).GetChanges();
        }

        public static IEnumerable<ValidationError> GetValidationErrors(this IEditModel editModel, bool recursive = true)
        {
            return getValidator(getImpl(editModel)).GetValidationErrors(recursive);
        }

        /// <summary>
        /// Uses only this model's own errors (recursive false), each paired with its member names.
        /// </summary>
        public static IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> GetValidationResults(this IEditModel editModel, ITranslate translator)
        {
            return editModel.GetValidationErrors(recursive: false)
                            .Select(error => new System.ComponentModel.DataAnnotations.ValidationResult(getTranslatedMessage(error, translator), error.MemberNames));
        }

        /// <summary>
        /// A pre-translated message wins; the translator is used only when it is null or empty.
        /// </summary>
        private static string getTranslatedMessage(ValidationError error, ITranslate translator)
        {
            if (!string.IsNullOrEmpty(error.TranslatedErrorMessage))
                return error.TranslatedErrorMessage;

            return translator.Translate(error);
        }

        /// <summary>
        /// Searches nested models too, but returns only the first error's message, or null when
        /// there are none.
        /// </summary>
        public static string? GetErrorMessage(this IEditModel editModel, ITranslate translator)
        {
            var firstError = editModel.GetValidationErrors(recursive: true).FirstOrDefault();
            return firstError != null ? getTranslatedMessage(firstError, translator) : null;
        }

        /// <summary>
        /// Builds name-to-value entries. Example: Age changed, Name unchanged, nested Address with
        /// a changed Street gives {Age: data, Address: {Street: data}}.
        /// </summary>
        private static IDataDictionary GetHierarchicChangesIntern(IEditModelImpl editModel)
        {
            var properties = editModel.GetChangeTracker().State.TrackedProperties
                                      .Where(p => p.HasChanged() || p.CurrentValue is IEditModelImpl);

            var result = new DataDictionary();

            foreach (var property in properties)
            {
                var value = property.CurrentValue;

                // A changed nested model recurses; a replaced but unchanged nested model falls
                // through and is stored converted; an unchanged, unreplaced one is left out.
                if (value is IEditModelImpl nestedEditModel && nestedEditModel.IsChanged)
                    result.Add(property.Name, GetHierarchicChangesIntern(nestedEditModel));
                else if (property.HasChanged())
                    result.Add(property.Name, value.ConvertTo<IData>());
            }
            return result;
        }


        /// <summary>
        /// Every public method goes through this, so both null and foreign IEditModel types fail
        /// here.
        /// </summary>
        private static IEditModelImpl getImpl(IEditModel editModel)
        {
            Check.ArgumentNotNull(editModel, nameof(editModel));
            var implementation = editModel as IEditModelImpl;
            Check.Argument(implementation != null, "editModel must implement {0}", nameof(IEditModelImpl));
            return implementation!;
        }

        /// <summary>
        /// Each component getter fails with its own message when the model returns null.
        /// </summary>
        private static ChangeNotifier getNotifier(IEditModelImpl editModel)
        {
            var notifier = editModel.GetChangeNotifier();
            Check.Argument(notifier != null, "editModel.GetChangeNotifier() returned null");
            return notifier!;
        }

        private static ChangeTracker getTracker(IEditModelImpl editModel)
        {
            var tracker = editModel.GetChangeTracker();
            Check.Argument(tracker != null, "editModel.GetChangeTracker() returned null");
            return tracker!;
        }

        private static ChangeValidator getValidator(IEditModelImpl editModel)
        {
            var validator = editModel.GetChangeValidator();
            Check.Argument(validator != null, "editModel.GetChangeValidator() returned null");
            return validator!;
        }
    }
}
