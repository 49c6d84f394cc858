/*
 * Enums with explicit integer values, many with alias members set equal to a primary member.
 * Aliases add names only: comparisons, casts and integers see one value, Enum.ToString may return
 * any name for a shared value, and a switch can't hold two aliases as separate case labels.
 * WarehousePositionType and DocumentRelationType use short as their underlying type, so their
 * values are limited to 32767.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
    using System.ComponentModel;

        public class LorvomexEnums
        {
            /// <summary>
            /// The first three members take 0, 1 and 2 in declaration order. NotMigrated and Unused
            /// equal the first, so an unset field matches all three of those names.
            /// </summary>
            public enum DocumentMigrationStatus
            {
                SERP,
                Lorvomex2,
                IncorrectLorvomex2,
                NotMigrated = SERP,
                Unused = SERP
            }

            /// <summary>
            /// Values are explicit, unordered in the source and have gaps (44 is unused), so
            /// Enum.IsDefined rejects such numbers and code must not assume contiguity. For
            /// example, Paragon, Receipt, PAParagon and DebitDocumentToVat all equal PAR, 50.
            /// </summary>
            public enum DocumentCharacter
            {
                ZMO = 86,
                ZWO = 103,
                ZMW = 87,
                ZWW = 104,

                NAL = 58,
                ZOB = 59,

                KP = 60,
                KW = 61,
                BP = 62,
                BW = 63,
                IP = 64,
                IW = 65,

                TRPlus = 66,
                TRMinus = 67,

                FVZ = 68,
                RUZ = 70,
                DIM = 72,

                ZRZ = 97,
                FVR = 99,
                FVM = 106,

                WNT = 115,

                FWZ = 138,

                // zakupowe
                FZK = 69,
                FWZK = 139,
                RKZ = 71,
                DMK = 73,

                ZRK = 98,
                FRK = 100,
                FMK = 107,

                WNK = 121,

                DEX = 46,
                PAR = 50,
                SRS = 79,
                RUS = 42,

                REX = 126,
                FVSM = 124,

                // sprzedażowe
                FVS = 40,
                FVW = 101,
                SKO = 134,
                SKW = 150,
                WDT = 114,
                SZA = 136,
                SZW = 152,

                DXK = 45,
                PRK = 51,
                SRK = 80,
                RKS = 43,

                RXK = 127,
                FVMK = 125,

                // sprzedażowe
                FKS = 41,
                FKW = 102,
                SKK = 135,
                SKWK = 151,
                WKS = 118,
                WDTK = 120,

                PW = 74,
                RW = 76,
                WZ = 78,
                PZ = 89,
                MMPlus = 82,
                MMMinus = 84,

                PWK = 75,
                RWK = 77,
                WZK = 88,
                MKPlus = 83,
                MKMinus = 85,
                PZK = 81,
                KWM = 90,

                FZS = 108,
                ZKS = 112,

                FZZ = 128,
                ZKZ = 113,

                KZS = 109,
                ZSK = 122,

                KZZ = 111,
                ZZK = 123,

                FWS = 116,
                FWEZ = 117,
                WKZ = 119,

                WDP = 129,
                WPK = 130,
                PZP = 131,
                PPK = 132,
                /// <summary>
                /// From here on every member is an alias. KP, 60, alone gains CPW,
                /// CashRegisterCardReceipt, Payment, CashInflow and PaymentReceipt, so turning 60
                /// back into text gives one unspecified name among six.
                /// </summary>
                DebitDocumentToVat = PAR,
                Paragon = PAR,
                Faktura = FVS,
                WarehouseExpense = WZ,
                CPW = KP,
                CWW = KW,
                PO = BP,
                WB = BW,
                PPU = IP,
                WPU = IW,
                CashRegisterCardReceipt = KP,
                CardReceipt = BP,
                CashBack = IP,
                SettlementSale = FVS,
                Receipt = PAR,
                PAParagon = PAR,
                PAKorygujacyParagon = PRK,
                Invoice = FVS,
                FVSprzedaz = FVS,
                FVKorygujacaSprzedaz = FKS,
                WarehouseDocument = WZ,
                Payment = KP,
                Withdrawal = KW,
                DownPayment = BP,
                SettlementReversal = BW,
                PaymentAdvance = IP,
                Reversal = IW,
                CashInflow = KP,
                CashOutflow = BP,
                MixedDocument = IP,
                PaymentReceipt = KP,
                WithdrawalReceipt = KW,
                PaymentDeclaration = BP,
                WithdrawalDeclaration = BW,
                PaymentDeclarationCorrection = IP,
                WithdrawalDeclarationCorrection = IW,
                WarehouseReleaseDocument = WZ,
                WzRozchodWewnetrzny = WZ
            }

            /// <summary>
            /// Values start at 1, so default(ModifyType) is 0 and matches neither member.
            /// </summary>
            public enum ModifyType
            {
                InsertOrUpdate = 1,
                Delete = 2
            }

            /// <summary>
            /// Created and its alias New equal 0, which is also the value of an unassigned field.
            /// </summary>
            public enum ModificationStatus
            {
                Created = 0,
                Updated = 1,
                Deleted = 2,
                New = Created
            }

            /// <summary>
            /// Continous is 0 and the default. Each period has a short alias, such as Year for
            /// Yearly.
            /// </summary>
            public enum DocumentSerieNumeration
            {
                Continous = 0,
                Yearly = 1,
                Monthly = 2,
                Daily = 3,
                WithoutPeriod = Continous,
                Year = Yearly,
                Month = Monthly,
                Day = Daily
            }

            /// <summary>
            /// ServiceProfit, 4, takes seven aliases, and Article, 0, takes ITEM, Product and
            /// SaleItem. Bundle equals Kit, 2.
            /// </summary>
            public enum ProductType
            {
                Article = 0,

                Service = 1,

                Kit = 2,

                Set = 3,

                ServiceProfit = 4,
                ITEM = Article,
                Product = Article,
                Demand = ServiceProfit,
                Other = ServiceProfit,
                Charge = ServiceProfit,
                Card = ServiceProfit,
                Fuel = ServiceProfit,
                PETRO_DOSATOR = ServiceProfit,
                FoodbackServiceFee = ServiceProfit,
                SaleItem = Article,
                Bundle = Kit
            }

            /// <summary>
            /// Undefined is 0 and the default. sk1, Brutto and Sale equal Gross, 1; Net, 2, has no
            /// alias.
            /// </summary>
            public enum PriceKind
            {
                Undefined = 0,
                Gross = 1, // Brutto
                Net = 2, // Netto
                sk1 = Gross,
                Brutto = Gross,
                Sale = Gross
            }

            /// <summary>
            /// Business is 0, NaturalPersonBusiness 1 and NaturalPerson 2. Description sits only on
            /// these three fields, so reflection through COMPANY, PERSON or PERSON_COMPANY finds
            /// none.
            /// </summary>
            public enum ContractorKindType
            {
                [Description("Firma")]
                Business = 0,

                [Description("Osoba fizyczna (firma)")]
                NaturalPersonBusiness = 1,

                [Description("Osoba fizyczna")]
                NaturalPerson = 2,
                COMPANY = Business,
                PERSON = NaturalPerson,
                PERSON_COMPANY = NaturalPersonBusiness
            }

            /// <summary>
            /// Implicit values are Product 0 and Sum 1; ByPositions equals Product.
            /// </summary>
            public enum CalculateVatMethod
            {
                Product,
                Sum,
                ByPositions = Product
            }

            /// <summary>
            /// Values jump from 4 (PriceD) to 16 (PriceE), so letters don't map to consecutive
            /// integers: PriceT is 31. Some aliases chain through other aliases; NetPurchasePrice
            /// equals CenaEwidencyjnaNetto, which equals Undefined, 0.
            /// </summary>
            public enum SalePriceType
            {
                Undefined = 0,
                PriceA = 1,
                PriceB = 2,
                PriceC = 3,
                PriceD = 4,
                PriceE = 16,
                PriceF = 17,
                PriceG = 18,
                PriceH = 19,
                PriceI = 20,
                PriceJ = 21,
                PriceK = 22,
                PriceL = 23,
                PriceM = 24,
                PriceN = 25,
                PriceO = 26,
                PriceP = 27,
                PriceQ = 28,
                PriceR = 29,
                PriceS = 30,
                PriceT = 31,
                CenaEwidencyjnaNetto = Undefined,
                Base = PriceA,
                CenaHurtowa = PriceD,
                NetPurchasePrice = CenaEwidencyjnaNetto,
                Gross = Base,
                NettSell = Base,
                PLN = Base,
                FR = Base,
                DefaultForReceipt = Base,
                G4 = PriceD,
                Retail = Base
            }

            /// <summary>
            /// A single member valued 30400, so casting it to int yields that number.
            /// </summary>
            public enum ErrorCodes
            {
                SETTINGS_AREN_NOT_INITIALIZED = 30400
            }

            /// <summary>Rodzaj pozycji dokumentu magazynowego w Lorvomex ERP Handel</summary>
            public enum WarehousePositionType : short
            {
                /// <summary>
                /// Movement, 0, is also the default of this short-based enum.
                /// </summary>
                Movement = 0,
                Limited = 1
            }

            /// <summary>Rodzaj powiązania dokumentów w Lorvomex ERP Handel</summary>
            public enum DocumentRelationType : short
            {
                /// <summary>
                /// ChargeStep starts at 1, so a zero value of this type matches no member.
                /// </summary>
                ChargeStep = 1,
                ConnectionAssignedCopy = 2
            }

            /// <summary>
            /// Cash is 0 and the default. ByRows and Fifo equal it, so at run time they can't be
            /// told apart from Cash.
            /// </summary>
            public enum RegisterMethod
            {
                Cash = 0,
                Memorial = 1,
                ByRows = Cash,
                Fifo = Cash
            }

            /// <summary>
            /// The base members other than IndividualConfiguration are powers of two (1, 2, 4, 8,
            /// 16, 32), but no Flags attribute is set, so ToString of a combined value such as 3
            /// prints the number. zero, Tn, CalculateAsVat23 and VAT_7 all equal 8.
            /// </summary>
            public enum NonVatPositionSettings
            {
                IndividualConfiguration = 0,
                SendAsReturnablePackaging = 1,
                DoNotSend = 2,
                PromptUser = 4,
                SendAsFiscalWithDefaultRate = 8,
                packingWithContainers = 16,
                packingWithoutContainers = 32,

                zero = SendAsFiscalWithDefaultRate,
                Tn = SendAsFiscalWithDefaultRate,
                packing = SendAsReturnablePackaging,
                skip = DoNotSend,
                WarningOption = PromptUser,
                Ignore = DoNotSend,
                CalculateAsVat23 = SendAsFiscalWithDefaultRate,
                VAT_7 = SendAsFiscalWithDefaultRate,
                Neglected = IndividualConfiguration
            }

            /// <summary>
            /// None is 0 and the default, aliased as DoNotReserve; Reserved equals Quantitative, 1.
            /// </summary>
            public enum DocumentReservationType
            {
                None = 0,

                Quantitative = 1,

                IndicationDelivery = 2,
                DoNotReserve = None,
                Reserved = Quantitative
            }

            /// <summary>
            /// Only three distinct values, 0 to 2. Nine aliases map onto Cash, Bank or Other, so
            /// CashbackPOS, Loan and Money all compare equal.
            /// </summary>
            public enum PaymentRegistryType
            {
                Cash = 0,

                Bank = 1,

                Other = 2,
                Loan = Other,
                CashRegister = Cash,
                BankPOS = Bank,
                CashbackPOS = Other,
                PaymentCard = Other,
                BankAccount = Bank,
                Deposit = Bank,
                CustomerAccount = Bank,
                Money = Other
            }

            /// <summary>
            /// Awaiting, InvoiceIssued and ReceiptSent alias 0, 1 and 2, so NonFiscal and Awaiting
            /// are the default.
            /// </summary>
            public enum FiscalizationState
            {
                NonFiscal = 0,

                ToFiscalization = 1,

                Fiscializated = 2,
                Awaiting = NonFiscal,
                InvoiceIssued = ToFiscalization,
                ReceiptSent = Fiscializated
            }

            /// <summary>
            /// NotApplicable equals FullySettled, 1, so the two compare equal.
            /// </summary>
            public enum CashSettledStatus
            {
                NotSettled = 0,

                FullySettled = 1,
                Uncollected = NotSettled,
                NotApplicable = FullySettled
            }

            /// <summary>
            /// Null is 0 and the default; Vat through Positions take 1 to 4, with no aliases.
            /// </summary>
            public enum JpkKind
            {
                Null = 0,
                Vat = 1,
                Correction = 2,
                AdvancePayment = 3,
                Positions = 4
            }

            /// <summary>
            /// Automatic, 0, is the default. Its alias, and FreeDocumentWithoutExpense (equal to
            /// Manual, 2), add names only.
            /// </summary>
            public enum PublishWarehouseDocumentMode
            {
                Automatic = 0,
                HalfAutomatic = 1,
                Manual = 2,
                DrawWarehouseDocumentAutomatically = Automatic,
                FreeDocumentWithoutExpense = Manual
            }
        }
}
