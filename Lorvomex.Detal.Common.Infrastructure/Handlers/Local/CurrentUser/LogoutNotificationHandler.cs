/*
 * Saves the user's category search mode and out-of-stock preference for the selected company at
 * logout. It sends one add-or-edit setting command per value through the mediator. It first
 * queries the company's settings and stops if no company is selected or that query fails, so
 * nothing is written in either case.
 */
using Lorvomex.Detal.Common.Application.Features.Settings.Commands;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.CurrentUser;

public class LogoutNotificationHandler : INotificationHandler<LogoutNotification>
{
    private readonly ICurrentCompanyService currentCompanyService;
    private readonly IMediator mediator;
    private readonly IUserSettings userSettings;

    public LogoutNotificationHandler(ICurrentCompanyService currentCompanyService, IUserSettings userSettings,
        IMediator mediator)
    {
        this.currentCompanyService = currentCompanyService;
        this.userSettings = userSettings;
        this.mediator = mediator;
    }

    public async Task Handle(LogoutNotification notification, CancellationToken cancellationToken)
    {
        if (currentCompanyService is not { CompanyId: not null }) return;
        var result = await mediator.Send(
            new RetrieveSettingsByCompanyQuery { CompanyId = currentCompanyService.CompanyId.Value });
        if (!result.IsSuccess) return;

        // Each command pairs a Code text with the matching well-known Guid. The enum is stored as
        // its int value, which the login handler casts back to the enum.
        var updateUserSetting = new AddEditSettingByCompanyIdAndGuidCommand
        {
            CompanyId = currentCompanyService.CompanyId,
            Code = "CATEGORY_SEARCH_MODE",
            Guid = WellKnown.ClientSetting.CATEGORY_SEARCH_MODE,
            ValueInt = (int)userSettings.CategorySearchMode
        };
        var updateOutOfStockProducts = new AddEditSettingByCompanyIdAndGuidCommand
        {
            CompanyId = currentCompanyService.CompanyId,
            Code = "OUT_OF_STOCK_PRODUCT",
            Guid = WellKnown.ClientSetting.OUT_OF_STOCK_PRODUCT,
            ValueBool = userSettings.OutOfStockProduct
        };

        // The two commands are sent one after the other and their results are ignored, so a
        // failure of the first does not stop the second.
        await mediator.Send(updateUserSetting);
        await mediator.Send(updateOutOfStockProducts);
    }
}
