/*
 * Adds a FluentValidation check that a string parses as a URI, plus a ValidUrl extension so rule
 * chains can attach it and then set their own message with WithMessage.
 */
using FluentValidation;
using FluentValidation.Validators;
using System;

namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard
{
    public class UrlValidator<T> : PropertyValidator<T, string>, INotEmptyValidator
    {
        public override string Name => "UrlPortValidator";

        /// <summary>
        /// A null or unparseable string gives false, and the parsed Uri is discarded.
        /// </summary>
        public override bool IsValid(ValidationContext<T> context, string value)
        {
            return Uri.TryCreate(value, new UriCreationOptions(), out _);
        }

        protected override string GetDefaultMessageTemplate(string errorCode)
            => base.Localized(errorCode, Name);

    }

    public static class ValidatorExt
    {
        public static IRuleBuilderOptions<T, string> ValidUrl<T>(
              this IRuleBuilder<T, string> ruleBuilder)
                    => ruleBuilder.SetValidator(new UrlValidator<T>());
    }
}
