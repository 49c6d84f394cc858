/*
 * Defines the Common database module. The constructor registers ten table definitions, each with a
 * SQL creator and a chain of migrations in the listed order, and then ties data-install callbacks
 * to version numbers through AddAfterVersion. The callbacks add dictionaries, dimensions and
 * classification entries through installer services that all share one DapperRepository, and then
 * rebuild the affected classification views, plus the triggers for products. Two callbacks copy
 * old setting rows into newer tables, and two run SQL text read from embedded resources under
 * SqlFilesNamespace. Some callbacks use data that callbacks with lower version numbers create, so
 * those numbers fix the order they depend on.
 */
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Domain.Common.Services;
using Lorvomex.Detal.Server.Domain.Common.SqlCreators;
using Lorvomex.Detal.Server.Domain.Common.TableDefinitions;
using Lorvomex.Detal.Server.Shared;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Resources;

namespace Lorvomex.Detal.Server.Domain.Common
{
    public class SqlModule : SqlModuleDefinition, ISqlModuleDefinition
    {
        private readonly ILogger<SqlModule> logger;
        /// <summary>
        /// The same repository instance is handed to every installer service and to the Setting and
        /// Workstation creators, so all writes made by this module go through it.
        /// </summary>
        private readonly DapperRepository dapperRepository;
        /// <summary>
        /// The four installer services are built in the constructor from dapperRepository rather
        /// than injected, so they exist only inside this module.
        /// </summary>
        private readonly DictionaryInstallerService dictionaryInstallerService;
        private readonly DimensionInstallerService dimensionInstallerService;
        private readonly ClassificationInstallerService classificationInstallerService;
        private readonly SSCommonClassificationTriggerService ssCommonClassificationTriggerService;

        /// <summary>
        /// Classification names passed as the first argument of AddDimensionToClassification. The
        /// product one also names the classification whose triggers updateProductView recreates.
        /// </summary>
        private const string productClassification = "ProductClassification";
        private const string contractorClassification = "ContractorClassification";
        private const string warehouseDocumentClassification = "HMF_WarehouseDocumentClassification";
        private const string saleDocumentClassification = "HMF_SalesInvoiceClassification";
        /// <summary>
        /// Schema passed together with productClassification when the product classification
        /// triggers are recreated.
        /// </summary>
        private const string scheme = "SSCommon";


