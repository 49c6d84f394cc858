/*
 * Immutable result that pairs the selected correction reason view model with the chosen refund
 * type.
 */
using MudBlazor;
using Lorvomex.Detal.Common.UI.ViewModels;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public sealed record FullReturnDialogResult(CorrectionReasonsViewModel Reason, RefundType RefundType);
