/*
 * Tests change tracking and validation of EditModel with a small model that has a required Name of
 * at most 8 characters and an optional child. The static constructor sets the validator once for
 * the whole class. Each model starts tracking after its fields are set, so those values are what
 * discarding returns to. A subscribed child passes its changes and errors on to its parent.
 */
using Lordatec.Framework.Common.Validation;
using Lordatec.Framework.Common.Validation.Internal;
using Lordatec.Framework.Presentation.DataModels;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Presentation.Tests;

public class EditModelTests
{
  static EditModelTests()
  {
    // The validator the service registers (UI/ServiceCollectionExtensions.RegisterValidation).
    EditModel.Validator = new Validator(new ValidationConfiguration(null, [new ValidationAttributeValidator()]));
  }

  private sealed class NameModel : EditModel
  {
    private string _name;

    /// <summary>
    /// StartChangeTracking comes last, so the values set in the constructor become the baseline
    /// that DiscardChanges restores.
    /// </summary>
    public NameModel(string name, NameModel? child = null)
    {
      _name = name;
      Child = child;
      if (child != null)
        SubscribeChanged(child);
      StartChangeTracking();
    }

    [IsRequired]
    [MaxLength(8)]
    public string Name
    {
      get => _name;
      set
      {
        _name = value;
        // NotifyChanges records the change and raises PropertyChanged; the test's listener sees
        // "Name".
        NotifyChanges();
      }
    }

    public NameModel? Child { get; }
  }

  [Fact]
  public void Tracks_a_change_and_commits_or_discards_it()
  {
    var model = new NameModel("old");
    var changedProperties = new List<string?>();
    model.PropertyChanged += (_, e) => changedProperties.Add(e.PropertyName);

    model.Name = "new";

    Assert.True(model.IsChanged);
    Assert.True(model.IsPropertyChanged(m => m.Name));
    var change = Assert.Single(model.GetChanges());
    // The change carries the property name, the tracked baseline value and the current value.
    Assert.Equal(("Name", "old", "new"), (change.Name, change.OldValue, change.NewValue));
    Assert.Contains("Name", changedProperties);

    // Discarding restores the value from when tracking started.
    model.DiscardChanges();
    Assert.Equal("old", model.Name);
    Assert.False(model.IsChanged);

    model.Name = "kept";
    // Committing makes "kept" the new baseline, so no changes are left to report.
    model.CommitChanges();
    Assert.Equal("kept", model.Name);
    Assert.False(model.IsChanged);
    Assert.Empty(model.GetChanges());
  }

  [Fact]
  public void Reports_the_validation_errors_of_its_properties()
  {
    // An empty name breaks only IsRequired, so exactly one error is reported for Name.
    var model = new NameModel("");

    var error = Assert.Single(model.GetValidationErrors());
    Assert.Equal(["Name"], error.MemberNames);
    Assert.False(model.IsValid);

    // "too long a name" has 15 characters, more than MaxLength(8) allows.
    model.Name = "too long a name";
    Assert.Equal(["Name"], Assert.Single(model.GetValidationErrors()).MemberNames);

    model.Name = "valid";
    Assert.Empty(model.GetValidationErrors());
    Assert.True(model.IsValid);
  }

  [Fact]
  public void A_subscribed_model_adds_its_changes_and_errors_to_the_parent()
  {
    var child = new NameModel("child");
    var parent = new NameModel("parent", child);

    // Clearing the child's name both changes the child and makes it invalid, and through the
    // subscription the parent reports both.
    child.Name = "";

    Assert.True(parent.IsChanged);
    Assert.False(parent.IsValid);
    Assert.Single(parent.GetValidationErrors());
    // Only the model's own errors go to the DataAnnotations results.
    Assert.Empty(parent.GetValidationResults(Common.NativeLanguageSupport.Tr<NameModel>.Nls));

    // Discarding on the parent also reverts the subscribed child.
    parent.DiscardChanges();
    Assert.Equal("child", child.Name);
    Assert.False(parent.IsChanged);
  }
}
