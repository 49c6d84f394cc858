/*
 * Builds XmlWarehouseDocument objects from a sale document. Each document starts from fixed
 * defaults in PreparePredefined, then takes series, department, warehouse, kind and type data from
 * the characteristics in PrepareCustomizable, then the per-call fields. New produces a header
 * only. Publish also fills the number, converts positions through the injected position factory,
 * and adds contractor data. SetReservation runs on a built document and allocates available stock
 * to its positions, changing both the document and the caller's stock dictionary.
 */
using Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;
using Lorvomex.Detal.Server.Domain.Warehouse.Metadata;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Factories;

public class MetadataWarehouseDocumentFactory : IMetadataWarehouseDocumentFactory
{
    private readonly IMetadataWarehouseDocumentPositionFactory metadataWarehouseDocumentPositionFactory;

    public MetadataWarehouseDocumentFactory(IMetadataWarehouseDocumentPositionFactory metadataWarehouseDocumentPositionFactory)
    {
        this.metadataWarehouseDocumentPositionFactory = metadataWarehouseDocumentPositionFactory;
    }

    public XmlWarehouseDocument New(OriginDocument saleDocument)
    {
        // PreparePredefined creates the empty Positions list; Publish relies on it being non-null
        // when it adds positions.
        var xmlDocument = PrepareCustomizable(PreparePredefined(new XmlWarehouseDocument()),
                                              saleDocument.WarehouseDocumentCharacteristics);

        xmlDocument.Guid = saleDocument.Guid;
        xmlDocument.IssuerId = saleDocument.UserId;
        // Time parts are dropped, so issue and operation date are the same day. The deadline adds
        // the type's settlement term in days, for example issue on the 10th with a term of 14
        // gives the 24th.
        xmlDocument.IssueDate = saleDocument.IssueDate.Date;
        xmlDocument.OperationDate = saleDocument.IssueDate.Date;
        xmlDocument.Deadline = xmlDocument.IssueDate.AddDays(saleDocument.WarehouseDocumentCharacteristics.DocumentType.SettlementTerm);

        return xmlDocument;
    }

    public XmlWarehouseDocument Publish(FilledOriginDocument saleDocument)
    {
        var xmlDocument = PrepareCustomizable(PreparePredefined(new XmlWarehouseDocument()),
                                              saleDocument.WarehouseDocumentCharacteristics);

        xmlDocument.Id = saleDocument.Number.Id;
        xmlDocument.DocumentNumber = saleDocument.Number.DocumentCode;
        xmlDocument.NumberInSerie = saleDocument.Number.NumberInSerie;
        xmlDocument.Period = saleDocument.Number.Period;
        xmlDocument.Guid = saleDocument.Guid;
        xmlDocument.IssuerId = saleDocument.UserId;
        xmlDocument.IssueDate = saleDocument.IssueDate.Date;
        xmlDocument.OperationDate = saleDocument.IssueDate.Date;
        xmlDocument.Deadline = xmlDocument.IssueDate.AddDays(saleDocument.WarehouseDocumentCharacteristics.DocumentType.SettlementTerm);

        foreach (var position in saleDocument.Positions)
        {
            // Passes WarehouseId, already set by PrepareCustomizable, which is 0 when the
            // characteristics have no warehouse.
            xmlDocument.Positions?.Add(metadataWarehouseDocumentPositionFactory.Publish(position, xmlDocument.WarehouseId));
        }

        // Without a contractor, ContractorId stays null from the defaults and no contractor or
        // address node is created.
        if (saleDocument.Contractor != null)
        {
            xmlDocument.ContractorId = saleDocument.Contractor.Id;
            xmlDocument.Country = saleDocument.Contractor.Country;
            xmlDocument.Contractor = new XmlContractor
            {
                Name = saleDocument.Contractor.Name,
                Nip = saleDocument.Contractor.Nip,
                Address = new XmlAddress
                {
                    Name = saleDocument.Contractor.Name,
                    PostCode = saleDocument.Contractor.PostCode,
                    Place = saleDocument.Contractor.City,
                    Street = saleDocument.Contractor.Street,
                    HouseNo = saleDocument.Contractor.HouseNo,
                    ApartmentNo = saleDocument.Contractor.ApartmentNo,
                    Country = saleDocument.Contractor.Country
                }
            };
        }

        return xmlDocument;
    }

