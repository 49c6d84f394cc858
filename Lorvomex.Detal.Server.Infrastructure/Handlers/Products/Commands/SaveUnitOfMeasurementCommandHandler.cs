/*
 * Saves the measurement settings of a unit of measure, identified by its dictionary element id.
 * Handle needs a signed-in user. It loads the existing UnitOfMeasure record or creates one for
 * that element, then copies the weight, volume, converter and decimals settings from the request.
 * The record is written with InsertOrUpdateAsync inside a repository scope that is committed on
 * success and rolled back on any exception.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Products.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Commands;

public class SaveUnitOfMeasurementCommandHandler : IRequestHandler<SaveUnitOfMeasurementCommand, IResult>
{
    private readonly DapperRepository dapperRepository;
    private readonly ICurrentAppUserService currentAppUserService;

    public SaveUnitOfMeasurementCommandHandler(DapperRepository dapperRepository, ICurrentAppUserService currentPrincipalService)
    {
        this.dapperRepository = dapperRepository;
        this.currentAppUserService = currentPrincipalService;
    }

    public async Task<IResult> Handle(SaveUnitOfMeasurementCommand request, CancellationToken cancellationToken)
    {
        var user = this.currentAppUserService.User();

        if (user == null)
        {
            return Result.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        // The existing record is read before the scope is opened, so this read is not part of the
        // transaction.
        var unitOfMeasurement = await this.dapperRepository.RetrieveAsync<UnitOfMeasure>("pos.UnitsOfMeasure_RetrieveByElementId", new List<SqlParameter>()
            .AddParameter("@ElementId", SqlDbType.Int, request.ElementId));
        // A new record gets CreatedBy and an existing one gets ModifiedBy, so only one audit field
        // is set on each save.
        if (unitOfMeasurement == null)
        {
            unitOfMeasurement = new UnitOfMeasure { ElementId = request.ElementId, CreatedBy = user?.Id };
        }
        else
        {
            unitOfMeasurement.ModifiedBy = user?.Id;
        }
        // Every setting is overwritten from the request, including with null or zero values; none
        // is kept from the stored record.
        unitOfMeasurement.IsWeight = request.IsWeight;
        unitOfMeasurement.IsVolumetric = request.IsVolumetric;
        unitOfMeasurement.Converter = request.Converter;
        unitOfMeasurement.VolumetricConverter = request.VolumetricConverter;
        unitOfMeasurement.DecimalsNumber = request.DecimalsNumber;

        var tran = await this.dapperRepository.BeginScope();
        try
        {
            await this.dapperRepository.InsertOrUpdateAsync(unitOfMeasurement);

            tran.Commit();
        }
        catch (Exception)
        {
            // Rollback runs before the rethrow, so the caller sees the original exception and the
            // write is not committed.
            tran.Rollback();
            throw;
        }
        finally
        {
            tran?.Dispose();
        }

        return Result.Success();
    }
}
