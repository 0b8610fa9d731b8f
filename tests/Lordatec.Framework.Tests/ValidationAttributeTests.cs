using Lordatec.Framework.Validation;

namespace Lordatec.Framework.Tests;

public class ValidationAttributeTests
{
    private static ValidationError? Validate(ValidationAttribute rule, object? value)
        => rule.ValidateRuleInContext(value, new Dictionary<object, object>(), "Name");

    [Fact]
    public void Failing_rule_names_the_rule_and_the_member()
    {
        var rule = new MaxLengthAttribute(5);

        var error = Validate(rule, "too long");

        Assert.NotNull(error);
        Assert.Same(rule, error.FailedValidationRule);
        Assert.Equal(["Name"], error.MemberNames);
        Assert.Null(Validate(rule, "short"));
    }
}
