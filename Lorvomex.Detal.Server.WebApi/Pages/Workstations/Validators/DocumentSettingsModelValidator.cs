/*
 * Checks a DocumentSettingsModel by requiring eight id values to be non-null. Each rule is keyed
 * to an object property but tests the matching id, so a failure is reported under that property's
 * name.
 */
using FluentValidation;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations.Validators
{
    public class DocumentSettingsModelValidator : AbstractValidator<DocumentSettingsModel>
    {
        /// <summary>
        /// The rules do not depend on one another, so a model with every id null yields eight
        /// errors.
        /// </summary>
        public DocumentSettingsModelValidator()
        {

            // The lambda ignores y, the Department value, and tests DepartmentId on the whole
            // model x. A filled Department with a null id still fails.
            RuleFor(s => s.Department).Must((x, y) =>
            {
                return x.DepartmentId != null;
            }).WithMessage("Pole 'Dział' jest wymagane");

            RuleFor(s => s.PaymentRegistry).Must((x, y) =>
            {
                return x.PaymentRegistryId != null;
            }).WithMessage("Pole 'Rejestr pieniężny' jest wymagane");

            RuleFor(s => s.PaymentForm).Must((x, y) =>
            {
                return x.PaymentFormId != null;
            }).WithMessage("Pole 'Forma płatności' jest wymagane");

            RuleFor(s => s.DocumentType).Must((x, y) =>
            {
                return x.DocumentTypeId != null;
            }).WithMessage("Pole 'Typ dokumentu' jest wymagane");

            RuleFor(s => s.DocumentSerie).Must((x, y) =>
            {
                return x.DocumentSerieId != null;
            }).WithMessage("Pole 'Seria dokumentu' jest wymagane");

            RuleFor(s => s.Catalog).Must((x, y) =>
            {
                return x.CatalogId != null;
            }).WithMessage("Pole 'Katalog' jest wymagane");

            RuleFor(s => s.Kind).Must((x, y) =>
            {
                return x.KindId != null;
            }).WithMessage("Pole 'Rodzaj' jest wymagane");

            // Like the rules above, this checks only MarkerId against null.
            RuleFor(s => s.Marker).Must((x, y) =>
            {
                return x.MarkerId != null;
            }).WithMessage("Pole 'Znacznik' jest wymagane");
        }
    }
}