        public SqlModule(
            ITableDefinitionContainer tableDefinitionContainer
            , IProcedureCreator procedureCreator
            , ITableCreator tableCreator
            , ILogger<SqlModule> logger
            , DapperRepository dapperRepository)
            : base(tableDefinitionContainer)
        {
            this.logger = logger;
            this.dapperRepository = dapperRepository;
            dictionaryInstallerService = new DictionaryInstallerService(dapperRepository);
            dimensionInstallerService = new DimensionInstallerService(dapperRepository);
            classificationInstallerService = new ClassificationInstallerService(dapperRepository);
            ssCommonClassificationTriggerService = new SSCommonClassificationTriggerService(dapperRepository);

            // Each CustomizeTable call registers a table definition, then its creator, then its
            // migrations in the order they are chained. Only the Setting and Workstation creators
            // receive the repository; the others get procedureCreator and tableCreator only.
            CustomizeTable<SettingTableDefinition>(new SettingTableDefinition())
                .AddCreator<SettingSqlCreator>(new SettingSqlCreator(procedureCreator, tableCreator, dapperRepository))
                .AddMigration<SettingTableDefinition.InitMigration>(new SettingTableDefinition.InitMigration());

            CustomizeTable<WorkstationTableDefinition>(new WorkstationTableDefinition())
                .AddCreator<WorkstationSqlCreator>(new WorkstationSqlCreator(procedureCreator, tableCreator, dapperRepository))
                .AddMigration<WorkstationTableDefinition.InitMigration>(new WorkstationTableDefinition.InitMigration());
            
            CustomizeTable<WorkstationBalanceTableDefinition>(new WorkstationBalanceTableDefinition())
                .AddCreator<WorkstationBalanceSqlCreator>(new WorkstationBalanceSqlCreator(procedureCreator, tableCreator))
                .AddMigration<WorkstationBalanceTableDefinition.InitMigration>(new WorkstationBalanceTableDefinition.InitMigration())
                .AddMigration<WorkstationBalanceTableDefinition.RenameWorkstationColumnMigration>(new WorkstationBalanceTableDefinition.RenameWorkstationColumnMigration());

            // This is the longest chain, eight migrations.
            // MoveWorkstationAdditionalPaymentMethodSettingsToNewTable reads the voucher type,
            // series and registry columns of this table.
            CustomizeTable<WorkstationSettingsTableDefinition>(new WorkstationSettingsTableDefinition())
                .AddCreator<WorkstationSettingSqlCreator>(new WorkstationSettingSqlCreator(procedureCreator, tableCreator))
                .AddMigration<WorkstationSettingsTableDefinition.InitMigration>(new WorkstationSettingsTableDefinition.InitMigration())
                .AddMigration<WorkstationSettingsTableDefinition.InvoiceMigration>(new WorkstationSettingsTableDefinition.InvoiceMigration())
                .AddMigration<WorkstationSettingsTableDefinition.VoucherMigration>(new WorkstationSettingsTableDefinition.VoucherMigration())
                .AddMigration<WorkstationSettingsTableDefinition.SalePriceTypeMigration>(new WorkstationSettingsTableDefinition.SalePriceTypeMigration())
                .AddMigration<WorkstationSettingsTableDefinition.GiftCardMigration>(new WorkstationSettingsTableDefinition.GiftCardMigration())
                .AddMigration<WorkstationSettingsTableDefinition.IssueWarehouseMigration>(new WorkstationSettingsTableDefinition.IssueWarehouseMigration())
                .AddMigration<WorkstationSettingsTableDefinition.StandaloneWarehouseDocumentMigration>(new WorkstationSettingsTableDefinition.StandaloneWarehouseDocumentMigration())
                .AddMigration<WorkstationSettingsTableDefinition.PaymentFormsMigration>(new WorkstationSettingsTableDefinition.PaymentFormsMigration());

            // Table for the AdditionalPaymentMethod rows that
            // MoveAdditionalPaymentMethodToNewTable inserts.
            CustomizeTable<AdditionalPaymentMethodTableDefinition>(new AdditionalPaymentMethodTableDefinition())
                .AddCreator<AdditionalPaymentMethodSqlCreator>(new AdditionalPaymentMethodSqlCreator(procedureCreator, tableCreator))
                .AddMigration<AdditionalPaymentMethodTableDefinition.InitMigration>(new AdditionalPaymentMethodTableDefinition.InitMigration());

            // Table for the per-workstation rows that
            // MoveWorkstationAdditionalPaymentMethodSettingsToNewTable inserts.
            CustomizeTable<WorkstationAdditionalPaymentMethodSettingsTableDefinition>(new WorkstationAdditionalPaymentMethodSettingsTableDefinition())
                .AddCreator<WorkstationAdditionalPaymentMethodSettingsSqlCreator>(new WorkstationAdditionalPaymentMethodSettingsSqlCreator(procedureCreator, tableCreator))
                .AddMigration<WorkstationAdditionalPaymentMethodSettingsTableDefinition.InitMigration>(new WorkstationAdditionalPaymentMethodSettingsTableDefinition.InitMigration())
                .AddMigration<WorkstationAdditionalPaymentMethodSettingsTableDefinition.PaymentFormMigration>(new WorkstationAdditionalPaymentMethodSettingsTableDefinition.PaymentFormMigration());

            CustomizeTable<GiftCardTableDefinition>(new GiftCardTableDefinition())
                .AddCreator<GiftCardSqlCreator>(new GiftCardSqlCreator(procedureCreator, tableCreator))
                .AddMigration<GiftCardTableDefinition.InitMigration>(new GiftCardTableDefinition.InitMigration());

            CustomizeTable<GiftCardReleaseTableDefinition>(new GiftCardReleaseTableDefinition())
                .AddCreator<GiftCardReleaseSqlCreator>(new GiftCardReleaseSqlCreator(procedureCreator, tableCreator))
                .AddMigration<GiftCardReleaseTableDefinition.InitMigration>(new GiftCardReleaseTableDefinition.InitMigration());

            CustomizeTable<GiftCardTransactionTableDefinition>(new GiftCardTransactionTableDefinition())
                .AddCreator<GiftCardTransactionSqlCreator>(new GiftCardTransactionSqlCreator(procedureCreator, tableCreator))
                .AddMigration<GiftCardTransactionTableDefinition.InitMigration>(new GiftCardTransactionTableDefinition.InitMigration());

            // InstallDefaultLabels fills labels through the InsertLabelsStmt resource statement at
            // version 22.
            CustomizeTable<LabelTableDefinition>(new LabelTableDefinition())
                .AddCreator<LabelSqlCreator>(new LabelSqlCreator(procedureCreator, tableCreator))
                .AddMigration<LabelTableDefinition.InitMigration>(new LabelTableDefinition.InitMigration())
                .AddMigration<LabelTableDefinition.AddIsDefaultMigration>(new LabelTableDefinition.AddIsDefaultMigration());

            // Several callbacks use what a lower-numbered one created.
            // AddProductGroupAttributeOrder (8) extends the dictionary from AddProductGroup (1),
            // and AddContractorCardNumberToSaleDocument (27) reuses the dimension from
            // AddContractorCardNumber (19).
            AddAfterVersion(1, AddProductGroup);
            AddAfterVersion(8, AddProductGroupAttributeOrder);
            // Both moves share version 10. The workstation move reads the first
            // AdditionalPaymentMethods row, which the payment-method move inserts, so it is
            // registered second.
            AddAfterVersion(10, MoveAdditionalPaymentMethodToNewTable);
            AddAfterVersion(10, MoveWorkstationAdditionalPaymentMethodSettingsToNewTable);
            AddAfterVersion(11, AddProductQuickSaleOrder);
            AddAfterVersion(12, AddProductForAdultsOnly);
            AddAfterVersion(19, AddContractorCardNumber);
            // Versions 22 and 23 match the _022 and _023 resource folders that these two callbacks
            // read.
            AddAfterVersion(22, InstallDefaultLabels);
            AddAfterVersion(23, ExecCreateCustomFieldsReaderAndWriter);
            AddAfterVersion(24, AddWarehouseDocumentSaleDocumentNumber);
            AddAfterVersion(25, AddCorrectionReasonDictionary);
            AddAfterVersion(27, AddContractorCardNumberToSaleDocument);
        }

