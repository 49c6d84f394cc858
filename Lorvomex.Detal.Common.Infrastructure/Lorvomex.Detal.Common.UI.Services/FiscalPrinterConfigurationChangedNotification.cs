/*
 * Empty MediatR notification, published after fiscal printer settings are saved.
 */
using MediatR;

namespace Lorvomex.Detal.Common.UI.Services
{
    public class FiscalPrinterConfigurationChangedNotification : INotification
    {

    }
}
