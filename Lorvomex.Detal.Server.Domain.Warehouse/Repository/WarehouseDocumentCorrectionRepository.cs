/*
 * Loads a warehouse document, its positions and each position's deliveries for a correction, and
 * writes correction data through SQL Server stored procedures that take named parameters. Every
 * call goes through one injected DapperRepository, and the class keeps no other state between
 * calls. The read path makes up to four procedure calls and joins their results in memory. The
 * write methods each make one call, and their results feed later ones. A new header id from
 * InsertCorrectionHeaderAsync becomes the @super of each position, and GenerateDocumentNumberAsync
 * returns the code, series number and period that the header requests carry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Domain.Warehouse.Utility;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

/// <summary>
/// Maps request records onto fixed stored procedure parameter lists. Constant values are passed
/// through as written. Values of optional request fields become DBNull where the code uses `??
/// (object)DBNull.Value`, and empty strings where it uses `?? string.Empty`.
/// </summary>
public class WarehouseDocumentCorrectionRepository : IWarehouseDocumentCorrectionRepository
{
    /// <summary>
    /// The only dependency; every method sends its database call through it.
    /// </summary>
    private readonly DapperRepository dapperRepository;

    /// <summary>
    /// Stores the injected repository without checking it, so a null argument only fails on the
    /// first method call.
    /// </summary>
    public WarehouseDocumentCorrectionRepository(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    /// <summary>
    /// Builds the correction view in four steps. It turns idDk into a warehouse document id, loads
    /// the header, then the positions, then all deliveries of the document. It returns a new header
    /// record with the positions, and their deliveries, attached.
    /// </summary>
    public async Task<WarehouseDocumentForCorrectionDto> RetrieveWarehouseDocumentByIdDkAsync(int idDk)
    {
        // AddParameter returns the list, so the parameter list is built and passed in one
        // expression; only @idDk is sent to the first procedure.
        var parameters = new List<SqlParameter>().AddParameter("@idDk", SqlDbType.Int, idDk);
        // The id returned here is the key for the three later calls; idDk itself is not used
        // again.
        var warehouseDocumentId = await this.dapperRepository.ExecuteProcedureAsync<int>(
            "[pos].[RetrieveWarehouseDocumentId]",
            parameters);

        // A null header stops the method with InvalidOperationException, whose message includes
        // the resolved id, and neither the positions nor the deliveries are queried.
        var warehouseDocumentDto = await this.dapperRepository.ExecuteProcedureAsync<WarehouseDocumentForCorrectionDto>(
            "[pos].[RetrieveWarehouseDocumentForCorrection]",
            new List<SqlParameter>().AddParameter("@warehouseDocumentId", SqlDbType.Int, warehouseDocumentId))
            ?? throw new InvalidOperationException($"Nie odnaleziono dokumentu magazynowego o ID {warehouseDocumentId}");

        // Positions are fetched separately from the header, so the header DTO has no positions
        // until the `with` expressions below attach them.
        var warehouseDocumentPositionsDto = await this.dapperRepository.RetrieveListAsync<WarehouseDocumentPositionForCorrectionDto>(
            "[pos].[RetrieveWarehouseDocumentPositionsForCorrection]",
            new List<SqlParameter>().AddParameter("@warehouseDocumentId", SqlDbType.Int, warehouseDocumentId));
        // With zero positions the method returns early and skips the deliveries query. Positions
        // is set to an empty array rather than left unset, so callers can enumerate it without a
        // null check.
        if (warehouseDocumentPositionsDto.Count == 0)
        {
            return warehouseDocumentDto with
            {
                Positions = Array.Empty<WarehouseDocumentPositionForCorrectionDto>()
            };
        }

        // One query fetches the deliveries for the whole document rather than one per position,
        // and they are matched to positions below by WarehouseDocumentPositionId.
        var warehouseDocumentPositionDeliveriesDto = await this.dapperRepository
            .RetrieveListAsync<WarehouseDocumentPositionDeliveryForCorrectionDto>(
                "[pos].[RetrieveWarehouseDocumentPositionDeliveriesForCorrection]",
                new List<SqlParameter>().AddParameter("@warehouseDocumentId", SqlDbType.Int, warehouseDocumentId));

        // Groups deliveries by position id. For example, deliveries for positions 7, 7 and 9 give
        // {7: [first, second], 9: [third]}, and within each list the order follows the procedure's
        // result order.
        var warehouseDocumentPositionDeliveriesByPositionId = new Dictionary<int, List<WarehouseDocumentPositionDeliveryForCorrectionDto>>();
        foreach (var warehouseDocumentPositionDelivery in warehouseDocumentPositionDeliveriesDto)
        {
            // The first delivery for a position creates its list and stores it under that id
            // before the Add below, so later deliveries with the same id append to the same list.
            if (!warehouseDocumentPositionDeliveriesByPositionId.TryGetValue(
                    warehouseDocumentPositionDelivery.WarehouseDocumentPositionId,
                    out var warehouseDocumentPositionDeliveries))
            {
                warehouseDocumentPositionDeliveries = new List<WarehouseDocumentPositionDeliveryForCorrectionDto>();
                warehouseDocumentPositionDeliveriesByPositionId[warehouseDocumentPositionDelivery.WarehouseDocumentPositionId] = warehouseDocumentPositionDeliveries;
            }

            // Runs for every delivery, whether its list was just created or already existed.
            warehouseDocumentPositionDeliveries.Add(warehouseDocumentPositionDelivery);
        }

        // Each position record is copied with Deliveries set. A position with no matching delivery
        // gets its own new empty list, so Deliveries is never null here. A delivery whose position
        // id matches no position is not attached anywhere.
        var warehouseDocumentPositions = warehouseDocumentPositionsDto
            .Select(warehouseDocumentPosition => warehouseDocumentPosition with
            {
                Deliveries = warehouseDocumentPositionDeliveriesByPositionId.TryGetValue(warehouseDocumentPosition.Id, out var deliveries)
                    ? deliveries
                    : new List<WarehouseDocumentPositionDeliveryForCorrectionDto>()
            })
            .ToList();

        // Returns a copy of the header record with Positions filled; the `with` expression creates
        // a new record, so the DTO from the procedure is left as it was.
        return warehouseDocumentDto with
        {
            Positions = warehouseDocumentPositions
        };
    }

    /// <summary>
    /// Asks the numbering procedure for a document code and series number. It returns both,
    /// together with the period computed here, so later header requests can use the same period the
    /// procedure was given.
    /// </summary>
    public async Task<GeneratedDocumentNumber> GenerateDocumentNumberAsync(GenerateDocumentNumberRequest request)
    {
        // The period comes from NumerationHelper using the numeration type, document date and
        // buffer flag. It is passed to the procedure as @nOkres and also returned unchanged.
        var period = NumerationHelper.GetCurrentPeriod(
            request.NumerationType,
            request.DocumentDate,
            request.IsBuffer);
        // Output-only parameter up to 40 characters; this same object is read after the call to
        // get the generated code.
        var documentCodeOut = new SqlParameter("@tNumerDk", SqlDbType.VarChar, 40)
        {
            Direction = ParameterDirection.Output
        };
        // InputOutput starting at 0; the procedure's value is read back from this object after the
        // call.
        var documentSerieNumber = new SqlParameter("@nSeriaNr", SqlDbType.Int)
        {
            Direction = ParameterDirection.InputOutput,
            Value = 0
        };
        // The date is sent split into day, month and year. @nSeriaDzial is the warehouse id only
        // when the series is per department, and otherwise 0. @tKodKh and @tWalutaDk are sent as
        // empty strings, @nRecId as DBNull, and @nBaseId as a constant.
        await this.dapperRepository.ExecuteProcedureAsync(
            "[HM].[hm_GenerujNumer]",
            new List<SqlParameter>
            {
                documentCodeOut,
                documentSerieNumber,
                new SqlParameter("@strSzablon", SqlDbType.VarChar, 100)
                {
                    Value = request.NumberTemplate
                },
                new SqlParameter("@nDay", SqlDbType.TinyInt)
                {
                    Value = request.DocumentDate.Day
                },
                new SqlParameter("@nMonth", SqlDbType.TinyInt)
                {
                    Value = request.DocumentDate.Month
                },
                new SqlParameter("@nYear", SqlDbType.SmallInt)
                {
                    Value = request.DocumentDate.Year
                },
                new SqlParameter("@tUser", SqlDbType.VarChar, 40)
                {
                    Value = request.UserName
                },
                new SqlParameter("@tKodKh", SqlDbType.VarChar, 40)
                {
                    Value = string.Empty
                },
                new SqlParameter("@sKontoFK", SqlDbType.VarChar, 24)
                {
                    Value = request.AccountingPattern
                },
                new SqlParameter("@tKodDzial", SqlDbType.VarChar, 40)
                {
                    Value = request.WarehouseCode
                },
                new SqlParameter("@seria", SqlDbType.VarChar, 5)
                {
                    Value = request.SeriesCode
                },
                new SqlParameter("@nSeriaDzial", SqlDbType.Int)
                {
                    Value = request.SerieIsDepartment ? request.WarehouseId : 0
                },
                new SqlParameter("@nOkres", SqlDbType.SmallInt)
                {
                    Value = period
                },
                new SqlParameter("@nBaseId", SqlDbType.Int)
                {
                    Value = 33
                },
                new SqlParameter("@nRecId", SqlDbType.Int)
                {
                    Value = DBNull.Value
                },
                new SqlParameter("@nBufor", SqlDbType.SmallInt)
                {
                    Value = request.IsBuffer
                },
                new SqlParameter("@tWalutaDk", SqlDbType.VarChar, 3)
                {
                    Value = string.Empty
                }
            });

        // A code that is not a string, such as DBNull, becomes an empty string, and a series
        // number that is not an int becomes 0. The method therefore does not throw when the
        // procedure leaves the outputs unset.
        return new GeneratedDocumentNumber(
            (documentCodeOut.Value as string) ?? string.Empty,
            documentSerieNumber.Value is int serieNumber ? serieNumber : 0,
            period);
    }

    public async Task<int> InsertCorrectionHeaderAsync(CreateCorrectionHeaderRequest request)
    {
        // InputOutput starting at 0; after the call it holds the id that the method returns.
        var headerId = new SqlParameter("@id", SqlDbType.Int)
        {
            Direction = ParameterDirection.InputOutput,
            Value = 0
        };

        // @nazwa uses the correction type's name, then the source type's name, then an empty
        // string, and @schemat likewise takes the first non-null pattern. @termin is the document
        // date plus SettlementTerm days, so a term of 14 gives a due date 14 days later.
        // @iddokkoryg is the warehouse document being corrected, and @seriadzial is the inventory
        // id only for per-department series.
        await this.dapperRepository.ExecuteProcedureAsync(
            "[HM].[stdhm_insert_mg]",
            new List<SqlParameter>
            {
                headerId,
                new SqlParameter("@flag", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@aktywny", SqlDbType.SmallInt) { Value = 1 },
                new SqlParameter("@subtyp", SqlDbType.SmallInt) { Value = (short)88 },
                new SqlParameter("@typ", SqlDbType.SmallInt) { Value = 201 },
                new SqlParameter("@znacznik", SqlDbType.SmallInt) { Value = request.Marker },
                new SqlParameter("@rodzaj", SqlDbType.Int) { Value = request.KindId },
                new SqlParameter("@katalog", SqlDbType.Int) { Value = request.CatalogId },
                new SqlParameter("@info", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@wystawil", SqlDbType.Int) { Value = request.UserId },
                new SqlParameter("@kod", SqlDbType.VarChar, 41) { Value = request.DocumentCode },
                new SqlParameter("@seria", SqlDbType.VarChar, 6) { Value = request.CorrectionDocumentSerie.Code },
                new SqlParameter("@serianr", SqlDbType.Int) { Value = request.SerieNumber },
                new SqlParameter("@okres", SqlDbType.SmallInt) { Value = request.Period },
                new SqlParameter("@seriadzial", SqlDbType.Int) { Value = request.SerieIsDepartment ? request.InventoryId : 0 },
                new SqlParameter("@nazwa", SqlDbType.VarChar, 41) { Value = request.CorrectionDocumentType.Name ?? request.SourceDocumentType.Name ?? string.Empty },
                new SqlParameter("@data", SqlDbType.DateTime) { Value = request.DocumentDate },
                new SqlParameter("@datasp", SqlDbType.DateTime) { Value = request.DocumentDate },
                new SqlParameter("@opis", SqlDbType.VarChar, 81) { Value = string.Empty },
                new SqlParameter("@khid", SqlDbType.Int) { Value = request.ContractorId ?? (object)DBNull.Value },
                new SqlParameter("@khadid", SqlDbType.Int) { Value = request.ContractorAddressId ?? (object)DBNull.Value },
                new SqlParameter("@khdzial", SqlDbType.Int) { Value = request.ContractorDepartmentId ?? (object)DBNull.Value },
                new SqlParameter("@ok", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@rr", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@termin", SqlDbType.DateTime) { Value = request.DocumentDate.AddDays(request.CorrectionDocumentType.SettlementTerm) },
                new SqlParameter("@netto", SqlDbType.Float) { Value = 0m },
                new SqlParameter("@odebrane", SqlDbType.VarChar, 41) { Value = request.UserName },
                new SqlParameter("@typ_dk", SqlDbType.VarChar, 4) { Value = request.CorrectionDocumentType.Code },
                new SqlParameter("@grupacen", SqlDbType.SmallInt) { Value = 1 },
                new SqlParameter("@rejestrVat", SqlDbType.Int) { Value = request.CorrectionDocumentType.VatRegistry ?? (object)DBNull.Value },
                new SqlParameter("@iddokkoryg", SqlDbType.Int) { Value = request.WarehouseDocumentId },
                new SqlParameter("@exp_fk", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@wartoscWz", SqlDbType.Float) { Value = request.SourceDocumentValue },
                new SqlParameter("@magazyn", SqlDbType.Int) { Value = request.InventoryId },
                new SqlParameter("@przychod", SqlDbType.Float) { Value = 0m },
                new SqlParameter("@rozchod", SqlDbType.Float) { Value = 0m },
                new SqlParameter("@wartk", SqlDbType.Float) { Value = 0m },
                new SqlParameter("@schemat", SqlDbType.VarChar, 5) { Value = request.CorrectionDocumentType.AccountingPattern ?? request.AccountingPattern ?? string.Empty },
                new SqlParameter("@bufor", SqlDbType.SmallInt) { Value = 1 },
                new SqlParameter("@rozlmg", SqlDbType.SmallInt) { Value = 34 },
                new SqlParameter("@super", SqlDbType.Int) { Value = DBNull.Value },
                new SqlParameter("@anulowany", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@createdBy", SqlDbType.Int) { Value = request.UserId },
                new SqlParameter("@createdDate", SqlDbType.DateTime) { Value = DBNull.Value },
                new SqlParameter("@modifiedBy", SqlDbType.Int) { Value = DBNull.Value },
                new SqlParameter("@modifiedDate", SqlDbType.DateTime) { Value = DBNull.Value },
                new SqlParameter("@statusRDF", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@guid", SqlDbType.VarChar, 38) { Value = string.Empty },
                new SqlParameter("@statusFK", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@jpk", SqlDbType.SmallInt) { Value = (short)2 },
                new SqlParameter("@statusMig", SqlDbType.SmallInt) { Value = (short)0 },
                new SqlParameter("@typeExternal", SqlDbType.Int) { Value = 2 },
                new SqlParameter("@idExternal", SqlDbType.Int) { Value = DBNull.Value },
                new SqlParameter("@id2External", SqlDbType.NVarChar) { Value = DBNull.Value }
            });

        // The `is int` pattern fails on DBNull or null, so a procedure that does not write back an
        // id leads to the exception below rather than a returned 0.
        if (headerId.Value is int value)
        {
            return value;
        }

        // Raised only when no integer id came back from the header insert.
        throw new InvalidOperationException("Nie udalo sie utworzyc naglowka korekty WZ.");
    }

    public async Task<int> InsertCorrectionPositionAsync(InsertCorrectionPositionRequest request)
    {
        // InputOutput starting at 0, read back as the new position id after the call.
        var positionId = new SqlParameter("@id", SqlDbType.Int)
        {
            Direction = ParameterDirection.InputOutput,
            Value = 0
        };

        // Quantity is sent as both @ilosc and @iloscwp, and Value as both @wartNetto and @rozchod.
        // @jmwp falls back from RecordUnit to UserUnit to an empty string. @kompensata is 0 only
        // when IsCompensation equals false and 1 otherwise. @superkoryg and @idpozkoryg point to
        // the source document and source position.
        await this.dapperRepository.ExecuteProcedureAsync(
            "[HM].[stdhm_insert_mz]",
            new List<SqlParameter>
            {
                positionId,
                new SqlParameter("@flag", SqlDbType.SmallInt) { Value = 512 },
                new SqlParameter("@subtyp", SqlDbType.SmallInt) { Value = 201 },
                new SqlParameter("@typ", SqlDbType.SmallInt) { Value = request.PositionType },
                new SqlParameter("@super", SqlDbType.Int) { Value = request.CorrectionDocumentId },
                new SqlParameter("@lp", SqlDbType.SmallInt) { Value = request.OrderNumber },
                new SqlParameter("@idkh", SqlDbType.Int) { Value = request.ContractorId ?? (object)DBNull.Value },
                new SqlParameter("@idtw", SqlDbType.Int) { Value = request.ProductId },
                new SqlParameter("@kod", SqlDbType.VarChar, 41) { Value = request.ProductCode },
                new SqlParameter("@data", SqlDbType.DateTime) { Value = request.PositionDate },
                new SqlParameter("@opis", SqlDbType.VarChar, 8000) { Value = request.Description ?? string.Empty },
                new SqlParameter("@opisdod", SqlDbType.VarChar, 21) { Value = string.Empty },
                new SqlParameter("@ilosc", SqlDbType.Float) { Value = request.Quantity },
                new SqlParameter("@jm", SqlDbType.VarChar, 9) { Value = request.UserUnit ?? string.Empty },
                new SqlParameter("@grupacen", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@cena", SqlDbType.Float) { Value = request.Price },
                new SqlParameter("@wartNetto", SqlDbType.Float) { Value = request.Value },
                new SqlParameter("@idpozkoryg", SqlDbType.Int) { Value = request.SourcePositionId },
                new SqlParameter("@rejestr", SqlDbType.Int) { Value = request.Register },
                new SqlParameter("@magazyn", SqlDbType.Int) { Value = request.InventoryId },
                new SqlParameter("@iloscjedn", SqlDbType.Float) { Value = request.QuantityPerSet },
                new SqlParameter("@iloscwp", SqlDbType.Float) { Value = request.Quantity },
                new SqlParameter("@przychod", SqlDbType.Float) { Value = 0m },
                new SqlParameter("@rozchod", SqlDbType.Float) { Value = request.Value },
                new SqlParameter("@wartk", SqlDbType.Float) { Value = 0m },
                new SqlParameter("@lwartk", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@schemat", SqlDbType.VarChar, 5) { Value = request.AccountingPattern ?? string.Empty },
                new SqlParameter("@jmwp", SqlDbType.VarChar, 9) { Value = request.RecordUnit ?? request.UserUnit ?? string.Empty },
                new SqlParameter("@bufor", SqlDbType.SmallInt) { Value = 1 },
                new SqlParameter("@kompensata", SqlDbType.SmallInt) { Value = request.IsCompensation == false ? 0 : 1 },
                new SqlParameter("@superkoryg", SqlDbType.Int) { Value = request.SourceDocumentId },
                new SqlParameter("@iloscRLKS", SqlDbType.Float) { Value = 0m }
            });

        // As with the header, a value that is not an int after the call means the insert reported
        // no id, and the method throws.
        if (positionId.Value is int value)
        {
            return value;
        }

        throw new InvalidOperationException("Nie udalo sie dodac pozycji korekty WZ.");
    }

    public async Task<int> InsertCorrectionOperationAsync(InsertCorrectionOperationRequest request)
    {
        // InputOutput starting at 0; after the call it is the source of the returned id.
        var operationId = new SqlParameter("@id", SqlDbType.Int)
        {
            Direction = ParameterDirection.InputOutput,
            Value = 0
        };

        // @kod takes ForeignCode first, then ProductCode, then an empty string. Flag, subtype,
        // owner base and owner id come from the request, so the caller decides what the operation
        // belongs to.
        await this.dapperRepository.ExecuteProcedureAsync(
            "[HM].[stdhm_insert_op]",
            new List<SqlParameter>
            {
                operationId,
                new SqlParameter("@flag", SqlDbType.SmallInt) { Value = request.Flag },
                new SqlParameter("@subtyp", SqlDbType.SmallInt) { Value = request.Subtype },
                new SqlParameter("@owner_base", SqlDbType.Int) { Value = request.OwnerBase },
                new SqlParameter("@owner_id", SqlDbType.Int) { Value = request.OwnerId },
                new SqlParameter("@kod", SqlDbType.VarChar, 41) { Value = request.ForeignCode ?? request.ProductCode ?? string.Empty },
                new SqlParameter("@id_co", SqlDbType.Int) { Value = request.ProductId },
                new SqlParameter("@id_transakcji", SqlDbType.Int) { Value = request.TransactionId },
                new SqlParameter("@ok", SqlDbType.SmallInt) { Value = 1 },
                new SqlParameter("@datarozl", SqlDbType.DateTime) { Value = request.SettlementDate },
                new SqlParameter("@ilosc", SqlDbType.Float) { Value = request.Quantity },
                new SqlParameter("@ilosc_rozl", SqlDbType.Float) { Value = request.Quantity },
                new SqlParameter("@wartosc", SqlDbType.Float) { Value = request.Value },
                new SqlParameter("@wartosc_rozl", SqlDbType.Float) { Value = request.Value }
            });

        // Returns the id only when the procedure wrote back an int; any other value, including
        // DBNull, leads to the exception below.
        if (operationId.Value is int value)
        {
            return value;
        }

        throw new InvalidOperationException("Nie udalo sie dodac operacji korekty WZ.");
    }

    /// <summary>
    /// Passes the product id and warehouse id to the stock blocking procedure and returns nothing.
    /// </summary>
    public async Task BlockProductAsync(BlockProductRequest request)
    {
        var parameters = new List<SqlParameter>()
            .AddParameter("@idtw", SqlDbType.Int, request.ProductId)
            .AddParameter("@idmg", SqlDbType.Int, request.WarehouseId);

        await this.dapperRepository.ExecuteProcedureAsync("[HM].[hm_SM_BlokujStanyTW]", parameters);
    }

    public async Task InsertRelationAsync(InsertRelationRequest request)
    {
        await this.dapperRepository.ExecuteProcedureAsync(
            "[HM].[stdhm_insert_ro]",
            new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.Int)
                {
                    // Starts at 0. The parameter object is created inline and not kept, so
                    // anything the procedure writes back is not read and the method returns no id.
                    Direction = ParameterDirection.InputOutput,
                    Value = 0
                },
                new SqlParameter("@flag", SqlDbType.SmallInt) { Value = request.Flag },
                new SqlParameter("@typ", SqlDbType.SmallInt) { Value = request.Type },
                new SqlParameter("@id1", SqlDbType.Int) { Value = request.FirstOperationId },
                new SqlParameter("@id2", SqlDbType.Int) { Value = request.SecondOperationId },
                new SqlParameter("@ilosc", SqlDbType.Float) { Value = request.Quantity },
                new SqlParameter("@wartosc", SqlDbType.Float) { Value = request.Value },
                new SqlParameter("@data", SqlDbType.DateTime) { Value = request.Date }
            });
    }

    /// <summary>
    /// Sends the full set of operation columns from the request, not just the changed ones. A null
    /// SettlementDate becomes DBNull, and the settled amounts are passed separately from the
    /// totals.
    /// </summary>
    public async Task UpdateOperationAsync(UpdateOperationRequest request)
    {
        SqlParameter[] parameters =
        [
            new SqlParameter("@id", SqlDbType.Int) { Value = request.OperationId },
            new SqlParameter("@flag", SqlDbType.SmallInt) { Value = request.Flag },
            new SqlParameter("@subtyp", SqlDbType.SmallInt) { Value = request.Subtype },
            new SqlParameter("@owner_base", SqlDbType.Int) { Value = request.OwnerBase },
            new SqlParameter("@owner_id", SqlDbType.Int) { Value = request.OwnerId },
            new SqlParameter("@kod", SqlDbType.VarChar, 41) { Value = request.Code },
            new SqlParameter("@id_co", SqlDbType.Int) { Value = request.ProductId },
            new SqlParameter("@id_transakcji", SqlDbType.Int) { Value = request.TransactionId },
            new SqlParameter("@ok", SqlDbType.SmallInt) { Value = request.IsSettled },
            new SqlParameter("@datarozl", SqlDbType.DateTime) { Value = request.SettlementDate == null ? DBNull.Value : request.SettlementDate.Value },
            new SqlParameter("@ilosc", SqlDbType.Float) { Value = request.Quantity },
            new SqlParameter("@ilosc_rozl", SqlDbType.Float) { Value = request.SettledQuantity },
            new SqlParameter("@wartosc", SqlDbType.Float) { Value = request.Value },
            new SqlParameter("@wartosc_rozl", SqlDbType.Float) { Value = request.SettledValue }
        ];

        await this.dapperRepository.ExecuteProcedureAsync("[HM].[stdhm_update_op]", parameters);
    }

    public async Task UpdateTransactionAsync(UpdateWarehouseTransactionRequest request)
    {
        // A null DocumentNumber is sent as an empty string, and null ContractorId and
        // SettlementDate are sent as DBNull.
        SqlParameter[] parameters =
        [
            new SqlParameter("@id", SqlDbType.Int) { Value = request.TransactionId },
            new SqlParameter("@flag", SqlDbType.SmallInt) { Value = 0x4000 },
            new SqlParameter("@typ", SqlDbType.SmallInt) { Value = 1 },
            new SqlParameter("@subtyp", SqlDbType.SmallInt) { Value = 3 },
            new SqlParameter("@owner_base", SqlDbType.Int) { Value = 33 },
            new SqlParameter("@owner_id", SqlDbType.Int) { Value = request.DocumentId },
            new SqlParameter("@kod", SqlDbType.VarChar, 41) { Value = request.DocumentNumber ?? string.Empty },
            new SqlParameter("@id_kto", SqlDbType.Int) { Value = DBNull.Value },
            new SqlParameter("@id_komu", SqlDbType.Int) { Value = request.ContractorId ?? (object)DBNull.Value },
            new SqlParameter("@dzial", SqlDbType.Int) { Value = request.DepartmentId },
            new SqlParameter("@ok", SqlDbType.SmallInt) { Value = request.SettlementStatus == TransactionSettlementStatus.FullySettled ? 1 : 0 },
            new SqlParameter("@data", SqlDbType.DateTime) { Value = request.DocumentDate },
            new SqlParameter("@datarozl", SqlDbType.DateTime) { Value = request.SettlementDate == null ? DBNull.Value : request.SettlementDate.Value },
            new SqlParameter("@termin", SqlDbType.DateTime) { Value = request.MaturityDate },
            new SqlParameter("@nrozl_oper", SqlDbType.Int) { Value = request.UnresolvedOperationsCount },
            new SqlParameter("@wartosc", SqlDbType.Float) { Value = request.TransactionValue },
            new SqlParameter("@wartosc_rozl", SqlDbType.Float) { Value = request.SettledValue },
            new SqlParameter("@nrozlilosc", SqlDbType.Int) { Value = request.UnresolvedOperationsCount },
            new SqlParameter("@status", SqlDbType.SmallInt) { Value = (short)request.SettlementStatus }
        ];

        await this.dapperRepository.ExecuteProcedureAsync("[HM].[stdhm_update_tr]", parameters);
    }

    public async Task UpdateSaleDocumentTransactionAsync(UpdateSaleDocumentTransactionRequest request)
    {
        // The settlement operation count is sent twice, as @nrozl_oper and @nrozlilosc, like the
        // unresolved count in UpdateTransactionAsync.
        SqlParameter[] parameters =
        [
            new SqlParameter("@id", SqlDbType.Int) { Value = request.TransactionId },
            new SqlParameter("@flag", SqlDbType.SmallInt) { Value = 0x0001 },
            new SqlParameter("@typ", SqlDbType.SmallInt) { Value = 1 },
            new SqlParameter("@subtyp", SqlDbType.SmallInt) { Value = 1 },
            new SqlParameter("@owner_base", SqlDbType.Int) { Value = 16 },
            new SqlParameter("@owner_id", SqlDbType.Int) { Value = request.SaleDocumentId },
            new SqlParameter("@kod", SqlDbType.VarChar, 41) { Value = request.SaleDocumentCode },
            new SqlParameter("@id_kto", SqlDbType.Int) { Value = request.ContractorId ?? (object)DBNull.Value },
            new SqlParameter("@id_komu", SqlDbType.Int) { Value = DBNull.Value },
            new SqlParameter("@dzial", SqlDbType.Int) { Value = request.SaleDepartmentId },
            new SqlParameter("@ok", SqlDbType.SmallInt) { Value = 0 },
            new SqlParameter("@data", SqlDbType.DateTime) { Value = request.DocumentDate },
            new SqlParameter("@datarozl", SqlDbType.DateTime) { Value = DBNull.Value },
            new SqlParameter("@termin", SqlDbType.DateTime) { Value = request.MaturityDate },
            new SqlParameter("@nrozl_oper", SqlDbType.Int) { Value = request.SettlementOperationsCount },
            new SqlParameter("@wartosc", SqlDbType.Float) { Value = request.IsFullyReturned ? 0m : request.TransactionValue },
            new SqlParameter("@wartosc_rozl", SqlDbType.Float) { Value = request.IsFullyReturned ? 0m : request.TransactionValue },
            new SqlParameter("@nrozlilosc", SqlDbType.Int) { Value = request.SettlementOperationsCount },
            new SqlParameter("@status", SqlDbType.SmallInt) { Value = (short)request.SettlementStatus }
        ];

        await this.dapperRepository.ExecuteProcedureAsync("[HM].[stdhm_update_tr]", parameters);
    }

    public async Task InsertDeliveryAssignmentAsync(InsertDeliveryAssignmentRequest request)
    {
        await this.dapperRepository.ExecuteProcedureAsync(
            "[HM].[hm_PW_WstawPW]",
            new List<SqlParameter>
            {
                new SqlParameter("@idmz", SqlDbType.Int) { Value = request.PositionId },
                new SqlParameter("@iddw", SqlDbType.Int) { Value = request.DeliveryId },
                new SqlParameter("@iddwm", SqlDbType.Int) { Value = 0 },
                new SqlParameter("@ilosc", SqlDbType.Float) { Value = request.Quantity },
                new SqlParameter("@wartosc", SqlDbType.Float) { Value = request.Value },
                new SqlParameter("@kod", SqlDbType.VarChar, 100) { Value = string.Empty },
                new SqlParameter("@numer", SqlDbType.Int) { Value = 0 },
                new SqlParameter("@zatwwart", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@krajPochodzenia", SqlDbType.Int) { Value = 0 },
                new SqlParameter("@typeExternal", SqlDbType.Int) { Value = 0 },
                new SqlParameter("@idExternal", SqlDbType.Int) { Value = request.ExternalDocumentId },
                new SqlParameter("@id2External", SqlDbType.VarChar, 32) { Value = string.Empty }
            });
    }

    /// <summary>
    /// Only SaleDocumentId is taken from the request; both settlement flags are sent as 0.
    /// </summary>
    public async Task UpdateSaleDocumentSettlementAsync(UpdateSaleDocumentSettlementRequest request)
    {
        await this.dapperRepository.ExecuteProcedureAsync(
            "[HM].[hm_DK_ChangeRozl_DK]",
            new List<SqlParameter>
            {
                new SqlParameter("@idDk", SqlDbType.Int) { Value = request.SaleDocumentId },
                new SqlParameter("@rozlTw", SqlDbType.Int) { Value = 0 },
                new SqlParameter("@rozlWart", SqlDbType.Int) { Value = 0 }
            });
    }

    public async Task UpdateCorrectionHeaderAsync(UpdateCorrectionHeaderRequest request)
    {
        await this.dapperRepository.ExecuteProcedureAsync(
            "[HM].[stdhm_update_mg]",
            new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.Int) { Value = request.CorrectionDocumentId },
                new SqlParameter("@flag", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@aktywny", SqlDbType.SmallInt) { Value = 1 },
                new SqlParameter("@subtyp", SqlDbType.SmallInt) { Value = (short)88 },
                new SqlParameter("@typ", SqlDbType.SmallInt) { Value = 201 },
                new SqlParameter("@znacznik", SqlDbType.SmallInt) { Value = request.Marker },
                new SqlParameter("@rodzaj", SqlDbType.Int) { Value = request.KindId },
                new SqlParameter("@katalog", SqlDbType.Int) { Value = request.CatalogId },
                new SqlParameter("@info", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@wystawil", SqlDbType.Int) { Value = request.UserId },
                new SqlParameter("@kod", SqlDbType.VarChar, 41) { Value = request.DocumentCode },
                new SqlParameter("@seria", SqlDbType.VarChar, 6) { Value = request.CorrectionDocumentSerie.Code },
                new SqlParameter("@serianr", SqlDbType.Int) { Value = request.SerieNumber },
                new SqlParameter("@okres", SqlDbType.SmallInt) { Value = request.Period },
                new SqlParameter("@seriadzial", SqlDbType.Int) { Value = request.SerieIsDepartment ? request.InventoryId : 0 },
                new SqlParameter("@nazwa", SqlDbType.VarChar, 41) { Value = request.CorrectionDocumentType.Name ?? string.Empty },
                new SqlParameter("@data", SqlDbType.DateTime) { Value = request.DocumentDate },
                new SqlParameter("@datasp", SqlDbType.DateTime) { Value = request.DocumentDate },
                new SqlParameter("@opis", SqlDbType.VarChar, 81) { Value = string.Empty },
                new SqlParameter("@khid", SqlDbType.Int) { Value = request.ContractorId ?? (object)DBNull.Value },
                new SqlParameter("@khadid", SqlDbType.Int) { Value = request.ContractorAddressId ?? (object)DBNull.Value },
                new SqlParameter("@khdzial", SqlDbType.Int) { Value = request.ContractorDepartmentId ?? (object)DBNull.Value },
                new SqlParameter("@ok", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@rr", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@termin", SqlDbType.DateTime) { Value = request.DocumentDate.AddDays(request.CorrectionDocumentType.SettlementTerm) },
                new SqlParameter("@netto", SqlDbType.Float) { Value = request.CorrectionValue },
                new SqlParameter("@odebrane", SqlDbType.VarChar, 41) { Value = request.UserName },
                new SqlParameter("@typ_dk", SqlDbType.VarChar, 4) { Value = request.CorrectionDocumentType.Code },
                new SqlParameter("@grupacen", SqlDbType.SmallInt) { Value = 1 },
                new SqlParameter("@rejestrVat", SqlDbType.Int) { Value = request.CorrectionDocumentType.VatRegistry ?? (object)DBNull.Value },
                new SqlParameter("@iddokkoryg", SqlDbType.Int) { Value = request.SourceDocumentId },
                new SqlParameter("@exp_fk", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@wartoscWz", SqlDbType.Float) { Value = request.CorrectionValue },
                new SqlParameter("@magazyn", SqlDbType.Int) { Value = request.InventoryId },
                new SqlParameter("@przychod", SqlDbType.Float) { Value = 0m },
                new SqlParameter("@rozchod", SqlDbType.Float) { Value = request.CorrectionValue },
                new SqlParameter("@wartk", SqlDbType.Float) { Value = 0m },
                new SqlParameter("@schemat", SqlDbType.VarChar, 5) { Value = request.CorrectionDocumentType.AccountingPattern ?? request.AccountingPattern ?? string.Empty },
                new SqlParameter("@bufor", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@rozlmg", SqlDbType.SmallInt) { Value = 34 },
                new SqlParameter("@super", SqlDbType.Int) { Value = DBNull.Value },
                new SqlParameter("@anulowany", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@createdBy", SqlDbType.Int) { Value = request.UserId },
                new SqlParameter("@createdDate", SqlDbType.DateTime) { Value = DBNull.Value },
                new SqlParameter("@modifiedBy", SqlDbType.Int) { Value = request.UserId },
                new SqlParameter("@modifiedDate", SqlDbType.DateTime) { Value = DBNull.Value },
                new SqlParameter("@statusRDF", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@guid", SqlDbType.VarChar, 38) { Value = string.Empty },
                new SqlParameter("@statusFK", SqlDbType.SmallInt) { Value = 0 },
                new SqlParameter("@jpk", SqlDbType.SmallInt) { Value = (short)2 },
                new SqlParameter("@statusMig", SqlDbType.SmallInt) { Value = (short)0 },
                new SqlParameter("@typeExternal", SqlDbType.Int) { Value = 2 },
                new SqlParameter("@idExternal", SqlDbType.Int) { Value = DBNull.Value },
                new SqlParameter("@id2External", SqlDbType.VarChar, 32) { Value = DBNull.Value }
            });
    }

    /// <summary>
    /// Runs the workflow procedure for a document and user. A null base document id or bind token
    /// is sent as DBNull rather than left out.
    /// </summary>
    public async Task ExecuteWorkflowAsync(WorkflowRequest request)
    {
        var parameters = new List<SqlParameter>()
            .AddParameter("@docId", SqlDbType.Int, request.DocumentId)
            .AddParameter("@userId", SqlDbType.Int, request.UserId)
            .AddParameter("@baseDocId", SqlDbType.Int, request.BaseDocumentId ?? (object)DBNull.Value)
            .AddParameter("@bind_token", SqlDbType.VarChar, request.BindToken ?? (object)DBNull.Value);

        await this.dapperRepository.ExecuteProcedureAsync("[dim].[DimWorkFlow_HM_MZ]", parameters);
    }

    /// <summary>
    /// Calls the field copy procedure for target idTo with source 0 and the warehouse flag bit set
    /// and the order flag bit clear; only idTo varies between calls.
    /// </summary>
    public async Task CopyOwnFieldsForLinkedDocsAsync(int idTo)
    {
        var parameters = new List<SqlParameter>()
            .AddParameter("@id_to", SqlDbType.Int, idTo)
            .AddParameter("@id_from_linked", SqlDbType.Int, 0)
            .AddParameter("@is_warehouse_doc", SqlDbType.Bit, 1)
            .AddParameter("@is_order_doc", SqlDbType.Bit, 0);

        await this.dapperRepository.ExecuteProcedureAsync("[HM].[CopyOwnFieldsForLinkedDocs]", parameters);
    }

    /// <summary>
    /// Passes the source document id, the correction id and the value from the request to the flag
    /// procedure unchanged.
    /// </summary>
    public async Task SetCorrectionFlagAsync(SetCorrectionFlagRequest request)
    {
        var parameters = new List<SqlParameter>()
            .AddParameter("@idDkKoryg", SqlDbType.Int, request.SourceDocumentId)
            .AddParameter("@idKorekt", SqlDbType.Int, request.CorrectionDocumentId)
            .AddParameter("@set", SqlDbType.SmallInt, request.SetValue);

        await this.dapperRepository.ExecuteProcedureAsync("[HM].[hm_DkUtilsSetFlagKorektMg]", parameters);
    }

    public async Task IssueCorrectionAsync(IssueCorrectionRequest request)
    {
        var parameters = new List<SqlParameter>()
            .AddParameter("@id", SqlDbType.Int, request.CorrectionDocumentId)
            .AddParameter("@idTrans", SqlDbType.Int, request.SourceTransactionId)
            .AddParameter("@date", SqlDbType.DateTime, request.Date)
            .AddParameter("@nSeriaDzial", SqlDbType.Int, request.SeriesDepartment)
            .AddParameter("@idUser", SqlDbType.Int, request.UserId)
            .AddParameter("@tUser", SqlDbType.VarChar, request.UserName)
            .AddParameter("@tKodKh", SqlDbType.VarChar, string.Empty)
            .AddParameter("@sKontoFK", SqlDbType.VarChar, request.AccountingPattern)
            .AddParameter("@tKodDzial", SqlDbType.VarChar, request.WarehouseCode)
            .AddParameter("@bNowy", SqlDbType.SmallInt, 1)
            .AddParameter("@strSzablon", SqlDbType.VarChar,
                string.IsNullOrWhiteSpace(request.NumberTemplate)
                    ? request.SeriesCode
                    : request.NumberTemplate);

        await this.dapperRepository.ExecuteProcedureAsync("[HM].[hm_Dk_WystawKorekteMg]", parameters);
    }

    /// <summary>
    /// Passes the sale document id, warehouse document id and five switches from the request as Int
    /// parameters to the cost procedure, with no conversion here.
    /// </summary>
    public async Task RecalculateSaleCostAsync(RecalculateSaleCostRequest request)
    {
        var parameters = new List<SqlParameter>()
            .AddParameter("@dk", SqlDbType.Int, request.SaleDocumentId)
            .AddParameter("@mg", SqlDbType.Int, request.WarehouseDocumentId)
            .AddParameter("@przepiszRLKS", SqlDbType.Int, request.RewriteRlks)
            .AddParameter("@naliczUslugi", SqlDbType.Int, request.CalculateServices)
            .AddParameter("@naliczKomplety", SqlDbType.Int, request.CalculateSets)
            .AddParameter("@naliczDK", SqlDbType.Int, request.CalculateDocument)
            .AddParameter("@poUsunieciu", SqlDbType.Int, request.AfterDelete);

        await this.dapperRepository.ExecuteProcedureAsync("[HM].[hm_RLKS_RozpiszKoszt]", parameters);
    }

    /// <summary>
    /// Only the sale document transaction id is sent; the procedure gets nothing else from this
    /// method.
    /// </summary>
    public async Task AdjustCostsProportionallyAsync(ProportionalSaleCostRequest request)
    {
        var parameters = new List<SqlParameter>()
            .AddParameter("@idtrdk", SqlDbType.Int, request.SaleDocumentTransactionId);

        await this.dapperRepository.ExecuteProcedureAsync("[HM].[hm_KosztSpProporcjonalnie]", parameters);
    }

    public async Task MarkWarehouseDocumentSettledAsync(MarkWarehouseDocumentSettledRequest request)
    {
        var parameters = new List<SqlParameter>()
            .AddParameter("@id", SqlDbType.Int, request.WarehouseDocumentId);

        // Runs a parameterised SQL command instead of a stored procedure. The id travels as @id,
        // and no row count is checked, so a missing id goes unreported.
        await this.dapperRepository.ExecuteCommandAsync(
            "UPDATE hm.mg SET ok = 1 WHERE id = @id",
            parameters);
    }
}