        /// <summary>
        /// Root of the embedded SQL resources; the ResourceManager base names below extend it with
        /// _022.Scripts and _023.Scripts.
        /// </summary>
        public string SqlFilesNamespace => "Lorvomex.Detal.Server.Domain.Common.Sql";
        /// <summary>
        /// Parsed from the same constant on every read, so each access yields an equal Guid.
        /// </summary>
        public Guid ModuleGuid => Guid.Parse("60d36d4c-6f43-46dc-bb81-b8eff53ec976");
        public string ModuleDescription => "Moduł Common";
        /// <summary>
        /// Target schema version; the highest version with a registered callback here is 27.
        /// </summary>
        public int DbVersion => 30;

        private void AddProductGroupAttributeOrder()
        {
            // Adds an integer attribute to the product group dictionary created at version 1. Its
            // description says that a higher value shows the group higher in the list.
            dictionaryInstallerService.AddAttributeToExistingDictionary_Int(Shared.WellKnown.Dictionary.PRODUCT_GROUP, Shared.WellKnown.Dictionary.Attribute.PRODUCT_GROUP_ORDER, "Im wyższa wartość tym grupa towarowa widoczna wyżej na liście.",1);
        }
        
        private void AddProductGroup()
        {
            var dictionaryName = "ProductGroupDetal";
            var dimensionName = "Grupy towarów Detal";
            // Each later call names what an earlier one created. The dictionary comes first, the
            // dimension refers to it by dictionaryName, and both classification calls refer to the
            // dimension key.
            dictionaryInstallerService.AddDictionary(new DictionaryModel(dimensionName, dictionaryName, Shared.WellKnown.Dictionary.PRODUCT_GROUP));
            dimensionInstallerService.AddDimensionOfDictionaryType(dimensionName, dictionaryName, Shared.WellKnown.Dictionary.PRODUCT_GROUP, Shared.WellKnown.Dimension.PRODUCT_GROUP);
            // The dimension is attached twice: to the product classification through its dedicated
            // method with a classification-dimension key, and to the named productClassification
            // with the dictionary name.
            classificationInstallerService.AddDimensionToClassificationProduct(Shared.WellKnown.Dimension.PRODUCT_GROUP, Shared.WellKnown.ClassificationDimension.PRODUCT_GROUP);
            classificationInstallerService.AddDimensionToClassification(productClassification, dictionaryName, Shared.WellKnown.Dimension.PRODUCT_GROUP);
            // Rebuilds the product triggers and views so that they include the new dimension.
            updateProductView();
        }

