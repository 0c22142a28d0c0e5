/*
 * Two validation attributes for request properties; each failure is tied to the validated member's
 * name.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace Com.Brimedor.Infrastructure.Helpers;

/// <summary>
/// A string, or each string of a list, must be the name of a member of the enum.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class EnumValuesValidationAttribute(Type enumType) : ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        // A string is matched as one value, not a list of characters, so its case comes before the
        // list case; null passes as no value, and any other object is read through ToString.
        var values = value switch
        {
            null => [],
            string text => [text],
            IEnumerable list => list.Cast<object>().Select(v => v?.ToString()),
            _ => [value.ToString()]
        };
        // Names match exactly, so "fr" fails for FR, and so does a numeric string such as "1".
        var wrong = values.FirstOrDefault(v => v == null || !Enum.GetNames(enumType).Contains(v));
        // FirstOrDefault gives null both when all values match and when the failing value is
        // itself null, so nulls are tested again here.
        if (wrong == null && values.All(v => v != null)) return ValidationResult.Success;

        return new ValidationResult(ErrorMessage ?? $"'{wrong}' is not a {enumType.Name}: {string.Join(", ", Enum.GetNames(enumType))}",
            [validationContext.MemberName]);
    }
}

/// <summary>
/// Exactly one of the two named properties must be given.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ExclusivePropertyAttribute(string firstProperty, string secondProperty) : ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        // A property counts as given when its value's ToString is not empty; an unknown property
        // name counts as not given, and giving both or neither fails.
        var given = new[] { firstProperty, secondProperty }
            .Count(name => !string.IsNullOrEmpty(validationContext.ObjectType.GetProperty(name)?.GetValue(validationContext.ObjectInstance)?.ToString()));

        return given == 1
            ? ValidationResult.Success
            : new ValidationResult(ErrorMessage ?? $"Give exactly one of {firstProperty} and {secondProperty}.", [validationContext.MemberName]);
    }
}
