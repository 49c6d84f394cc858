/*
 * Requires six selections on standalone warehouse document settings: document type, series,
 * department, kind, catalog and marker.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations.Validators;

public class StandaloneWarehouseDocumentSettingsModelValidator : AbstractValidator<StandaloneWarehouseDocumentSettingsModel>
{
    public StandaloneWarehouseDocumentSettingsModelValidator()
    {
        // Each rule is registered on the object property, so its message is reported under that
        // name. The predicate ignores that value, though, and tests only the matching id on the
        // model. For example, a set DocumentType with a null DocumentTypeId still fails.
        RuleFor(s => s.DocumentType).Must((x, y) => x.DocumentTypeId is not null).WithMessage("Pole 'Typ dokumentu' jest wymagane");
        RuleFor(s => s.DocumentSerie).Must((x, y) => x.DocumentSerieId is not null).WithMessage("Pole 'Seria dokumentu' jest wymagane");
        RuleFor(s => s.Department).Must((x, y) => x.DepartmentId is not null).WithMessage("Pole 'Dział' jest wymagane");
        RuleFor(s => s.Kind).Must((x, y) => x.KindId is not null).WithMessage("Pole 'Rodzaj' jest wymagane");
        RuleFor(s => s.Catalog).Must((x, y) => x.CatalogId is not null).WithMessage("Pole 'Katalog' jest wymagane");
        RuleFor(s => s.Marker).Must((x, y) => x.MarkerId is not null).WithMessage("Pole 'Znacznik' jest wymagane");
    }
}