        private void AddProductQuickSaleOrder()
        {
            var dimensionName = "ProductQuickSaleOrderDetal";
            var dimensionDescription = "Kolejność szybkiej sprzedaży Detal";
            // Unlike the product group, no dictionary is created here; the dimension holds an
            // Int16 value directly.
            dimensionInstallerService.AddDimensionOfType(dimensionDescription, dimensionName, DimensionInstallerService.DictionaryType.Int16,Shared.WellKnown.Dimension.PRODUCT_QUICK_SALE_ORDER);
            classificationInstallerService.AddDimensionToClassificationProduct(Shared.WellKnown.Dimension.PRODUCT_QUICK_SALE_ORDER, Shared.WellKnown.ClassificationDimension.PRODUCT_QUICK_SALE_ORDER);
            classificationInstallerService.AddDimensionToClassification(productClassification, dimensionName, Shared.WellKnown.Dimension.PRODUCT_QUICK_SALE_ORDER);
            updateProductView();
        }

        private void AddProductForAdultsOnly()
        {
            var dimensionName = "ProductForAdultsOnlyDetal";
            var dimensionDescription = "Sprzedaż powyżej 18 lat Detal";
            // Boolean dimension, otherwise the same three steps and view rebuild as
            // AddProductQuickSaleOrder.
            dimensionInstallerService.AddDimensionOfType(dimensionDescription, dimensionName, DimensionInstallerService.DictionaryType.Boolean, Shared.WellKnown.Dimension.PRODUCT_FOR_ADULTS_ONLY);
            classificationInstallerService.AddDimensionToClassificationProduct(Shared.WellKnown.Dimension.PRODUCT_FOR_ADULTS_ONLY, Shared.WellKnown.ClassificationDimension.PRODUCT_FOR_ADULTS_ONLY);
            classificationInstallerService.AddDimensionToClassification(productClassification, dimensionName, Shared.WellKnown.Dimension.PRODUCT_FOR_ADULTS_ONLY);
            updateProductView();
        }

        /// <summary>
        /// Shared final step of all three product dimension callbacks. It recreates the insert,
        /// update and delete triggers of productClassification in the SSCommon schema, then
        /// refreshes the product classification view and the product card index view.
        /// </summary>
        private void updateProductView()
        {
            ssCommonClassificationTriggerService.CreateTriggerInsert(productClassification, scheme);
            ssCommonClassificationTriggerService.CreateTriggerUpdate(productClassification, scheme);
            ssCommonClassificationTriggerService.CreateTriggerDelete(productClassification, scheme);
            classificationInstallerService.RefreshKL_VIEW_ProductClassification();
            classificationInstallerService.RefreshHmProductsCardIndexView();
        }

        private void AddContractorCardNumber()
        {
            var dimensionName = "ContractorCardNumberDetal";
            var dimensionDescription = "Numer karty Detal";
            // String dimension created at version 19; AddContractorCardNumberToSaleDocument reuses
            // its name, ContractorCardNumberDetal, at version 27.
            dimensionInstallerService.AddDimensionOfType(dimensionDescription, dimensionName, DimensionInstallerService.DictionaryType.String, Shared.WellKnown.Dimension.CONTRACTOR_CARD_NUMBER);
            classificationInstallerService.AddDimensionToClassificationContractor(Shared.WellKnown.Dimension.CONTRACTOR_CARD_NUMBER, Shared.WellKnown.ClassificationDimension.CONTRACTOR_CARD_NUMBER);
            classificationInstallerService.AddDimensionToClassification(contractorClassification, dimensionName, Shared.WellKnown.Dimension.CONTRACTOR_CARD_NUMBER);
            // Contractor views are only refreshed; unlike updateProductView, no triggers are
            // recreated.
            updateContractorView();
        }

        private void AddWarehouseDocumentSaleDocumentNumber()
        {
            var dimensionName = "SaleDocumentNumberDetal";
            var dimensionDescription = "Numer dokumentu sprzedaży Detal";
            // Warehouse-document counterpart: a string dimension attached to the
            // HMF_WarehouseDocumentClassification classification.
            dimensionInstallerService.AddDimensionOfType(dimensionDescription, dimensionName, DimensionInstallerService.DictionaryType.String, Shared.WellKnown.Dimension.SALE_DOCUMENT_NUMBER);
            classificationInstallerService.AddDimensionToClassificationWarehouseDocument(Shared.WellKnown.Dimension.SALE_DOCUMENT_NUMBER, Shared.WellKnown.ClassificationDimension.SALE_DOCUMENT_NUMBER);
            classificationInstallerService.AddDimensionToClassification(warehouseDocumentClassification, dimensionName, Shared.WellKnown.Dimension.SALE_DOCUMENT_NUMBER);
            updateWarehouseDocumentView();
        }

