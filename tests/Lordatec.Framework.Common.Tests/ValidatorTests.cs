/*
 * Checks Validator built with schema and attribute rules. Whole objects fail with each bad member
 * named, a single property can be validated alone, and IsOdd(true) accepts a double only when it
 * is an odd whole number.
 */
using Lordatec.Framework.Common.Validation;
using Lordatec.Framework.Common.Validation.Internal;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Common.Tests;

public class ValidatorTests
{
    public class BackupName
    {
        [IsRequired]
        [MaxLength(8)]
        public string? Name { get; set; }

        [IsBetween(0, 23)]
        public int Hour { get; set; }
    }

    public class Exposure
    {
        [IsOdd(true)]
        public double Steps { get; set; }
    }

    /// <summary>
    /// Both rule sets are passed in, and the configuration gets null as its first argument.
    /// </summary>
    private static IValidate NewValidator()
        => new Validator(new ValidationConfiguration(null, new IValidateRules[] { new MatchesSchemaValidator(), new ValidationAttributeValidator() }));

    [Fact]
    public void Attribute_rules_fail_on_bad_input_and_name_the_members()
    {
        var errors = new List<ValidationError>();

        // "far too long" is 12 characters, above MaxLength(8), and Hour 24 lies outside 0–23, so
        // both members fail.
        var valid = NewValidator().ValidateObject(new BackupName { Name = "far too long", Hour = 24 }, errors);

        Assert.False(valid);
        // Sorting the member names keeps the check independent of the order in which rules report.
        Assert.Equal(["Hour", "Name"], errors.SelectMany(e => e.MemberNames).Order());
        Assert.All(errors, e => Assert.IsAssignableFrom<ValidationAttribute>(e.FailedValidationRule));
    }

    [Fact]
    public void Good_input_passes_and_one_property_is_checked_alone()
    {
        var validator = NewValidator();
        var errors = new List<ValidationError>();

        Assert.True(validator.ValidateObject(new BackupName { Name = "Daily", Hour = 23 }, errors));
        Assert.Empty(errors);

        // Only Name is checked, so the out-of-range Hour 99 adds no error and exactly one error is
        // listed.
        Assert.False(validator.ValidateProperty(new BackupName { Name = null, Hour = 99 }, nameof(BackupName.Name), errors));
        Assert.Equal(["Name"], errors.Single().MemberNames);
    }

    [Fact]
    public void A_double_is_odd_only_as_an_odd_whole_number()
    {
        var validator = NewValidator();
        var errors = new List<ValidationError>();

        Assert.True(validator.ValidateObject(new Exposure { Steps = 3 }, errors));
        Assert.False(validator.ValidateObject(new Exposure { Steps = 4 }, errors));
        // 3.5 is not a whole number, so it fails even though 3 passes.
        Assert.False(validator.ValidateObject(new Exposure { Steps = 3.5 }, errors));
    }
}
