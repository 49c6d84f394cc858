/*
 * Builds XmlSaleDocument objects for invoices, receipts and their corrections, either as drafts
 * (the New overloads) or as filled issued documents (the Publish overloads). Each overload first
 * gets a base document from one of four Build methods. These run PreparePredefined for fixed
 * defaults and then copy kind-specific characteristics fetched asynchronously from the
 * characteristics factory. The overload then lays payment settings over those characteristics and
 * copies identity and dates from the domain object; when publishing it also copies numbering,
 * totals, buyer data and positions. Positions are converted one by one by the position factory
 * using the document's VAT registry and price type, so both must already be set when the loops
 * run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Business.Values;
using Lorvomex.Detal.Server.Domain.Sales.Metadata;
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Sales.Factories;

/// <summary>
/// Keeps no per-document state in fields; every call creates and returns a new XmlSaleDocument.
/// </summary>
public class MetadataSaleDocumentFactory : IMetadataSaleDocumentFactory
{
    /// <summary>
    /// Supplies the SaleCharacteristics for each document kind; awaited once per document inside
    /// the Build methods.
    /// </summary>
    private readonly ISaleCharacteristicsFactory saleCharacteristicsFactory;

    /// <summary>
    /// Converts domain positions into XmlSalePosition entries: Publish once per position for
    /// invoices and receipts, PublishCorrection twice per position for published corrections.
    /// </summary>
    private readonly IMetadataSalePositionFactory salePositionFactory;

    public MetadataSaleDocumentFactory(
        ISaleCharacteristicsFactory saleCharacteristicsFactory,
        IMetadataSalePositionFactory salePositionFactory)
    {
        this.saleCharacteristicsFactory = saleCharacteristicsFactory;
        this.salePositionFactory = salePositionFactory;
    }

    /// <summary>
    /// Overwrites the payment registry and form that PrepareCustomizable took from the
    /// characteristics, so it must run after the Build step. With null settings it returns early,
    /// and the characteristic values (or 0 where those were null) stay in place.
    /// </summary>
    private static void ApplyPaymentSettings(XmlSaleDocument document, SalePaymentSettings paymentSettings)
    {
        if (paymentSettings == null)
        {
            return;
        }

        document.PaymentRegistryId = paymentSettings.RegistryId;
        document.PaymentFormId = paymentSettings.PaymentFormId;
    }

    /// <summary>
    /// A draft invoice gets only guid, issuer and dates. Numbering, totals, buyer and positions
    /// keep the PreparePredefined defaults, and FiscalizationState stays Awaiting.
    /// </summary>
    public async Task<XmlSaleDocument> New(Invoice invoice)
    {
        var document = await this.BuildInvoice();

        ApplyPaymentSettings(document, invoice.PaymentSettings);

        // No Id or document number is assigned to a draft; those arrive only through the Number
        // object in Publish.
        document.Guid = invoice.Guid;
        document.IssuerId = invoice.UserId;
        // .Date drops the time of day, and the same issue date feeds all four dates; an issue time
        // of 14:30 yields midnight of that day in each field.
        document.IssueDate = invoice.IssueDate.Date;
        document.OperationDate = invoice.IssueDate.Date;
        document.MaturityDate = invoice.IssueDate.Date;
        document.InRegisterDate = invoice.IssueDate.Date;

        return document;
    }

    /// <summary>
    /// Builds the issued invoice; each value set here replaces the corresponding default from the
    /// Build step.
    /// </summary>
    public async Task<XmlSaleDocument> Publish(IssuedInvoice invoice)
    {
        var document = await this.BuildInvoice();

        ApplyPaymentSettings(document, invoice.PaymentSettings);

        // Number is dereferenced directly, so it must be set. Its id, code, in-series number and
        // period become the document's numbering.
        document.Id = invoice.Number.Id;
        document.DocumentNumber = invoice.Number.DocumentCode;
        document.NumberInSerie = invoice.Number.NumberInSerie;
        document.Period = invoice.Number.Period;

        document.Guid = invoice.Guid;
        document.IssuerId = invoice.UserId;
        // Replaces the Awaiting state set in PreparePredefined.
        document.FiscalizationState = FiscalizationState.InvoiceIssued;
        // The invoice's price type replaces the one from the characteristics. The position loop
        // below passes document.PriceType, so this assignment has to stay before the loop.
        document.PriceType = invoice.PriceType;

        document.IssueDate = invoice.IssueDate.Date;
        document.OperationDate = invoice.IssueDate.Date;
        document.MaturityDate = invoice.IssueDate.Date;
        document.InRegisterDate = invoice.IssueDate.Date;

        // The chained assignment writes the same amount to the value and its PLN counterpart; no
        // currency conversion takes place.
        document.ValueNet = document.ValueNetPln = invoice.ValueNet;
        document.ValueGross = document.ValueGrossPln = invoice.ValueGross;
        document.ValueVat = document.ValueVatPln = invoice.ValueVat;

        // Each line writes the invoice buyer's value to both Buyer and Recipient, which are
        // separate objects created in PreparePredefined. invoice.Buyer is read without a check
        // here, so it must be set.
        document.BuyerId = document.RecipientId = invoice.Buyer.Id;
        document.Buyer.Name = document.Recipient.Name = invoice.Buyer.Name;
        document.Buyer.Nip = document.Recipient.Nip = invoice.Buyer.Nip;
        document.Buyer.Address.Place = document.Recipient.Address.Place = invoice.Buyer.City;
        document.Buyer.Address.Street = document.Recipient.Address.Street = invoice.Buyer.Street;
        document.Buyer.Address.HouseNo = document.Recipient.Address.HouseNo = invoice.Buyer.HouseNo;
        document.Buyer.Address.ApartmentNo = document.Recipient.Address.ApartmentNo = invoice.Buyer.ApartmentNo;
        document.Buyer.Address.PostCode = document.Recipient.Address.PostCode = invoice.Buyer.PostCode;
        // Overwrites the "PL" default even when the buyer's country is null.
        document.Buyer.Address.Country = document.Recipient.Address.Country = invoice.Buyer.Country;

        // Each domain position yields exactly one document position, added in the same order.
        foreach (var position in invoice.Positions)
        {
            document.Positions.Add(this.salePositionFactory.Publish(position, document.VatRegistry, document.PriceType));
        }

        return document;
    }

    /// <summary>
    /// Mirrors the draft invoice but starts from the receipt characteristics.
    /// </summary>
    public async Task<XmlSaleDocument> New(Receipt receipt)
    {
        var document = await this.BuildReceipt();

        ApplyPaymentSettings(document, receipt.PaymentSettings);

        document.Guid = receipt.Guid;
        document.IssuerId = receipt.UserId;
        document.IssueDate = receipt.IssueDate.Date;
        document.OperationDate = receipt.IssueDate.Date;
        document.MaturityDate = receipt.IssueDate.Date;
        document.InRegisterDate = receipt.IssueDate.Date;

        return document;
    }

    /// <summary>
    /// Builds the issued receipt; unlike an invoice, the buyer is optional here.
    /// </summary>
    public async Task<XmlSaleDocument> Publish(IssuedReceipt receipt)
    {
        var document = await this.BuildReceipt();

        ApplyPaymentSettings(document, receipt.PaymentSettings);

        document.Id = receipt.Number.Id;
        document.DocumentNumber = receipt.Number.DocumentCode;
        document.NumberInSerie = receipt.Number.NumberInSerie;
        document.Period = receipt.Number.Period;

        document.Guid = receipt.Guid;
        document.IssuerId = receipt.UserId;
        // Fiscal number and printer number come from the receipt, and the state becomes
        // ReceiptSent rather than InvoiceIssued.
        document.FiscalNumber = receipt.FiscalNumber;
        document.FiscalPrinterNumber = receipt.FiscalPrinterNumber;
        document.FiscalizationState = FiscalizationState.ReceiptSent;
        document.PriceType = receipt.PriceType;

        document.IssueDate = receipt.IssueDate.Date;
        document.OperationDate = receipt.IssueDate.Date;
        document.MaturityDate = receipt.IssueDate.Date;
        document.InRegisterDate = receipt.IssueDate.Date;

        document.ValueNet = document.ValueNetPln = receipt.ValueNet;
        document.ValueGross = document.ValueGrossPln = receipt.ValueGross;
        document.ValueVat = document.ValueVatPln = receipt.ValueVat;

        // String concatenation treats a null part as empty, so the block runs when either Nip or
        // Pesel has text. The ?? falls back only when Nip is null, not when it is empty. Nip null
        // with Pesel "123" gives "P:123", while Nip "" with Pesel "123" gives "".
        if (!string.IsNullOrEmpty(receipt.Nip + receipt.Pesel))
        {
            document.Buyer.Nip = receipt.Nip ?? "P:" + receipt.Pesel;
            document.Recipient.Nip = receipt.Nip ?? "P:" + receipt.Pesel;
        }

        // When a buyer is present, its values overwrite the Nip written just above, so the buyer's
        // own Nip (even if null) wins over the receipt's Nip or Pesel. Without a buyer, BuyerId
        // and RecipientId stay null and the names stay empty.
        if (receipt.Buyer != null)
        {
            document.BuyerId = document.RecipientId = receipt.Buyer.Id;
            document.Buyer.Name = document.Recipient.Name = receipt.Buyer.Name;
            document.Buyer.Nip = document.Recipient.Nip = receipt.Buyer.Nip;

            document.Buyer.Address.Place = document.Recipient.Address.Place = receipt.Buyer.City;
            document.Buyer.Address.Street = document.Recipient.Address.Street = receipt.Buyer.Street;
            document.Buyer.Address.HouseNo = document.Recipient.Address.HouseNo = receipt.Buyer.HouseNo;
            document.Buyer.Address.ApartmentNo = document.Recipient.Address.ApartmentNo = receipt.Buyer.ApartmentNo;
            document.Buyer.Address.PostCode = document.Recipient.Address.PostCode = receipt.Buyer.PostCode;
            document.Buyer.Address.Country = document.Recipient.Address.Country = receipt.Buyer.Country;
        }

        // As for invoices, the factory reads the VAT registry and the receipt's price type already
        // stored on the document.
        foreach (var position in receipt.Positions)
        {
            document.Positions.Add(this.salePositionFactory.Publish(position, document.VatRegistry, document.PriceType));
        }

        return document;
    }

    /// <summary>
    /// Builds a draft receipt correction; PrepareCustomizableForCorrection has already marked it as
    /// a correction.
    /// </summary>
    public async Task<XmlSaleDocument> New(ReceiptCorrection receiptCorrection)
    {
        var document = await this.BuildReceiptCorrection();

        ApplyPaymentSettings(document, receiptCorrection.PaymentSettings);

        document.Guid = receiptCorrection.Guid;
        document.IssuerId = receiptCorrection.UserId;
        document.IssueDate = receiptCorrection.IssueDate.Date;
        // Unlike the plain drafts, the operation date comes from OperationDate while the other
        // three dates use IssueDate.
        document.OperationDate = receiptCorrection.OperationDate.Date;
        document.MaturityDate = receiptCorrection.IssueDate.Date;
        document.InRegisterDate = receiptCorrection.IssueDate.Date;

        // Adds the receipt-origin flag and the link to the corrected document on top of the
        // correction flag set during the Build step.
        document.CreatedFromReceipt = true;
        document.CorrectedDocumentId = receiptCorrection.CorrectedDocumentId;
        document.CorrectionCause = receiptCorrection.CorrectionCause;

        // Links the corrected document by id and number. For receipt corrections the type id, the
        // label and the DebitDocumentToVat character are fixed, whereas invoice corrections use
        // SettlementSale and do not assign DocumentTypeId.
        document.RelatedDocuments.Add(new XmlRelatedDocument
        {
            Id = receiptCorrection.CorrectedDocumentId,
            DocumentNumber = receiptCorrection.CorrectedDocumentNumber,
            DocumentTypeId = 16,
            DocumentType = "Dokumenty korygowane",
            Character = DocumentCharacter.DebitDocumentToVat,
            IsBuffer = false
        });

        return document;
    }

    /// <summary>
    /// Builds the issued receipt correction, combining receipt-style buyer handling with correction
    /// positions and negated totals.
    /// </summary>
    public async Task<XmlSaleDocument> Publish(IssuedReceiptCorrection issuedReceiptCorrection)
    {
        var document = await this.BuildReceiptCorrection();

        ApplyPaymentSettings(document, issuedReceiptCorrection.PaymentSettings);

        document.Id = issuedReceiptCorrection.Number.Id;
        document.DocumentNumber = issuedReceiptCorrection.Number.DocumentCode;
        document.NumberInSerie = issuedReceiptCorrection.Number.NumberInSerie;
        document.Period = issuedReceiptCorrection.Number.Period;

        document.Guid = issuedReceiptCorrection.Guid;
        document.IssuerId = issuedReceiptCorrection.UserId;
        document.PriceType = issuedReceiptCorrection.PriceType;

        document.IssueDate = issuedReceiptCorrection.IssueDate.Date;
        document.OperationDate = issuedReceiptCorrection.OperationDate.Date;
        document.MaturityDate = issuedReceiptCorrection.IssueDate.Date;
        document.InRegisterDate = issuedReceiptCorrection.IssueDate.Date;

        // The fiscal number field takes the correction's ReceiptNumber.
        document.FiscalNumber = issuedReceiptCorrection.ReceiptNumber;
        document.FiscalPrinterNumber = issuedReceiptCorrection.FiscalPrinterNumber;

        // Totals are negated: a ValueNet of 100 is stored as -100 in both ValueNet and
        // ValueNetPln.
        document.ValueNet = document.ValueNetPln = issuedReceiptCorrection.ValueNet * -1;
        document.ValueGross = document.ValueGrossPln = issuedReceiptCorrection.ValueGross * -1;
        document.ValueVat = document.ValueVatPln = issuedReceiptCorrection.ValueVat * -1;

        document.IsCorrection = true;
        document.CreatedFromReceipt = true;
        document.CorrectedDocumentId = issuedReceiptCorrection.CorrectedDocumentId;
        document.CorrectionCause = issuedReceiptCorrection.CorrectionCause;
        // Replaces the NotApplicable default from PreparePredefined.
        document.CashSettled = CashSettledStatus.Uncollected;

        // Follows the same Nip/Pesel rule as receipts, and the buyer block below overrides it when
        // a buyer is set.
        if (!string.IsNullOrEmpty(issuedReceiptCorrection.Nip + issuedReceiptCorrection.Pesel))
        {
            document.Buyer.Nip = issuedReceiptCorrection.Nip ?? "P:" + issuedReceiptCorrection.Pesel;
            document.Recipient.Nip = issuedReceiptCorrection.Nip ?? "P:" + issuedReceiptCorrection.Pesel;
        }

        if (issuedReceiptCorrection.Buyer != null)
        {
            document.BuyerId = document.RecipientId = issuedReceiptCorrection.Buyer.Id;
            document.Buyer.Name = document.Recipient.Name = issuedReceiptCorrection.Buyer.Name;
            document.Buyer.Nip = document.Recipient.Nip = issuedReceiptCorrection.Buyer.Nip;

            document.Buyer.Address.Place = document.Recipient.Address.Place = issuedReceiptCorrection.Buyer.City;
            document.Buyer.Address.Street = document.Recipient.Address.Street = issuedReceiptCorrection.Buyer.Street;
            document.Buyer.Address.HouseNo = document.Recipient.Address.HouseNo = issuedReceiptCorrection.Buyer.HouseNo;
            document.Buyer.Address.ApartmentNo = document.Recipient.Address.ApartmentNo = issuedReceiptCorrection.Buyer.ApartmentNo;
            document.Buyer.Address.PostCode = document.Recipient.Address.PostCode = issuedReceiptCorrection.Buyer.PostCode;
            document.Buyer.Address.Country = document.Recipient.Address.Country = issuedReceiptCorrection.Buyer.Country;
        }

        // NodeId numbers the emitted positions from 1 in insertion order. Each domain position
        // produces two entries, so the first gets 1 and 2, the second 3 and 4, and so on.
        var nodeId = 1;
        foreach (var position in issuedReceiptCorrection.Positions)
        {
            // Both calls receive the same arguments except the last flag, false here and true for
            // the second entry. Apart from NodeId, the returned objects are added exactly as the
            // factory built them.
            var subtracted = this.salePositionFactory.PublishCorrection(
                position,
                document.VatRegistry,
                document.PriceType,
                issuedReceiptCorrection.CorrectedDocumentId,
                issuedReceiptCorrection.CorrectedDocumentNumber,
                position.CorrectedPositionId,
                false);
            subtracted.NodeId = nodeId++;
            document.Positions.Add(subtracted);

            var sourceStub = this.salePositionFactory.PublishCorrection(
                position,
                document.VatRegistry,
                document.PriceType,
                issuedReceiptCorrection.CorrectedDocumentId,
                issuedReceiptCorrection.CorrectedDocumentNumber,
                position.CorrectedPositionId,
                true);
            sourceStub.NodeId = nodeId++;
            document.Positions.Add(sourceStub);
        }

        // Added after the positions; since PreparePredefined created the list empty, this is the
        // only related document.
        document.RelatedDocuments.Add(new XmlRelatedDocument
        {
            Id = issuedReceiptCorrection.CorrectedDocumentId,
            DocumentNumber = issuedReceiptCorrection.CorrectedDocumentNumber,
            DocumentTypeId = 16,
            DocumentType = "Dokumenty korygowane",
            Character = DocumentCharacter.DebitDocumentToVat,
            IsBuffer = false
        });

        return document;
    }

    /// <summary>
    /// Builds a draft invoice correction: dates, the correction cause and the link to the corrected
    /// document, but no numbering, totals or positions.
    /// </summary>
    public async Task<XmlSaleDocument> New(InvoiceCorrection invoiceCorrection)
    {
        var document = await this.BuildInvoiceCorrection();

        ApplyPaymentSettings(document, invoiceCorrection.PaymentSettings);

        document.Guid = invoiceCorrection.Guid;
        document.IssuerId = invoiceCorrection.UserId;
        document.IssueDate = invoiceCorrection.IssueDate.Date;
        document.OperationDate = invoiceCorrection.OperationDate.Date;
        document.MaturityDate = invoiceCorrection.IssueDate.Date;
        // In this draft the register date follows OperationDate, while the maturity and issue
        // dates use IssueDate.
        document.InRegisterDate = invoiceCorrection.OperationDate.Date;

        document.CorrectedDocumentId = invoiceCorrection.CorrectedDocumentId;
        document.CorrectionCause = invoiceCorrection.CorrectionCause;

        // DocumentTypeId is not assigned here, and the character is SettlementSale rather than the
        // receipt correction's DebitDocumentToVat.
        document.RelatedDocuments.Add(new XmlRelatedDocument
        {
            Id = invoiceCorrection.CorrectedDocumentId,
            DocumentNumber = invoiceCorrection.CorrectedDocumentNumber,
            DocumentType = "Dokumenty korygowane",
            Character = DocumentCharacter.SettlementSale,
            IsBuffer = false
        });

        return document;
    }

    /// <summary>
    /// Builds the issued invoice correction; the buyer is required, as for invoices.
    /// </summary>
    public async Task<XmlSaleDocument> Publish(IssuedInvoiceCorrection invoiceCorrection)
    {
        var document = await this.BuildInvoiceCorrection();

        ApplyPaymentSettings(document, invoiceCorrection.PaymentSettings);

        document.Id = invoiceCorrection.Number.Id;
        document.DocumentNumber = invoiceCorrection.Number.DocumentCode;
        document.NumberInSerie = invoiceCorrection.Number.NumberInSerie;
        document.Period = invoiceCorrection.Number.Period;

        document.Guid = invoiceCorrection.Guid;
        document.IssuerId = invoiceCorrection.UserId;
        // Invoice corrections get InvoiceIssued, replacing the Awaiting default.
        document.FiscalizationState = FiscalizationState.InvoiceIssued;
        document.PriceType = invoiceCorrection.PriceType;

        document.IssueDate = invoiceCorrection.IssueDate.Date;
        document.OperationDate = invoiceCorrection.OperationDate.Date;
        document.MaturityDate = invoiceCorrection.IssueDate.Date;
        document.InRegisterDate = invoiceCorrection.IssueDate.Date;

        document.IsCorrection = true;
        document.CorrectedDocumentId = invoiceCorrection.CorrectedDocumentId;
        document.CorrectionCause = invoiceCorrection.CorrectionCause;

        // Negated as for receipt corrections: a ValueGross of 123 is stored as -123 in both gross
        // fields.
        document.ValueNet = document.ValueNetPln = invoiceCorrection.ValueNet * -1;
        document.ValueGross = document.ValueGrossPln = invoiceCorrection.ValueGross * -1;
        document.ValueVat = document.ValueVatPln = invoiceCorrection.ValueVat * -1;

        // invoiceCorrection.Buyer is read without a check, so it must be set.
        document.BuyerId = document.RecipientId = invoiceCorrection.Buyer.Id;
        document.Buyer.Name = document.Recipient.Name = invoiceCorrection.Buyer.Name;
        document.Buyer.Nip = document.Recipient.Nip = invoiceCorrection.Buyer.Nip;
        document.Buyer.Address.Place = document.Recipient.Address.Place = invoiceCorrection.Buyer.City;
        document.Buyer.Address.Street = document.Recipient.Address.Street = invoiceCorrection.Buyer.Street;
        document.Buyer.Address.HouseNo = document.Recipient.Address.HouseNo = invoiceCorrection.Buyer.HouseNo;
        document.Buyer.Address.ApartmentNo = document.Recipient.Address.ApartmentNo = invoiceCorrection.Buyer.ApartmentNo;
        document.Buyer.Address.PostCode = document.Recipient.Address.PostCode = invoiceCorrection.Buyer.PostCode;
        document.Buyer.Address.Country = document.Recipient.Address.Country = invoiceCorrection.Buyer.Country;

        // Uses the same pairwise numbering as receipt corrections: positions 1 and 2 for the first
        // domain position, 3 and 4 for the second.
        var nodeId = 1;
        foreach (var position in invoiceCorrection.Positions)
        {
            var subtracted = this.salePositionFactory.PublishCorrection(
                position,
                document.VatRegistry,
                document.PriceType,
                invoiceCorrection.CorrectedDocumentId,
                invoiceCorrection.CorrectedDocumentNumber,
                position.CorrectedPositionId,
                false);
            // Unlike the receipt variant, the entry from the false call is adjusted afterwards. It
            // gets a fresh Guid, the corrected document id and number, Compensation 1, and
            // quantities and amounts from the position's Source values, with each amount also
            // copied to its PLN field.
            subtracted.Guid = Guid.NewGuid();
            subtracted.CorrectedDocumentId = invoiceCorrection.CorrectedDocumentId;
            subtracted.CorrectedDocumentShortcut = invoiceCorrection.CorrectedDocumentNumber;
            subtracted.NodeId = nodeId++;
            subtracted.Compensation = 1;
            subtracted.UserQuantity = position.SourceUserQuantity;
            subtracted.RecordQuantity = position.SourceRecordQuantity;
            subtracted.ValueNet = subtracted.ValueNetPln = position.SourceValueNet;
            subtracted.ValueGross = subtracted.ValueGrossPln = position.SourceValueGross;
            subtracted.ValueVat = subtracted.ValueVatPln = position.SourceValueVat;
            document.Positions.Add(subtracted);

            var sourceStub = this.salePositionFactory.PublishCorrection(
                position,
                document.VatRegistry,
                document.PriceType,
                invoiceCorrection.CorrectedDocumentId,
                invoiceCorrection.CorrectedDocumentNumber,
                position.CorrectedPositionId,
                true);
            // The entry from the true call also gets a fresh Guid and the corrected document
            // reference, but keeps the quantities and amounts the factory produced.
            sourceStub.Guid = Guid.NewGuid();
            sourceStub.NodeId = nodeId++;
            sourceStub.CorrectedDocumentId = invoiceCorrection.CorrectedDocumentId;
            sourceStub.CorrectedDocumentShortcut = invoiceCorrection.CorrectedDocumentNumber;
            document.Positions.Add(sourceStub);
        }

        document.RelatedDocuments.Add(new XmlRelatedDocument
        {
            Id = invoiceCorrection.CorrectedDocumentId,
            DocumentNumber = invoiceCorrection.CorrectedDocumentNumber,
            DocumentType = "Dokumenty korygowane",
            Character = DocumentCharacter.SettlementSale,
            IsBuffer = false
        });

        return document;
    }

    /// <summary>
    /// Each Build method runs the same two steps: fixed defaults first, then kind-specific
    /// characteristics, which replace defaults such as IsZeroVatRate and PriceType. Reversing the
    /// order would let the defaults overwrite the characteristics.
    /// </summary>
    private async Task<XmlSaleDocument> BuildInvoice()
    {
        var xmlDocument = this.PreparePredefined(new XmlSaleDocument());
        var documentParameters = await this.saleCharacteristicsFactory.CreateForInvoice();
        return this.PrepareCustomizable(xmlDocument, documentParameters);
    }

    /// <summary>
    /// Correction builders use PrepareCustomizableForCorrection, which also sets IsCorrection.
    /// </summary>
    private async Task<XmlSaleDocument> BuildInvoiceCorrection()
    {
        var xmlDocument = this.PreparePredefined(new XmlSaleDocument());
        var documentParameters = await this.saleCharacteristicsFactory.CreateForInvoiceCorrection();
        return this.PrepareCustomizableForCorrection(xmlDocument, documentParameters);
    }

    private async Task<XmlSaleDocument> BuildReceipt()
    {
        var xmlDocument = this.PreparePredefined(new XmlSaleDocument());
        var documentParameters = await this.saleCharacteristicsFactory.CreateForReceipt();
        return this.PrepareCustomizable(xmlDocument, documentParameters);
    }

    private async Task<XmlSaleDocument> BuildReceiptCorrection()
    {
        var xmlDocument = this.PreparePredefined(new XmlSaleDocument());
        var documentParameters = await this.saleCharacteristicsFactory.CreateForReceiptCorrection();
        return this.PrepareCustomizableForCorrection(xmlDocument, documentParameters);
    }

    /// <summary>
    /// Sets the values that do not depend on document kind. Fresh lists let callers Add positions
    /// and related documents. Buyer and Recipient are distinct objects with non-null addresses, so
    /// the Publish methods can write through Address without creating it, and the two contractors
    /// never share state.
    /// </summary>
    private XmlSaleDocument PreparePredefined(XmlSaleDocument xmlDocument)
    {
        xmlDocument.Positions = new List<XmlSalePosition>();
        xmlDocument.RelatedDocuments = new List<XmlRelatedDocument>();

        // Constant values
        xmlDocument.PriceKind = PriceKind.Net;
        xmlDocument.FiscalizationState = FiscalizationState.Awaiting;
        xmlDocument.ReservationType = DocumentReservationType.DoNotReserve;
        xmlDocument.Description = string.Empty;
        xmlDocument.ReceivedBy = string.Empty;
        xmlDocument.Currency = string.Empty;
        // BuyerId and RecipientId stay null unless a Publish method copies a buyer.
        xmlDocument.BuyerId = null;

        xmlDocument.Buyer = new XmlContractor
        {
            Name = string.Empty,
            Address = new XmlAddress()
            {
                Name = "adres domyślny",
                Country = "PL"
            }
        };

        xmlDocument.RecipientId = null;

        xmlDocument.Recipient = new XmlContractor
        {
            Name = string.Empty,
            Address = new XmlAddress()
            {
                Name = "adres domyślny",
                Country = "PL"
            }
        };

        // Empty rather than null; the receipt Publish methods replace it with the printer number.
        xmlDocument.FiscalPrinterNumber = string.Empty;
        xmlDocument.IsActive = true;
        xmlDocument.IsCanceled = false;
        xmlDocument.IsIssued = false;
        xmlDocument.IsArchiveImported = false;
        xmlDocument.IsHmImported = false;
        xmlDocument.IsFromOrder = false;
        xmlDocument.IsFkExported = false;
        xmlDocument.IsSplitPayment = false;
        xmlDocument.IsZeroVatRate = false;
        xmlDocument.MigrationStatus = DocumentMigrationStatus.NotMigrated;
        xmlDocument.CashSettled = CashSettledStatus.NotApplicable;
        xmlDocument.PublishWarehouseDocumentMode = PublishWarehouseDocumentMode.DrawWarehouseDocumentAutomatically;
        xmlDocument.CalculateVatMethod = CalculateVatMethod.ByPositions;
        xmlDocument.RegisterMethod = RegisterMethod.ByRows;

        return xmlDocument;
    }

    /// <summary>
    /// Copies the characteristics onto the document, with nullable ids falling back to 0.
    /// DocumentSerie and DocumentType are dereferenced and must be present.
    /// </summary>
    private XmlSaleDocument PrepareCustomizable(XmlSaleDocument xmlDocument, SaleCharacteristics characteristics)
    {
        xmlDocument.Character = characteristics.Character;
        xmlDocument.DocumentSerie = characteristics.DocumentSerie.Code;
        xmlDocument.PaymentRegistryId = characteristics.PaymentRegistry ?? 0;
        xmlDocument.PaymentFormId = characteristics.PaymentForm ?? 0;
        xmlDocument.DepartmentId = characteristics.Department ?? 0;
        xmlDocument.KindId = characteristics.Kind ?? 0;
        xmlDocument.CatalogId = characteristics.Catalog ?? 0;
        xmlDocument.Marker = (short)(characteristics.Marker ?? 0);
        xmlDocument.DocumentType = characteristics.DocumentType.Code;
        xmlDocument.DocumentName = characteristics.DocumentType.Name;
        xmlDocument.IsZeroVatRate = characteristics.DocumentType.IsZeroVatRate;
        xmlDocument.AccountingPattern = characteristics.DocumentType.AccountingPattern;
        // A plain cast into JpkKind; no range check is made, so an undefined number is carried as
        // an unnamed enum value.
        xmlDocument.Jpk = (JpkKind)characteristics.DocumentType.JPKDocumentKind;
        xmlDocument.Jpk_V7 = characteristics.DocumentType.JPK_V7Attributes;
        xmlDocument.VatRegistry = characteristics.DocumentType.VatRegistry ?? 0;
        xmlDocument.PriceType = characteristics.PriceType;

        // DepartmentInSeries is written only for series flagged IsDepartment; otherwise it keeps
        // whatever the new document had.
        if (characteristics.DocumentSerie.IsDepartment)
        {
            xmlDocument.DepartmentInSeries = characteristics.Department ?? 0;
        }

        return xmlDocument;
    }

    /// <summary>
    /// Performs the same copy as PrepareCustomizable, followed by the correction flag.
    /// </summary>
    private XmlSaleDocument PrepareCustomizableForCorrection(XmlSaleDocument xmlDocument, SaleCharacteristics characteristics)
    {
        xmlDocument.Character = characteristics.Character;
        xmlDocument.DocumentSerie = characteristics.DocumentSerie.Code;
        xmlDocument.PaymentRegistryId = characteristics.PaymentRegistry ?? 0;
        xmlDocument.PaymentFormId = characteristics.PaymentForm ?? 0;
        xmlDocument.DepartmentId = characteristics.Department ?? 0;
        xmlDocument.KindId = characteristics.Kind ?? 0;
        xmlDocument.CatalogId = characteristics.Catalog ?? 0;
        xmlDocument.Marker = (short)(characteristics.Marker ?? 0);
        xmlDocument.DocumentType = characteristics.DocumentType.Code;
        xmlDocument.DocumentName = characteristics.DocumentType.Name;
        xmlDocument.IsZeroVatRate = characteristics.DocumentType.IsZeroVatRate;
        xmlDocument.AccountingPattern = characteristics.DocumentType.AccountingPattern;
        xmlDocument.Jpk = (JpkKind)characteristics.DocumentType.JPKDocumentKind;
        xmlDocument.Jpk_V7 = characteristics.DocumentType.JPK_V7Attributes;
        xmlDocument.VatRegistry = characteristics.DocumentType.VatRegistry ?? 0;
        xmlDocument.PriceType = characteristics.PriceType;

        if (characteristics.DocumentSerie.IsDepartment)
        {
            xmlDocument.DepartmentInSeries = characteristics.Department ?? 0;
        }

        // Every document built through this path is marked as a correction, drafts included.
        xmlDocument.IsCorrection = true;

        return xmlDocument;
    }
}
