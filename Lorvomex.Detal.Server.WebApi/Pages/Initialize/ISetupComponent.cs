/*
 * A setup step handles a Next click asynchronously and reports the outcome as a bool.
 */
namespace Lorvomex.Detal.Server.WebApi.Pages.Initialize;

public interface ISetupComponent
{
    Task<bool> OnNextClick();
}
