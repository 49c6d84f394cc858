/*
 * Defines permission groups and permissions. Each member is tagged with an attribute carrying a
 * GUID-shaped string, Polish display texts and, for permissions, the owning group. Admin-group
 * permissions use 1 to 12 and user-group ones 101 to 115. Aliases take the value of a primary
 * member and repeat its attribute GUID and group, so value checks see one permission. Reflection
 * over the enum's fields still lists each alias as a separate field with a duplicate GUID.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
    using Lorvomex.Detal.Server.Shared.Attributes;

        /// <summary>
        /// Values are 1 and 2, so default(PermissionGroup) is 0 and names no group.
        /// </summary>
        public enum PermissionGroup
        {
            [PermissionGroupDescription("D40E29C5-3C38-4110-BDCE-A382FC7622D7", "Lorvomex Detal - Administracja", "HMF")]
            SmartPOS_Admin = 1,

            [PermissionGroupDescription("BF571F4F-D57A-4A94-A53C-A1BB8516D841", "Lorvomex Detal - Użytkownik", "HMF")]
            SmartPOS_User = 2
        }

        public enum Permission
        {
            // -- SmartPOS_Admin --

            [PermissionDescription("C1E01E9F-709B-451D-ADEF-86FD0CFBA98E", "Zmiana hasła użytkownika", "Użytkownik ma uprawnienie do zmiany haseł innych użytkowników systemu", PermissionGroup.SmartPOS_Admin)]
            CanChangeUserPassword = 1,

            /// <summary>
            /// Value 2. The Users alias shares it, so checking Users or this member tests the same
            /// number.
            /// </summary>
            [PermissionDescription("8FECC851-B0D2-472F-B87E-FBB0875396B5", "Zmiana uprawnień użytkownika", "Użytkownik ma uprawnienie do nadawania i odbierania uprawnień innym użytkownikom systemu", PermissionGroup.SmartPOS_Admin)]
            CanChangeUserPermissions = 2,

            /// <summary>
            /// Value 3, shared by one alias further down whose attribute repeats this GUID and
            /// group.
            /// </summary>
            [PermissionDescription("F7C9BD80-E8FC-4121-97B4-622D5530C425", "Zmiana ustawień systemowych", "Użytkownik ma uprawnienie do zmiany ustawień systemowych", PermissionGroup.SmartPOS_Admin)]
            CanChangeSystemSettings = 3,

            /// <summary>
            /// Value 4. Hr is its alias, so the two names are interchangeable wherever the enum
            /// value is compared.
            /// </summary>
            [PermissionDescription("606A50E3-853D-48D3-A203-E60585D779B9", "Wyświetlenie historii logowań użytkowników", "Użytkownik ma uprawnienie do wyświetlenie historii logowań użytkowników do systemu", PermissionGroup.SmartPOS_Admin)]
            CanViewLogInHistory = 4,

            /// <summary>
            /// Value 5, aliased by ProductGroups_View; either name casts to 5.
            /// </summary>
            [PermissionDescription("135C9F1C-F656-47E3-98F8-2FCB0C1B211C", "Zmiana grup towarowych", "Użytkownik ma uprawnienie do zmiany grup towarów", PermissionGroup.SmartPOS_Admin)]
            CanChangeProductGroups = 5,

            /// <summary>
            /// Value 6, aliased by EditUsers, so Enum.Parse of either name returns the same value.
            /// </summary>
            [PermissionDescription("2386368E-A100-4729-BC99-5C0CBF093F70", "Zmiana karty logowania użytkownika", "Użytkownik ma uprawnienie do zmiany karty logowania innych użytkowników systemu", PermissionGroup.SmartPOS_Admin)]
            CanChangeUserCard = 6,

            /// <summary>
            /// Value 7 with no alias, so it is the only name the runtime can return for 7.
            /// </summary>
            [PermissionDescription("31122B63-5258-4B62-B9C5-D5370816BF5C", "Zmiana licencji", "Użytkownik ma uprawnienie do wyświetlenia i zmiany klucza licencyjnego", PermissionGroup.SmartPOS_Admin)]
            CanChangeLicence = 7,

            /// <summary>
            /// Value 8. WorkstationsModule_WorkstationsSettingsDelete is the alias carrying the
            /// same GUID.
            /// </summary>
            [PermissionDescription("C018AC6B-0E75-4BDF-834F-F496DCC9494D", "Usunięcie stacji roboczej", "Użytkownik ma uprawnienie do usuwania stacji roboczych", PermissionGroup.SmartPOS_Admin)]
            CanDeleteWorkstation = 8,

            /// <summary>
            /// Value 9. Access_EditorPanel aliases it with an identical attribute.
            /// </summary>
            [PermissionDescription("5D106893-50DD-4BE0-B668-C2357BA43553", "Edytowanie etykiet", "Użytkownik ma uprawnienie do edytowania etykiet", PermissionGroup.SmartPOS_Admin)]
            CanEditLabels = 9,

            /// <summary>
            /// Value 10. UnitsOfMeasure_View aliases it, so the two compare equal.
            /// </summary>
            [PermissionDescription("2249A447-E37E-4DB1-AD03-F8339C0E106F", "Edytowanie jednostek miar", "Użytkownik ma uprawnienie do edytowania jednostek miar", PermissionGroup.SmartPOS_Admin)]
            CanEditUnitsOfMeasurement = 10,

            /// <summary>
            /// Value 11, aliased by WorkstationsEdit. The user-group CanChangeWorkstationSettings,
            /// 106, has its own GUID, so the two are separate permissions despite the similar
            /// wording.
            /// </summary>
            [PermissionDescription("BF5DEB1E-6000-41CD-9434-F35E43881EE1", "Edytowanie ustawień stacji roboczych", "Użytkownik ma uprawnienie do edytowania ustawień stacji roboczych", PermissionGroup.SmartPOS_Admin)]
            CanEditWorkstationSettings = 11,

            /// <summary>
            /// Value 12, the highest admin value. ViewClientDiagnostics and ProtoRoleManage both
            /// resolve to it, so three names share one GUID.
            /// </summary>
            [PermissionDescription("7B7F5371-4D50-49E8-A931-DC8D09E31B60", "Wyświetlanie logów diagnostycznych", "Użytkownik ma uprawnienie do wyświetlania i pobierania logów diagnostycznych klientów", PermissionGroup.SmartPOS_Admin)]
            CanViewClientDiagnostics = 12,

            // -- SmartPOS_User --

            [PermissionDescription("0B3AD0FC-9682-45B4-A6C8-59F235D6C006", "Nadawanie rabatów", "Użytkownik ma uprawnienie do nadawania rabatów", PermissionGroup.SmartPOS_User)]
            CanSetDiscount = 101,

            /// <summary>
            /// Value 102, aliased by SellPage_SetPrice. User-group values start at 101 with
            /// CanSetDiscount, leaving 13 to 100 unassigned.
            /// </summary>
            [PermissionDescription("4E299488-3CBE-418D-9F17-A04B83B741CA", "Zmiana ceny", "Użytkownik ma uprawnienie do zmiany ceny", PermissionGroup.SmartPOS_User)]
            CanSetPrice = 102,

            /// <summary>
            /// Value 103. SaleCancelation aliases it and shares the attribute's GUID and group.
            /// </summary>
            [PermissionDescription("F115D4E2-A86D-4CBF-A793-F35044D22CF8", "Anulowanie sprzedaży", "Użytkownik ma uprawnienie do anulowania sprzedaży", PermissionGroup.SmartPOS_User)]
            CanCancelSale = 103,

            /// <summary>
            /// Value 104. SellPage_RemovePosition aliases it.
            /// </summary>
            [PermissionDescription("9D72235B-911A-455E-8585-AE1AA1EBC666", "Usuwanie pozycji", "Użytkownik ma uprawnienie do usuwania pozycji z paragonu/faktury", PermissionGroup.SmartPOS_User)]
            CanRemovePosition = 104,

            /// <summary>
            /// Value 105, aliased by WAREHOUSES_STATUS_OVERVIEW. CanViewAllStockStatuses, 107, has
            /// its own GUID, so holding one does not imply the other.
            /// </summary>
            [PermissionDescription("E6B47AAE-2E6F-403B-84B9-B394EB907880", "Podgląd stanu handlowego towaru", "Użytkownik ma uprawnienie do podglądu stanu handlowego towaru", PermissionGroup.SmartPOS_User)]
            CanStockStatusOverview = 105,

            /// <summary>
            /// Value 106. Access_Managment aliases it.
            /// </summary>
            [PermissionDescription("553B6AB0-0393-4C3D-9AE9-DAE63395E058", "Zmiana ustawień stacji roboczej", "Użytkownik ma uprawnienie do zmiany ustawień stacji roboczej", PermissionGroup.SmartPOS_User)]
            CanChangeWorkstationSettings = 106,

            /// <summary>
            /// Value 107. PRODUCTS_STOCK_LEVELS_VIEW aliases it.
            /// </summary>
            [PermissionDescription("DF71EF82-6B54-46F5-AD94-91278B266BAB", "Podgląd wszystkich stanów magazynowych towaru", "Użytkownik ma uprawnienie do podglądu wszystkich stanów magazynowych towaru", PermissionGroup.SmartPOS_User)]
            CanViewAllStockStatuses = 107,

            /// <summary>
            /// Value 108. ViewCashRegisterStatus aliases it and differs only by the Can prefix.
            /// </summary>
            [PermissionDescription("101530AB-1BA5-4FE1-8B00-68EAD5C3A25D", "Podgląd stanu kasy", "Użytkownik ma uprawnienie do podglądu stanu kasy", PermissionGroup.SmartPOS_User)]
            CanViewCashRegisterStatus = 108,

            /// <summary>
            /// Value 109. PTD001 aliases it.
            /// </summary>
            [PermissionDescription("69D51D10-3B69-4A70-BB51-57211910E5D5", "Wydawanie kart podarunkowych", "Użytkownik ma uprawnienie do wydawania kart podarunkowych", PermissionGroup.SmartPOS_User)]
            CanIssueGiftCard = 109,

            /// <summary>
            /// Value 110. POS_AcceptPayments and MarkPaymentAsCompleted both alias it, so three
            /// names share one GUID.
            /// </summary>
            [PermissionDescription("615AB6C4-47BB-4AD4-BF91-F81FFA3ABAB9", "Oznaczanie płatności jako zakończona", "Użytkownik ma uprawnienie do oznaczenia płatności jako zakończona", PermissionGroup.SmartPOS_User)]
            CanMarkPaymentAsCompleted = 110,

            /// <summary>
            /// Value 111. CardIndexContractors and ContractorCardIndexAccessAccess both alias it.
            /// </summary>
            [PermissionDescription("8CB9FFE0-275A-4852-A0E3-A4FD625DD5FD", "Podgląd kartoteki kontrahentów", "Użytkownik ma uprawnienie do podglądu kartoteki kontrahentów", PermissionGroup.SmartPOS_User)]
            CanOpenContractorCardIndex = 111,

            /// <summary>
            /// Value 112. UpgradeCustomer aliases it.
            /// </summary>
            [PermissionDescription("A273B591-436D-4B51-AB79-9B248C0B1648", "Wydawanie kart klienta", "Użytkownik ma uprawnienie do przypisania karty klienta do wybranego kontrahenta", PermissionGroup.SmartPOS_User)]
            CanAssignContractorClientCard = 112,

            /// <summary>
            /// Value 113. PRODUCTS_LABELS_PRINT and LabelPrinting both alias it.
            /// </summary>
            [PermissionDescription("1A6418BA-AE0C-4D5A-9F03-2D867654673C", "Drukowanie etykiet", "Użytkownik ma uprawnienie do drukowania etykiet", PermissionGroup.SmartPOS_User)]
            CanPrintLabels = 113,

            /// <summary>
            /// Value 114. CardIndexSaleDocumentsRead and ProductCardIndexAccess both alias it.
            /// </summary>
            [PermissionDescription("AE9B9ABF-AD64-4EF2-B71D-97B6C25FE046", "Podgląd kartoteki dokumentów sprzedaży", "Użytkownik ma uprawnienie do podglądu kartoteki dokumentów sprzedaży", PermissionGroup.SmartPOS_User)]
            CanOpenSaleDocumentCardIndex = 114,

            /// <summary>
            /// Value 115, the highest. CardIndexPaymentsRead and GiftCardCardIndexAccess both alias
            /// it.
            /// </summary>
            [PermissionDescription("D9E33A74-635B-4503-81AC-05D108842599", "Podgląd kartoteki płatności", "Użytkownik ma uprawnienie do podglądu kartoteki płatności", PermissionGroup.SmartPOS_User)]
            CanOpenPaymentCardIndex = 115,

            // -- Nazwy uprawnień z innych wersji (aliasy) --

            [PermissionDescription("BF5DEB1E-6000-41CD-9434-F35E43881EE1", "Edytowanie ustawień stacji roboczych", "Użytkownik ma uprawnienie do edytowania ustawień stacji roboczych", PermissionGroup.SmartPOS_Admin)]
            WorkstationsEdit = CanEditWorkstationSettings,

            /// <summary>
            /// Alias of value 8. Enum names are separate fields, so reflection reading this
            /// attribute gets the same GUID as CanDeleteWorkstation, and a lookup keyed by that
            /// GUID sees it twice.
            /// </summary>
            [PermissionDescription("C018AC6B-0E75-4BDF-834F-F496DCC9494D", "Usunięcie stacji roboczej", "Użytkownik ma uprawnienie do usuwania stacji roboczych", PermissionGroup.SmartPOS_Admin)]
            WorkstationsModule_WorkstationsSettingsDelete = CanDeleteWorkstation,

            [PermissionDescription("7B7F5371-4D50-49E8-A931-DC8D09E31B60", "Wyświetlanie logów diagnostycznych", "Użytkownik ma uprawnienie do wyświetlania i pobierania logów diagnostycznych klientów", PermissionGroup.SmartPOS_Admin)]
            ViewClientDiagnostics = CanViewClientDiagnostics,

            /// <summary>
            /// Second alias of value 12. Another alias stays consistent with its peers only if it
            /// takes the same value and a copied attribute.
            /// </summary>
            [PermissionDescription("7B7F5371-4D50-49E8-A931-DC8D09E31B60", "Wyświetlanie logów diagnostycznych", "Użytkownik ma uprawnienie do wyświetlania i pobierania logów diagnostycznych klientów", PermissionGroup.SmartPOS_Admin)]
            ProtoRoleManage = CanViewClientDiagnostics,

            /// <summary>
            /// Alias of value 2, repeating that member's GUID and group.
            /// </summary>
            [PermissionDescription("8FECC851-B0D2-472F-B87E-FBB0875396B5", "Zmiana uprawnień użytkownika", "Użytkownik ma uprawnienie do nadawania i odbierania uprawnień innym użytkownikom systemu", PermissionGroup.SmartPOS_Admin)]
            Users = CanChangeUserPermissions,

            [PermissionDescription("2386368E-A100-4729-BC99-5C0CBF093F70", "Zmiana karty logowania użytkownika", "Użytkownik ma uprawnienie do zmiany karty logowania innych użytkowników systemu", PermissionGroup.SmartPOS_Admin)]
            EditUsers = CanChangeUserCard,

            /// <summary>
            /// Alias of value 4, repeating that member's GUID and group.
            /// </summary>
            [PermissionDescription("606A50E3-853D-48D3-A203-E60585D779B9", "Wyświetlenie historii logowań użytkowników", "Użytkownik ma uprawnienie do wyświetlenie historii logowań użytkowników do systemu", PermissionGroup.SmartPOS_Admin)]
            Hr = CanViewLogInHistory,

            [PermissionDescription("2249A447-E37E-4DB1-AD03-F8339C0E106F", "Edytowanie jednostek miar", "Użytkownik ma uprawnienie do edytowania jednostek miar", PermissionGroup.SmartPOS_Admin)]
            UnitsOfMeasure_View = CanEditUnitsOfMeasurement,

            [PermissionDescription("135C9F1C-F656-47E3-98F8-2FCB0C1B211C", "Zmiana grup towarowych", "Użytkownik ma uprawnienie do zmiany grup towarów", PermissionGroup.SmartPOS_Admin)]
            ProductGroups_View = CanChangeProductGroups,

            /// <summary>
            /// Alias of value 3, repeating that member's GUID and group.
            /// </summary>
            [PermissionDescription("F7C9BD80-E8FC-4121-97B4-622D5530C425", "Zmiana ustawień systemowych", "Użytkownik ma uprawnienie do zmiany ustawień systemowych", PermissionGroup.SmartPOS_Admin)]
            LORVOMEX_SETTINGS = CanChangeSystemSettings,

            [PermissionDescription("5D106893-50DD-4BE0-B668-C2357BA43553", "Edytowanie etykiet", "Użytkownik ma uprawnienie do edytowania etykiet", PermissionGroup.SmartPOS_Admin)]
            Access_EditorPanel = CanEditLabels,

            /// <summary>
            /// Alias of CanSetDiscount, value 101, the first user-group permission.
            /// </summary>
            [PermissionDescription("0B3AD0FC-9682-45B4-A6C8-59F235D6C006", "Nadawanie rabatów", "Użytkownik ma uprawnienie do nadawania rabatów", PermissionGroup.SmartPOS_User)]
            SellPage_SetDiscount = CanSetDiscount,

            [PermissionDescription("4E299488-3CBE-418D-9F17-A04B83B741CA", "Zmiana ceny", "Użytkownik ma uprawnienie do zmiany ceny", PermissionGroup.SmartPOS_User)]
            SellPage_SetPrice = CanSetPrice,

            [PermissionDescription("F115D4E2-A86D-4CBF-A793-F35044D22CF8", "Anulowanie sprzedaży", "Użytkownik ma uprawnienie do anulowania sprzedaży", PermissionGroup.SmartPOS_User)]
            SaleCancelation = CanCancelSale,

            [PermissionDescription("9D72235B-911A-455E-8585-AE1AA1EBC666", "Usuwanie pozycji", "Użytkownik ma uprawnienie do usuwania pozycji z paragonu/faktury", PermissionGroup.SmartPOS_User)]
            SellPage_RemovePosition = CanRemovePosition,

            [PermissionDescription("E6B47AAE-2E6F-403B-84B9-B394EB907880", "Podgląd stanu handlowego towaru", "Użytkownik ma uprawnienie do podglądu stanu handlowego towaru", PermissionGroup.SmartPOS_User)]
            WAREHOUSES_STATUS_OVERVIEW = CanStockStatusOverview,

            [PermissionDescription("553B6AB0-0393-4C3D-9AE9-DAE63395E058", "Zmiana ustawień stacji roboczej", "Użytkownik ma uprawnienie do zmiany ustawień stacji roboczej", PermissionGroup.SmartPOS_User)]
            Access_Managment = CanChangeWorkstationSettings,

            [PermissionDescription("DF71EF82-6B54-46F5-AD94-91278B266BAB", "Podgląd wszystkich stanów magazynowych towaru", "Użytkownik ma uprawnienie do podglądu wszystkich stanów magazynowych towaru", PermissionGroup.SmartPOS_User)]
            PRODUCTS_STOCK_LEVELS_VIEW = CanViewAllStockStatuses,

            [PermissionDescription("101530AB-1BA5-4FE1-8B00-68EAD5C3A25D", "Podgląd stanu kasy", "Użytkownik ma uprawnienie do podglądu stanu kasy", PermissionGroup.SmartPOS_User)]
            ViewCashRegisterStatus = CanViewCashRegisterStatus,

            /// <summary>
            /// Alias of value 109; the name is used as it stands and carries the same GUID.
            /// </summary>
            [PermissionDescription("69D51D10-3B69-4A70-BB51-57211910E5D5", "Wydawanie kart podarunkowych", "Użytkownik ma uprawnienie do wydawania kart podarunkowych", PermissionGroup.SmartPOS_User)]
            PTD001 = CanIssueGiftCard,

            [PermissionDescription("615AB6C4-47BB-4AD4-BF91-F81FFA3ABAB9", "Oznaczanie płatności jako zakończona", "Użytkownik ma uprawnienie do oznaczenia płatności jako zakończona", PermissionGroup.SmartPOS_User)]
            POS_AcceptPayments = CanMarkPaymentAsCompleted,

            /// <summary>
            /// Alias of value 110 sharing its GUID; the name matches the primary without the Can
            /// prefix.
            /// </summary>
            [PermissionDescription("615AB6C4-47BB-4AD4-BF91-F81FFA3ABAB9", "Oznaczanie płatności jako zakończona", "Użytkownik ma uprawnienie do oznaczenia płatności jako zakończona", PermissionGroup.SmartPOS_User)]
            MarkPaymentAsCompleted = CanMarkPaymentAsCompleted,

            [PermissionDescription("A273B591-436D-4B51-AB79-9B248C0B1648", "Wydawanie kart klienta", "Użytkownik ma uprawnienie do przypisania karty klienta do wybranego kontrahenta", PermissionGroup.SmartPOS_User)]
            UpgradeCustomer = CanAssignContractorClientCard,

            [PermissionDescription("1A6418BA-AE0C-4D5A-9F03-2D867654673C", "Drukowanie etykiet", "Użytkownik ma uprawnienie do drukowania etykiet", PermissionGroup.SmartPOS_User)]
            PRODUCTS_LABELS_PRINT = CanPrintLabels,

            /// <summary>
            /// Second alias of 113; it and the primary carry the same attribute data.
            /// </summary>
            [PermissionDescription("1A6418BA-AE0C-4D5A-9F03-2D867654673C", "Drukowanie etykiet", "Użytkownik ma uprawnienie do drukowania etykiet", PermissionGroup.SmartPOS_User)]
            LabelPrinting = CanPrintLabels,

            [PermissionDescription("AE9B9ABF-AD64-4EF2-B71D-97B6C25FE046", "Podgląd kartoteki dokumentów sprzedaży", "Użytkownik ma uprawnienie do podglądu kartoteki dokumentów sprzedaży", PermissionGroup.SmartPOS_User)]
            CardIndexSaleDocumentsRead = CanOpenSaleDocumentCardIndex,

            /// <summary>
            /// Second alias of 114, carrying that member's GUID and group.
            /// </summary>
            [PermissionDescription("AE9B9ABF-AD64-4EF2-B71D-97B6C25FE046", "Podgląd kartoteki dokumentów sprzedaży", "Użytkownik ma uprawnienie do podglądu kartoteki dokumentów sprzedaży", PermissionGroup.SmartPOS_User)]
            ProductCardIndexAccess = CanOpenSaleDocumentCardIndex,

            [PermissionDescription("D9E33A74-635B-4503-81AC-05D108842599", "Podgląd kartoteki płatności", "Użytkownik ma uprawnienie do podglądu kartoteki płatności", PermissionGroup.SmartPOS_User)]
            CardIndexPaymentsRead = CanOpenPaymentCardIndex,

            /// <summary>
            /// Second alias of 115, carrying that member's GUID and group.
            /// </summary>
            [PermissionDescription("D9E33A74-635B-4503-81AC-05D108842599", "Podgląd kartoteki płatności", "Użytkownik ma uprawnienie do podglądu kartoteki płatności", PermissionGroup.SmartPOS_User)]
            GiftCardCardIndexAccess = CanOpenPaymentCardIndex,

            [PermissionDescription("8CB9FFE0-275A-4852-A0E3-A4FD625DD5FD", "Podgląd kartoteki kontrahentów", "Użytkownik ma uprawnienie do podglądu kartoteki kontrahentów", PermissionGroup.SmartPOS_User)]
            CardIndexContractors = CanOpenContractorCardIndex,

            /// <summary>
            /// Last member, a second alias of 111, so the enum ends on a repeated value rather than
            /// a new one.
            /// </summary>
            [PermissionDescription("8CB9FFE0-275A-4852-A0E3-A4FD625DD5FD", "Podgląd kartoteki kontrahentów", "Użytkownik ma uprawnienie do podglądu kartoteki kontrahentów", PermissionGroup.SmartPOS_User)]
            ContractorCardIndexAccessAccess = CanOpenContractorCardIndex
        }
}
