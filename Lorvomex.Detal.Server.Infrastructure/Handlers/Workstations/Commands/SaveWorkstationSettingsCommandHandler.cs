/*
 * Saves a workstation's settings row and its per-method additional payment rows inside one
 * serializable repository scope, then refreshes the workstation cache. The handler checks the
 * current user and the workstation first. It then loads the stored settings row or starts a new
 * one, overwrites it through the first Map and upserts it. For each payment method in the command,
 * it finds the stored row by method id or creates one, fills it through the second Map and upserts
 * it. A cache failure is only logged, so a committed save still reports success.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Workstations.Commands;

public class SaveWorkstationSettingsCommandHandler(
    DapperRepository dapperRepository,
    ICurrentAppUserService currentPrincipalService,
    IWorkstationCache workstationSettingsCache,
    ILogger<SaveWorkstationSettingsCommandHandler> logger)
    : IRequestHandler<SaveWorkstationSettingsCommand, IResult>
{
    public async Task<IResult> Handle(SaveWorkstationSettingsCommand request, CancellationToken cancellationToken)
    {
        // Serializable isolation keeps the read-then-upsert steps below from interleaving with
        // another save of the same workstation. The early Fail returns exit without calling
        // Commit, leaving the scope to its using disposal.
        using var scope = await dapperRepository.BeginScope(IsolationLevel.Serializable);
        try
        {
            var user = currentPrincipalService.User();
            // A missing user gives UNAUTHORIZED and a missing workstation NOT_FOUND; nothing has
            // been written yet in either case.
            if (user is null)
                return Result.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);

            var workstation = await dapperRepository.RetrieveAsync<Workstation>(request.WorkstationId);
            if (workstation is null)
                return Result.Fail(ErrorCode.NOT_FOUND);

            // Workstation Settings
            var settings = await dapperRepository.RetrieveAsync<WorkstationSettings>(
                "pos.WorkstationSettings_RetrieveByWorkstationId",
                [
                    new SqlParameter("WorkstationId", SqlDbType.Int) { Value = request.WorkstationId }
                ]
            );

            // A new entity gets CreatedBy here, while a loaded row keeps its stored creator.
            settings ??= new WorkstationSettings
            {
                CreatedBy = user.Id
            };

            settings = Map(request, settings);
            // Map does not touch CreatedBy, so this only fills a loaded row whose creator is null.
            // ModifiedBy is always the current user.
            settings.CreatedBy ??= user.Id;
            settings.ModifiedBy = user.Id;

            await dapperRepository.InsertOrUpdateAsync(settings);

            // Workstation Additional Payment Settings
            var additionalPaymentSettings = await dapperRepository.RetrieveListAsync<WorkstationAdditionalPaymentMethodSettings>(
                "pos.WorkstationAdditionalPaymentMethodSettings_RetrieveByWorkstationId",
                [
                    new SqlParameter("WorkstationId", SqlDbType.Int) { Value = request.WorkstationId }
                ]
            );

            // Only methods listed in the command are written, and stored rows for other methods
            // are left as they are. For example, with command methods 2 and 5 and a stored row for
            // 2, the loop updates row 2 and inserts a new row for 5.
            foreach (var item in request.AdditionalPaymentSettings)
            {
                // Matching uses the list loaded once before the loop. A null method id in the
                // command matches nothing, and the .Value reads then throw, which rolls the whole
                // save back.
                var entity = additionalPaymentSettings.FirstOrDefault(x => x.AdditionalPaymentMethodId == item.AdditionalPaymentMethodId);

                entity ??= new WorkstationAdditionalPaymentMethodSettings
                {
                    AdditionalPaymentMethodId = item.AdditionalPaymentMethodId.Value,
                    CreatedBy = user.Id
                };

                entity = Map(item, entity);

                // These are set after Map because the payment Map copies neither key. This ties
                // new rows to this workstation and re-sets the keys on loaded ones.
                entity.AdditionalPaymentMethodId = item.AdditionalPaymentMethodId.Value;
                entity.WorkstationId = request.WorkstationId;
                entity.CreatedBy ??= user.Id;
                entity.ModifiedBy = user.Id;

                await dapperRepository.InsertOrUpdateAsync(entity);
            }

            // Commit happens only after the settings row and every payment row are written, so the
            // save is all-or-nothing.
            scope.Commit();
        }
        catch
        {
            // Any failure, including a repository error or a null method id, undoes all writes in
            // the scope and is rethrown unchanged.
            scope.Rollback();
            throw;
        }

        try
        {
            // The refresh runs after the commit and outside the scope, so it reads committed data.
            // If it throws, the saved settings stay saved and the handler still returns success.
            await workstationSettingsCache.RefreshSettings(request.WorkstationId);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to refresh settings cache for workstation {WorkstationId}", request.WorkstationId);
        }

        return Result.Success();
    }

    /// <summary>
    /// Copies the command onto the settings entity and returns the same instance. The receipt,
    /// invoice, cash and card sub-settings are read without null checks, so each must be present.
    /// When GiftCardsSettings is null, every gift card field becomes null, clearing any stored
    /// values.
    /// </summary>
    private static WorkstationSettings Map(SaveWorkstationSettingsCommand source, WorkstationSettings destination)
    {
        destination.WorkstationId = source.WorkstationId;

        destination.WarehouseId = source.WarehouseId;
        destination.SalePriceTypeId = source.SalePriceTypeId;

        destination.ReceiptDocumentTypeId = source.ReceiptDocumentSettings.DocumentTypeId;
        destination.ReceiptDocumentSerieId = source.ReceiptDocumentSettings.DocumentSerieId;
        destination.ReceiptDepartmentId = source.ReceiptDocumentSettings.DepartmentId;
        destination.ReceiptPaymentRegistryId = source.ReceiptDocumentSettings.PaymentRegistryId;
        destination.ReceiptPaymentFormId = source.ReceiptDocumentSettings.PaymentFormId;
        destination.ReceiptKindId = source.ReceiptDocumentSettings.KindId;
        destination.ReceiptCatalogId = source.ReceiptDocumentSettings.CatalogId;
        destination.ReceiptMarkerId = source.ReceiptDocumentSettings.MarkerId;

        destination.InvoiceDocumentTypeId = source.InvoiceDocumentSettings.DocumentTypeId;
        destination.InvoiceDocumentSerieId = source.InvoiceDocumentSettings.DocumentSerieId;
        destination.InvoiceDepartmentId = source.InvoiceDocumentSettings.DepartmentId;
        destination.InvoicePaymentRegistryId = source.InvoiceDocumentSettings.PaymentRegistryId;
        destination.InvoicePaymentFormId = source.InvoiceDocumentSettings.PaymentFormId;
        destination.InvoiceKindId = source.InvoiceDocumentSettings.KindId;
        destination.InvoiceCatalogId = source.InvoiceDocumentSettings.CatalogId;
        destination.InvoiceMarkerId = source.InvoiceDocumentSettings.MarkerId;

        destination.PaymentCashDocumentTypeId = source.CashPaymentSettings.PaymentDocumentTypeId;
        destination.PaymentCashDocumentSerieId = source.CashPaymentSettings.PaymentDocumentSerieId;
        destination.WithdrawalCashDocumentTypeId = source.CashPaymentSettings.WithdrawalDocumentTypeId;
        destination.WithdrawalCashDocumentSerieId = source.CashPaymentSettings.WithdrawalDocumentSerieId;
        destination.CashRegistryId = source.CashPaymentSettings.RegistryId;
        destination.CashPaymentFormId = source.CashPaymentSettings.PaymentFormId;

        destination.PaymentCardDocumentTypeId = source.CardPaymentSettings.PaymentDocumentTypeId;
        destination.PaymentCardDocumentSerieId = source.CardPaymentSettings.PaymentDocumentSerieId;
        destination.WithdrawalCardDocumentTypeId = source.CardPaymentSettings.WithdrawalDocumentTypeId;
        destination.WithdrawalCardDocumentSerieId = source.CardPaymentSettings.WithdrawalDocumentSerieId;
        destination.CardRegistryId = source.CardPaymentSettings.RegistryId;
        destination.CardPaymentFormId = source.CardPaymentSettings.PaymentFormId;

        destination.GiftCardRegistryId = source.GiftCardsSettings?.RegistryId;
        destination.GiftCardPaymentFormId = source.GiftCardsSettings?.PaymentFormId;
        destination.GiftCardPaymentDocumentTypeId = source.GiftCardsSettings?.PaymentDocumentTypeId;
        destination.GiftCardPaymentDocumentSerieId = source.GiftCardsSettings?.PaymentDocumentSerieId;
        destination.GiftCardWarehouseDocumentTypeId = source.GiftCardsSettings?.WarehouseDocumentTypeId;
        destination.GiftCardWarehouseDocumentSerieId = source.GiftCardsSettings?.WarehouseDocumentSerieId;
        destination.GiftCardWarehouseDocumentDepartmentId = source.GiftCardsSettings?.DepartmentId;

        destination.IssueWarehouseDocumentEnable = source.IssueWarehouseDocumentEnable;
        // Unlike the gift card block, a null standalone object leaves the stored standalone fields
        // unchanged instead of clearing them. Only the enable flag above is always copied.
        if (source.StandaloneWarehouseDocumentSettings is not null)
        {
            destination.StandaloneWarehouseDocumentTypeId = source.StandaloneWarehouseDocumentSettings.DocumentTypeId;
            destination.StandaloneWarehouseDocumentSerieId = source.StandaloneWarehouseDocumentSettings.DocumentSerieId;
            destination.StandaloneWarehouseDocumentDepartmentId = source.StandaloneWarehouseDocumentSettings.DepartmentId;
            destination.StandaloneWarehouseDocumentKindId = source.StandaloneWarehouseDocumentSettings.KindId;
            destination.StandaloneWarehouseDocumentCatalogId = source.StandaloneWarehouseDocumentSettings.CatalogId;
            destination.StandaloneWarehouseDocumentMarkerId = source.StandaloneWarehouseDocumentSettings.MarkerId;
        }

        return destination;
    }

    /// <summary>
    /// Copies the six document, registry and payment form values onto the payment row and returns
    /// it. Keys and audit fields are set by the caller after this call.
    /// </summary>
    private WorkstationAdditionalPaymentMethodSettings Map(SaveWorkstationSettingsCommand.PaymentMethodSettings source, WorkstationAdditionalPaymentMethodSettings destination)
    {
        destination.PaymentDocumentTypeId = source.PaymentDocumentTypeId;
        destination.PaymentDocumentSerieId = source.PaymentDocumentSerieId;
        destination.WithdrawalDocumentTypeId = source.WithdrawalDocumentTypeId;
        destination.WithdrawalDocumentSerieId = source.WithdrawalDocumentSerieId;

        destination.RegistryId = source.RegistryId;
        destination.PaymentFormId = source.PaymentFormId;

        return destination;
    }
}
