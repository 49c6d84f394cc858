/*
 * Builds the SaleCharacteristics bundle for four sale documents: invoice, invoice correction,
 * receipt and receipt correction. Each method takes the current workstation's id, loads that
 * workstation's settings from the workstation cache and the global settings from the common cache,
 * then resolves a document type and a series that belongs to it. The correction variants first
 * resolve the base type and follow its CorrectionTypeId and CorrectionSerieId. Every failed lookup
 * throws its own exception instead of returning partial data. The class keeps no state beyond the
 * injected services, so the methods can be called in any order.
 */
using AutoMapper.Internal;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Sales.Business.Values;
using Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters
{
    /// <summary>
    /// Fabryka charakterystyki sprzedaży oparta o cache progamu
    /// </summary>
    public class SaleCharacteristicsFactory(
        ICommonCache commonCache,
        IWorkstationCache workstationCache,
        ICurrentWorkstationService currentWorkstationService) : ISaleCharacteristicsFactory
    {
        /// <summary>
        /// Utworzenie charakterystyki dla faktury
        /// </summary>
        public async Task<SaleCharacteristics> CreateForInvoice()
        {
            // A missing workstation id throws WorkStationNotRecognizableException and missing
            // settings throw WorkStationSettingsNotFoundException, so workStationSettings is
            // non-null from here on.
            WorkstationSettings workStationSettings = await workstationCache
                .GetSettings(currentWorkstationService.Workstation()?.Id 
                    ?? throw new WorkStationNotRecognizableException())
                    ?? throw new WorkStationSettingsNotFoundException();

            // Global settings are read only to derive the price type at the end, but a missing
            // collection still stops the whole build.
            SettingCollection globalSettings = await commonCache
                .GetSettings() ?? throw new GlobalSettingsNotFoundException();

            // Only types of the invoice character are searched; for example, with
            // InvoiceDocumentTypeId 5 and cached types 3 and 5, type 5 is chosen. A null list or
            // no match throws DocumentTypeNotFoundException.
            DocumentType documentType = (await commonCache
                .GetDocumentTypes(DocumentCharacter.FVSprzedaz))?
                    .FirstOrDefault(x => x.Id == workStationSettings?.InvoiceDocumentTypeId)
                        ?? throw new DocumentTypeNotFoundException();

            // Series are fetched per resolved type id, so the type must be found first, and a
            // configured series id that belongs to another type finds no match and throws.
            DocumentSerie documentSerie = (await commonCache
                .GetDocumentSeries(documentType.Id))?
                    .FirstOrDefault(x => x.Id == workStationSettings?.InvoiceDocumentSerieId)
                        ?? throw new DocumentSerieNotFoundException();

            // The payment, department, kind, catalog and marker ids are copied from the invoice
            // settings without lookup. The price type comes from passing NettSell to
            // GetSalePriceType on the global settings.
            return new SaleCharacteristics(
                DocumentType: documentType,
                DocumentSerie: documentSerie,
                PaymentRegistry: workStationSettings?.InvoicePaymentRegistryId,
                PaymentForm: workStationSettings?.InvoicePaymentFormId,
                Department: workStationSettings?.InvoiceDepartmentId,
                Kind: workStationSettings?.InvoiceKindId,
                Catalog: workStationSettings?.InvoiceCatalogId,
                Marker: workStationSettings?.InvoiceMarkerId,
                PriceType: globalSettings.GetSalePriceType(SalePriceType.NettSell),
                Character: DocumentCharacter.FVSprzedaz);
        }

        /// <summary>
        /// Utworzenie metadanych faktury korekty sprzedaży
        /// </summary>
        public async Task<SaleCharacteristics> CreateForInvoiceCorrection()
        {
            // Same workstation resolution and exceptions as the invoice case.
            WorkstationSettings workStationSettings = await workstationCache
                .GetSettings(currentWorkstationService.Workstation()?.Id 
                    ?? throw new WorkStationNotRecognizableException())
                    ?? throw new WorkStationSettingsNotFoundException();

            SettingCollection globalSettings = await commonCache
                .GetSettings() ?? throw new GlobalSettingsNotFoundException();

            // The workstation settings hold no correction ids, so the base invoice type is
            // resolved only to read its correction links.
            DocumentType documentType = (await commonCache
                .GetDocumentTypes(DocumentCharacter.FVSprzedaz))?
                    .FirstOrDefault(x => x.Id == workStationSettings.InvoiceDocumentTypeId)
                        ?? throw new DocumentTypeNotFoundException();

            // The base type's CorrectionTypeId is matched among types of the correction character;
            // for example, CorrectionTypeId 12 picks type 12 from that list. A miss throws the
            // same DocumentTypeNotFoundException as a failed base lookup, so the two cases cannot
            // be told apart by exception type.
            DocumentType correctionType = (await commonCache
                .GetDocumentTypes(DocumentCharacter.FVKorygujacaSprzedaz))?
                    .FirstOrDefault(x => x.Id == documentType?.CorrectionTypeId)
                        ?? throw new DocumentTypeNotFoundException();

            // The series is searched under the correction type's id but matched against the base
            // type's CorrectionSerieId.
            DocumentSerie correctionSerie = (await commonCache
                .GetDocumentSeries(correctionType.Id))?
                    .FirstOrDefault(x => x.Id == documentType?.CorrectionSerieId)
                        ?? throw new DocumentSerieNotFoundException();

            // The correction document reuses the invoice payment and classification ids, while its
            // type, series and character describe the correction.
            return new SaleCharacteristics(
                DocumentType: correctionType,
                DocumentSerie: correctionSerie,
                PaymentRegistry: workStationSettings?.InvoicePaymentRegistryId,
                PaymentForm: workStationSettings?.InvoicePaymentFormId,
                Department: workStationSettings?.InvoiceDepartmentId,
                Kind: workStationSettings?.InvoiceKindId,
                Catalog: workStationSettings?.InvoiceCatalogId,
                Marker: workStationSettings?.InvoiceMarkerId,
                PriceType: globalSettings.GetSalePriceType(SalePriceType.NettSell),
                Character: DocumentCharacter.FVKorygujacaSprzedaz);
        }

        /// <summary>
        /// Utworzenie metadanych paragonu
        /// </summary>
        public async Task<SaleCharacteristics> CreateForReceipt()
        {
            // Same workstation resolution as the invoice path; only the receipt-prefixed settings
            // are used below.
            WorkstationSettings workStationSettings = await workstationCache
                .GetSettings(currentWorkstationService.Workstation()?.Id 
                    ?? throw new WorkStationNotRecognizableException())
                    ?? throw new WorkStationSettingsNotFoundException();

            SettingCollection globalSettings = await commonCache
                .GetSettings() ?? throw new GlobalSettingsNotFoundException();

            // The receipt type is matched by ReceiptDocumentTypeId among types of the receipt
            // character. A null list or no match throws DocumentTypeNotFoundException.
            DocumentType documentType = (await commonCache
                .GetDocumentTypes(DocumentCharacter.PAParagon))?
                    .FirstOrDefault(x => x.Id == workStationSettings?.ReceiptDocumentTypeId)
                        ?? throw new DocumentTypeNotFoundException();

            // As for invoices, the series must belong to the resolved receipt type, otherwise
            // DocumentSerieNotFoundException is thrown.
            DocumentSerie documentSerie = (await commonCache
                .GetDocumentSeries(documentType.Id))?
                    .FirstOrDefault(x => x.Id == workStationSettings?.ReceiptDocumentSerieId)
                        ?? throw new DocumentSerieNotFoundException();

            // All ids come from the receipt-prefixed settings, and the price type is derived the
            // same way as for invoices.
            return new SaleCharacteristics(
                DocumentType: documentType,
                DocumentSerie: documentSerie,
                PaymentRegistry: workStationSettings?.ReceiptPaymentRegistryId,
                PaymentForm: workStationSettings?.ReceiptPaymentFormId,
                Department: workStationSettings?.ReceiptDepartmentId,
                Kind: workStationSettings?.ReceiptKindId,
                Catalog: workStationSettings?.ReceiptCatalogId,
                Marker: workStationSettings?.ReceiptMarkerId,
                PriceType: globalSettings.GetSalePriceType(SalePriceType.NettSell),
                Character: DocumentCharacter.PAParagon);
        }

        /// <summary>
        /// Utworzenie metadanych paragonu korekcyjnego
        /// </summary>
        public async Task<SaleCharacteristics> CreateForReceiptCorrection()
        {
            // Same workstation and settings checks as the other three methods.
            WorkstationSettings workStationSettings = await workstationCache
                .GetSettings(currentWorkstationService.Workstation()?.Id 
                    ?? throw new WorkStationNotRecognizableException())
                    ?? throw new WorkStationSettingsNotFoundException();

            SettingCollection globalSettings = await commonCache
                .GetSettings() ?? throw new GlobalSettingsNotFoundException();

            // The base receipt type is resolved only to reach its CorrectionTypeId and
            // CorrectionSerieId.
            DocumentType documentType = (await commonCache
                .GetDocumentTypes(DocumentCharacter.PAParagon))?
                    .FirstOrDefault(x => x.Id == workStationSettings?.ReceiptDocumentTypeId)
                        ?? throw new DocumentTypeNotFoundException();

            // The correction type is looked up among receipt-correction types using the base
            // receipt type's CorrectionTypeId.
            DocumentType correctionType = (await commonCache
                .GetDocumentTypes(DocumentCharacter.PAKorygujacyParagon))?
                    .FirstOrDefault(x => x.Id == documentType?.CorrectionTypeId)
                        ?? throw new DocumentTypeNotFoundException();

            // The series list is taken for the correction type and filtered by the base type's
            // CorrectionSerieId. A miss throws DocumentSerieNotFoundException.
            DocumentSerie correctionSerie = (await commonCache
                .GetDocumentSeries(correctionType.Id))?
                    .FirstOrDefault(x => x.Id == documentType?.CorrectionSerieId)
                        ?? throw new DocumentSerieNotFoundException();

            // The payment and classification ids are the receipt ones, while the type, series and
            // character are those of the receipt correction.
            return new SaleCharacteristics(
                DocumentType: correctionType,
                DocumentSerie: correctionSerie,
                PaymentRegistry: workStationSettings?.ReceiptPaymentRegistryId,
                PaymentForm: workStationSettings?.ReceiptPaymentFormId,
                Department: workStationSettings?.ReceiptDepartmentId,
                Kind: workStationSettings?.ReceiptKindId,
                Catalog: workStationSettings?.ReceiptCatalogId,
                Marker: workStationSettings?.ReceiptMarkerId,
                PriceType: globalSettings.GetSalePriceType(SalePriceType.NettSell),
                Character: DocumentCharacter.PAKorygujacyParagon);
        }
    }
}