        /// <summary>
        /// Refreshes the contractor classification view and the contractor card index view; called
        /// only from AddContractorCardNumber.
        /// </summary>
        private void updateContractorView()
        {
            classificationInstallerService.RefreshKL_VIEW_ContractorClassification();
            classificationInstallerService.RefreshCommonContractorCardIndexView();
        }

        /// <summary>
        /// The same pair of refreshes for warehouse documents; called only from
        /// AddWarehouseDocumentSaleDocumentNumber.
        /// </summary>
        private void updateWarehouseDocumentView()
        {
            classificationInstallerService.RefreshKL_VIEW_WarehouseDocumentsClassification();
            classificationInstallerService.RefreshWarehosueDocumentsCardIndexView();
        }

        /// <summary>
        /// Turns the single old setting into a row of AdditionalPaymentMethods. Any exception is
        /// logged and not rethrown.
        /// </summary>
        private void MoveAdditionalPaymentMethodToNewTable()
        {
            try
            {
                // Looks up the setting by its well-known Guid through the stored procedure; if
                // there is no setting, there is nothing to move.
                var setting = dapperRepository.Retrieve<Setting>("pos.Settings_RetrieveByGuid", [new SqlParameter("Guid", SqlDbType.UniqueIdentifier) { Value = Shared.WellKnown.Setting.ADDITIONAL_PAYMENT_METHOD_NAME }]);
                if (setting == null) return;

                // The setting is deleted before its text is checked, so an empty ValueString still
                // removes it and leaves no method behind.
                dapperRepository.Delete<Setting>(setting.Id!.Value);
                
                if(string.IsNullOrEmpty(setting.ValueString)) return;
                // Example: a setting with ValueString "Bon" becomes a row with Name "Bon" and
                // IsAvailable true.
                var method = new AdditionalPaymentMethod() { IsAvailable = true, Name = setting.ValueString };
                dapperRepository.Insert(method);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Wystąpił błąd podczas przenoszenia dodatkowej formy płatności");
            }
        }

        /// <summary>
        /// Gives each workstation a link row to the first additional payment method, copying that
        /// workstation's voucher document types, series and registry. Errors are logged and not
        /// rethrown.
        /// </summary>
        private void MoveWorkstationAdditionalPaymentMethodSettingsToNewTable()
        {
            try
            {
                // Only the first AdditionalPaymentMethods row is used. If there is none, for
                // example after the earlier move found an empty setting, nothing is written.
                var method = dapperRepository.RetrieveList<AdditionalPaymentMethod>("pos.AdditionalPaymentMethods_RetrieveAll")?.FirstOrDefault();
                if(method == null) return;

                var workstationsSettings = dapperRepository.RetrieveList<WorkstationSettings>("pos.WorkstationSettings_RetrieveAll");
                // A null list stops the copy; an empty list simply inserts nothing.
                if(workstationsSettings == null) return;

                foreach (var settings in workstationsSettings)
                {
                    // Example: two workstation settings rows yield two inserts. Both point at
                    // method.Id, and each carries its own workstation's PaymentVoucher and
                    // WithdrawalVoucher type and series and its VoucherRegistryId.
                    var participation = new WorkstationAdditionalPaymentMethodSettings()
                    {
                        AdditionalPaymentMethodId = method.Id!.Value,
                        WorkstationId = settings.WorkstationId, 
                        PaymentDocumentTypeId = settings.PaymentVoucherDocumentTypeId, 
                        PaymentDocumentSerieId = settings.PaymentVoucherDocumentSerieId, 
                        WithdrawalDocumentTypeId = settings.WithdrawalVoucherDocumentTypeId, 
                        WithdrawalDocumentSerieId = settings.WithdrawalVoucherDocumentSerieId,
                        RegistryId = settings.VoucherRegistryId
                    };
                    // Each row is inserted on its own. Rows inserted before an exception stay, and
                    // later workstations are skipped because the catch wraps the whole loop.
                    dapperRepository.Insert(participation);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Wystąpił błąd podczas przenoszenia ustawień dodatkowej formy płatności dla stacji roboczych");
            }
        }

        /// <summary>
        /// Inserts six default labels by filling the InsertLabelsStmt resource format string. Each
        /// call passes the name, the constants 0 and 203, a width and height that match the name
        /// (50x30 gives 50 and 30), and the DefaultZpl text followed by a newline.
        /// </summary>
        private void InstallDefaultLabels()
        {
            var assembly = GetType().Assembly;
            var rm = new ResourceManager("Lorvomex.Detal.Server.Domain.Common.Sql._022.Scripts", assembly);
            // Loads the resource set for the current culture, creating it if needed and falling
            // back to parent cultures, and disposes it when the block ends.
            using (rm.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true))
            {
                // The values are put into the statement with string.Format, so its placeholders
                // {0} to {5} take these six arguments in this order.
                dapperRepository.ExecuteCommand(string.Format(rm.GetString("InsertLabelsStmt"), "Etykieta 50x30 z cenami za litr i kg", 0, 203, 50, 30, DefaultZpl._50x30_1 + Environment.NewLine));
                dapperRepository.ExecuteCommand(string.Format(rm.GetString("InsertLabelsStmt"), "Etykieta 50x30 standard", 0, 203, 50, 30, DefaultZpl._50x30_2 + Environment.NewLine));
                dapperRepository.ExecuteCommand(string.Format(rm.GetString("InsertLabelsStmt"), "Etykieta 50x40 z cenami za litr i kg", 0, 203, 50, 40, DefaultZpl._50x40_1 + Environment.NewLine));
                dapperRepository.ExecuteCommand(string.Format(rm.GetString("InsertLabelsStmt"), "Etykieta 50x40 standard", 0, 203, 50, 40, DefaultZpl._50x40_2 + Environment.NewLine));
                dapperRepository.ExecuteCommand(string.Format(rm.GetString("InsertLabelsStmt"), "Etykieta 80x40 z cenami za litr i kg", 0, 203, 80, 40, DefaultZpl._80x40_1 + Environment.NewLine));
                dapperRepository.ExecuteCommand(string.Format(rm.GetString("InsertLabelsStmt"), "Etykieta 80x40 standard", 0, 203, 80, 40, DefaultZpl._80x40_2 + Environment.NewLine));
            }
        }

