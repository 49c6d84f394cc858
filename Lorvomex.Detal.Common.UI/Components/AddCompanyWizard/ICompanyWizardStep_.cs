/*
 * Contract for one add-company wizard step: it validates asynchronously, shares the wizard model
 * and reports a column count.
 */
namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard;

internal interface ICompanyWizardStep
{
    Task<bool> Validate();
    CompanyWizardModel WizardModel { get; set; }
    int Columns { get; }
}
