/*
 * On login, loads the current company's stored settings through the mediator and copies the
 * category search mode and the out-of-stock flag into the in-memory user settings, which the
 * logout handler later writes back.
 */
namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.CurrentUser;

public class LoginNotificationHandler(
    ICurrentCompanyService currentCompanyService,
    IUserSettings userSettings,
    IMediator mediator)
    : INotificationHandler<LoginNotification>
{
    public async Task Handle(LoginNotification notification, CancellationToken cancellationToken)
    {
        // With no selected company, or after a failed query, the user settings keep their current
        // values.
        if (currentCompanyService?.CompanyId is null)
            return;

        var result = await mediator.Send(new RetrieveSettingsByCompanyQuery { CompanyId = currentCompanyService.CompanyId.Value });
        if (!result.IsSuccess)
            return;

        // Settings are matched by Guid. A missing setting or a null ValueInt falls back to the
        // enum's default value 0, and a missing out-of-stock setting falls back to false.
        userSettings.CategorySearchMode =
            (WellKnown.SearchMode?)result.Data.Settings
                ?.FirstOrDefault(x => x.Guid == WellKnown.ClientSetting.CATEGORY_SEARCH_MODE)?.ValueInt ??
            default;

        userSettings.OutOfStockProduct =
            result.Data.Settings?.FirstOrDefault(x => x.Guid == WellKnown.ClientSetting.OUT_OF_STOCK_PRODUCT)?.ValueBool ??
            false;
    }
}
