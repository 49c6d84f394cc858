/*
 * Empty MediatR notification published after the label printer DPI setting saves successfully.
 */
using MediatR;

namespace Lorvomex.Detal.Common.Infrastructure.Services;

public class LabelPrinterConfigurationChangedNotification : INotification
{
}