    /// <summary>
    /// Walks positions in list order and reserves the smaller of the remaining stock and
    /// UserQuantity, never a negative amount. The dictionary is decremented, so later positions of
    /// the same product see less. For example, stock 5 and two positions of 3 reserve 3 then 2,
    /// leaving 0.
    /// </summary>
    public void SetReservation(XmlWarehouseDocument warehouseDocument,
                               Dictionary<int, decimal> availableStocksByProductId)
    {
        var isReservationSet = false;
        if (warehouseDocument.Positions != null)
        {
            foreach (var position in warehouseDocument.Positions)
            {
                // A product missing from the dictionary reads as 0 stock, gets no reservation, and
                // is not added as a key.
                availableStocksByProductId.TryGetValue(position.ProductId, out var availableStock);

                var reservedQuantity = 0M;
                if (availableStock >= position.UserQuantity)
                {
                    reservedQuantity = position.UserQuantity;
                }
                else if (availableStock > 0)
                {
                    reservedQuantity = availableStock;
                }

                if (availableStocksByProductId.ContainsKey(position.ProductId))
                {
                    availableStocksByProductId[position.ProductId] -= reservedQuantity;
                }

                if (reservedQuantity > 0)
                {
                    isReservationSet = true;
                    position.Reservations.Add(new XmlReservation
                    {
                        PositionId = 0,
                        NodeId = position.No!.Value,
                        ReservedQuantity = reservedQuantity,
                        ReservedQuantityAuxiliary = reservedQuantity,
                        WarehouseId = warehouseDocument.WarehouseId
                    });
                    position.ReservationQuantity = reservedQuantity;
                    position.ReservationType = 1;
                }
            }
        }

        // When nothing is reserved, the document's existing reservation type is left unchanged.
        if (isReservationSet)
        {
            warehouseDocument.ReservationType = LorvomexEnums.DocumentReservationType.Reserved;
        }
    }

    /// <summary>
    /// Sets the fixed defaults shared by New and Publish: an empty positions list, status fields,
    /// flags, FIFO registering and a free-document publish mode.
    /// </summary>
    private XmlWarehouseDocument PreparePredefined(XmlWarehouseDocument xmlDocument)
    {
        xmlDocument.Positions = new List<XmlWarehouseDocumentPosition>();
        xmlDocument.ReservationType = LorvomexEnums.DocumentReservationType.Reserved;
        xmlDocument.Description = string.Empty;
        xmlDocument.ReceivedBy = string.Empty;
        xmlDocument.ContractorId = null;
        xmlDocument.DocumentStatus = 4;
        xmlDocument.DocumentStatusDescription = "Do rozliczenia";
        xmlDocument.IsActive = true;
        xmlDocument.IsCanceled = false;
        xmlDocument.IsIssued = false;
        xmlDocument.IsArchiveImported = false;
        xmlDocument.IsHmImported = false;
        xmlDocument.IsFromOrder = false;
        xmlDocument.IsFkExported = false;
        xmlDocument.MigrationStatus = LorvomexEnums.DocumentMigrationStatus.Unused;
        xmlDocument.PublishWarehouseDocumentMode =
            LorvomexEnums.PublishWarehouseDocumentMode.FreeDocumentWithoutExpense;
        xmlDocument.RegisterMethod = LorvomexEnums.RegisterMethod.Fifo;
        xmlDocument.Character = (LorvomexEnums.DocumentCharacter)78;
        xmlDocument.SettlementMarker = 0;
        xmlDocument.CustomSettlement = 0;

        return xmlDocument;
    }

    /// <summary>
    /// Missing nullable ids become 0 via GetValueOrDefault, and the marker is narrowed to short.
    /// Every document built here is flagged as a release.
    /// </summary>
    private XmlWarehouseDocument PrepareCustomizable(XmlWarehouseDocument xmlDocument,
                                                     WarehouseDocumentCharacteristics characteristics)
    {
        xmlDocument.DocumentSerie = characteristics.DocumentSerie.Code;
        xmlDocument.DepartmentId = characteristics.Department.GetValueOrDefault();
        xmlDocument.WarehouseId = characteristics.Warehouse.GetValueOrDefault();
        xmlDocument.KindId = characteristics.Kind.GetValueOrDefault();
        xmlDocument.CatalogId = characteristics.Catalog.GetValueOrDefault();
        xmlDocument.Marker = (short)characteristics.Marker.GetValueOrDefault();
        xmlDocument.DocumentType = characteristics.DocumentType.Code;
        xmlDocument.DocumentName = characteristics.DocumentType.Name;
        xmlDocument.AccountingPattern = characteristics.DocumentType.AccountingPattern;
        xmlDocument.VatRegistry = characteristics.DocumentType.VatRegistry.GetValueOrDefault();
        xmlDocument.IsRelease = true;

        return xmlDocument;
    }
}
