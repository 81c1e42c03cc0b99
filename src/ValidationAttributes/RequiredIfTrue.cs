/*
 * Validation attribute that makes a string property required only while a named bool property on
 * the same object is true.
 */
using System.ComponentModel.DataAnnotations;

namespace ObtaTro.ValidationAttributes;

public sealed class RequiredIfTrue : ValidationAttribute
{
    public readonly string PropertyName;

    public RequiredIfTrue(string propertyName)
    {
        PropertyName = propertyName;
    }

    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        var propertyInstance = validationContext.ObjectInstance;
        var type = propertyInstance.GetType();
        // GetProperty returns null for an unknown name, so PropertyName must match a public
        // property of the validated object.
        var propertyValue = type.GetProperty(PropertyName).GetValue(propertyInstance);
        // Fails only when the named property is a bool with value true and the value is null or an
        // empty string. Example: with the flag true, "" fails. With the flag false, or with a
        // non-string value, validation passes.
        if (propertyValue != null && propertyValue is bool && value is null or string
            && (bool)propertyValue && string.IsNullOrEmpty((string)value))
        {
            return new ValidationResult("Das Feld darf nicht leer sein");
        }

        return ValidationResult.Success;
    }
}