        /// <summary>
        /// Runs one resource command twice, with "Product" and then "InventoryDocument" substituted
        /// for {0}.
        /// </summary>
        private void ExecCreateCustomFieldsReaderAndWriter()
        {
            var assembly = GetType().Assembly;
            var rm = new ResourceManager("Lorvomex.Detal.Server.Domain.Common.Sql._023.Scripts", assembly);
            using (rm.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true))
            {
                dapperRepository.ExecuteCommand(string.Format(rm.GetString("ExecCreateCustomFieldsReaderAndWriter"), "Product"));
                dapperRepository.ExecuteCommand(string.Format(rm.GetString("ExecCreateCustomFieldsReaderAndWriter"), "InventoryDocument"));
            }
        }

        /// <summary>
        /// Only creates the dictionary; unlike AddProductGroup, it adds no dimension or
        /// classification entry and refreshes no view.
        /// </summary>
        public void AddCorrectionReasonDictionary()
        {
            var dictionaryName = "CorrectionReasonDetal";
            var dimensionName = "Powody korekty Detal";
            dictionaryInstallerService.AddDictionary(new DictionaryModel(dimensionName, dictionaryName, Shared.WellKnown.Dictionary.CORRECTION_REASON));
        }

        /// <summary>
        /// Attaches the version-19 contractor card number dimension to sale documents; the
        /// dimension itself is not created again here.
        /// </summary>
        private void AddContractorCardNumberToSaleDocument()
        {
            var dimensionName = "ContractorCardNumberDetal";
            classificationInstallerService.AddDimensionToClassificationSaleDocument(Shared.WellKnown.Dimension.CONTRACTOR_CARD_NUMBER, Shared.WellKnown.ClassificationDimension.SALE_DOCUMENT_CONTRACTOR_CARD_NUMBER);
            classificationInstallerService.AddDimensionToClassification(saleDocumentClassification, dimensionName, Shared.WellKnown.Dimension.CONTRACTOR_CARD_NUMBER);
            updateSaleDocumentView();
        }

        /// <summary>
        /// Refreshes the sale document classification view and its card index view; called only
        /// from AddContractorCardNumberToSaleDocument.
        /// </summary>
        private void updateSaleDocumentView()
        {
            classificationInstallerService.RefreshKL_VIEW_SaleDocumentsClassification();
            classificationInstallerService.RefreshSaleDocumentsCardIndexView();
        }
    }
}
