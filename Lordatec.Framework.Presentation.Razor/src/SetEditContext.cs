/*
 * Supplies a fixed EditContext for a model and fills it with validation messages from
 * IValidatableObject models, both the root and any nested models found through a ModelObserver. A
 * new context is built only when the Model reference changes. Change notifications revalidate the
 * affected object, and each validated object has its own ValidationMessageStore, so clearing one
 * object's messages leaves the others intact.
 */
using System.ComponentModel;
using Lordatec.Framework.Presentation.DataModels;

namespace Lordatec.Framework.Presentation.Razor;

public sealed class SetEditContext : ComponentBase, IDisposable
{
    [Parameter]
    [EditorRequired]
    public object Model { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// Keyed by reference, so two distinct models that compare equal still keep separate message
    /// stores.
    /// </summary>
    private readonly Dictionary<object, ValidationMessageStore> _messageStores = new(ReferenceEqualityComparer<object>.Instance);

    private EditContext _fixedEditContext;
    
    private ModelObserver _observer;

    protected override void OnParametersSet()
    {
        Check.State(Model != null, "SetEditContext requires a Model parameter");
        
        if (_fixedEditContext != null && Model == _fixedEditContext.Model)
        {
            // Nothing to change.
            return;
        }
        
        // Tear down the previous model's observer and forget its stores before building the new
        // context.
        _observer?.Dispose();
        _observer = null;
        _messageStores.Clear();

        _fixedEditContext = new EditContext(Model);
        _fixedEditContext.OnFieldChanged += OnFieldChanged;

        if (Model is INotifyPropertyChanged modelNotifyPropertyChanged)
        {
            _observer = new ModelObserver(modelNotifyPropertyChanged, OnModelChanged);

            // Every nested model reachable at this point is validated once up front, then the root
            // below.
            foreach (var nestedModel in _observer.GetAllNestedModels())
            {
                NotifyValidationMessages(nestedModel);
            }
        }

        NotifyValidationMessages(Model);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Using the context's hash code as the region sequence makes a replaced EditContext render
        // as new content, so descendants get a fresh fixed cascade instead of a Value change they
        // would not observe.
        builder.OpenRegion(_fixedEditContext.GetHashCode());
        builder.OpenComponent<CascadingValue<EditContext>>(0);
        builder.AddAttribute(1, "IsFixed", true);
        builder.AddAttribute(2, "Value", _fixedEditContext);
        builder.AddAttribute(3, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void OnModelChanged(object model, ModelChangeType type)
    {
        switch (type)
        {
            case ModelChangeType.NestedModelAdded:
            case ModelChangeType.PropertyChanged:
                NotifyValidationMessages(model);
                break;

            case ModelChangeType.NestedModelRemoved:
                // Clear and remove message store for model if model has been changed and no longer is part of nested model.
                if (_messageStores.TryGetValue(model, out var messageStore) && _observer.GetAllNestedModels().All(m => m != model))
                {
                    messageStore.Clear();
                    _messageStores.Remove(model);
                }

                break;
            
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// When an IEditModel reports the field unchanged, for example after the original value is
    /// typed back, the field is marked unmodified and listeners are told to refresh.
    /// </summary>
    private void OnFieldChanged(object sender, FieldChangedEventArgs e)
    {
        var field = e.FieldIdentifier;

        if (field.Model is IEditModel model && !model.IsPropertyChanged(field.FieldName))
        {
            _fixedEditContext.MarkAsUnmodified(in field);
            
            _fixedEditContext.NotifyValidationStateChanged();
        }
    }

    private void NotifyValidationMessages(object model)
    {
        if (model == _fixedEditContext.Model)
        {
            // For the root model only, change tracking wins: if it reports no changes while the
            // context still reports modifications, every field is reset.
            if (model is ITrackChanges trackChanges && !trackChanges.IsChanged && _fixedEditContext.IsModified())
            {
                _fixedEditContext.MarkAsUnmodified();
            }
        }
        
        try
        {
            // Something changed in the model or nested model.
            if (model is not IValidatableObject validatable)
                return;

            var results = validatable.Validate(new ValidationContext(validatable));

            var messageStore = GetMessageStore(model);
            // This model's old messages are removed before the new results are added, so corrected
            // errors disappear.
            messageStore.Clear();
        
            foreach (var result in results)
            {
                // A result naming two members adds its message to both fields; a result naming
                // none adds nothing.
                foreach (var memberName in result.MemberNames)
                {
                    var field = new FieldIdentifier(model, memberName);
                    messageStore.Add(in field, result.ErrorMessage);
                }
            }
        }
        finally
        {
            // Runs even for non-validatable models or when Validate throws, so the root reset
            // above is still announced.
            _fixedEditContext.NotifyValidationStateChanged();
        }
    }

    private ValidationMessageStore GetMessageStore(object model)
    {
        if (_messageStores.TryGetValue(model, out ValidationMessageStore messageStore))
        {
            return messageStore;
        }

        messageStore = new ValidationMessageStore(_fixedEditContext);
        _messageStores.Add(model, messageStore);
        return messageStore;
    }

    void IDisposable.Dispose()
    {
        if (_fixedEditContext != null)
        {
            _fixedEditContext.OnFieldChanged -= OnFieldChanged;
        }

        _observer?.Dispose();
        _observer = null;
    }
}
